/*
 * Challenge overview menu. Start shows the mode label and requests a refresh. The listener polled
 * in Update switches between the loading, failure and board views. PopulateChallengeBoard rebuilds
 * an ordered list of invites, then active, then waiting challenges, but only when the controller's
 * modification date has changed. It hands that list to the infinite scroll, whose callback sets up
 * each row with its list index. Row buttons carry that index as a string, and the click handlers
 * use it to index back into the list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Drasania.Net;

public class PvPChallengesMenu : Menu
{
	/// <summary>
	/// List indices are the strings stored on the row buttons, so they stay valid only until the
	/// next rebuild.
	/// </summary>
	private List<Challenge> challenges = new List<Challenge>();
	/// <summary>
	/// One downloader is shared by all rows and polled in Update.
	/// </summary>
	private ProfilePictureDownloader profilePictureDownloader = new ProfilePictureDownloader();
	
	[SerializeField]
	private InfiniteScroll scrollView;
	[SerializeField]
	private List<MenuButton> buttons;
	[SerializeField]
	private UILabel changeChallengeMode;
	[SerializeField]
	private RefreshButton refreshButton;
	[SerializeField]
	private GameObject connectionFailedBox;
	[SerializeField]
	private GameObject loadingChallengesView;
	[SerializeField]
	private GameObject emptyChallengesView;
	private RequestMakerListener refreshListener;
	/// <summary>
	/// Starts at 0, so the first board build counts as changed unless the controller reports 0.
	/// </summary>
	private long challengeListModificationDate;
	/// <summary>
	/// -1 means the app is not currently paused.
	/// </summary>
	private float sleepTime = -1;
	
	/// <summary>
	/// Cycles LimitedNumberOfRestarts to LimitedRestartTime to LimitPlayTime and back to the start.
	/// Any other value is left as it is and only the label is refreshed.
	/// </summary>
	private void OnClickCycleMode()
	{
		switch (Config.instance.challengeType)
		{
		case Config.ChallengeType.LimitedNumberOfRestarts: Config.instance.challengeType = Config.ChallengeType.LimitedRestartTime; break;
		case Config.ChallengeType.LimitedRestartTime: Config.instance.challengeType = Config.ChallengeType.LimitPlayTime; break;
		case Config.ChallengeType.LimitPlayTime: Config.instance.challengeType = Config.ChallengeType.LimitedNumberOfRestarts; break;
		}
		UpdateMode();
	}
	
	private void UpdateMode()
	{
		changeChallengeMode.text = Config.instance.challengeType.ToString();
	}
	
	protected override void Start()
	{
		base.Start();
		UpdateMode();
		RefreshChallenges();
	}
	
	/// <summary>
	/// Ends with only the loading view visible. The new listener replaces the old one, so this menu
	/// stops polling the old request.
	/// </summary>
	private void RefreshChallenges()
	{
		connectionFailedBox.SetActive(false);
		this.scrollView.gameObject.SetActive(true);
		refreshButton.state = RefreshButton.State.Loading;
		loadingChallengesView.SetActive(true);
		emptyChallengesView.SetActive(false);
		this.scrollView.gameObject.SetActive(false);
		refreshListener = new RequestMakerListener(()=>
		{
			this.loadingChallengesView.SetActive(false);
			refreshButton.state = RefreshButton.State.Normal;
			// On success the board decides between the empty view and the scroll view.
			PopulateChallengeBoard();
			
		}, ()=>
		{
			loadingChallengesView.SetActive(false);
			refreshButton.state = RefreshButton.State.Failure;
			connectionFailedBox.SetActive(true);
			this.scrollView.gameObject.SetActive(false);
		});
		
		ChallengeController.instance.RefreshChallenges(refreshListener);
	}
	
	private void PopulateChallengeBoard()
	{
		ChallengeController controller = ChallengeController.instance;
		long challengeListModificationDate = controller.GetChallengeListModificationDate();
		// If the date is unchanged, the stored list and scroll contents are kept and only the
		// empty/scroll visibility is set again.
		bool challengeListChanged = this.challengeListModificationDate != challengeListModificationDate;
		this.challengeListModificationDate = challengeListModificationDate;
		
		if (challengeListChanged)
		{
			List<Challenge> invites = controller.GetChallengeList(Challenge.Status.Invited);
			List<Challenge> activeChallenges = controller.GetChallengeList(Challenge.Status.Active);
			List<Challenge> waitingChallenges = controller.GetChallengeList(Challenge.Status.WaitingForOpponent);

			scrollView.Clear();
			this.challenges.Clear();
			this.challenges.AddRange(invites);
			this.challenges.AddRange(activeChallenges);
			this.challenges.AddRange(waitingChallenges);
		}
		
		bool hasChallenges = this.challenges.Any();
		this.emptyChallengesView.SetActive(!hasChallenges);
		this.scrollView.gameObject.SetActive(hasChallenges);
		if (hasChallenges && challengeListChanged)
		{
			scrollView.totalNumberOfItems = challenges.Count;
			// Fills up to numberOfItems rows starting at offset, stops at the end of the list, and
			// returns the number filled. For example, with 7 challenges, offset 5 and 4 rows, it
			// fills rows for indices 5 and 6 and returns 2.
			scrollView.populateItems = (offset, numberOfItems, itemList) =>
				{
					int i;
					for (i = 0; i < numberOfItems && (i + offset) < this.challenges.Count; ++i)
					{
						itemList[i].SetActive(true);
						PvPChallengesItem item = itemList[i].GetComponentInChildren<PvPChallengesItem>();
						Challenge challenge = this.challenges[i + offset];

						// The global index i + offset is passed down so the row's buttons point at
						// the right list entry.
						item.Setup(challenge, i + offset, this.profilePictureDownloader);
					}
					return i;
				};
			scrollView.Init();
		}
	}
	
	private void OnClickCreateNewChallenge()
	{
		ChallengeController.instance.CreateChallenge();
	}
	
	private void OnClickInfo()
	{
		TutorialPopup popup = PopupSystem.instance.CreatePopup<TutorialPopup>("PVPTutorialPopup");
		PopupSystem.instance.Push(popup);
	}
	
	public void PlayChallenge(Challenge challenge)
	{
		ChallengeController.instance.PlayChallenge(challenge);
	}
	
	public void ClaimReward(Challenge challenge)
	{
		ChallengeController.instance.OpenCollect(challenge);
	}
	
	public void DeleteChallenge(Challenge challenge)
	{
		Debug.Log("Delete challenge " + challenge.id);
		// On success the menu is popped; on failure an alert shows the status and message. The
		// local list is not changed here.
		TurboNet.instance.challengeManager.DeleteChallenge(challenge.id, ()=>
		{
			MenuSystem.instance.Pop();
		}, (status, errorMessage)=>
		{
			Alert.ShowError(Language.Get("Failed to delete challenge"), status + ": " + errorMessage, Alert.Type.Ok);
		});
	}
	
	private void OnClickViewStats()
	{
		Debug.LogWarning("Not Implemented Yet");
	}
	
	private void OnClickPlay(MenuButton.ClickEvent e)
	{
		if (e.arguments.Any())
		{
			string challengeIndexString = e.arguments.First();
			int challengeIndex;
			// Input that does not parse, or an index not below Count, is ignored. A challenge with
			// a reward is claimed, and any other is played.
			if (int.TryParse(challengeIndexString, out challengeIndex) && challengeIndex < this.challenges.Count)
			{
				Challenge challenge = this.challenges[challengeIndex];
				if (challenge.rewardId != null)
				{
					ClaimReward(challenge);
				}
				else
				{
					PlayChallenge(challenge);
				}
			}
		}
	}
	
	private void OnClickDelete(MenuButton.ClickEvent e)
	{
		if (e.arguments.Any())
		{
			string challengeIndexString = e.arguments.First();
			int challengeIndex;
			if (int.TryParse(challengeIndexString, out challengeIndex) && challengeIndex < this.challenges.Count)
			{
				Challenge challenge = this.challenges[challengeIndex];
				DeleteChallenge(challenge);
			}
		}
	}
	
	private void OnClickRefresh()
	{
		RefreshChallenges();
	}

	protected override void Update()
	{
		base.Update();
		// The downloader and the current refresh listener are polled every frame.
		profilePictureDownloader.Poll();
		
		if (this.refreshListener != null)
		{
			this.refreshListener.Poll();
		}
	}

	private void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			// Only the first pause is recorded, so repeated pause events keep the earliest time.
			if (this.sleepTime < 0)
			{
				this.sleepTime = Time.realtimeSinceStartup;
			}
		}
		else
		{
			if (this.sleepTime >= 0)
			{
				// Resuming more than 60 real-time seconds after the recorded pause triggers a
				// refresh. For example, a pause at 100 and a resume at 170 refreshes, while a
				// resume at 150 does not. After resume, sleepTime always ends at -1.
				if (Time.realtimeSinceStartup - this.sleepTime > 60)
				{
					RefreshChallenges();
				}
				this.sleepTime = Time.realtimeSinceStartup;
			}

			this.sleepTime = -1;
		}
	}
}
