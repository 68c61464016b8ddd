/*
 * Lays stadium blocks over a hand-made height map and checks that none stands on its steep
 * stretch.
 */
using SharpUnit;
using UnityEngine;

public class TrackBlock_Test : TestCase
{
	public override void TearDown()
	{
		EngineHost.Reset();
	}

	// Stadium walls and rings stand along the flat ground, none on a slope steeper than 60 degrees.
	[UnitTest]
	public void TestBlocksOnlyWhereSlopeAllows()
	{
		int[] heights = new int[300];
		// Heights are 0 up to column 100, then rise 3 per column to 120 at column 140, and stay
		// flat after that. A slope of 3 to 1 is about 72 degrees.
		for (int i = 100; i < heights.Length; i++)
			heights[i] = 3 * (Mathf.Min(i, 140) - 100);
		Track track = new GameObject("Track").AddComponent<Track>();
		track.hmap = new HeightMap { xsize = 300, ysize = 128, heightData = heights };
		track.driveAreaWidth = 4f;

		TrackBlock.BuildBlocks(track, 3);
		Transform near = track.transform.Find("BatchRoot Near");
		Assert.True(near.childCount > 0);
		foreach (Transform block in near)
			Assert.False(block.localPosition.x > 100f && block.localPosition.x < 140f, "block on the cliff at " + block.localPosition.x);
	}
}
