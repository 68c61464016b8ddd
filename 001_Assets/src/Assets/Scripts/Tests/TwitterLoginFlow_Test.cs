/*
 * Runs the Twitter login chain against TestingWWW, answering each request as Twitter and the game
 * server would, then checks the user it yields.
 */
using Drasania.Net;
using SharpUnit;
using UnityEngine;

// The login chain's Twitter step: the SDK's sign-in, the Twitter id, "login/twitter" and the friends.
public class TwitterLoginFlow_Test : TestCase
{
	public override void SetUp()
	{
		EngineHost.Reset();
		HTTPRequestHandler.SetWWWType(typeof(TestingWWW));
	}

	public override void TearDown()
	{
		HTTPRequestHandler.SetWWWType(typeof(RealWWW));
		EngineHost.Reset();
	}

	/// <summary>
	/// Runs up to 10 frames until the latest request is an unfinished one whose URL contains
	/// urlPart, then completes it with json. If no such request appears, the assert fails and shows
	/// the last URL.
	/// </summary>
	static void Answer(string urlPart, string json)
	{
		var www = HTTPRequestHandler.latestWww as TestingWWW;
		for (int i = 0; i < 10 && (www == null || www.isDone || !www.url.Contains(urlPart)); i++)
		{
			EngineHost.RunFrame();
			www = HTTPRequestHandler.latestWww as TestingWWW;
		}
		Assert.True(www.url.Contains(urlPart), www.url);
		www.text = json;
		www.isDone = true;
	}

	[UnitTest]
	public void TestTwitterLogin()
	{
		User user = null;
		TwitterLoginFlow.Login(new GameObject("Login"), new SharedActivityPopup(), (u, friends) => user = u);
		Answer("verify_credentials.json", @"{""id_str"": ""200001"", ""screen_name"": ""rider""}");
		Answer("login/twitter", @"{""result"": ""SUCCESS"", ""userId"": ""7"", ""password"": ""pw"", ""name"": ""Rider"", ""twitterId"": ""200001"", ""twitterHandle"": ""rider""}");
		Answer("friends/list.json", @"{""users"": [], ""next_cursor_str"": ""0""}");
		// A few more frames let the chain read the friends reply and call back with the user.
		for (int i = 0; i < 3; i++)
		{
			EngineHost.RunFrame();
		}
		Assert.Equal("7", user.userId);
		// The login/twitter reply carries no token, so this one comes from the sign-in step.
		Assert.Equal("tw-200001", user.GetCredentials<TwitterCredentials>().accessToken);
	}
}
