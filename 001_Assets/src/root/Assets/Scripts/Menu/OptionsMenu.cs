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
		accelerometerButton = base.transform.Find("Buttons/Bottom/Accelerometer").GetComponent<MenuButton>();
		autoThrottleButton = base.transform.Find("Buttons/Bottom/AutoThrottle").GetComponent<MenuButton>();
		soundButton = base.transform.Find("Buttons/Center/Sound").GetComponent<MenuButton>();
		rocketsButton = base.transform.Find("Buttons/Center/Rockets").GetComponent<MenuButton>();
		gamepadButton = base.transform.Find("Buttons/Center/Gamepad").GetComponent<MenuButton>();
		bool isJoystickConnected = Config.instance.isJoystickConnected;
		gamepadButton.collider.enabled = isJoystickConnected;
		gamepadButton.GetComponent<UIButton>().enabled = isJoystickConnected;
		UISprite[] componentsInChildren = gamepadButton.GetComponentsInChildren<UISprite>();
		foreach (UISprite uISprite in componentsInChildren)
		{
			uISprite.alpha = (isJoystickConnected ? 1f : 0.5f);
		}
		EasterEggManager.State("OptionsMenu");
		UpdateGraphics();
	}

	private void OnClickFlipControls()
	{
		Config instance = Config.instance;
		instance.invertControls = !instance.invertControls;
		if (MonoSingleton<GameSystem>.hasInstance)
		{
			HUD hud = MonoSingleton<GameSystem>.instance.hud;
			hud.InvertControls(instance.invertControls);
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
		Config instance = Config.instance;
		Vector3 localPosition = brake.transform.localPosition;
		if ((instance.invertControls && localPosition.x < 0f) || (!instance.invertControls && localPosition.x > 0f))
		{
			Swap(brake.transform, lean1.transform);
			Swap(throttle.transform, lean2.transform);
			Swap(accelerometerButton.transform, autoThrottleButton.transform);
			Vector3 localPosition2 = go.transform.localPosition;
			localPosition2.x = (instance.invertControls ? Mathf.Abs(localPosition2.x) : (0f - Mathf.Abs(localPosition2.x)));
			go.transform.localPosition = localPosition2;
		}
		lean1.SetActive(!instance.useAccelerometer);
		lean2.SetActive(!instance.useAccelerometer);
		go.SetActive(instance.useAutoThrottle);
		throttle.SetActive(!instance.useAutoThrottle);
		brake.SetActive(!instance.useAutoThrottle);
		throttle.GetComponent<UISprite>().spriteName = ((!instance.useAutoThrottle) ? "throttle" : "idle");
		UpdateButton(accelerometerButton, instance.useAccelerometer, "icon_accel_on", "icon_accel_off");
		UpdateButtonLabel(autoThrottleButton, instance.useAutoThrottle, Language.Get("AUTO"), Language.Get("REGULAR"));
		UpdateButton(soundButton, instance.enableSound, "icon_volume_on", "icon_volume_off");
		UpdateButton(rocketsButton, instance.enableRockets, "icon_rockets_on", "icon_rockets_off");
		brake.transform.localRotation = new Quaternion(0f, 0f, 0f, brake.transform.localRotation.w);
		throttle.transform.localRotation = new Quaternion(0f, 0f, 0f, throttle.transform.localRotation.w);
		lean1.transform.localEulerAngles = ((!instance.invertControls) ? new Vector3(0f, 0f, 45f) : new Vector3(0f, 0f, 135f));
		lean2.transform.localEulerAngles = ((!instance.invertControls) ? new Vector3(0f, 0f, -135f) : new Vector3(0f, 0f, -45f));
	}

	private void UpdateButtonLabel(MenuButton menuButton, bool enabled, string on, string off)
	{
		if (!(menuButton == null))
		{
			UILabel component = menuButton.transform.Find("Label").GetComponent<UILabel>();
			component.text = (enabled ? on : off);
		}
	}

	private void UpdateButton(MenuButton menuButton, bool enabled, string on, string off)
	{
		if (!(menuButton == null))
		{
			UISprite component = menuButton.transform.Find("Icon").GetComponent<UISprite>();
			component.spriteName = (enabled ? on : off);
		}
	}

	private void OnClickBuyRockets()
	{
		BuyRocketsPopup buyRocketsPopup = MonoSingleton<PopupSystem>.instance.CreatePopup<BuyRocketsPopup>("BuyRockets");
		bool quitWhenBought = true;
		string parent_menu = (!MonoSingleton<GameSystem>.hasInstance) ? "options_menu" : "options_race";
		buyRocketsPopup.Init(quitWhenBought, parent_menu);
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
		List<string> list = new List<string>
		{
			"Accelerate",
			"Brake",
			"UseRocket",
			"Restart"
		};
		switch (Config.instance.joystickType)
		{
		case Config.JoystickType.MFi:
			list.Add("Pause");
			list.Add("Lean Left");
			list.Add("Lean Right");
			break;
		}
		BindRequest(list, 0);
	}

	private void MyBack()
	{
		PlayerPrefs.Save();
	}

	protected override void DoBack()
	{
		MyBack();
		base.DoBack();
	}

	protected override void OnClickBack()
	{
		MyBack();
		base.OnClickBack();
	}
}
