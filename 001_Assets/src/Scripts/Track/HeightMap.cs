/// <summary>
/// The ground of a track: heightData[i] is the ground height of column i, in rows, for xsize columns;
/// ysize rows make the map's full height. The native physics runs on it in these units.
/// </summary>
public class HeightMap
{
	public int xsize;
	public int ysize;
	/// <summary>
	/// One entry per column, so its length matches xsize.
	/// </summary>
	public int[] heightData;
}
