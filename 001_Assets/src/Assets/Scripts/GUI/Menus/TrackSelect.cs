/*
 * Builds the track selection grid for the current division and routes track clicks by game mode.
 * Awake staggers the animation delays of twelve fixed slots. Start instantiates one title prefab
 * per track and hands it to SetTrackButton, which parents the title under slot Item{n}/Button{n},
 * sets the status icons, and records the slot transform and aced flag. ClickTrack later reads the
 * stored transform back to find the track, so a slot must be set before it is clicked. DoNextMenu
 * picks a track on its own and goes through the same ClickTrack path.
 */
using UnityEngine;

public class TrackSelect : Menu
{
	[SerializeField] private int trackButtonTitleDepth;
	[SerializeField] private GameObject trackButtonPrefab;
	[SerializeField] private GameObject bonusButtonPrefab;

	/// <summary>
	/// Track numbers must lie in 0..11 to index both arrays below.
	/// </summary>
	private const int trackButtonCount = 12;
	private Transform[]	trackButtonTransforms = new Transform[trackButtonCount];
	/// <summary>
	/// Filled by SetTrackButton in call order. The locked bonus branch reads the three entries
	/// before its own, so those tracks must be set first.
	/// </summary>
	private bool[] aced = new bool[trackButtonCount];

	private void Awake()
	{
		Transform trackButtons = transform.Find("TrackButtons");

		for(int i=0; i<trackButtonCount; ++i)
		{
			Transform trackButtonTransform = trackButtons.Find("Item" + i);
			MenuAnimation ma = trackButtonTransform.gameObject.GetComponent<MenuAnimation>();
			ma.sameInAndOutDelay = false;
			// Push-in delay grows with both i%4 and i/4: item 0 gives 0.15, and item 5 gives 0.15
			// + 0.08*1 + 0.08*1 = 0.31.
			ma.pushInDelay = 0.15f + 0.08f * (i%4) + 0.08f * (i/4);
			// The other three delays shrink as i%4 rises: item 3 gets 0, item 0 gets 0.06, and
			// item 5 gets 0.02*2 + 0.02*1 = 0.06.
			ma.popInDelay = ma.popOutDelay = ma.pushOutDelay = 0.0f + 0.02f * (3-i%4) + 0.02f * (i/4);
		}
	}

	public override void OnEnter()
	{

	}

	protected override void Start()
	{
		base.Start();

		var divisions = Divisions.instance;
		divisions.CheckDivisionUnlocked(null, false, false, false, false);

		// Set Tracks
		foreach(TrackDescriptor track in divisions.currentDivision.tracks)
		{
			// Bonus tracks use the bonus prefab and fall back to the regular one when none is
			// assigned.
			GameObject buttonResource = track.bonusTrack ? (bonusButtonPrefab ?? trackButtonPrefab) : trackButtonPrefab;	
			if(buttonResource == null)
			{
				Debug.Log("Unable to load track button prefab");
				continue;
			}

			GameObject buttonInstance = Instantiate(buttonResource) as GameObject;
			buttonInstance.name = buttonResource.name;
			Transform buttonInstanceTransform = buttonInstance.transform;

			// Only direct children are visited, so widgets nested deeper keep their own depth.
			for(int i=0; i<buttonInstanceTransform.childCount; ++i)
			{
				UIWidget widget = buttonInstanceTransform.GetChild(i).GetComponent<UIWidget>();
				if (widget != null)
				{
					widget.depth = trackButtonTitleDepth;
				}
			}
		
			// The track number, not the list position, picks the slot.
			SetTrackButton(track.trackNumber, buttonInstance, track);
		}

		// All done, refresh the UIPanel to correct draw-calls
		GetComponent<UIPanel>().Refresh();
	}

