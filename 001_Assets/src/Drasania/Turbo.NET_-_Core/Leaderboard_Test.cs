/*
 * Unit tests for Leaderboard and Highscore run under SharpUnit, each against a fresh board made in
 * SetUp with id "-boardId-". They check four things: the board keeps one entry per user id and
 * replaces it only when a lower score arrives; enumeration yields entries in non-decreasing
 * CompareTo order; local scores are accepted only when their board id list names this board; and
 * Highscore.CompareTo orders by score.
 */
using System;
using Drasania.Net;
using SharpUnit;

public class Leaderboard_Test : TestCase {
	
	/// <summary>
	/// SetUp recreates this before every test and TearDown clears it, so Count starts at 0 in each
	/// test.
	/// </summary>
	private Leaderboard @this;
    /// <summary>
    /// Shared by the local score tests, whose GetScore lookups use its userId as the key.
    /// </summary>
    private User user = new FacebookUser("-userId-","-password-","-username-","-name-",new FacebookCredentials("-accessToken-"));
	
	public Leaderboard_Test() {
	}
	
	public override void SetUp() {
		@this = new Leaderboard("-boardId-");
	}
	
	public override void TearDown() {
		@this = null;
	}

    [UnitTest]
	public void TestAddAndGetScore() {
			@this.AddScore(new Highscore("-userId-", null, null, null, null, null, 3000, null));
			Assert.Equal(1, @this.Count);
			Assert.Equal(3000, @this.GetScore("-userId-").score);
			
			@this.AddScore(new Highscore("-userId-", null, null, null, null, null, 3000, null));
			Assert.Equal(1, @this.Count);
			Assert.Equal(3000, @this.GetScore("-userId-").score);
			
			// A higher score for the same user is expected to leave the stored 3000 in place,
			// while the 1000 below replaces it, so per user the board keeps the lowest score seen.
			@this.AddScore(new Highscore("-userId-", null, null, null, null, null, 4000, null));
			Assert.Equal(1, @this.Count);
			Assert.Equal(3000, @this.GetScore("-userId-").score);
			
			@this.AddScore(new Highscore("-userId-", null, null, null, null, null, 1000, null));
			Assert.Equal(1, @this.Count);
			Assert.Equal(1000, @this.GetScore("-userId-").score);
			
			// A second user id adds a separate entry, and its later 500 replaces 8000 by the same
			// lowest-wins rule.
			@this.AddScore(new Highscore("-userId2-", null, null, null, null, null, 8000, null));
			Assert.Equal(2, @this.Count);
			Assert.Equal(1000, @this.GetScore("-userId-").score);
			Assert.Equal(8000, @this.GetScore("-userId2-").score);
			
			@this.AddScore(new Highscore("-userId2-", null, null, null, null, null, 500, null));
			Assert.Equal(2, @this.Count);
			Assert.Equal(1000, @this.GetScore("-userId-").score);
			Assert.Equal(500, @this.GetScore("-userId2-").score);
			
			// Looking up an id that has no entry is expected to give null rather than throw.
			Assert.Null(@this.GetScore("-nouserid-"));
	}
	
	[UnitTest]
	public void TestSortedEnumerate() {
			@this.AddScore(new Highscore("-userId1-", null, null, null, null, null, 10000, null));
			@this.AddScore(new Highscore("-userId2-", null, null, null, null, null, 7000, null));
			@this.AddScore(new Highscore("-userId3-", null, null, null, null, null, 1000, null));
			@this.AddScore(new Highscore("-userId4-", null, null, null, null, null, 2000, null));
			@this.AddScore(new Highscore("-userId5-", null, null, null, null, null, 3000, null));
			@this.AddScore(new Highscore("-userId6-", null, null, null, null, null, 3000, null));
			@this.AddScore(new Highscore("-userId7-", null, null, null, null, null, 4000, null));
			
			// Score 1 is below every added score, so the first comparison in the loop passes.
			Highscore prev = new Highscore("-userId100-", null, null, null, null, null, 1, null);
			int countIdenticalPairs = 0;
			
			// The expected order is by rising score: 1000, 2000, 3000, 3000, 4000, 7000, 10000.
			// Only the two 3000 entries compare equal, so countIdenticalPairs ends at 1.
			foreach(Highscore curr in @this) {
				Assert.True(curr.CompareTo(prev) >= 0);
				if(curr.CompareTo(prev) == 0) {
					countIdenticalPairs++;
				}
				prev = curr;
			}
            Assert.Equal(1, countIdenticalPairs, "There should be two identical scores, there wasn't");
	}
	
	[UnitTest]
	public void TestAddLocalscore() {
		    @this.AddScore(user, new Drasania.Net.LocalScores.Score("scoreId", new string[] { "-boardId-" }, new string[] { "-boardName-" }, 3000, null));
			Assert.Equal(1, @this.Count);
			Assert.Equal(3000, @this.GetScore(user.userId).score);
    		
	    	// Resubmitting an equal score is expected to return null and change nothing; the first
	    	// call's return value is not checked.
	    	Assert.Null(@this.AddScore(user, new Drasania.Net.LocalScores.Score("scoreId", new string[] { "-boardId-" }, new string[] { "-boardName-" }, 3000, null)));
			Assert.Equal(1, @this.Count);
			Assert.Equal(3000, @this.GetScore(user.userId).score);
    		
	    	@this.AddScore(user, new Drasania.Net.LocalScores.Score("scoreId", new string[] { "-boardId-" }, new string[] { "-boardName-" }, 4000, null));
			Assert.Equal(1, @this.Count);
			Assert.Equal(3000, @this.GetScore(user.userId).score);
    		
	    	@this.AddScore(user, new Drasania.Net.LocalScores.Score("scoreId", new string[] { "-boardId-" }, new string[] { "-boardName-" }, 1000, null));
			Assert.Equal(1, @this.Count);
			Assert.Equal(1000, @this.GetScore(user.userId).score);
    	}
	
	[UnitTest]
	public void TestAddLocalscoreWrongBoardId() {
		    // The score names only "-wrongBoardId-" and not this board, so AddScore is expected to
		    // return null and leave the board empty.
		    Assert.Null(@this.AddScore(user, new Drasania.Net.LocalScores.Score("wrongScoreId", new string[] { "-wrongBoardId-" }, new string[] { "-wrongBoardName-" }, 3000, null)));
			Assert.Equal(0, @this.Count);
    }
	
	[UnitTest]
	public void TestComparator() {
		Highscore high = new Highscore("-userId-", null, null, null, null, null, 3000, null);
		Highscore low = new Highscore("-userId-", null, null, null, null, null, 2000, null);
		
		// With equal user ids the result follows the score alone: 2000 against 3000 is negative,
		// and 2000 against 2000 below is zero.
		Assert.True(low.CompareTo(high) < 0);
		Assert.False(low.CompareTo(high) > 0);
		Assert.False(low.CompareTo(high) == 0);
		
		high = new Highscore("-userId-", null, null, null, null, null, 2000, null);
		low = new Highscore("-userId-", null, null, null, null, null, 2000, null);
		
		Assert.False(low.CompareTo(high) < 0);
		Assert.False(low.CompareTo(high) > 0);
		Assert.True(low.CompareTo(high) == 0);
	}
}
