using SharpUnit;

// Completing a career track unlocks the next one; a bonus track waits for its three tracks to be aced.
public class Divisions_Test : TestCase
{
	[UnitTest]
	public void TestCompletedTrackUnlocksTheNext()
	{
		DivisionDescriptor division = Divisions.instance.divisions[0];
		foreach (TrackDescriptor track in division.tracks)
		{
			// Everything is locked first, so only tracks[0] being completed drives the unlocks.
			track.status = TrackDescriptor.Status.Locked;
		}
		division.tracks[0].status = TrackDescriptor.Status.Completed;
		Divisions.instance.CheckDivisionUnlocked(null, false, false, false, false, division);
		Assert.Equal(division.tracks[1], division.tracks[0].GetNextUnlockedTrackInDivision());
		Assert.False(division.tracks[2].unlocked);
		Assert.True(division.tracks[3].bonusTrack);
		Assert.False(division.tracks[3].unlocked);
		// Puts back the saved statuses so later tests see the real progress.
		division.LoadProgress();
	}

	// A random-track race (challenge, Gumbler) goes without rockets on the career track's data; the career's own track keeps them.
	[UnitTest]
	public void TestRandomTrackRaceLeavesTheCareerTrackItsRockets()
	{
		TrackDescriptor random = TrackDescriptor.GetRandomFactoryInstalledTrackDescriptor(0);
		Assert.False(random.allowRockets);
		Assert.True(random.hasTrackData);
		Assert.True(Divisions.instance.divisions[0].tracks[0].allowRockets);
	}

	// The cached descriptions of a division are put beside the other divisions', not in place of them.
	[UnitTest]
	public void TestPackFileKeepsOtherFiles()
	{
		var zip = new System.IO.MemoryStream();
		ZipUtil.PackFile("division1.json", new System.IO.MemoryStream(new byte[] { 1 }), zip);
		ZipUtil.PackFile("division4.json", new System.IO.MemoryStream(new byte[] { 4 }), zip);
		// Packing division4.json again replaces its entry (5 is read back) and leaves
		// division1.json as it was.
		ZipUtil.PackFile("division4.json", new System.IO.MemoryStream(new byte[] { 5 }), zip);
		var division1 = new System.IO.MemoryStream();
		ZipUtil.UnpackFile("division1.json", zip, division1);
		var division4 = new System.IO.MemoryStream();
		ZipUtil.UnpackFile("division4.json", zip, division4);
		Assert.Equal(1, division1.ToArray()[0]);
		Assert.Equal(5, division4.ToArray()[0]);
	}
}
