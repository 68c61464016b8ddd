using System.Collections.Generic;
using SharpUnit;
using UnityEngine;

public class CustomizeCharacterPlateNumber_Test : GameTestCase
{
	// The number plate takes up to three digits, nothing else.
	[UnitTest]
	public void TestPlateTakesDigitsOnly()
	{
		GameObject platePicker = new GameObject("platePicker");
		CustomizeCharacterPlateNumber plate = platePicker.AddComponent<CustomizeCharacterPlateNumber>();
		plate.input = platePicker.AddComponent<UIInput>();
		// One frame runs so the component is started before the input is typed into.
		Frames(1);
		plate.input.value = "AB";
		Assert.Equal("", plate.input.value);
		// Letters are dropped and the rest is cut at three digits: "1a2345" becomes "123".
		plate.input.value = "1a2345";
		Assert.Equal("123", plate.input.value);
	}

	// A plate typed while the plate numbers are unbought is not kept by a colour tap's save; once bought it is.
	[UnitTest]
	public void TestPlateKeptOnlyWhenBought()
	{
		PublicProfile.DestroyMe();
		MonoSingleton<MenuSystem>.instance.Push("CustomizeCharacter");
		Frames(3);
		GameObject menu = GameObject.Find("MenuSystem/CustomizeCharacter");
		UIInput input = menu.transform.Find("pickerPlatePanel/platePicker/input").GetComponent<UIInput>();
		input.value = "777";
		input.Submit();
		menu.SendMessage("OnClickEquipColorBike", new MenuButton.ClickEvent(new List<string> { "FF0000", "00FF00" }));
		// The profile is dropped so that GetMe reads what was saved, not the copy in memory.
		PublicProfile.DestroyMe();
		Assert.Null(PublicProfile.GetMe().bikeSkin.numberPlateText);
		MonoSingleton<Purchases>.instance.PurchaseCustomizeItem("bikenumbers");
		// Submitting again after the purchase is what saves the plate.
		input.Submit();
		PublicProfile.DestroyMe();
		Assert.Equal("777", PublicProfile.GetMe().bikeSkin.numberPlateText);
	}
}
