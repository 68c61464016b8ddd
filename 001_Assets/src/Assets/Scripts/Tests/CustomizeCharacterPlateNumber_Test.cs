using SharpUnit;
using UnityEngine;

public class CustomizeCharacterPlateNumber_Test : GameTestCase
{
	// CC-6: the number plate takes up to three digits, nothing else.
	[UnitTest]
	public void TestPlateTakesDigitsOnly()
	{
		GameObject o = new GameObject("platePicker");
		CustomizeCharacterPlateNumber plate = o.AddComponent<CustomizeCharacterPlateNumber>();
		plate.input = o.AddComponent<UIInput>();
		Frames(1);
		plate.input.value = "AB";
		Assert.Equal("", plate.input.value);
		plate.input.value = "1a2345";
		Assert.Equal("123", plate.input.value);
	}
}
