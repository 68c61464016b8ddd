/*
 * Unit tests for LocalScores, which keeps one stored score per board and replaces it only when a
 * lower score arrives. Each test starts from a fresh LocalScores built in SetUp. Tests feed it new
 * temporary blob files through the blobFilePath property and check how those files are moved into
 * place, deleted and kept through Save and Load. TearDown then deletes every blob file the
 * remaining scores still point to, so runs do not leave files on disk.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SharpUnit;
using Drasania.Net;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

public class LocalScores_Test : SharpUnit.TestCase
{    
	/// <summary>
	/// Instance under test. SetUp replaces it before every test, and TestSerializer swaps it for
	/// the instance returned by Load.
	/// </summary>
	private LocalScores @this;

    /// <summary>
    /// Every read creates a new temporary file and returns its path, so two reads give two
    /// different files. Tests that need to check the same path later copy it into a local first.
    /// </summary>
    public string blobFilePath { 
        get {
            return Paths.CreateTempFile(); 
        }
    }
    
    public override void SetUp ()
	{
		@this = new LocalScores();
	}
	
    /// <summary>
    /// Iterates the scores still held and deletes their blob files if they exist. If a test
    /// replaced the instance with a loaded one, this cleans up through the loaded scores' paths,
    /// which the serializer test expects to match the originals.
    /// </summary>
    public override void TearDown ()
    {
        foreach(LocalScores.Score s in @this) 
        {
            if(File.Exists(s.blobFilePath))
            {
                s.DeleteBlobFile();    
            }
        }
        
        @this = null;
    }
    
    [SharpUnit.UnitTest]
    public void TestPersistBlobFile()
    {
        string tempBlobFilePath = blobFilePath;
    	
        // Adding a score is expected to move the temp file to a new location owned by the score.
        // The returned blobFilePath must therefore differ from the path passed in.
        LocalScores.Score s = @this.AddScore(new List<string>{"-boardId-"}, new List<string>{"-boardName-"}, tempBlobFilePath, 3000, null, null, null);
        
        Assert.False(s.blobFilePath == tempBlobFilePath, "Blob file was not moved/persisted");
        
        Assert.True(File.Exists(s.blobFilePath), "Blob file does not exist");
        
        // A second score of 2000 on the same board beats 3000, so it replaces the first entry. Its
        // own blob file must now exist at its persisted path.
        s = @this.AddScore(new List<string>{"-boardId-"}, new List<string>{"-boardName-"}, blobFilePath, 2000, null, null, null);
        
        Assert.True(File.Exists(s.blobFilePath), "The blob file of the better score does not exist");
    }

    [SharpUnit.UnitTest]
    public void TestDeleteBlobFile()
    {
        string tempBlobFilePath = blobFilePath;
        
        // The property really creates the file, which is why the later check that it vanished
        // means something.
        Assert.True(File.Exists(tempBlobFilePath));
        
        LocalScores.Score s = @this.AddScore(new List<string>{"-boardId-"}, new List<string>{"-boardName-"}, tempBlobFilePath, 3000, null, null, null);
        
        Assert.False(File.Exists(tempBlobFilePath), "TEMP blob file was not deleted");
        
        // Keep the persisted path of the 3000 score so it can be checked after that score is
        // replaced.
        tempBlobFilePath = s.blobFilePath;
        
        Assert.True(File.Exists(tempBlobFilePath));
        
        // The better 2000 score replaces the 3000 one, and the replaced score's persisted blob
        // file must then be removed.
        s = @this.AddScore(new List<string>{"-boardId-"}, new List<string>{"-boardName-"}, blobFilePath, 2000, null, null, null);
       
        Assert.False(File.Exists(tempBlobFilePath), "Persisted blob file was not deleted when better score arrived"); 
    }

    [SharpUnit.UnitTest]
    public void TestSerializer() 
    {
        // The three scores differ in their optional data so the round trip can be checked: one
        // with no extras, one with a secondary score of 100, and one with a played-user list.
        LocalScores.Score score = @this.AddScore(
            new List<string>{"-boardId0-"},
            new List<string>{"-boardName0-"},
            blobFilePath,
            3000,
            null,
            null,
            null);
        LocalScores.Score scoreCompleted = @this.AddScore(
            new List<string>{"-boardId1-"},
            new List<string>{"-boardName1-"},
            blobFilePath,
            2000,
            100,
            null,
            null);
        LocalScores.Score scorePlayed = @this.AddScore(
            new List<string>{"-boardId2-"},
            new List<string>{"-boardName2-"},
            blobFilePath,
            1000,
            null,
            new List<string>{"-playedUserId-"},
            null);
        
        // Adds 200 more scores on distinct boards, -boardId3- through -boardId202-, with scores
        // 2000 through 2199. Together with the three above the total is 203.
        for(int i=0; i<200; i++) 
        {
            @this.AddScore(
                new List<string>{string.Format("-boardId{0}-", 3 + i)},
                new List<string>{string.Format("-boardName{0}-", 3 + i)},
                blobFilePath,
                2000 + i,
                null,
                new List<string>{"-playedUserId-"},
                null);
        }

        // Blob paths are read after AddScore has moved the files, so they are the persisted paths
        // that Load must restore unchanged.
        string blobFilePathCompleted = scoreCompleted.blobFilePath;
        string blobFilePathPlayed = scorePlayed.blobFilePath;

        scorePlayed.passedUserIds = new List<string>{"-userId1-", "-userId2-", "-userId3-", "-userId4-"};
        
        string testFilePath = Path.Combine(Paths.DocumentsPath, "localscores_test_serialize.txt");
        
        // Save must finish the 203 entries within 100 ms of wall-clock time measured with
        // DateTime.Now, so the assertion depends on the machine's speed.
        DateTime benchmark = DateTime.Now;

        Stream file = File.Open(testFilePath, FileMode.Create);
        
        @this.Save(file);
        
        file.Close();
        
        double deltaT = DateTime.Now.Subtract(benchmark).TotalMilliseconds;
        
        Debug.Log("Saved " + 200 + " LocalScores in " + deltaT + " ms and the file is " + new System.IO.FileInfo(testFilePath).Length + " bytes");
        
        Assert.True(deltaT < 100, "Saving LocalScores took too long: " + deltaT + " ms");
        
        Assert.True(File.Exists(testFilePath));
        
        benchmark = DateTime.Now;

        // Load is static and returns a new LocalScores built from the stream. The test keeps that
        // instance in place of the one it saved, so the checks below read the loaded data.
        file = File.Open(testFilePath, FileMode.Open);
        
        @this = LocalScores.Load(file);
        
        file.Close();

        deltaT = DateTime.Now.Subtract(benchmark).TotalMilliseconds;

        Debug.Log("Loaded " + 200 + " LocalScores in " + deltaT + " ms");

        Assert.True(deltaT < 100, "Loading LocalScores took too long: " + deltaT + " ms");
        
        // All 203 entries must come back, proving that no board was dropped or merged.
        Assert.Equal(200 + 3, @this.Count);
        
        LocalScores.Score s1 = @this.GetScore("-boardId1-");
        
        Assert.NotNull(s1);
        
        Assert.Equal("-boardName1-", s1.boardNames[0]);
        
        Assert.Equal(blobFilePathCompleted, s1.blobFilePath);
        
        Assert.Equal(2000, s1.score);

        // secondaryScore is nullable. Board 1 was added with 100 and must load with that value,
        // while board 2 was added without one and must load as null.
        Assert.Equal(100, s1.secondaryScore.Value);

        Assert.Null(s1.playedUserIds);

        Assert.Null(s1.passedUserIds);
        
        LocalScores.Score s2 = @this.GetScore("-boardId2-");
        
        Assert.NotNull(s2);
        
        Assert.Equal("-boardName2-", s2.boardNames[0]);
        
        Assert.Equal(blobFilePathPlayed, s2.blobFilePath);
        
        Assert.Equal(1000, s2.score);

        Assert.Equal("-playedUserId-", s2.playedUserIds[0]);
        
        Assert.Null(s2.secondaryScore);
        
        Assert.Null(s2.passedUserIds);
        
        // Deletes only the serialized file. The blob files are left for TearDown to remove.
        File.Delete(testFilePath);
    }
    
    [SharpUnit.UnitTest]
    public void TestAddAndGetScore() 
    {
        // Traces the replacement rule on one board. 3000 is stored; another 3000 and then 4000
        // leave it unchanged; 1000 replaces it. A second board then adds an entry, giving a count
        // of 2.
        @this.AddScore(new List<string>{"-boardId-"}, new List<string>{"-boardName-"}, blobFilePath, 3000, null, null, null);
        
        Assert.Equal(1, @this.Count);
        
        Assert.Equal(3000, @this.GetScore("-boardId-").score);
        
        @this.AddScore(new List<string>{"-boardId-"}, new List<string>{"-boardName-"}, blobFilePath, 3000, null, null, null);
        
        Assert.Equal(1, @this.Count);
        
        Assert.Equal(3000, @this.GetScore("-boardId-").score);

        @this.AddScore(new List<string>{"-boardId-"}, new List<string>{"-boardName-"}, blobFilePath, 4000, null, null, null);
        
        Assert.Equal(1, @this.Count);
        
        Assert.Equal(3000, @this.GetScore("-boardId-").score);
        
        @this.AddScore(new List<string>{"-boardId-"}, new List<string>{"-boardName-"}, blobFilePath, 1000, null, null, null);
        
        Assert.Equal(1, @this.Count);
        
        Assert.Equal(1000, @this.GetScore("-boardId-").score);
        
        @this.AddScore(new List<string>{"-boardId2-"}, new List<string>{"-boardName2-"}, blobFilePath, 8000, null, null, null);
        
        Assert.Equal(2, @this.Count);
        
        Assert.Equal(1000, @this.GetScore("-boardId-").score);
        
        Assert.Equal(8000, @this.GetScore("-boardId2-").score);
        
        // A null blob path is accepted. The lower 500 still replaces 8000 on the second board.
        @this.AddScore(new List<string>{"-boardId2-"}, new List<string>{"-boardName2-"}, null, 500, null, null, null);
        
        Assert.Equal(2, @this.Count);
        
        Assert.Equal(1000, @this.GetScore("-boardId-").score);
        
        Assert.Equal(500, @this.GetScore("-boardId2-").score);
        
        // An unknown board id returns null rather than throwing.
        Assert.Null(@this.GetScore("-noboardid-"));
    }

    
    [SharpUnit.UnitTest]
    public void TestAddHighscore() 
    {
        // Uses the overload that takes a Highscore instead of separate fields. Only the score
        // argument of 3000 is set, and the replacement rule is the same as above.
        @this.AddScore(new List<string>{"-boardId-"}, new List<string>{"-boardName-"}, 
                       new Highscore("-userId-", null, null, null, null, null, 3000, null));
        
        Assert.Equal(1, @this.Count);
        
        Assert.Equal(3000, @this.GetScore("-boardId-").score);
        
        // A Highscore equal to the stored score is not added, and this overload then returns null
        // instead of a Score.
        Assert.Null(@this.AddScore(new List<string>{"-boardId-"}, new List<string>{"-boardName-"}, 
                  			       new Highscore("-userId-", null, null, null, null, null, 3000, null)));
        
        Assert.Equal(1, @this.Count);
        
        Assert.Equal(3000, @this.GetScore("-boardId-").score);
        
        @this.AddScore(new List<string>{"-boardId-"}, new List<string>{"-boardName-"}, 
                       new Highscore("-userId-", null, null, null, null, null, 4000, null));
        
        Assert.Equal(1, @this.Count);
        
        Assert.Equal(3000, @this.GetScore("-boardId-").score);
        
        @this.AddScore(new List<string>{"-boardId-"}, new List<string>{"-boardName-"}, 
                       new Highscore("-userId-", null, null, null, null, null, 1000, null));
        
        Assert.Equal(1, @this.Count);
        
        Assert.Equal(1000, @this.GetScore("-boardId-").score);
        
        @this.AddScore(new List<string>{"-boardId2-"}, new List<string>{"-boardName-"}, 
                       new Highscore("-userId-", null, null, null, null, null, 8000, null));
        
        Assert.Equal(2, @this.Count);
        
        Assert.Equal(1000, @this.GetScore("-boardId-").score);
        
        Assert.Equal(8000, @this.GetScore("-boardId2-").score);
        
        @this.AddScore(new List<string>{"-boardId2-"}, new List<string>{"-boardName-"}, 
                       new Highscore("-userId-", null, null, null, null, null, 500, null));
        
        Assert.Equal(2, @this.Count);
        
        Assert.Equal(1000, @this.GetScore("-boardId-").score);
        
        Assert.Equal(500, @this.GetScore("-boardId2-").score);      
    }
    
    [SharpUnit.UnitTest]
    public void TestRemoveScore()
    {
        LocalScores.Score s = @this.AddScore(new List<string>{"-boardId-"}, new List<string>{"-boardName-"},
                       new Highscore("-userId-", null, null, null, null, null, 3000, null));

        Assert.Equal(1, @this.Count);
        
        Assert.Equal(3000, @this.GetScore("-boardId-").score);
        
        @this.AddScore(new List<string>{"-boardId2-"}, new List<string>{"-boardName-"}, 
                       new Highscore("-userId-", null, null, null, null, null, 5000, null));
        
        Assert.Equal(2, @this.Count);
        
        Assert.Equal(5000, @this.GetScore("-boardId2-").score);
        
        // RemoveScore returns true when it takes out the given Score and leaves the other board's
        // entry in place. A second call with the same Score returns false.
        Assert.True(@this.RemoveScore(s));
        
        Assert.Equal(1, @this.Count);
        
        Assert.Equal(5000, @this.GetScore("-boardId2-").score);
        
        Assert.False(@this.RemoveScore(s));
    }
    
    [SharpUnit.UnitTest]
    public void TestComparator()
    {
        // Score.CompareTo orders by score value: 2000 against 3000 gives a negative result and
        // equal scores give zero.
        LocalScores.Score s1 = @this.AddScore(new List<string>{"-boardId-"}, new List<string>{"-boardName-"},
                 new Highscore("-userId-", null, null, null, null, null, 3000, null));

        LocalScores.Score s2 = @this.AddScore(new List<string>{"-boardId2-"}, new List<string>{"-boardName2-"},
                 new Highscore("-userId-", null, null, null, null, null, 2000, null));
              
        Assert.True(s2.CompareTo(s1) < 0);
        Assert.False(s2.CompareTo(s1) > 0);
        Assert.False(s2.CompareTo(s1) == 0);
              
        s1 = @this.AddScore(new List<string>{"-boardId3-"}, new List<string>{"-boardName3-"},
                 new Highscore("-userId-", null, null, null, null, null, 2000, null));
        
        s2 = @this.AddScore(new List<string>{"-boardId4-"}, new List<string>{"-boardName4-"},
                 new Highscore("-userId-", null, null, null, null, null, 2000, null));
        
        Assert.False(s2.CompareTo(s1) < 0);
        Assert.False(s2.CompareTo(s1) > 0);
        Assert.True(s2.CompareTo(s1) == 0);
              
        // CompareTo also accepts a Highscore and compares against its score the same way: 2000
        // against 5000 is negative, and 2000 against 2000 is zero.
        Highscore h = new Highscore("-userId-", null, null, null, null, null, 5000, null);
        
        Assert.True(s2.CompareTo(h) < 0);
        Assert.False(s2.CompareTo(h) > 0);
        Assert.False(s2.CompareTo(h) == 0);
             
        h = new Highscore("-userId-", null, null, null, null, null, 2000, null);

        Assert.False(s2.CompareTo(h) < 0);
        Assert.False(s2.CompareTo(h) > 0);
        Assert.True(s2.CompareTo(h) == 0);
    }
    

    [SharpUnit.UnitTest]
    public void TestSetUploaded()
    {
        LocalScores.Score s = @this.AddScore(new List<string>{"-boardId-"}, new List<string>{"-boardName-"}, blobFilePath, 3000, null, null, null);
        
        Assert.Equal(1, @this.Count);
        
        Assert.Equal(3000, @this.GetScore("-boardId-").score);

        // A newly added score starts with uploaded false.
        Assert.False(@this.GetScore("-boardId-").uploaded);
             
        // Setting the flag on the Score returned by AddScore is visible through GetScore, so both
        // refer to the same stored object.
        s.uploaded = true;
       
        Assert.True(@this.GetScore("-boardId-").uploaded);
    }
}
