/*
 * Unit tests for BikeSkin, run by SharpUnit. One test builds a skin for each of seven bike indices
 * and checks that every BikePart value has an entry. The other parses two JSON fixtures into
 * skins, copies each one, and checks that the copy serializes to the same text while holding none
 * of the original's objects. SetUp and TearDown are empty, so the tests share only the two
 * constant fixtures.
 */
using System;
using SharpUnit;



public class BikeSkin_Test : TestCase
{
    
    /// <summary>
    /// Fixture covering the sparse cases: FrontSuspensionCover has id -1 and no colors key, both
    /// wheels have no colors key, the suspensions have empty colors arrays, and decals is empty.
    /// The clone test must copy all of these faithfully.
    /// </summary>
    const string careerAceSkin = 
@"{""number plate"":""[ACE]"",
""parts"":{""RearWheel"":{""id"":6},
""FrontSuspensionCover"":{""id"":-1},
""FrontSuspension"":{""id"":4,
""colors"":[]},
""RearSuspension"":{""id"":4,
""colors"":[]},
""Bike"":{""id"":4,
""colors"":[""FFD700"",
""505050""]},
""RightHand"":{""id"":0,
""colors"":[""050505"",
""FFD800""]},
""RightShoulder"":{""id"":0,
""colors"":[""050505"",
""FFD800""]},
""RightFoot"":{""id"":0,
""colors"":[""050505"",
""FFD800""]},
""RightLeg"":{""id"":0,
""colors"":[""050505"",
""FFD800""]},
""Head"":{""id"":0,
""colors"":[""050505"",
""FFD800""]},
""Body"":{""id"":0,
""colors"":[""050505"",
""FFD800""]},
""LeftHand"":{""id"":0,
""colors"":[""050505"",
""FFD800""]},
""LeftShoulder"":{""id"":0,
""colors"":[""050505"",
""FFD800""]},
""LeftFoot"":{""id"":0,
""colors"":[""050505"",
""FFD800""]},
""LeftLeg"":{""id"":0,
""colors"":[""050505"",
""FFD800""]},
""FrontWheel"":{""id"":6}},
""decals"":[],
""bike class"":4}";



    /// <summary>
    /// Second fixture with three-color bike parts, a Head with id 1337 and a single color, and its
    /// keys in a different order, so the clone is checked against more than one shape.
    /// </summary>
    const string playerSkin =
@"{""parts"":{""Bike"":{""id"":3,
""colors"":[""27A600"",
""505050"",
""FCD54E""]},
""RearSuspension"":{""id"":3,
""colors"":[""27A600"",
""505050"",
""FCD54E""]},
""FrontSuspension"":{""id"":3,
""colors"":[]},
""FrontSuspensionCover"":{""id"":-1},
""RearWheel"":{""id"":3},
""FrontWheel"":{""id"":3},
""RightHand"":{""id"":0,
""colors"":[""003FE0"",
""BABABA""]},
""RightShoulder"":{""id"":0,
""colors"":[""003FE0"",
""BABABA""]},
""RightFoot"":{""id"":0,
""colors"":[""003FE0"",
""BABABA""]},
""RightLeg"":{""id"":0,
""colors"":[""003FE0"",
""BABABA""]},
""Head"":{""id"":1337,
""colors"":[""003FE0""]},
""Body"":{""id"":0,
""colors"":[""003FE0"",
""BABABA""]},
""LeftHand"":{""id"":0,
""colors"":[""003FE0"",
""BABABA""]},
""LeftShoulder"":{""id"":0,
""colors"":[""003FE0"",
""BABABA""]},
""LeftFoot"":{""id"":0,
""colors"":[""003FE0"",
""BABABA""]},
""LeftLeg"":{""id"":0,
""colors"":[""003FE0"",
""BABABA""]}},
""decals"":[],
""bike class"":3,
""number plate"":""77""}";




    public BikeSkin_Test() {}


    public override void SetUp()
    {
    }


    public override void TearDown()
    {
    }


    [UnitTest]
    public void TestBikesHaveAllParts()
    {
        // The bound of 7 gives indices 0 to 6; the failure message adds 1, so index 0 is reported
        // as "Bike #1".
        for (int i=0; i < 7; i++)
        {
            var bikeSkin = new BikeSkin(i, 0);
            // Enum.GetValues lists every BikePart member, so adding a member to the enum makes
            // this test require that part on all seven bikes.
            foreach (BikePart bikepart in Enum.GetValues(typeof(BikePart)))
                Assert.True(
                    bikeSkin.skinParts.ContainsKey(bikepart),
                    "Bike #"+(i+1)+" is missing part "+bikepart+". "+
                    "Set the part's id to -1 if the bike doesn't have a " +
                    bikepart + ".");
        }
    }




    [UnitTest]
    public void TestCloneSkin()
    {
        foreach (string json in new string[] { careerAceSkin, playerSkin })
        {
            var orig = new BikeSkin(MutableDictionary.DeserializeJSON(json));
            var copy = new BikeSkin(orig);

            // The copy is compared with the original through their serialized ToDictionary text,
            // so only the content that ToDictionary writes out is checked.
            var a = JSON.Serialize(orig.ToDictionary());
            var b = JSON.Serialize(copy.ToDictionary());

            Assert.True(a == b,
                "Skin copy is not equal to original:"+
                "\nOriginal=" + a + 
                "\nCopy=" + b);
            // A copy can match the original in content and still share objects with it. These
            // checks require new objects for head, both dictionaries and every value in them, so
            // editing the copy cannot change the original.
            Assert.False(ReferenceEquals(orig.head, copy.head));
            Assert.False(ReferenceEquals(orig.skinParts, copy.skinParts));
            Assert.False(ReferenceEquals(
                orig.availableDecals, copy.availableDecals));
            foreach(BikePart bt in orig.skinParts.Keys)
                Assert.False(
                    ReferenceEquals(orig.skinParts[bt], copy.skinParts[bt]));
            foreach(BikePart bt in orig.availableDecals.Keys)
                Assert.False(
                    ReferenceEquals(orig.availableDecals[bt], 
                                               copy.availableDecals[bt]));
        }
    }





}
