/*
 * Runs the options screen. Each click handler flips one Config setting and calls UpdateGraphics,
 * which redraws the control-layout preview and button icons from Config alone. Start looks up the
 * bottom and center buttons by child path and disables the gamepad button when no joystick is
 * connected. Gamepad binding prompts for each input name in turn through BindRequest, and both
 * back paths save PlayerPrefs before leaving.
 */
using System.Collections.Generic;
using UnityEngine;

public class OptionsMenu : Menu
{
	private MenuButton accelerometerButton;

	private MenuButton autoThrottleButton;

	private MenuButton soundButton;

	private MenuButton rocketsButton;

	private MenuButton gamepadButton;

	[SerializeField]
	private GameObject go;

	[SerializeField]
	private GameObject throttle;

	[SerializeField]
	private GameObject brake;

	[SerializeField]
	private GameObject lean1;

	[SerializeField]
	private GameObject lean2;

	protected override void Start()
	{
		base.Start();
		// These child paths must exist in the prefab, since a null Find result makes GetComponent
		// throw.
		accelerometerButton = transform.Find("Buttons/Bottom/Accelerometer").GetComponent<MenuButton>();
		autoThrottleButton = transform.Find("Buttons/Bottom/AutoThrottle").GetComponent<MenuButton>();
		soundButton = transform.Find("Buttons/Center/Sound").GetComponent<MenuButton>();
		rocketsButton = transform.Find("Buttons/Center/Rockets").GetComponent<MenuButton>();
		gamepadButton = transform.Find("Buttons/Center/Gamepad").GetComponent<MenuButton>();
		bool isJoystickConnected = Config.instance.isJoystickConnected;
		// Without a joystick the gamepad button cannot be clicked and its sprites drop to half
		// alpha.
		gamepadButton.collider.enabled = isJoystickConnected;
		gamepadButton.GetComponent<UIButton>().enabled = isJoystickConnected;
		foreach (UISprite sprite in gamepadButton.GetComponentsInChildren<UISprite>())
		{
			sprite.alpha = (isJoystickConnected ? 1f : 0.5f);
		}
		EasterEggManager.State("OptionsMenu");
		UpdateGraphics();
	}

	private void OnClickFlipControls()
	{
		Config config = Config.instance;
		config.invertControls = !config.invertControls;
		// During a race the HUD controls are inverted at once as well.
		if (MonoSingleton<GameSystem>.hasInstance)
		{
			HUD hud = MonoSingleton<GameSystem>.instance.hud;
			hud.InvertControls(config.invertControls);
		}
		UpdateGraphics();
		EasterEggManager.State("FlipControls");
	}

	private void OnClickToggleAccelerometerControls()
	{
		Config.instance.useAccelerometer = !Config.instance.useAccelerometer;
		UpdateGraphics();
	}

	private void OnClickToggleAutoThrottle()
	{
		Config.instance.useAutoThrottle = !Config.instance.useAutoThrottle;
		UpdateGraphics();
	}

	private void OnClickToggleSound()
	{
		Config.instance.enableSound = !Config.instance.enableSound;
		if (MonoSingleton<GameSystem>.hasInstance)
		{
			// Game volume is set to 0 or 1 to match the sound setting.
			MonoSingleton<GameSystem>.instance.volume = ((!Config.instance.enableSound) ? ((byte)0) : ((byte)1));
		}
		UpdateGraphics();
		EasterEggManager.State("ToggleSound");
	}

	private void OnClickToggleMusic()
	{
		Config.instance.enableMusic = !Config.instance.enableMusic;
		UpdateGraphics();
	}

	private void OnClickToggleRockets()
	{
		Config.instance.enableRockets = !Config.instance.enableRockets;
		UpdateGraphics();
	}

	private void OnClickRestorePurchases()
	{
		MonoSingleton<Purchases>.instance.RestorePurchases(delegate(bool success)
		{
			if (success)
			{
				Alert.Show("All purchases restored!", Alert.Type.Ok, null);
			}
		});
	}

	private void OnClickLegal()
	{
		Alert.Show("Red Bull's marks are registered trademarks of\nRed Bull GmbH.", Alert.Type.Ok, null);
	}

	private static void Swap(Transform lhs, Transform rhs)
	{
		Vector3 localPosition = lhs.localPosition;
		lhs.localPosition = rhs.localPosition;
		rhs.localPosition = localPosition;
		Quaternion localRotation = lhs.localRotation;
		lhs.localRotation = rhs.localRotation;
		rhs.localRotation = localRotation;
	}

