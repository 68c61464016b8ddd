using System;
using System.Collections.Generic;
using Drasania.Net;
using UnityEngine;

/// <summary>
/// What the player owns: bought bikes and customize items, and the rockets (bought, given free, used). Saved
/// encrypted under Paths.DocumentsPath and synchronized with the TurboNet cloud as "purchases". New purchases come
/// from the store (Unibill) only when it reports them complete.
/// </summary>
public class Purchases : SynchronizedSingleton<Purchases>, Synchronizable
{
	/// <summary>Hands the store's products to the caller when polled.</summary>
	public class ItemRetriever : Pollable
	{
		Action<PurchasableItem[]> onSuccess;
		Action onFailed;

		public ItemRetriever(Action<PurchasableItem[]> onSuccess, Action onFailed)
		{
			this.onSuccess = onSuccess;
			this.onFailed = onFailed;
		}

		public void Poll()
		{
			if (onSuccess == null)
			{
				return;
			}
			PurchasableItem[] items = Unibiller.AllPurchasableItems;
			Action<PurchasableItem[]> succeeded = onSuccess;
			Action failed = onFailed;
			onSuccess = null;
			onFailed = null;
			if (items.Length > 0)
			{
				succeeded(items);
			}
			else
			{
				failed();
			}
		}
	}

	const string bikesKey = "Bikes";
	const string customizeItemsKey = "Customize Items";
	const string boughtAnythingKey = "Bought Anything";
	const string boughtRocketsKey = "Bought Rockets";
	const string freeRocketsKey = "Free Rockets";
	const string usedRocketsKey = "Used Rockets";
	const string legacyAvailableRocketsKey = "Available Rockets";

	static string customSaveFilePath;

	public MutableDictionary dictionary = new MutableDictionary();

	Dictionary<string, int> rocketPurchaseCounts = new Dictionary<string, int>();

	Dictionary<string, int> premiumPurchaseCounts = new Dictionary<string, int>();

	public static void SetSaveFilePath(string path)
	{
		customSaveFilePath = path;
		if (weakInstance != null)
		{
			weakInstance.Load();
		}
	}

	protected override string saveFilePath
	{
		get { return customSaveFilePath ?? GetProgressFilePath("purchases.msm2"); }
	}

	protected override void Init()
	{
		DontDestroyOnLoad(gameObject);
		Unibiller.Initialise();
		Load();
		MonoSingleton<Synchronizer>.instance.AddSynchronizeable(this);
	}

	void Load()
	{
		dictionary = new MutableDictionary();
		LoadEncrypted("purchases");
		BackwardsCompabilityMoveAvailableRocket();
	}

	#region Synchronizable
	public string identifier
	{
		get { return "purchases"; }
	}

	public bool isPublic
	{
		get { return false; }
	}

	public Dictionary<string, object> AsDictionary()
	{
		return dictionary.hashtable;
	}

	public void FromDictionary(Dictionary<string, object> dictionary)
	{
		this.dictionary = new MutableDictionary(dictionary);
	}

	/// <summary>
	/// Takes the union of the bought bikes and items and the highest rocket counters; true when the local
	/// purchases hold something the server's lack.
	/// </summary>
	public bool Merge(Dictionary<string, object> server)
	{
		MutableDictionary serverDictionary = new MutableDictionary(server);
		bool localHasMore = MergeSet(bikesKey, serverDictionary);
		localHasMore |= MergeSet(customizeItemsKey, serverDictionary);

		bool serverBoughtAnything = serverDictionary[boughtAnythingKey].WithDefault(false);
		localHasMore |= HasBoughtAnything() && !serverBoughtAnything;
		if (serverBoughtAnything)
		{
			dictionary.hashtable[boughtAnythingKey] = true;
		}

		foreach (string key in new[] { boughtRocketsKey, freeRocketsKey, usedRocketsKey })
		{
			long local = GetCount(key);
			long remote = serverDictionary[key].WithDefault(0L);
			localHasMore |= local > remote;
			dictionary[key] = System.Math.Max(local, remote);
		}
		return localHasMore;
	}

