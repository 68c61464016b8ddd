/// <summary>
/// The store's product ids: "com.drasania.madskillsmotocross2." then the product, "custom.KEY" for customize items.
/// </summary>
public static class PurchaseId
{
	const string prefix = "com.drasania.madskillsmotocross2.";

	const string customizePrefix = prefix + "custom.";

	/// <summary>The customize item key a product unlocks, or null when the product is not a customize item.</summary>
	public static string GetCustomizeItemKey(string purchaseId)
	{
		return purchaseId.StartsWith(customizePrefix) ? purchaseId.Substring(customizePrefix.Length) : null;
	}
}