	public void UpdateGraphics()
	{
		Config config = Config.instance;
		Vector3 brakePosition = brake.transform.localPosition;
		// The normal layout keeps the brake at x <= 0 and the inverted layout at x >= 0. Only a
		// mismatch swaps positions and rotations of the paired controls and moves the go sign to
		// the matching side, so repeated calls leave the layout unchanged.
		if ((config.invertControls && brakePosition.x < 0f) || (!config.invertControls && brakePosition.x > 0f))
		{
			Swap(brake.transform, lean1.transform);
			Swap(throttle.transform, lean2.transform);
			Swap(accelerometerButton.transform, autoThrottleButton.transform);
			Vector3 goPosition = go.transform.localPosition;
			goPosition.x = (config.invertControls ? Mathf.Abs(goPosition.x) : (0f - Mathf.Abs(goPosition.x)));
			go.transform.localPosition = goPosition;
		}
		// Lean arrows hide under accelerometer control, and auto throttle shows the go sign in
		// place of throttle and brake.
		lean1.SetActive(!config.useAccelerometer);
		lean2.SetActive(!config.useAccelerometer);
		go.SetActive(config.useAutoThrottle);
		throttle.SetActive(!config.useAutoThrottle);
		brake.SetActive(!config.useAutoThrottle);
		throttle.GetComponent<UISprite>().spriteName = ((!config.useAutoThrottle) ? "throttle" : "idle");
		UpdateButton(accelerometerButton, config.useAccelerometer, "icon_accel_on", "icon_accel_off");
		UpdateButtonLabel(autoThrottleButton, config.useAutoThrottle, Language.Get("AUTO"), Language.Get("REGULAR"));
		UpdateButton(soundButton, config.enableSound, "icon_volume_on", "icon_volume_off");
		UpdateButton(rocketsButton, config.enableRockets, "icon_rockets_on", "icon_rockets_off");
		brake.transform.localRotation = new Quaternion(0f, 0f, 0f, brake.transform.localRotation.w);
		throttle.transform.localRotation = new Quaternion(0f, 0f, 0f, throttle.transform.localRotation.w);
		// Lean arrow angles mirror with the layout: 45 and -135 degrees normally, 135 and -45 when
		// inverted.
		lean1.transform.localEulerAngles = ((!config.invertControls) ? new Vector3(0f, 0f, 45f) : new Vector3(0f, 0f, 135f));
		lean2.transform.localEulerAngles = ((!config.invertControls) ? new Vector3(0f, 0f, -135f) : new Vector3(0f, 0f, -45f));
	}

	private void UpdateButtonLabel(MenuButton menuButton, bool enabled, string on, string off)
	{
		if (menuButton != null)
		{
			// Expects a child named Label, as UpdateButton expects one named Icon; a null button
			// is skipped.
			UILabel label = menuButton.transform.Find("Label").GetComponent<UILabel>();
			label.text = (enabled ? on : off);
		}
	}

	private void UpdateButton(MenuButton menuButton, bool enabled, string on, string off)
	{
		if (menuButton != null)
		{
			UISprite icon = menuButton.transform.Find("Icon").GetComponent<UISprite>();
			icon.spriteName = (enabled ? on : off);
		}
	}

	private void OnClickBuyRockets()
	{
		BuyRocketsPopup buyRocketsPopup = MonoSingleton<PopupSystem>.instance.CreatePopup<BuyRocketsPopup>("BuyRockets");
		bool showRefillDescription = true;
		// Tagged options_race when a game system exists, otherwise options_menu.
		string openedFromMenu = (!MonoSingleton<GameSystem>.hasInstance) ? "options_menu" : "options_race";
		buyRocketsPopup.Init(showRefillDescription, openedFromMenu);
		MonoSingleton<PopupSystem>.instance.Push(buyRocketsPopup);
	}

	private void OnClickNotifications()
	{
		Alert.Show(Language.Get("NOT YET AVAILABLE"), Alert.Type.Ok, null);
	}

	private void OnClickAccountSettings()
	{
		MonoSingleton<MenuSystem>.instance.Push("AccountSettings");
	}

	private void BindRequest(List<string> names, int currentIndex)
	{
		// Prompts for names[currentIndex], then recurses to the next name when a button is
		// assigned or the prompt is dismissed, and stops after the last name.
		string current = names[currentIndex];
		Drasania.SenseInput senseInput = Drasania.Input.AssignButton(current, delegate(string n)
		{
			Debug.Log(current + " assigned to: " + n);
			MonoSingleton<PopupSystem>.instance.Pop();
			if (++currentIndex < names.Count)
			{
				BindRequest(names, currentIndex);
			}
		});
		ActivityPopup.Show("Press " + current + " button", delegate
		{
			// A dismissal counts as a skip only while the input listener's object still exists;
			// that object is destroyed before moving on.
			if (senseInput != null && senseInput.gameObject != null)
			{
				Object.Destroy(senseInput.gameObject);
				Debug.Log(current + " skipped");
				if (++currentIndex < names.Count)
				{
					BindRequest(names, currentIndex);
				}
			}
		});
	}

	public void OnClickGamepadSettings()
	{
		// Four inputs for any joystick; MFi controllers add three more, for seven prompts in all.
		List<string> buttonNames = new List<string>
		{
			"Accelerate",
			"Brake",
			"UseRocket",
			"Restart"
		};
		switch (Config.instance.joystickType)
		{
		case Config.JoystickType.MFi:
			buttonNames.Add("Pause");
			buttonNames.Add("Lean Left");
			buttonNames.Add("Lean Right");
			break;
		}
		BindRequest(buttonNames, 0);
	}

	private void SavePrefs()
	{
		PlayerPrefs.Save();
	}

	protected override void DoBack()
	{
		// Both back routes save PlayerPrefs before popping.
		SavePrefs();
		base.DoBack();
	}

	protected override void OnClickBack()
	{
		SavePrefs();
		base.OnClickBack();
	}
}
