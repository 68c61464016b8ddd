/// <summary>
/// The store's proof of a purchase (its receipt data), which the server checks with the store before it grants what was bought.
/// </summary>
public class PurchaseReceipt
{
	public readonly string purchaseId;
	public readonly string storeName;
	public readonly string data;

	public PurchaseReceipt(string purchaseId, string storeName, string data)
	{
		this.purchaseId = purchaseId;
		this.storeName = storeName;
		this.data = data;
	}
}
