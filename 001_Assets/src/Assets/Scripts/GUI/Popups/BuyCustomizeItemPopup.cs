/*
 * Popup that sells one customization item. Show runs Init before pushing: Init stores the
 * callbacks, maps the key to a purchase id, clears the price and shows only the matching child.
 * Start requests the store list, fills the price on success and retries after 0.1 seconds on
 * failure. A completed purchase calls onPurchaseComplete and pops; backing out calls
 * onPurchaseCancel first.
 */
using System;

using UnityEngine;
using System.Collections.Generic;

public class BuyCustomizeItemPopup : Popup
{
	[SerializeField]
	private UILabel priceLabel;
	[SerializeField]
	private List<GameObject> items;
	
	public Action onPurchaseComplete;
	public Action onPurchaseCancel;

	private Purchases.ItemRetriever purchaseRetriever;

	private string purchaseKey;
	private string purchaseId;


	public static BuyCustomizeItemPopup Show(string itemName, string purchaseKey, Action onPurchaseComplete = null, Action onPurchaseCancel = null)
	{
		PopupSystem popups = MonoSingleton<PopupSystem>.instance;
		BuyCustomizeItemPopup popup = popups.CreatePopup<BuyCustomizeItemPopup>("BuyCustomizeItemPopup");
		popup.Init(itemName, purchaseKey, onPurchaseComplete, onPurchaseCancel);
		popups.Push(popup);
		
		return popup;
	}

	public void Init(string itemName, string purchaseKey, Action onPurchaseComplete, Action onPurchaseCancel)
	{
		this.onPurchaseComplete = onPurchaseComplete;
		this.onPurchaseCancel = onPurchaseCancel;
		this.purchaseKey = purchaseKey;
		purchaseId = PurchaseId.GetCustomizeItemPurchaseId(purchaseKey);
		
		priceLabel.text = string.Empty;
		
		for(int i=0; i<items.Count; ++i)
		{
			// Item names are matched against GameObject names, so no match leaves every item
			// hidden.
			items[i].SetActive(itemName == items[i].name);
			Debug.Log(itemName);
		}
	}
	
	protected override void Start()
	{
		base.Start();
		GetPrice();
	}

	void GetPrice()
	{
		this.purchaseRetriever = MonoSingleton<Purchases>.instance.GetAllPurchasableItems(items =>
		{
			PurchasableItem item = MonoSingleton<Purchases>.instance.GetPurchasableItem(purchaseId);
			if (item != null)
			{
				// An unknown id leaves the price blank.
				this.priceLabel.text = item.GetPriceString();
			}
		}, () =>
		                                                                                  {
			// Invoke finds the method by name, so renaming GetPrice breaks this retry.
			Invoke("GetPrice", 0.1f);
		});
	}

	private void OnClickBuy()
	{
		MonoSingleton<Purchases>.instance.InitiatePurchase(purchaseId, item=>
		                                 {
			// Notify purchase completitionl callback
			if (this.onPurchaseComplete != null)
			{
				this.onPurchaseComplete();
			}
			
			MonoSingleton<PopupSystem>.instance.Pop();
		}, item =>
		                                 {
		}, item =>
		                                 {
			MonoSingleton<Purchases>.instance.ShowPurchaseFailedAlert();
		});
	}

	protected override void OnClickBack()
	{
		DoBack();
	}

	protected override void DoBack()
	{
		if (this.onPurchaseCancel != null)
		{
			this.onPurchaseCancel();
		}
		
		base.DoBack();
	}
	
	protected override void Update()
	{
		base.Update();
		// purchaseRetriever is only assigned in Start.
		this.purchaseRetriever.Poll();
	}
}
