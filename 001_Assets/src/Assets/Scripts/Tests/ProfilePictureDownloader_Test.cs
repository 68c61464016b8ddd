using System;
using System.IO;
using SharpUnit;
using UnityEngine;

public class ProfilePictureDownloader_Test : GameTestCase
{
	// A downloaded picture is shown in place of the placeholder sprite; none brings the sprite back.
	[UnitTest]
	public void TestSetPicture()
	{
		FindFriend popup = MonoSingleton<PopupSystem>.instance.CreatePopup<FindFriend>("FindFriend");
		UISprite sprite = popup.transform.Find("imageSprite").GetComponent<UISprite>();
		Texture2D picture = new Texture2D(90, 90);
		// A picture hides the sprite and shows it through the UITexture instead; null shows the
		// sprite again and hides the texture.
		ProfilePictureDownloader.SetPicture(picture, sprite);
		Assert.False(sprite.enabled);
		Assert.Equal(picture, sprite.GetComponent<UITexture>().material.mainTexture);
		ProfilePictureDownloader.SetPicture(null, sprite);
		Assert.True(sprite.enabled);
		Assert.False(sprite.GetComponent<UITexture>().enabled);
	}

	// A picture whose copy on disk is out of date is loaded again (here from that copy, the Graph API not knowing the
	// user); once the copy is up to date, the picture loaded last is the one given.
	[UnitTest]
	public void TestReloadedPictureReplacesTheCachedOne()
	{
		StartServer();
		// Points the Graph API at the test server, which does not know this user, so pictures come
		// from the copy on disk; the variable is cleared before the asserts.
		Environment.SetEnvironmentVariable("FACEBOOK_GRAPH_URL", "http://127.0.0.1:" + server.port + "/graph/");
		Directory.CreateDirectory(Paths.SocialPicturesPath);
		// The copy's name is "fb", then the id "-stranger-", then ".png", so the downloader finds
		// it for this id.
		string path = Path.Combine(Paths.SocialPicturesPath, "fb-stranger-.png");
		File.WriteAllBytes(path, new Texture2D(90, 90).EncodeToPNG());
		var downloader = new ProfilePictureDownloader();
		Texture2D first = null, reloaded = null, cached = null;
		downloader.Download("-stranger-", null, t => first = t);
		FramesUntil(() => { downloader.Poll(); return first != null; });
		// Dated three days back, so the copy counts as out of date and the picture is loaded
		// again.
		File.SetLastWriteTime(path, DateTime.Now.AddDays(-3));
		downloader.Download("-stranger-", null, t => reloaded = t);
		FramesUntil(() => { downloader.Poll(); return reloaded != null; });
		// Dated now, so a single Poll answers the next request with the picture loaded last.
		File.SetLastWriteTime(path, DateTime.Now);
		downloader.Download("-stranger-", null, t => cached = t);
		downloader.Poll();
		Environment.SetEnvironmentVariable("FACEBOOK_GRAPH_URL", null);
		Assert.False(reloaded == first);
		Assert.Equal(reloaded, cached);
	}
}