	public void SetTrackButton(int index, GameObject title, TrackDescriptor trackDesc)
	{
		Transform button = transform.Find("TrackButtons/Item" + index + "/Button" + index);
		if (button == null)
		{
			Debug.LogError("Button not found: Item" + index);
			return;
		}

		// Stored for ClickTrack. A missing slot returns early above and leaves its entry null.
		trackButtonTransforms[index] = button;

		// Assemble title
		UILabel titleLabel = title.GetComponentInChildren<UILabel>();
		titleLabel.text = trackDesc.name;
		title.SetActive(trackDesc.unlocked);

		Transform titleTransform = title.transform;
		// Parenting under the button and resetting the local transform centres the title on it at
		// the button's scale.
		titleTransform.parent = button;
		titleTransform.localPosition = Vector3.zero;
		titleTransform.localRotation = Quaternion.identity;
		titleTransform.localScale = Vector3.one;

		aced[index] = trackDesc.aced;
		GameObject acedIcon = button.Find("Icons/Aced").gameObject;
		UISprite acedDisabled = button.Find("Icons/Aced Disabled").GetComponent<UISprite>();
		GameObject finishedIcon = button.Find("Icons/Finished").gameObject;
		UISprite finishedDisabled = button.Find("Icons/Finished Disabled").GetComponent<UISprite>();

		// True for every regular track and for unlocked bonus tracks, so only locked bonus tracks
		// reach the else branch.
		if(trackDesc.bonusTrack && trackDesc.unlocked || !trackDesc.bonusTrack) 
		{
			acedIcon.SetActive(trackDesc.unlocked && trackDesc.aced);
			// Exactly one of the lit or disabled sprites shows, so a locked regular track shows
			// both disabled sprites.
			acedDisabled.enabled		= !acedIcon.activeSelf;
			finishedIcon.SetActive(trackDesc.unlocked && trackDesc.completed);
			finishedDisabled.enabled	= !finishedIcon.activeSelf;
	
			if(trackDesc.bonusTrack)
			{
				// An unlocked bonus track hides its Bonus progress group.
				button.Find("Bonus").gameObject.SetActive(false);
			}
		}
		// Locked bonus track, show which of the three preceding tracks are aced
		else 
		{
			acedIcon.SetActive(false);
			acedDisabled.enabled		= false;
			finishedIcon.SetActive(false);
			finishedDisabled.enabled	= false;

			GameObject icon1 = button.Find("Bonus/1").gameObject;
			UISprite icon1disabled = button.Find("Bonus/1 Disabled").GetComponent<UISprite>();
			// For a bonus track at index 7 these read aced[4], aced[5] and aced[6], so the index
			// must be at least 3.
			icon1.SetActive(aced[index-3]);
			icon1disabled.enabled = !icon1.activeSelf;
			
			GameObject icon2 = button.Find("Bonus/2").gameObject;
			UISprite icon2disabled = button.Find("Bonus/2 Disabled").GetComponent<UISprite>();
			icon2.SetActive(aced[index-2]);
			icon2disabled.enabled = !icon2.activeSelf;
			
			GameObject icon3 = button.Find("Bonus/3").gameObject;
			UISprite icon3disabled = button.Find("Bonus/3 Disabled").GetComponent<UISprite>();
			icon3.SetActive(aced[index-1]);
			icon3disabled.enabled = !icon3.activeSelf;
		}
			
		UISprite leaderboardIconDisabled = button.Find("Icons/Leaderboard").GetComponent<UISprite>();
		
		// attack my ghost
		if (GameMode.chosenMode == GameSystem.GameMode.ReplayAttack)
		{
			// Replay attack hides the finished state and shows the leaderboard sprite only for
			// unlocked tracks.
			finishedIcon.SetActive(false);
			finishedDisabled.enabled = false;
			leaderboardIconDisabled.enabled = trackDesc.unlocked;
		}
		else
		{
			leaderboardIconDisabled.enabled = false;
		}

		UISprite lockIcon = button.Find("Lock").GetComponent<UISprite>();
		lockIcon.enabled = !trackDesc.unlocked;

		UIButton uiButton = button.GetComponent<UIButton>();
		// Locked bonus tracks stay clickable so that ClickTrack can push the locked popup for
		// them.
		uiButton.isEnabled = trackDesc.unlocked || trackDesc.bonusTrack;

		// Disable BoxCollider if track is locked
		BoxCollider boxCollider = button.GetComponent<BoxCollider>();
		boxCollider.enabled = trackDesc.unlocked || trackDesc.bonusTrack;

		// Associate track with button
		TrackSelectTrackButton trackSelectButton = button.GetComponent<TrackSelectTrackButton>();
		trackSelectButton.trackDesc = trackDesc;
	}

