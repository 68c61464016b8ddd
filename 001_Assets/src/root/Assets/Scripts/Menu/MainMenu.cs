/*
 * Drives the main menu screen: Awake and Start set up buttons and the event-styled jam button,
 * OnEnter refreshes the rate-us button and the new-jam-round badge each time the menu is shown,
 * and click handlers route to other menus, popups or the jam flow. The jam flow starts in
 * JamTryConnection, which logs in if needed and refreshes the cached jam round if it is missing or
 * closed, then calls OpenJamMain, which may show an event intro first. Asynchronous work is held
 * in fields (cachedJamRoundListener, login, jamButtonEvent) that Update polls, with the listener
 * and event polled only while the menu system is not transitioning. Update also spawns a random
 * easter egg every 180 seconds, and OnExit destroys every egg it spawned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Drasania.Net;
using UnityEngine;

public class MainMenu : Menu
{
	/// <summary>
	/// Profile key recording that the pre-jam tutorial was seen; also passed as the popup id to
	/// MultiMessagePopup.Show.
	/// </summary>
	public const string preJamTutorial = "PreJamTutorial";

	/// <summary>
	/// Profile key for the tutorial shown, at most once, when the jam login flow reports its third
	/// callback.
	/// </summary>
	public const string cancelJamTutorial = "CancelJamTutorial";

	/// <summary>
	/// OnClickHelp sets this to 1 so the next back press only resets it to 0 instead of quitting.
	/// </summary>
	public int mState;

	public MenuButton accountSettings;

	public MenuButton googlePlay;

	public MenuButton gameCenter;

	public GameObject BuyGiftButton;
	
	public GameObject jamNotificationBadge;

	public MenuButton rateUsButton;
	
	[SerializeField]
	private UIButton jamButton;

	[SerializeField]
	private GameObject jamMultiplayerLabel;

	[SerializeField]
	private GameObject jamLabel;

	private Pollable jamButtonEvent;

	/// <summary>
	/// Easter eggs spawned while the menu is shown; OnExit destroys them all and clears the list.
	/// </summary>
	private List<GameObject> activeEggs = new List<GameObject>();

	private GUIStyle style;

	private GUIStyle styleShadow;

	/// <summary>
	/// Pending jam-round refresh, set while a request is outstanding; Update polls it so its
	/// callback can run, and the callback sets it back to null.
	/// </summary>
	private FileCacheListener cachedJamRoundListener;

	/// <summary>
	/// Login flow started by JamTryConnection; Update polls it every frame once it is set.
	/// </summary>
	private TurboNetLoginFlow login;

	private float timeLastEasterEgg;

	[SerializeField]
	private GameObject[] easterEggs;

	[SerializeField]
	private GameObject hiResButton;

	[SerializeField]
	private GameObject cheatMoveToJamDiv11Button;

	private bool isUsingEventButton;

	/// <summary>
	/// While true, which is the default, the jam button skips the pre-jam tutorial and login goes
	/// straight to Google Play sign-in.
	/// </summary>
	public static bool removeUI = true;

	/// <summary>
	/// Ticks of the last HideOrShowAchievementsButton call; Update calls it again after
	/// hideShowInterval, one second or 10,000,000 ticks.
	/// </summary>
	private long latestHideShowTicks = DateTime.Now.Ticks;

	private readonly long hideShowInterval = new TimeSpan(0, 0, 1).Ticks;

	private void Awake()
	{
		int gift = 0;
		// On first run the gift pref is created as 0; any positive value hides the buy-gift
		// button.
		if (!PlayerPrefs.HasKey("gift"))
		{
			PlayerPrefs.SetInt("gift", 0);
			gift = 0;
		}
		else
		{
			gift = PlayerPrefs.GetInt("gift");
		}
		if (gift > 0)
		{
			BuyGiftButton.SetActive(false);
		}
		timeLastEasterEgg = Time.time;
		bool flag = false;
		LocalNotification.ClearBadge();
		// flag is false, so the hi-res download button stays visible only when high texture
		// quality is wanted and the high-res pack is not loaded yet.
		if (Platform.device.wantedQuality != Platform.TextureQuality.Hi || GameResources.isHighresPackLoaded || flag && !DebugSettings.instance.debugAssetBundleLoading)
		{
			hiResButton.SetActive(false);
		}
		cheatMoveToJamDiv11Button.SetActive(false);
	}

	public void OnClickDownloadHiRes()
	{
		StartCoroutine(DownloadHiRes());
	}

	private IEnumerator DownloadHiRes()
	{
		// Deletes the skipped-download marker and waits a frame between attempts until File.Exists
		// no longer finds it.
		while (File.Exists(InstallAssets.skippedDownloadPath))
		{
			File.Delete(InstallAssets.skippedDownloadPath);
			yield return new WaitForEndOfFrame();
		}
		// Both profiles are torn down before the install-assets scene loads; the callback passed
		// to the loader then frees event textures and unused assets and runs the garbage
		// collector.
		PublicProfile.DestroyMe();
		UnityEngine.Object.DestroyImmediate(MonoSingleton<PrivateProfile>.instance);
		SceneLoader.Load(Scenes.installAssets, delegate
		{
			EventManager eventManager = MonoSingleton<TurboNet>.instance.eventManager;
			eventManager.DiscardAllTextures();
			Resources.UnloadUnusedAssets();
			GC.Collect();
		});
	}

	protected override void Start()
	{
		base.Start();
		// Debug text styles: white text, plus a black copy for a shadow.
		style = new GUIStyle();
		style.font = GameResources.LoadFont("Fonts/DebugFont");
		style.normal.textColor = Color.white;
		styleShadow = new GUIStyle(style);
		styleShadow.normal.textColor = Color.black;
		FreeRocketManager.TryGetDailyFreeRocket();
		// SetupEvent creates jamButtonEvent, which Update polls without a null check, so it has to
		// run here before the first Update.
		SetupEvent();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		PrivateProfile profile = MonoSingleton<PrivateProfile>.instance;
		Config config = Config.instance;
		// The rate-us button shows only when jam attempts reach the A/B threshold, the current
		// version is newer than the last rated one, and the button was shown fewer times than the
		// A/B limit. For example, a limit of 3 with 3 showings keeps it hidden. Each entry that
		// shows it adds one to the count.
		bool hasReachAchievementVersionRatedDisplay = MonoSingleton<AchievementSystem>.instance.GetVariable<int>("jam_attempts", 0) >= GameABTests.rateUsJamAttemptsRequirement;
		bool hasSeenCurrentVersionRatedDisplay = PrivateProfile.currentVersion <= profile.versionRated;
		bool isButtonToPresentAtMain = !hasSeenCurrentVersionRatedDisplay && hasReachAchievementVersionRatedDisplay && !(profile.rateUsShownNumberOfTimes >= GameABTests.rateUsShownNumberOfTimes);
		rateUsButton.gameObject.SetActive(isButtonToPresentAtMain);
		if (isButtonToPresentAtMain)
		{
			profile.IncreaseTimesRateButtonHasBeenShown();
		}
		UILabel label = rateUsButton.GetComponentInChildren<UILabel>();
		// Once any version has been rated, the label asks the player to rate this specific
		// version.
		if (profile.versionRated != 0 && label)
		{
			label.text = "Rate version " + Game.version;
		}
		timeLastEasterEgg = Time.time;
		UpdateJamRoundBadge();
		SetupEventJamButton();
	}

	private void SetupEvent()
	{
		EventManager eventManager = MonoSingleton<TurboNet>.instance.eventManager;
		// Hands the cached current event, the jam button and two sprite names to
		// EventMenuHelper.ButtonRestore. Its first callback reapplies the event look via
		// SetupEventJamButton, and its second shows the plain labels again and stops the button
		// animation.
		jamButtonEvent = new EventMenuHelper.ButtonRestore(eventManager.cachedCurrentEvent, jamButton, "main_menu_jam_button_up_v2", "main_menu_jam_button_down_v2", delegate
		{
			SetupEventJamButton();
		}, delegate
		{
			jamMultiplayerLabel.SetActive(true);
			jamLabel.SetActive(true);
			Animation buttonAnimation = jamButton.GetComponent<Animation>();
			if (buttonAnimation)
			{
				buttonAnimation.Stop();
			}
		});
		jamButtonEvent.Poll();
	}

	private void SetupEventJamButton()
	{
		EventManager eventManager = MonoSingleton<TurboNet>.instance.eventManager;
		Drasania.Net.Event @event = eventManager.cachedCurrentEvent.Get();
		// The event look applies only when all event data is loaded and the button already uses
		// the event's atlas. It hides the default labels and plays the button animation.
		if (eventManager.IsAllEventDataLoaded(@event) && jamButton.sprite.atlas == eventManager.GetAtlas(@event))
		{
			jamMultiplayerLabel.SetActive(false);
			jamLabel.SetActive(false);
			Animation buttonAnimation = jamButton.GetComponent<Animation>();
			if (buttonAnimation)
			{
				buttonAnimation.Play();
			}
		}
	}

	private void UpdateJamRoundBadge()
	{
		// No badge is shown until the player has entered a jam round at least once.
		if (!GamePrefs.lastEnteredJamRound.HasValue || jamNotificationBadge == null)
		{
			return;
		}
		TurboNet turboNet = MonoSingleton<TurboNet>.instance;
		// The badge is hidden first and shown only when the newest round number is above the last
		// entered one; for example, last entered 5 and current round 6 shows it.
		jamNotificationBadge.SetActive(false);
		if (turboNet.IsAuthenticationIntact())
		{
			CachedJamRound cachedJamRound = turboNet.jamManager.cachedJamRound;
			JamRound jamRound = cachedJamRound.Get();
			// A missing or closed cached round forces a refresh. The same comparison then runs in
			// the listener on success; retries are ignored and other failures are only logged.
			if (jamRound == null || jamRound.isClosed)
			{
				cachedJamRoundListener = new FileCacheListener(delegate(FileCacheFileStatus fileStatus, FileCacheStatus status, string errorMessage)
				{
					// Clearing the field stops Update from polling a listener that has already
					// reported.
					cachedJamRoundListener = null;
					switch (status)
					{
					case FileCacheStatus.Success:
						jamRound = cachedJamRound.Get();
						if (jamRound != null && GamePrefs.lastEnteredJamRound.HasValue && jamRound.roundNumber > GamePrefs.lastEnteredJamRound)
						{
							jamNotificationBadge.SetActive(true);
						}
						break;
					case FileCacheStatus.Retrying:
						break;
					default:
						Debug.Log("Could not fetch Jam Round due to: " + errorMessage);
						break;
					}
				});
				cachedJamRound.MarkOutOfDate();
				cachedJamRound.RefreshNow(cachedJamRoundListener);
			}
			else if (GamePrefs.lastEnteredJamRound.HasValue && jamRound.roundNumber > GamePrefs.lastEnteredJamRound)
			{
				jamNotificationBadge.SetActive(true);
			}
		}
	}

	private void HideOrShowAchievementsButton(string playerId = null)
	{
		bool isPlayerAuthenticated = GameService.Binding.isPlayerAuthenticated;
	}

	public override void OnExit()
	{
		base.OnExit();
		for (int i = 0; i < activeEggs.Count; i++)
		{
			UnityEngine.Object.Destroy(activeEggs[i]);
		}
		activeEggs.Clear();
	}

	private void OnClickPlay()
	{
		int completed = 0;
		int aced = 0;
		Divisions.instance.CountCompletedTracks(out completed, out aced);
		// Until at least one track is completed, unless debug unlocks all tracks, Play forces
		// career mode and goes straight to division select, skipping the game-mode menu.
		if (completed < 1 && !DebugSettings.instance.unlockAllTracks)
		{
			PlayerPrefs.SetInt("JamMode", 0);
			GameMode.chosenMode = GameSystem.GameMode.Career;
			MonoSingleton<MenuSystem>.instance.Push("DivisionSelect");
		}
		else
		{
			MonoSingleton<MenuSystem>.instance.Push("GameMode");
		}
	}

	public void OnClickJam()
	{
		Debug.Log(" _____________________ OnClickJam ");
		// JamMode pref 1 marks jam mode; OnClickPlay resets it to 0 on the career path.
		PlayerPrefs.SetInt("JamMode", 1);
		if (MainMenu.removeUI)
		{
			JamTryConnection();
		}
		else if (!MonoSingleton<PrivateProfile>.instance.HasSeen(preJamTutorial))
		{
			MultiMessagePopup.Show(preJamTutorial, delegate(MultiMessagePopup popup, string action)
			{
				MonoSingleton<PopupSystem>.instance.Pop();
				MonoSingleton<PrivateProfile>.instance.DidSee(preJamTutorial);
				// The method is invoked by name after a short delay once the popup is popped, so
				// renaming JamTryConnection would break this call without a compile error.
				Invoke("JamTryConnection", 0.01f);
			});
		}
		else
		{
			JamTryConnection();
		}
	}

	public void OnClickChallenges()
	{
		RecvAndroidMessage.BuyGift();
	}

	private void JamTryConnection()
	{
		if (!MonoSingleton<TurboNet>.instance.IsAuthenticationIntact())
		{
			// The first callback calls JamTryConnection again, repeating the authentication check.
			// The third shows the cancel tutorial at most once per profile.
			login = new TurboNetLoginFlow(gameObject, "jam", delegate
			{
				JamTryConnection();
			}, delegate
			{
			}, delegate
			{
				if (!MonoSingleton<PrivateProfile>.instance.HasSeen(cancelJamTutorial))
				{
					MonoSingleton<PrivateProfile>.instance.DidSee(cancelJamTutorial);
					MultiMessagePopup.Show(cancelJamTutorial, null);
				}
			});
			if (MainMenu.removeUI)
			{
				login.LoginGooglePlay();
			}
			else
			{
				login.Start();
			}
		}
		else
		{
			CachedJamRound cachedJamRound = MonoSingleton<TurboNet>.instance.jamManager.cachedJamRound;
			JamRound jamRound = cachedJamRound.Get();
			// A missing or closed round is refreshed behind an activity popup; dismissing that
			// popup clears the listener, so Update stops polling it.
			if (jamRound == null || jamRound.isClosed)
			{
				ActivityPopup.Show(string.Empty, delegate
				{
					cachedJamRoundListener = null;
				});
				cachedJamRoundListener = new FileCacheListener(delegate(FileCacheFileStatus fileStatus, FileCacheStatus status, string errorMessage)
				{
					cachedJamRoundListener = null;
					// Every listener callback, Retrying included, pops the top popup before the
					// status is handled.
					MonoSingleton<PopupSystem>.instance.Pop();
					switch (status)
					{
					case FileCacheStatus.Success:
						OpenJamMain();
						break;
					case FileCacheStatus.Retrying:
						break;
					case FileCacheStatus.ConnectionFailed:
						// Error details are cleared, so the alerts show only the localized title.
						errorMessage = string.Empty;
						Alert.ShowError(Language.Get("JAM_SERVER_FAILED"), errorMessage, Alert.Type.Ok, null);
						break;
					default:
						errorMessage = string.Empty;
						Alert.ShowError(Language.Get("OPEN_JAME_FAILED"), errorMessage, Alert.Type.Ok, null);
						break;
					}
				});
				cachedJamRound.MarkOutOfDate();
				cachedJamRound.RefreshNow(cachedJamRoundListener);
			}
			else
			{
				OpenJamMain();
			}
		}
	}

	private void OpenJamMain()
	{
		// Jam mode is chosen before either menu is created.
		GameMode.chosenMode = GameSystem.GameMode.Jam;
		Action openJamMenu = delegate
		{
			MenuSystem menuSystem = MonoSingleton<MenuSystem>.instance;
			JamMain jamMain = menuSystem.CreateMenu<JamMain>();
			jamMain.InitWithCurrentRound();
			// The push callback removes any JamEventIntro from the menu system.
			menuSystem.Push(delegate
			{
				menuSystem.Remove<JamEventIntro>();
			}, jamMain);
		};
		EventManager eventManager = MonoSingleton<TurboNet>.instance.eventManager;
		Drasania.Net.Event @event = eventManager.cachedCurrentEvent.Get();
		// The intro goes first only for an existing event that needs it and has all its data
		// loaded; its continue action then opens the jam menu.
		if (@event != null && @event.exists && JamEventIntro.IsMenuNeeded(@event) && eventManager.IsAllEventDataLoaded(@event))
		{
			JamEventIntro jamEventIntro = MonoSingleton<MenuSystem>.instance.CreateMenu<JamEventIntro>();
			jamEventIntro.onContinue = openJamMenu;
			MonoSingleton<MenuSystem>.instance.Push(jamEventIntro);
		}
		else
		{
			openJamMenu();
		}
	}

	private void OnClickPits()
	{
		MonoSingleton<MenuSystem>.instance.Push("Pits");
	}

	private void OnClickBuyRockets()
	{
		BuyRocketsPopup buyRocketsPopup = MonoSingleton<PopupSystem>.instance.CreatePopup<BuyRocketsPopup>("BuyRockets");
		// Opened without the refill description and tagged as coming from the main menu.
		buyRocketsPopup.Init(false, "main_menu");
		MonoSingleton<PopupSystem>.instance.Push(buyRocketsPopup);
	}

	private void OnClickRateUs()
	{
		string url = "market://details?id=" + Game.storeId;
		string caption = "Rate Mad Skills Motocross 2";
		string message = "\nWould you like to rate ";
		// The prompt asks about the game on a first rating, otherwise about the current version.
		message = ((MonoSingleton<PrivateProfile>.instance.versionRated == 0) ? (message + "this game") : (message + "version " + Game.version));
		message += "?\nIt'd be very much appreciated and it'll only take a few seconds of your time.";
		Alert.Show(caption, message, Alert.Type.YesNo, delegate(MessagePopup popup, string action)
		{
			if (action == "是")
			{
				Application.OpenURL(url);
			}
			// Whatever the answer, the button is hidden and the profile marks this version as
			// rated.
			rateUsButton.gameObject.SetActive(false);
			MonoSingleton<PrivateProfile>.instance.CheckThisVersionAsRated();
		});
	}

	private void OnClickAwards()
	{
		Alert.Show(Language.Get("NOT YET AVAILABLE"), Alert.Type.Ok, null);
	}

	private void OnClickOtherGames()
	{
		Application.OpenURL("http://www.motogame.example/credits");
	}

	private void OnClickOptions()
	{
		MonoSingleton<MenuSystem>.instance.Push("Options");
	}

	private void OnClickHelp()
	{
		Alert.Show(Language.Get("Help"), Alert.Type.Ok, null);
		mState = 1;
	}

	private void OnClickAccountSettings()
	{
		MonoSingleton<MenuSystem>.instance.Push("AccountSettings");
	}

	private void OnClickGooglePlay()
	{
		OnClickOtherGames();
	}

	private void OnClickGameCenter()
	{
	}

	protected override void DoBack()
	{
		bool isQuitMenu;
		// Back quits the app on every platform except iPhone, where it does nothing. base.DoBack
		// is never called, so the main menu is not popped.
		switch (Application.platform)
		{
		default:
			isQuitMenu = true;
			break;
		case RuntimePlatform.IPhonePlayer:
			isQuitMenu = false;
			break;
		}
		// After OnClickHelp opens its alert, this back press only resets mState.
		if (mState == 1)
		{
			mState = 0;
			isQuitMenu = false;
		}
		if (isQuitMenu)
		{
			RecvAndroidMessage.ExitReq();
		}
	}

	protected override void DoContextMenu()
	{
		OnClickOptions();
	}

	protected override void DoNextMenu()
	{
		OnClickPlay();
	}

	public void OnClickCheatMoveDivision()
	{
	}

	protected override void Update()
	{
		base.Update();
		// The refresh listener and event button are polled only outside menu transitions, while
		// the login flow is polled every frame.
		if (!MonoSingleton<MenuSystem>.instance.IsTransitioning())
		{
			if (cachedJamRoundListener != null)
			{
				cachedJamRoundListener.Poll();
			}
			jamButtonEvent.Poll();
		}
		if (login != null)
		{
			login.Poll();
		}
		// Awake and OnEnter also reset this timer, so the first egg comes 180 seconds after the
		// menu appears.
		if (Time.time - timeLastEasterEgg > 180f)
		{
			timeLastEasterEgg = Time.time;
			SpawnEasterEgg();
		}
		long ticks = DateTime.Now.Ticks;
		if (ticks > latestHideShowTicks + hideShowInterval)
		{
			latestHideShowTicks = ticks;
			HideOrShowAchievementsButton();
		}
	}

	private void SpawnEasterEgg()
	{
		if (easterEggs != null && easterEggs.Length > 0)
		{
			// Range with int bounds excludes the upper end, so any prefab index can be picked and
			// none past the end.
			int index = UnityEngine.Random.Range(0, easterEggs.Length);
			GameObject egg = UnityEngine.Object.Instantiate(easterEggs[index]) as GameObject;
			// Tracked for OnExit and parented under the menu's transform.
			activeEggs.Add(egg);
			GameObjectTools.AddChild(transform, egg.transform);
			EasterEggManager.State("SpawnEasterEgg");
		}
	}

	private void OnGUI()
	{
	}
}
