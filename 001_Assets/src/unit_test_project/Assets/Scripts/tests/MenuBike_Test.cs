using System.IO;
using SharpUnit;
using UnityEngine;

public class MenuBike_Test : TestCase
{
    public override void TearDown()
    {
        EngineHost.Reset();
    }

    // The pits bike (CustomizeCharacter/UnlockedBike): the shipped pose, drawn, then re-skinned.
    [UnitTest]
    public void TestPitsBikeDrawnInPoseAndReskinned()
    {
        var pose = new BikePose();
        pose.ReadFromFile(Path.Combine(Paths.AppContentDataPath, "Menus/PitsBikePose.data"));
        pose.CenterBikeAt(0, 0);
        var skin = new BikeSkin(3, 0);
        var bike = MenuBike.Create(skin, true, false, 75f);
        bike.SetPose(pose);
        EngineHost.RunFrame();

        var sprites = bike.bikeNode.spriteParent;
        Assert.Equal(pose.frame.parts[BikePart.Head].y, sprites.Find("Head").localPosition.y);
        Assert.Equal(0f, sprites.Find("RearWheel").localPosition.y);
        Assert.Null(sprites.Find("FrontSuspensionCover"));

        skin.ReplacePart(BikePart.Head, 1337, "rider");
        bike.SetSkin(skin, false);
        EngineHost.RunFrame();
        Assert.Equal("rider1337_Head", sprites.Find("Head").GetComponent<MeshFilter>().mesh.name);
        Assert.Equal(pose.frame.parts[BikePart.Head].x, sprites.Find("Head").localPosition.x);
    }
}