	private void OnClickTrack(MenuButton.ClickEvent e)
	{
		// The button's first argument holds the slot index as text.
		ClickTrack(int.Parse(e.arguments[0]));
	}

	private void ClickTrack(int index)
	{
		Transform button = trackButtonTransforms[index];
		TrackSelectTrackButton trackSelectButton = button.gameObject.GetComponent<TrackSelectTrackButton>();
		TrackDescriptor track = trackSelectButton.trackDesc;

		// Check if we're trying to load a locked bonus track
		if (track.bonusTrack && !track.unlocked)
		{
			MonoSingleton<PopupSystem>.instance.Push("BonusTrackLockedPopup");
			return;
		}

		if (GameMode.chosenMode == GameSystem.GameMode.ReplayAttack)
		{
			int division = Divisions.instance.currentDivision.divisionNumber;
			int trackNumber = track.trackNumber;
			// Division 2, track 5 yields the event name TZ_Level_2_5.
			string tdEventName = "TZ_Level_" + division + "_" + trackNumber;
			TalkingData.logEvent(tdEventName);

			string trackName = track.ToTrackNumberName();
			TrackLeaderboard menu = MonoSingleton<MenuSystem>.instance.CreateMenu<TrackLeaderboard>();
			menu.Init(track, false, true);
			MonoSingleton<MenuSystem>.instance.Push(menu);
		}
		else if (GameMode.chosenMode == GameSystem.GameMode.Career)
		{
			// Career starts the race directly. Any mode other than these two ignores the click.
			GameSystem.StartLevel(GameSystem.GameMode.Career, track);
		}
	}

	private void OnClickPits()
	{
		MonoSingleton<MenuSystem>.instance.Push("Pits");
	}

	private void OnClickBuyRockets()
	{
		PopupSystem popups = MonoSingleton<PopupSystem>.instance;
		BuyRocketsPopup buyRocketsPopup = popups.CreatePopup<BuyRocketsPopup>("BuyRockets");
		// Opens the rocket shop with its refill text and tags the source as track_select.
		buyRocketsPopup.Init(/*showRefillDescription*/true, "track_select");
		popups.Push(buyRocketsPopup);
	}

	protected override void Update()
	{
		base.Update();
	}

	protected override void DoContextMenu()
	{
		MonoSingleton<MenuSystem>.instance.Push("Options");
	}

	protected override void DoNextMenu()
	{
		// The scan stops at the first unlocked, unfinished track. On the way it remembers the
		// first completed track that is not aced.
		int firstUnfinishedIndex = -1;

		var tracks = Divisions.instance.currentDivision.tracks;
		int count = tracks.Count;
		int firstUnacedRandomIndex = -1;
		for (int i = 0; i < count; i ++)
		{
			var track = tracks[i];
			if (!track.completed && track.unlocked)
			{
				firstUnfinishedIndex = i;
				break;
			}
			if (track.completed && !track.aced && firstUnacedRandomIndex == -1)
			{
				firstUnacedRandomIndex = i;
			}
		}

		// Example: aced, completed-unaced, then unlocked-unfinished gives index 2. With no
		// unfinished track it gives 1, and with all tracks aced it gives a random index from 0 to
		// count-1. List positions are passed as slot indices.
		if (firstUnfinishedIndex >= 0)
		{
			ClickTrack(firstUnfinishedIndex);
		}
		else
		{
			if (firstUnacedRandomIndex >= 0)
			{
				ClickTrack(firstUnacedRandomIndex);
			}
			else
			{
				ClickTrack(Random.Range(0, tracks.Count));
			}
		}
	}
}
