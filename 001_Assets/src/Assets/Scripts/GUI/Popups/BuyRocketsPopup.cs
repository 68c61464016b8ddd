using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class BuyRocketsPopup : Popup
{
	private class RocketButton
	{
		public GameABTests.RocketPack pack;

		public UILabel priceLabel;
		public UILabel numRocketsLabel;
		public UILabel discountLabel;

		public RocketButton(GameABTests.RocketPack pack, UILabel priceLabel, UILabel numRocketsLabel, UILabel discountLabel)
		{
			this.pack = new GameABTests.RocketPack(pack);
			this.priceLabel = priceLabel;
			this.numRocketsLabel = numRocketsLabel;
			this.discountLabel = discountLabel;
		}
	}

	[SerializeField]
	private UILabel numRockets;		// shows the available number of rockets
	[SerializeField]
	private UILabel[] packageNumRockets;
	[SerializeField]
	private UILabel[] pricePackages;

	[SerializeField]
	private UILabel[] discounts;

	[SerializeField]
	private UILabel title;			// Change Header Text
	[SerializeField]
	private UILabel desc;			// Change Description Text
	[SerializeField]
	private UILabel refillDesc;		// Change Refill Description Text (Had to put here, cause this is where they measure abtests for )

	private Purchases.ItemRetriever purchaseRetriever;

	private RocketButton[] rocketButtons = new RocketButton[3];
	private decimal[] prices = new decimal[3];

	private string openedFromMenu;
	private Dictionary<string, string> analyticsPayload;

	/// <summary>
	/// Initialize this instance.
	/// </summary>
	protected void Awake()
	{
		// Shows the default texts until a caller's Init replaces them.
		this.Init(/*showRefreilDescription*/false, null);
	}
	
	/// <summary>
	/// Raises the start event.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		this.UpdateNumRockets();		// Get and show the number of available rockets

		// Prices stay blank until the store answers; a failed request leaves them blank.
		this.pricePackages[0].text = string.Empty;
		this.pricePackages[1].text = string.Empty;
		this.pricePackages[2].text = string.Empty;

		for (int i = 0; i < this.rocketButtons.Length; i ++)
		{
			var pack = i == 0 ? GameABTests.rocketPackSmall : 
						(i == 1 ? GameABTests.rocketPackMedium  : GameABTests.rocketPackLarge);

			var rocketButton = new RocketButton(pack, this.pricePackages[i], packageNumRockets[i], discounts[i]);
			rocketButton.numRocketsLabel.text = "x" + rocketButton.pack.numRockets; 
			
			// Tells Purchases how many rockets each pack's purchase id grants.
			MonoSingleton<Purchases>.instance.SetRocketPurchaseCount(rocketButton.pack.purchaseId, rocketButton.pack.numRockets);
			this.rocketButtons[i] = rocketButton;
		}

		this.purchaseRetriever = MonoSingleton<Purchases>.instance.GetAllPurchasableItems(this.GetAllPurchasableItemsSucceeded,
		                                                          this.GetAllPurchasableItemsFailed);
	}

	private void GetAllPurchasableItemsSucceeded(PurchasableItem[] items)
	{
		for (int j = 0; j < items.Length; j ++)
		{
			var item = items[j];
			for (int i = 0; i < this.rocketButtons.Length; i ++)
			{
				var rocketButton = this.rocketButtons[i];
				// Prices of packs the store does not return stay 0, which hides the discount
				// labels.
				if (rocketButton.pack.purchaseId == item.Id)
				{
					rocketButton.priceLabel.text = item.GetPriceString();
					this.prices[i] = item.priceInLocalCurrency;
				}
			}
		}

		this.UpdateDiscountLabels();
	}

	private void GetAllPurchasableItemsFailed()
	{
	}

	private void UpdateDiscountLabels()
	{
		try
		{
			float basePrice = Convert.ToSingle(this.prices[0]);
			// Discounts compare each larger pack with buying the same rockets at the small pack's
			// per-rocket price.
			float basePricePerRocket = basePrice / rocketButtons[0].pack.numRockets;

			for (int i = 1; i < this.rocketButtons.Length; i ++)
			{
				float price = Convert.ToSingle(this.prices[i]);
				float equivalentBasePrice = basePricePerRocket * rocketButtons[i].pack.numRockets;
				// Example: 20 rockets for 2.00 gives 0.10 each; 80 rockets for 6.00 against 8.00
				// gives -25, shown as "-25%".
				float percentDiscount = (price - equivalentBasePrice) / equivalentBasePrice * 100.0f;
				// A zero base price gives NaN or Infinity, so all discount labels are hidden.
				if (float.IsNaN(percentDiscount) || float.IsInfinity(percentDiscount))
				{
					throw new Exception("There's no such thing as free rockets");
				}
				rocketButtons[i].discountLabel.text = string.Empty + Mathf.RoundToInt(percentDiscount) + "%"; 
				rocketButtons[i].discountLabel.transform.parent.gameObject.SetActive(true);
			}
		}
		catch (Exception e)
		{
			// The log is skipped when free purchases are on, since zero prices are then expected.
			if (!DebugSettings.instance.freeInAppPurchases)
			{
				Debug.LogException(e);
			}
			
			// Any failure hides every discount label, so no partial set of discounts is shown.
			for (int i = 1; i < this.rocketButtons.Length; i ++)
			{
				rocketButtons[i].discountLabel.transform.parent.gameObject.SetActive(false);
			}
		}
	}


	/// <summary>
	/// Init the menu objects. To be called after setting the strings through property initialzation
	/// </summary>
    public void Init(bool showRefillDescription, string openedFromMenu, Dictionary<string, string> analyticsPayload=null)
    {
    	this.openedFromMenu = openedFromMenu;
    	this.analyticsPayload = analyticsPayload;

    	this.desc.gameObject.SetActive(!showRefillDescription);
    	this.refillDesc.gameObject.SetActive(showRefillDescription);

    	if (showRefillDescription)
    	{
    		if (!string.IsNullOrEmpty(GameABTests.rocketPopupRefillText))
    			refillDesc.text = GameABTests.rocketPopupRefillText;

    		if (!string.IsNullOrEmpty(GameABTests.rocketPopupRefillTitle))
    			title.text = GameABTests.rocketPopupRefillTitle;
		}
		else
		{
    		if (!string.IsNullOrEmpty(GameABTests.rocketPopupText))
    			desc.text = GameABTests.rocketPopupText;

    		if (!string.IsNullOrEmpty(GameABTests.rocketPopupTitle))
    			title.text = GameABTests.rocketPopupTitle;
		}
    }

	/// <summary>
	/// Called to buy the first rocket package
	/// </summary>
	private void OnClickBuyPackage1()
	{
		RecvAndroidMessage.BuyRocket(this, "rocket20");
	}

	/// <summary>
	/// Called to buy the second rocket package
	/// </summary>
	private void OnClickBuyPackage2()
	{
		RecvAndroidMessage.BuyRocket(this, "rocket80");
	}

	/// <summary>
	/// Called to buy the third rocket package
	/// </summary>
	private void OnClickBuyPackage3()
	{
		RecvAndroidMessage.BuyRocket(this, "rocket500");
	}

	/// <summary>
	/// Request the purchase of the given rocket package
	/// </summary>
	/// <param name="purchaseId">Purchase id of the rocket package.</param>
	private void BuyRockets(string purchaseId)
	{
		MonoSingleton<Purchases>.instance.InitiatePurchase(purchaseId, item =>
		{
			// After a purchase, the label is refreshed before the alert, and both read the new
			// count.
			UpdateNumRockets();
			ShowRocketCount();
		}, item =>
		{
		}, item =>
		{
			MonoSingleton<Purchases>.instance.ShowPurchaseFailedAlert();
		});
	}

	/// <summary>
	/// Displys information about the number of rockets we have
	/// </summary>
	public void ShowRocketCount()
	{
		// The exclamation mark is added to both the zero and the counted text.
		Alert.Show(BuildHumanReadableRocketString(MonoSingleton<Purchases>.instance.GetNumberOfAvailableRockets()) + "!");
	}
	
	/// <summary>
	/// Given the total number of rockets, create a readable
	/// string of the associated purchase files
	/// </summary>
	/// <param name="numberOfRockets">Number of rockets.</param>
	private string BuildHumanReadableRocketString(long numberOfRockets)
	{
		// Zero uses the localized text; other counts use a fixed format with the number.
		if (numberOfRockets == 0)
		{
			return Language.Get("NoRocket");
		}

		StringBuilder sb = new StringBuilder();
		sb.AppendFormat("你有 {0} 火箭",numberOfRockets);
		return sb.ToString();
	}

	/// <summary>
	/// Updates the number of consumables we have and shows it
	/// </summary>
	public void UpdateNumRockets()
	{
		numRockets.text = BuildHumanReadableRocketString(MonoSingleton<Purchases>.instance.GetNumberOfAvailableRockets());
	}
	#region Overrides of Menu
	protected override void Update()
	{
		base.Update();
		// The store's answer arrives through this poll, so the price callbacks run during Update.
		this.purchaseRetriever.Poll();
	}
	#endregion

	#region Event Handlers
	public static void DoYouWannaBuyRocketsPopupDelegate(MessagePopup popup, string action)
	{
		PopupSystem popups = MonoSingleton<PopupSystem>.instance;

		// Only the action "是" opens the shop; any other answer closes with nothing bought.
		if (action == "是")
		{
			BuyRocketsPopup buyRocketsPopup = popups.CreatePopup<BuyRocketsPopup>("BuyRockets");
			buyRocketsPopup.Init(/*show refil*/false, "having_a_hard_time");
			popups.Push(buyRocketsPopup);
		}
	}
	#endregion
}
