using SharpUnit;
using UnityEngine;

public class MadSkillsPhysics_Test : TestCase
{
	/// <summary>
	/// This class derives from TestCase rather than GameTestCase and does no other cleanup, so the
	/// host is reset after each test.
	/// </summary>
	public override void TearDown()
	{
		EngineHost.Reset();
	}

	// The native physics drives the bike along the track under throttle; a bike dropped leaning hard crashes.
	[UnitTest]
	public void TestBikeDrivesAlongTrackAndCrashes()
	{
		Track track = new GameObject("Track").AddComponent<Track>();
		// A flat track of 200 columns, all at height 0, so only the bike's own drive moves it
		// forward.
		track.hmap = new HeightMap { xsize = 200, ysize = 64, heightData = new int[200] };
		MadSkillsPhysics.AddTrack(track);
		PlayerBike bike = new GameObject("Bike").AddComponent<PlayerBike>();
		MadSkillsPhysics.AddBike(bike);
		MadSkillsPhysics.ResetBike(bike, 5f, 0f, true);
		float startX = bike.transform.localPosition.x;

		// One hundred steps with the second argument true must carry the bike more than 5 units
		// past its reset point.
		for (int i = 0; i < 100; i++)
			MadSkillsPhysics.UpdatePhysics(Vector2.zero, true, false);
		Assert.True(bike.transform.localPosition.x > startX + 5f);
		// A rear wheel spinning with negative angular velocity is the forward spin here; a sign
		// change in the physics fails this check.
		Assert.True(bike.rearWheel.angVel < 0f);
		Assert.False(bike.hasCrashed);

		// Reset farther along the track, then stepped 100 times with input (1, 0), which must end
		// in a crash.
		MadSkillsPhysics.ResetBike(bike, 50f, 6f, false);
		for (int i = 0; i < 100; i++)
			MadSkillsPhysics.UpdatePhysics(new Vector2(1f, 0f), false, false);
		Assert.True(bike.hasCrashed);
	}

	// Two bikes far apart on one track: each is checked against its own last positions, so the race goes on.
	[UnitTest]
	public void TestBikesFarApartDoNotExplode()
	{
		Track track = new GameObject("Track").AddComponent<Track>();
		track.hmap = new HeightMap { xsize = 200, ysize = 64, heightData = new int[200] };
		MadSkillsPhysics.AddTrack(track);
		PlayerBike first = new GameObject("First").AddComponent<PlayerBike>();
		PlayerBike second = new GameObject("Second").AddComponent<PlayerBike>();
		MadSkillsPhysics.AddBike(first);
		MadSkillsPhysics.AddBike(second);
		MadSkillsPhysics.ResetBike(first, 5f, 0f, true);
		MadSkillsPhysics.ResetBike(second, 60f, 0f, false);

		// One step is enough: bikes 55 units apart must not start a scene load, so no SceneLoader
		// exists and none is loading.
		MadSkillsPhysics.UpdatePhysics(Vector2.zero, true, false);
		Assert.False(SceneLoader.isLoading);
		Assert.Equal(null, Object.FindObjectOfType<SceneLoader>());
	}
}
