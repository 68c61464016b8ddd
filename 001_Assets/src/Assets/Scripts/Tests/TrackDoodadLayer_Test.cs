using SharpUnit;
using UnityEngine;

public class TrackDoodadLayer_Test : TestCase
{
	public override void TearDown()
	{
		EngineHost.Reset();
	}

	// A layer of trees 10 wide and 20 high.
	static TrackDoodadLayer.TrackDoodadLayerDescriptor Trees()
	{
		var desc = new TrackDoodadLayer.TrackDoodadLayerDescriptor();
		desc.atlas = GameResources.LoadAtlas("Atlases/trees");
		UISpriteData tree = desc.atlas.GetSprite("tree");
		// The sprite is resized so the layer works with a known 10 by 20 tree.
		tree.width = 10;
		tree.height = 20;
		desc.doodadDescriptors = new TrackDoodadLayer.TrackDoodadDescriptor[] { new TrackDoodadLayer.TrackDoodadDescriptor(tree, 0f, 10f, Vector2.zero) };
		return desc;
	}

	// Decorations are laid along the track only where its ground is within the layer's height limits.
	[UnitTest]
	public void TestDoodadsOnlyWithinHeightLimits()
	{
		int[] heights = new int[400];
		// Ground is 0 below column 200 and 20 from it on. With a maximum height of 10, only the
		// lower half takes trees.
		for (int i = 200; i < heights.Length; i++)
			heights[i] = 20;
		Track track = new GameObject("Track").AddComponent<Track>();
		track.hmap = new HeightMap { xsize = 400, ysize = 64, heightData = heights };
		var desc = Trees();
		desc.trackMaxHeight = 10f;

		TrackDoodadLayer layer = new GameObject("Trees").AddComponent<TrackDoodadLayer>();
		layer.SetupTrackDoodadLayer(desc, track, 7, false, GameRenderQueue.Highest, "Unlit/Transparent");
		// More than two trees, so the position check below covers real placements.
		Assert.True(layer.transform.childCount > 2);
		foreach (Transform doodad in layer.transform)
			Assert.True(doodad.position.x < 200f, "doodad on the high ground at " + doodad.position.x);
	}

	// Endless mode: the first lap's decorations are laid again one lap on.
	[UnitTest]
	public void TestEndlessModeRepeatsTheFirstLap()
	{
		Track track = new GameObject("Track").AddComponent<Track>();
		track.hmap = new HeightMap { xsize = 400, ysize = 64, heightData = new int[400] };
		track.lapLength = 100f;
		track.numLaps = 2;

		TrackDoodadLayer layer = new GameObject("Trees").AddComponent<TrackDoodadLayer>();
		layer.SetupTrackDoodadLayer(Trees(), track, 7, true, GameRenderQueue.Highest, "Unlit/Transparent");
		int firstLap = 0;
		// Counts the children up to x 100, the end of the first lap. This relies on children being
		// in order of x.
		while (layer.transform.GetChild(firstLap).position.x <= 100f)
			firstLap++;
		Assert.True(firstLap > 2);
		for (int i = 0; i < firstLap; i++)
			Assert.Equal(layer.transform.GetChild(i).position.x + 100f, layer.transform.GetChild(firstLap + i).position.x);
	}

	// Endless mode where the first lap's ground is all too high: the layer is laid from the first fitting ground on.
	[UnitTest]
	public void TestEndlessModeWithBareFirstLap()
	{
		int[] heights = new int[400];
		// Columns 0 to 149 stand at 20, above the limit of 10, so the first lap of 100 has no
		// fitting ground.
		for (int i = 0; i < 150; i++)
			heights[i] = 20;
		Track track = new GameObject("Track").AddComponent<Track>();
		track.hmap = new HeightMap { xsize = 400, ysize = 64, heightData = heights };
		track.lapLength = 100f;
		track.numLaps = 2;
		var desc = Trees();
		desc.trackMaxHeight = 10f;

		TrackDoodadLayer layer = new GameObject("Trees").AddComponent<TrackDoodadLayer>();
		layer.SetupTrackDoodadLayer(desc, track, 7, true, GameRenderQueue.Highest, "Unlit/Transparent");
		Assert.True(layer.transform.childCount > 2);
		Assert.True(layer.transform.GetChild(0).position.x >= 150f);
	}
}
