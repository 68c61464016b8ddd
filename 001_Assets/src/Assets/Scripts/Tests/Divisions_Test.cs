using SharpUnit;

// DIV-2/TS-2: completing a career track unlocks the next one; a bonus track waits for its three tracks to be aced.
public class Divisions_Test : TestCase
{
	[UnitTest]
	public void TestCompletedTrackUnlocksTheNext()
	{
		DivisionDescriptor division = Divisions.instance.divisions[0];
		foreach (TrackDescriptor track in division.tracks)
		{
			track.status = TrackDescriptor.Status.Locked;
		}
		division.tracks[0].status = TrackDescriptor.Status.Completed;
		Divisions.instance.CheckDivisionUnlocked(null, false, false, false, false, division);
		Assert.Equal(division.tracks[1], division.tracks[0].GetNextUnlockedTrackInDivision());
		Assert.False(division.tracks[2].unlocked);
		Assert.True(division.tracks[3].bonusTrack);
		Assert.False(division.tracks[3].unlocked);
		division.LoadProgress();
	}
}
