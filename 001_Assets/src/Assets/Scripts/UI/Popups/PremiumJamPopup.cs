/*
 * A premium purchase popup built from GameABTests, with optional title and text overrides and one
 * button label per pack. Prices are filled in when the Purchases item list arrives, and discount
 * badges compare each pack's price with the first pack's per-week rate. Buying keeps this object
 * alive after it is popped, so Update can keep polling the PurchaseApplyActivity that saves the
 * receipt. Finish, reached from that activity or from back, marks the popup for destruction and
 * calls onFinished. Update destroys it and polls only while the popup system is not transitioning.
 */
using System;

using UnityEngine;

using Drasania.Net;

using System.Linq;


using System.Collections.Generic;








public class PremiumJamPopup : Popup
{
  public System.Action onFinished;
  
  [SerializeField]
  private UILabel title;

  [SerializeField]
  private UILabel description;

  [SerializeField]
  private UILabel[] discountLabels;

  [SerializeField]
  private UILabel[] premiumButtonLabels;

  [SerializeField]
  private UILabel[] priceLabels;
  
  private string[] premiumPurchaseIds;

  private decimal[] prices = new decimal[3];

  private int[] premiumWeeks = new int[3];

  [SerializeField]
  private GameObject scrollGrid;



  private string openedFromMenu;
  private Dictionary<string, string> analyticsPayload;

  private Purchases.ItemRetriever purchaseRetriever;

  private PremiumJam.PurchaseApplyActivity applyActivity;

  private bool destroyMe;

  /// <summary>
  /// Only stores the values; call it before Start runs.
  /// </summary>
  public void Init(string openedFromMenu, Dictionary<string, string> analyticsPayload = null)
  {
    this.openedFromMenu = openedFromMenu;
    this.analyticsPayload = analyticsPayload;
  }

  protected override void Start()
  {
    base.Start();

    if (!string.IsNullOrEmpty(GameABTests.premiumPopupTitle)) {
	     title.text = GameABTests.premiumPopupTitle;
   	}

    if (!string.IsNullOrEmpty(GameABTests.premiumPopupText)) {
      description.text = GameABTests.premiumPopupText;
    }

    // premium packages are loaded from the server
    premiumPurchaseIds = new string[GameABTests.premiumPacks.Length];

    // prices and premiumWeeks have three slots, so GameABTests.premiumPacks may hold at most three
    // packs, and the label arrays need at least as many entries.
    for (int i = 0; i < premiumPurchaseIds.Length; i++)
    {
      GameABTests.PremiumPack pack = GameABTests.premiumPacks[i];

      premiumPurchaseIds[i] = pack.purchaseId;

      premiumButtonLabels[i].text = pack.numRounds + Language.Get("WEEKS");

      premiumWeeks[i] = pack.numRounds;

      // Stays blank until the store reports a price for this pack's id.
      priceLabels[i].text = string.Empty;

      MonoSingleton<Purchases>.instance.SetPremiumPurchaseCount(pack.purchaseId, pack.numRounds);
    }
    
    // Items are matched to slots by id. If the first pack gets no price, its per-week rate is 0
    // and UpdateDiscountLabels hides every badge. The failure callback does nothing.
    purchaseRetriever = MonoSingleton<Purchases>.instance.GetAllPurchasableItems(delegate(PurchasableItem[] items)
                                                      {
      foreach (var item in items)
      {
        for (int i = 0; i < premiumPurchaseIds.Length; i++)
        {
          if (premiumPurchaseIds[i] == item.Id)
          {
            priceLabels[i].text = item.GetPriceString();
            prices[i] = item.priceInLocalCurrency;
          }
        }
      }

      UpdateDiscountLabels();
    }, delegate { });
  }

  private void OnClickBuyPackage1()
  {
    // Uses a fixed purchase id and round count rather than the ids loaded into premiumPurchaseIds.
    BuyPremium("com.drasania.madskillsmotocross2.premium.n3", 3);
  }
     
  private void OnClickBuyPackage2()
  {
    RecvAndroidMessage.BuyVip();
  }

  private void OnClickBuyPackage3()
  {
    BuyPremium("com.drasania.madskillsmotocross2.premium.n40", 40);
  }