	bool MergeSet(string key, MutableDictionary serverDictionary)
	{
		Dictionary<string, object> local = GetSet(key);
		Dictionary<string, object> remote = serverDictionary[key].WithDefault(new Dictionary<string, object>());
		bool localHasMore = false;
		foreach (string item in local.Keys)
		{
			localHasMore |= !remote.ContainsKey(item);
		}
		foreach (KeyValuePair<string, object> pair in remote)
		{
			local[pair.Key] = pair.Value;
		}
		return localHasMore;
	}
	#endregion

	Dictionary<string, object> GetSet(string key)
	{
		var set = dictionary[key].WithDefault<Dictionary<string, object>>(null);
		if (set == null)
		{
			set = new Dictionary<string, object>();
			dictionary.hashtable[key] = set;
		}
		return set;
	}

	long GetCount(string key)
	{
		return dictionary[key].WithDefault(0L);
	}

	public bool HasBoughtAnything()
	{
		return dictionary[boughtAnythingKey].WithDefault(false);
	}

	public bool IsBikePurchased(int bikeNumber)
	{
		return GetSet(bikesKey).ContainsKey(bikeNumber.ToString());
	}

	public bool IsCustomizeItemPurchased(string key)
	{
		return key != null && GetSet(customizeItemsKey).ContainsKey(key);
	}

	/// <summary>The player owns the customize item of that key from now on (a gift); Save keeps it.</summary>
	public void PurchaseCustomizeItem(string key)
	{
		GetSet(customizeItemsKey)[key] = true;
	}

	#region Rockets
	public void AddFreeRockets(int count, string reason)
	{
		Debug.Log("Free rockets: " + count + " (" + reason + ")");
		dictionary[freeRocketsKey] = GetCount(freeRocketsKey) + count;
	}

	public void AddPurchaseRockets(int count)
	{
		dictionary[boughtRocketsKey] = GetCount(boughtRocketsKey) + count;
	}

	public void UseRocket()
	{
		dictionary[usedRocketsKey] = GetCount(usedRocketsKey) + 1;
	}

	public long GetNumberOfAvailableRockets()
	{
		return GetNumberOfBoughtRockets() + GetNumberOfFreeRockets() - GetNumberOfUsedRockets();
	}

	public long GetNumberOfBoughtRockets()
	{
		return GetCount(boughtRocketsKey);
	}

	public long GetNumberOfFreeRockets()
	{
		return GetCount(freeRocketsKey);
	}

	public long GetNumberOfUsedRockets()
	{
		return GetCount(usedRocketsKey);
	}

	/// <summary>Old saves kept only the number of available rockets: they become free rockets.</summary>
	public void BackwardsCompabilityMoveAvailableRocket()
	{
		if (dictionary.HasKey(legacyAvailableRocketsKey))
		{
			long available = dictionary[legacyAvailableRocketsKey].WithDefault(0L);
			dictionary.hashtable.Remove(legacyAvailableRocketsKey);
			AddFreeRockets((int)available, "backwards compability");
		}
	}
	#endregion

	#region Store
	/// <summary>How many rockets the product of that id gives once the store reports it bought.</summary>
	public void SetRocketPurchaseCount(string purchaseId, int numRockets)
	{
		rocketPurchaseCounts[purchaseId] = numRockets;
	}

	/// <summary>How many premium jam rounds the product of that id gives; the server keeps them once the jam saves the purchase.</summary>
	public void SetPremiumPurchaseCount(string purchaseId, int numRounds)
	{
		premiumPurchaseCounts[purchaseId] = numRounds;
	}

	public string storeName
	{
		get { return Application.platform == RuntimePlatform.IPhonePlayer ? "App Store" : "Google Play Store"; }
	}

	public PurchasableItem GetPurchasableItem(string purchaseId)
	{
		return Unibiller.GetPurchasableItemById(purchaseId);
	}

