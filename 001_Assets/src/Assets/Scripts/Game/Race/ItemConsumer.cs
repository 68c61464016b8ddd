/// Something items are spent on; it says which items it takes.
public abstract class ItemConsumer {
	/// <summary>
	/// Each consumer decides for itself which items it accepts.
	/// </summary>
	public abstract bool CanConsumeItem(Item item);
}
