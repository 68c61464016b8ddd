/// <summary>
/// Render queues of the race's layers (Unity draws the lower queues first), given to their materials.
/// </summary>
public enum GameRenderQueue
{
	/// <summary>The last queue before Unity's overlays (4000): drawn over every other layer of the track.</summary>
	Highest = 3999
}
