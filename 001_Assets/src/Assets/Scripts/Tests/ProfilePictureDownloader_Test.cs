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
		ProfilePictureDownloader.SetPicture(picture, sprite);
		Assert.False(sprite.enabled);
		Assert.Equal(picture, sprite.GetComponent<UITexture>().material.mainTexture);
		ProfilePictureDownloader.SetPicture(null, sprite);
		Assert.True(sprite.enabled);
		Assert.False(sprite.GetComponent<UITexture>().enabled);
	}
}
