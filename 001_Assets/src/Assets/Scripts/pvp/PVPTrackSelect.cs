using System.Collections.Generic;
using UnityEngine;
using Drasania.Net;

/// <summary>
/// The next challenge race after a collected one: a row for each challenge whose round the player races next,
/// with the opponent and the round's track; a tap races it.
/// </summary>
public class PVPTrackSelect : Menu
{
	[SerializeField]
	private MenuButton trackButtonTemplate;

	private List<Challenge> challenges = new List<Challenge>();
	private RequestMakerListener refreshListener;

	protected override void Start()
	{
		base.Start();
		trackButtonTemplate.gameObject.SetActive(false);
		refreshListener = new RequestMakerListener(ShowTracks, ShowTracks);
		ChallengeController.instance.RefreshChallenges(refreshListener);
	}

	private void ShowTracks()
	{
		ChallengeController controller = ChallengeController.instance;
		challenges = controller.GetChallengeList(Challenge.Status.Invited);
		challenges.AddRange(controller.GetChallengeList(Challenge.Status.Active).FindAll(challenge => challenge.rewardId == null));
		for (int i = 0; i < challenges.Count; i++)
		{
			GameObject row = Instantiate(trackButtonTemplate.gameObject) as GameObject;
			row.name = "Track" + i;
			GameObjectTools.AddChild(trackButtonTemplate.transform.parent, row.transform);
			row.SetActive(true);
			row.GetComponentInChildren<UILabel>().text = challenges[i].opponent.username + ": " + TrackDescriptor.GetRandomFactoryInstalledTrackDescriptor((int)challenges[i].seed).name;
			row.GetComponent<MenuButton>().SetArgument(0, i.ToString());
		}
	}

	private void OnClickTrack(MenuButton.ClickEvent e)
	{
		ChallengeController.instance.PlayChallenge(challenges[int.Parse(e.arguments[0])]);
	}

	protected override void Update()
	{
		base.Update();
		refreshListener.Poll();
	}
}
