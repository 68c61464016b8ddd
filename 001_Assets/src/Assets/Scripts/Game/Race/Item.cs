/// An item the player owns and can spend on something that consumes items (an ItemConsumer).
public class Item {
}
