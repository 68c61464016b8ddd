using System;
using System.Collections.Generic;
using MiniJSON;
using SharpUnit;
using Drasania.Net;

/// <summary>
/// The producer and consumer methods must maintain an "agreement" for how the return values are packed
/// inside the json objects. These methods can check that the dictionary sent to the web server contains
/// objects of the same type that the consumer expects.
/// 
/// The producer method creates the json object, sends it to the webserver, and stores the network request instance
/// in a "static" variable inside the HTTPRequestHandler class.
/// </summary>
public static class TestUtils
{
    /// <summary>
    /// With no www and no servlet path, the URL check is skipped and only the parameters are
    /// validated.
    /// </summary>
    public static void ValidateTurboNetRequest(IDictionary<string, object> latestParameters, IDictionary<string, object> requiredParameters, bool blobRequired = false)
    {
        ValidateTurboNetRequest(null, null, latestParameters, requiredParameters, blobRequired);
    }

    /// <summary>
    /// Throws an error if a key is missing, OR if the object under the key is of the wrong type.
    /// 
    /// The code that produces the data doesn't write down which type each object is (other than figuring out
    /// which json type it is)
    /// 
    /// You need to know what type of object the producing code expects in order to create a proper TestUtils.
    /// </summary>
    public static void ValidateTurboNetRequest(TestingWWW www, string servletPath, IDictionary<string, object> latestParameters, IDictionary<string, object> requiredParameters, bool blobRequired = false)
    {
        if (servletPath != null)
        {
            // The message strips the base URL and one more character, the separator, to show only
            // the servlet part.
            Assert.True(www.url.Contains(servletPath), "Expected the called servlet to be '" + servletPath + "', but it was '" + www.url.Substring(TNRequestHandler.turbonetUrl.Length + 1) + "'");
        }
        if (blobRequired)
        {
            Assert.True(latestParameters.ContainsKey("blob") && latestParameters["blob"] != null, "Expected a blob, there was none");
            Assert.Equal(typeof(byte[]), latestParameters["blob"].GetType(), "blob must be byte[]");
        }
        else
        {
            // When no blob is required, a "blob" key may still be present as long as its value is
            // null.
            Assert.False(latestParameters.ContainsKey("blob") && latestParameters["blob"] != null, "Did not expect a blob");
        }
        Assert.True(latestParameters.ContainsKey("json") && latestParameters["json"] != null, "Expected key: json");

        // The request body travels as a JSON string under "json". It must wrap the payload in an
        // envelope with game, platform, version and data.
        var json = Json.Deserialize(latestParameters["json"] as string) as Dictionary<string, object>;
        Assert.True(json.ContainsKey("game") && json["game"] != null, "Expected key: game");
        Assert.True(json.ContainsKey("platform") && json["platform"] != null, "Expected key: platform");
        Assert.True(json.ContainsKey("version") && json["version"] != null, "Expected key: version");
        Assert.True(json.ContainsKey("data") && json["data"] != null, "Expected key: data");

        var data = json["data"] as Dictionary<string, object>;
        foreach (var expectedParameter in requiredParameters)
        {
            // A null expected value means the key must be absent or hold null.
            if (expectedParameter.Value != null)
            {
                Assert.True(data.ContainsKey(expectedParameter.Key), "Expected key: " + expectedParameter.Key);
                Assert.NotNull(data[expectedParameter.Key]);
                if (expectedParameter.Value is IList<string>)
                {
                    // Lists from the deserialized json are IList<object>. A List<string> is not
                    // one, so it would slip past the list branch and be compared by type instead.
                    // Expected lists must be built as List<object>.
                    throw new System.ArgumentException("Only IList<object> is supported, not IList<string>");
                }
                else if (expectedParameter.Value is IList<object>)
                {
                    Assert.True(data[expectedParameter.Key] is IList<object>, "Expected a List<object> at '" + expectedParameter.Key + "', but it was a '" + data[expectedParameter.Key].GetType());
                    var expectedList = expectedParameter.Value as IList<object>;
                    // This is a copy, so removing matched elements below leaves data untouched.
                    var actualList = new List<object>(data[expectedParameter.Key] as IList<object>);
                    Assert.Equal(expectedList.Count, actualList.Count, "Expected the list '" + expectedParameter.Key + "' to be length " + expectedList.Count + " but it was " + actualList.Count);

                    // Order does not matter, but counts do, because each match is removed. For
                    // example, expected [1, 1] against actual [1, 2] fails on the second 1.
                    for (int i = 0; i < expectedList.Count; i++)
                    {
                        // A boxed int never equals a boxed long, so expected ints are widened to
                        // match the deserialized Int64.
                        object expected = AsJsonValue(expectedList[i]);
                        Assert.True(actualList.Contains(expected), "Expected element '" + expectedList[i] + "' to exist in list '" + expectedParameter.Key + "', but it didn't (or we expected 2 but found only 1)");
                        actualList.Remove(expected);
                    }
                }
                else if (expectedParameter.Value is IDictionary<string, object>)
                {
                    Assert.True(data[expectedParameter.Key] is IDictionary<string, object>, "Expected a Dictionary<string, object> at '" + expectedParameter.Key + "', but it was a '" + data[expectedParameter.Key].GetType());
                    var expectedDict = expectedParameter.Value as IDictionary<string, object>;
                    var actualDict = data[expectedParameter.Key] as IDictionary<string, object>;

                    // Equal sizes plus every expected key found means there are no extra keys
                    // either.
                    Assert.Equal(expectedDict.Keys.Count, actualDict.Keys.Count, "Expected the dictionary '" + expectedParameter.Key + "' to be size " + expectedDict.Keys.Count + " but it was " + actualDict.Keys.Count);
                    foreach (var key in expectedDict.Keys)
                    {
                        Assert.True(actualDict.ContainsKey(key), "Expected key '" + key + "' to exist in dictionary '" + expectedParameter.Key + "', but it didn't (or we expected 2 but found only 1)");
                        object expected = AsJsonValue(expectedDict[key]);
                        Assert.Equal(expected, actualDict[key], "Expected key '" + key + "' of dictionary '" + expectedParameter.Key + "' to have value '" + expectedDict[key] + "' but it is '" + actualDict[key] + "'");
                        // Keys are unique, so removing a checked key only shrinks the freshly
                        // deserialized dictionary and cannot hide a later key.
                        actualDict.Remove(key);
                    }
                }
                else if (expectedParameter.Value is string)
                {
                    Assert.Equal(typeof(string), data[expectedParameter.Key].GetType(), "Expected '" + expectedParameter.Key + "' to be type 'string', but it was '" + data[expectedParameter.Key].GetType() + "'");
                    Assert.Equal(expectedParameter.Value as string, data[expectedParameter.Key] as string, "Expected value " + expectedParameter.Value + ", got " + data[expectedParameter.Key]);
                }
                else if (expectedParameter.Value is int)
                {
                    // Deserialized json integers are Int64, so an expected int is checked for that
                    // type and then compared by value against a long.
                    Assert.Equal(typeof(Int64), data[expectedParameter.Key].GetType(), "Expected '" + expectedParameter.Key + "' to be type 'Int64', but it was '" + data[expectedParameter.Key].GetType() + "'");
                    int expectedValue = (int)expectedParameter.Value;
                    long actualValue = (Int64)data[expectedParameter.Key];
                    Assert.True(expectedValue == actualValue, "Expected value " + expectedParameter.Value + ", got " + data[expectedParameter.Key]);
                }
                else
                {
                    // Any other type must match exactly, both in runtime type and in value.
                    Assert.Equal(expectedParameter.Value.GetType(), data[expectedParameter.Key].GetType(), "Expected '" + expectedParameter.Key + "' to be type '" + expectedParameter.Value.GetType() + "', but it was '" + data[expectedParameter.Key].GetType() + "'");
                    Assert.Equal(expectedParameter.Value, data[expectedParameter.Key], "Expected value " + expectedParameter.Value + ", got " + data[expectedParameter.Key]);
                }
            }
            else
            {
                Assert.False(data.ContainsKey(expectedParameter.Key) && data[expectedParameter.Key] != null, "Expected key to not exist: " + expectedParameter.Key + ". It does, and has value: " + (data.ContainsKey(expectedParameter.Key) ? data[expectedParameter.Key] : "null"));
            }
        }
    } // ValidateTurboNetRequest

    /// <summary>The value as the deserialized json holds it: an int as Int64.</summary>
    static object AsJsonValue(object value)
    {
        return value is int ? (Int64)(int)value : value;
    }
}
