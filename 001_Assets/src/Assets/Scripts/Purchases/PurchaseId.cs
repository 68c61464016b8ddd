/// <summary>
/// The store's product ids: "com.drasania.madskillsmotocross2." then the product, "custom.KEY" for customize items.
/// </summary>
public static class PurchaseId
{
	const string prefix = "com.drasania.madskillsmotocross2.";

	const string customizePrefix = prefix + "custom.";

	const string bikePrefix = prefix + "bike";

	/// <summary>The full product id of a short one ("premium.n3"); full ids are kept.</summary>
	public static string AddPrefix(string id)
	{
		return id.StartsWith(prefix) ? id : prefix + id;
	}

	/// <summary>The product that unlocks the bike class.</summary>
	public static string GetBikePurchaseId(int bikeNumber)
	{
		return bikePrefix + bikeNumber;
	}

	/// <summary>The bike class a product unlocks, or -1 when the product is not a bike.</summary>
	public static int GetBikeNumber(string purchaseId)
	{
		return purchaseId.StartsWith(bikePrefix) ? int.Parse(purchaseId.Substring(bikePrefix.Length)) : -1;
	}

	/// <summary>The product that unlocks the customize item of that key.</summary>
	public static string GetCustomizeItemPurchaseId(string key)
	{
		return customizePrefix + key;
	}

	/// <summary>The customize item key a product unlocks, or null when the product is not a customize item.</summary>
	public static string GetCustomizeItemKey(string purchaseId)
	{
		return purchaseId.StartsWith(customizePrefix) ? purchaseId.Substring(customizePrefix.Length) : null;
	}
}
