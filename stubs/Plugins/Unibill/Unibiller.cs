// Stand-in for Unibill (Unibiller, PurchasableItem), the in-app purchase library. The store knows the products
// the game sells but answers no prices, and billing answers unpaid: nothing is ever bought here.
using System;
using UnityEngine;

public class PurchasableItem
{
	public PurchasableItem(string id) { Id = id; }

	public string Id { get; private set; }
	// The store never answered with prices.
	public decimal priceInLocalCurrency { get { return 0m; } }

	public string GetPriceString() { return ""; }
}

public static class Unibiller
{
	// The product ids the game's code names.
	static readonly PurchasableItem[] items =
	{
		new PurchasableItem("com.drasania.madskillsmotocross2.premium.n3"),
		new PurchasableItem("com.drasania.madskillsmotocross2.premium.n40"),
		new PurchasableItem("com.drasania.madskillsmotocross2.custom.bikenumbers"),
		new PurchasableItem("com.drasania.madskillsmotocross2.bike1"),
		new PurchasableItem("com.drasania.madskillsmotocross2.bike2"),
		new PurchasableItem("com.drasania.madskillsmotocross2.bike3"),
		new PurchasableItem("com.drasania.madskillsmotocross2.bike4"),
		new PurchasableItem("com.drasania.madskillsmotocross2.bike5"),
	};

	// The products the store answered with their prices: none, with no billing service.
	public static PurchasableItem[] AllPurchasableItems { get { return new PurchasableItem[0]; } }

	public static event Action<PurchasableItem> onPurchaseComplete;
	public static event Action<PurchasableItem> onPurchaseCancelled;
	public static event Action<PurchasableItem> onPurchaseFailed;
	public static event Action<bool> onTransactionsRestored;

	static readonly System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();

	// The billing errors met so far.
	public static string[] Errors { get { return errors.ToArray(); } }

	public static void Initialise()
	{
		Debug.Log("Unibill: " + items.Length + " products, no billing service (nothing can be bought)");
	}

	public static PurchasableItem GetPurchasableItemById(string id)
	{
		return Array.Find(items, item => item.Id == id);
	}

	// No billing service: every purchase fails, unpaid.
	public static void initiatePurchase(PurchasableItem item)
	{
		Debug.Log("Unibill: purchase of " + item.Id + " failed, no billing service");
		errors.Add("No billing service: " + item.Id + " not bought");
		if (onPurchaseFailed != null) onPurchaseFailed(item);
	}

	// Nothing was ever bought: the restore completes with no purchase to give back.
	public static void restoreTransactions()
	{
		if (onTransactionsRestored != null) onTransactionsRestored(true);
	}

	// Nothing was ever bought, so no product has a receipt.
	public static string[] getAllReceipts(PurchasableItem item)
	{
		return new string[0];
	}
}
