/// <summary>
/// Holds a track's height values as a plain integer array.
/// </summary>
public class TrackData
{
	public int[] heights;
}
