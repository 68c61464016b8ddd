/// What an EffectItem does to what consumes it.
public abstract class Effect {
}
