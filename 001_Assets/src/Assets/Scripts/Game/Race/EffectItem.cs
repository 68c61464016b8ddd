/// An item whose use applies an effect.
public class EffectItem : Item {
	public readonly Effect effect;
	
	/// <summary>
	/// The effect is fixed at construction; one item always carries one effect.
	/// </summary>
	public EffectItem(Effect effect) {
		this.effect = effect;
	}
}