	/// <summary>The store's receipt of the last purchase of the item, or null when the store has none.</summary>
	public PurchaseReceipt GetLastReceipt(PurchasableItem item)
	{
		string[] receipts = Unibiller.getAllReceipts(item);
		return receipts.Length > 0 ? new PurchaseReceipt(item.Id, storeName, receipts[receipts.Length - 1]) : null;
	}

	/// <summary>The billing errors the store met, one a line.</summary>
	public string GetPurchaseErrors()
	{
		return string.Join("\n", Unibiller.Errors);
	}

	/// <summary>Asks the store for the products the player bought before (e.g. on another device); onDone tells whether the store answered.</summary>
	public void RestorePurchases(Action<bool> onDone)
	{
		Action<PurchasableItem> restored = ApplyPurchase;
		Action<bool> finished = null;
		finished = success =>
		{
			Unibiller.onPurchaseComplete -= restored;
			Unibiller.onTransactionsRestored -= finished;
			onDone(success);
		};
		Unibiller.onPurchaseComplete += restored;
		Unibiller.onTransactionsRestored += finished;
		Unibiller.restoreTransactions();
	}

	public ItemRetriever GetAllPurchasableItems(Action<PurchasableItem[]> onSuccess, Action onFailed)
	{
		return new ItemRetriever(onSuccess, onFailed);
	}

	/// <summary>Asks the store for the product; exactly one of the callbacks follows the store's answer.</summary>
	public void InitiatePurchase(string purchaseId, Action<PurchasableItem> onSucceeded, Action<PurchasableItem> onCancelled, Action<PurchasableItem> onFailed)
	{
		PurchasableItem item = Unibiller.GetPurchasableItemById(purchaseId);
		if (item == null)
		{
			Debug.LogError("No such product in the store: " + purchaseId);
			onFailed(null);
			return;
		}
		Action<PurchasableItem> completed = null, cancelled = null, failed = null;
		Action<Action<PurchasableItem>, PurchasableItem> finish = (callback, answered) =>
		{
			Unibiller.onPurchaseComplete -= completed;
			Unibiller.onPurchaseCancelled -= cancelled;
			Unibiller.onPurchaseFailed -= failed;
			callback(answered);
		};
		completed = answered => { if (answered.Id == purchaseId) { ApplyPurchase(answered); finish(onSucceeded, answered); } };
		cancelled = answered => { if (answered.Id == purchaseId) finish(onCancelled, answered); };
		failed = answered => { if (answered.Id == purchaseId) finish(onFailed, answered); };
		Unibiller.onPurchaseComplete += completed;
		Unibiller.onPurchaseCancelled += cancelled;
		Unibiller.onPurchaseFailed += failed;
		Unibiller.initiatePurchase(item);
	}

	/// <summary>The store reported the product bought: the player owns what it gives.</summary>
	void ApplyPurchase(PurchasableItem item)
	{
		int numRockets, numRounds;
		string customizeItemKey = PurchaseId.GetCustomizeItemKey(item.Id);
		if (rocketPurchaseCounts.TryGetValue(item.Id, out numRockets))
		{
			AddPurchaseRockets(numRockets);
		}
		else if (premiumPurchaseCounts.TryGetValue(item.Id, out numRounds))
		{
			TalkingData.logEvent("premium_purchase_" + numRounds);
		}
		else if (PurchaseId.GetBikeNumber(item.Id) >= 0)
		{
			GetSet(bikesKey)[PurchaseId.GetBikeNumber(item.Id).ToString()] = true;
		}
		else if (customizeItemKey != null)
		{
			GetSet(customizeItemsKey)[customizeItemKey] = true;
		}
		dictionary.hashtable[boughtAnythingKey] = true;
		Save();
	}

	public void ShowPurchaseFailedAlert()
	{
		Alert.Show(Language.Get("PurchaseFailed"));
	}
	#endregion
}