    private void BuyPremium(string purchaseId, int numRounds)
    {
        MonoSingleton<Purchases>.instance.InitiatePurchase(purchaseId, delegate (PurchasableItem item)
        {
            // Both flags are cleared before Pop, so the object stays alive and active after
            // leaving the stack and Update keeps polling applyActivity.
            this.deactivateOnPushOut = false;
            this.destroyOnPopOut = false;
            PopupSystem popupSystem = MonoSingleton<PopupSystem>.instance;
            popupSystem.Pop();
            var receipt = MonoSingleton<Purchases>.instance.GetLastReceipt(item);
            // Without a receipt, nothing is saved and the popup is only marked for destruction;
            // onFinished is not called on this path.
            if (receipt == null)
            {
                Alert.Show("Your purchase was cancelled because we couldn't get any receipt.", Alert.Type.Ok);
                destroyMe = true;
                return;
            }

            var jam = MonoSingleton<TurboNet>.instance.jamManager.premiumJam;
            var listener = jam.SavePurchase(numRounds, receipt, null);
            // Finish is given for both outcomes, so each one clears the activity and calls
            // onFinished.
            applyActivity = new PremiumJam.PurchaseApplyActivity(listener, Finish, Finish);
            applyActivity.Show();
        }
        , delegate (PurchasableItem item)
        {
        }
        , delegate (PurchasableItem item)
        {
            MonoSingleton<Purchases>.instance.ShowPurchaseFailedAlert();
        });
    }


    protected override void Update()
  {
    base.Update();

    // Workaround: NGUI won't add BoxCollider to the table when script is enabled
    if (scrollGrid.GetComponent<UIGrid>().enabled == false && scrollGrid.collider == null)
    {
      NGUITools.AddWidgetCollider(scrollGrid);
    }

    // Destruction and polling wait until any popup transition has ended.
    if (!MonoSingleton<PopupSystem>.instance.IsTransitioning())
    {
      if (destroyMe)
      {
        // "deactivateOnPushOut" = false makes sure there is a Popup in the PopupSystem stack while this popup exists
        Destroy(this.gameObject);
      }

      purchaseRetriever.Poll();
      if (applyActivity != null)
        applyActivity.Poll();
    }
  }

  /// <summary>
  /// Each badge compares a pack's price with the first pack's per-week price times that pack's
  /// weeks. First pack 3 weeks at 3.00 gives 1.00 per week; a 12-week pack at 9.00 would cost
  /// 12.00, so (9 - 12) / 12 * 100 shows "-25%". Slot 0 never gets a badge.
  /// </summary>
  private void UpdateDiscountLabels()
  {
    try
    {
      float basePrice = Convert.ToSingle(prices[0]);
      float priceOnePerWeek = basePrice/premiumWeeks[0];

      for (int i = 1; i < premiumWeeks.Length; i++)
      {
        float price = Convert.ToSingle(prices[i]);
        float cost = priceOnePerWeek*premiumWeeks[i];
        float discountPercentage = (price - cost)/cost*100.0f;

        // A zero base price or week count gives a zero cost, and the NaN or infinity that results
        // is thrown, so the catch hides every badge.
        if (Single.IsNaN(discountPercentage) || Single.IsInfinity(discountPercentage))
          throw new Exception("There's no such thing as free premium");

        discountLabels[i].text = ""+Mathf.RoundToInt(discountPercentage) + "%";
        discountLabels[i].transform.parent.gameObject.SetActive(true);
      }
    }
    catch (Exception e)
    {
      Debug.LogException(e);
      for (int i = 1; i < premiumWeeks.Length; i++)
      {
        discountLabels[i].transform.parent.gameObject.SetActive(false);
      }
    }
  }

  protected override void OnClickBack()
  {
    DoBack();
  }

  protected override void DoBack()
  {
    // Pops first, then Finish marks the popup for destruction and calls onFinished.
    MonoSingleton<PopupSystem>.instance.Pop();
    Finish();
  }

  private void Finish() {
	  applyActivity = null;
	  destroyMe = true;
	  if (onFinished != null)
		  onFinished();
  }
}
