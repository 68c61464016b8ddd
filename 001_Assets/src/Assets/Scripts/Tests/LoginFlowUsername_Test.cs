using SharpUnit;
using UnityEngine;

public class LoginFlowUsername_Test : GameTestCase
{
	// The name typed on the keyboard stays once the keyboard closes, and is checked.
	[UnitTest]
	public void TestTypedNameIsKept()
	{
		LoginFlowUsername popup = MonoSingleton<PopupSystem>.instance.CreatePopup<LoginFlowUsername>("LoginFlowUsername");
		MonoSingleton<PopupSystem>.instance.Push(popup);
		Frames(3);
		UIInput input = popup.transform.Find("inputField").GetComponent<UIInput>();
		// The keyboard is shown before typing and hidden after submit, so the field is read back
		// only after the keyboard closes; forty frames let the popup check the name first.
		EngineHost.SetKeyboard(true);
		input.value = "ab";
		input.Submit();
		EngineHost.SetKeyboard(false);
		Frames(40);
		Assert.Equal("ab", input.value);
		Assert.Equal(Language.Get("TooShort"), popup.transform.Find("statusLabel").GetComponent<UILabel>().text);
	}

	// A name set as the default stays in the field while no keyboard is shown.
	[UnitTest]
	public void TestDefaultNameIsKept()
	{
		LoginFlowUsername popup = MonoSingleton<PopupSystem>.instance.CreatePopup<LoginFlowUsername>("LoginFlowUsername");
		MonoSingleton<PopupSystem>.instance.Push(popup);
		// The default is set after the push but before any frame runs, so it must still be there
		// after the popup's first frames.
		popup.SetDefaultText("rider");
		Frames(3);
		Assert.Equal("rider", popup.transform.Find("inputField").GetComponent<UIInput>().value);
	}
}
