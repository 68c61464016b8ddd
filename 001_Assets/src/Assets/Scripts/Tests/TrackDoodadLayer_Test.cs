using SharpUnit;
using UnityEngine;

public class TrackDoodadLayer_Test : TestCase
{
	public override void TearDown()
	{
		EngineHost.Reset();
	}

	// J44: decorations are laid along the track only where its ground is within the layer's height limits.
	[UnitTest]
	public void TestDoodadsOnlyWithinHeightLimits()
	{
		int[] heights = new int[400];
		for (int i = 200; i < heights.Length; i++)
			heights[i] = 20;
		Track track = new GameObject("Track").AddComponent<Track>();
		track.hmap = new HeightMap { xsize = 400, ysize = 64, heightData = heights };
		var desc = new TrackDoodadLayer.TrackDoodadLayerDescriptor();
		desc.atlas = GameResources.LoadAtlas("Atlases/trees");
		UISpriteData tree = desc.atlas.GetSprite("tree");
		tree.width = 10;
		tree.height = 20;
		desc.doodadDescriptors = new TrackDoodadLayer.TrackDoodadDescriptor[] { new TrackDoodadLayer.TrackDoodadDescriptor(tree, 0f, 10f, Vector2.zero) };
		desc.trackMaxHeight = 10f;

		TrackDoodadLayer layer = new GameObject("Trees").AddComponent<TrackDoodadLayer>();
		layer.SetupTrackDoodadLayer(desc, track, 7, false, GameRenderQueue.Highest, "Unlit/Transparent");
		Assert.True(layer.transform.childCount > 2);
		foreach (Transform doodad in layer.transform)
			Assert.True(doodad.position.x < 200f, "doodad on the high ground at " + doodad.position.x);
	}
}
