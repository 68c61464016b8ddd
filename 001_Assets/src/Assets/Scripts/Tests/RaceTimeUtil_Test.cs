/*
 * Checks RaceTimeUtil: a time turned into a score must format to the same string as the time
 * itself, and a zero time formats to the fallback text and converts to a null score.
 */
using UnityEngine;
using SharpUnit;


public class RaceTimeUtil_Test : TestCase
{
    public RaceTimeUtil_Test()
    {

    }

    public override void SetUp()
    {
        

    }

    public override void TearDown()
    {

    }

    [UnitTest]
    public void TestTimeToScoreConversion()
    {
        for (int i = 0; i < 1000; ++i)
        {
            // Steps from about 61.0123 upward by 0.00001 to about 61.0223, cast to float; for
            // example, i = 500 gives about 61.01735.
            float time = (float)(61.0123456789 + 0.00001 * i);

            var score = RaceTimeUtil.TimeToScore(time);

            var timeStringFromTime = RaceTimeUtil.FormatTime(time, "N/A");

            var timeStringFromScore = RaceTimeUtil.FormatScore(score, "N/A");

            // Logs both strings, the time and the score before the assert fails, so the
            // mismatching input can be seen.
            if (timeStringFromScore != timeStringFromTime)
            {
                Debug.LogError("BAH");
                Debug.Log(timeStringFromTime + " : " + timeStringFromScore);
                Debug.Log(time + " : " + time);
                Debug.Log(score + " : " + score);
                
                
                
            }
            Assert.Equal(timeStringFromTime, timeStringFromScore, "Conversion between Time and Score failed");
        }
    }

    [UnitTest]
    public void TestFormatTimeWithZero()
    {
        for (int i = 0; i < 1000; ++i)
        {
            float time = 0.0f;

            var timeStringFromTime = RaceTimeUtil.FormatTime(time, "N/A");

            // The second argument of FormatTime is what a zero time returns.
            Assert.Equal("N/A", timeStringFromTime);
        }
    }
    
    [UnitTest]
    public void TestTimeToScoreWithNullScore()
    {
        for (int i = 0; i < 1000; ++i)
        {
            float time = 0.0f;

            var score = RaceTimeUtil.TimeToScore(time);

           Assert.Null(score);
        }
    }

}
