using System.Collections.Generic;
using UnityEngine;

using Drasania.Net;

/// <summary>
/// The list of the users the player follows, to pick an opponent from: one row per user, from the template,
/// with the username and the user's id as the argument of the row's play button.
/// </summary>
public class PVPChooseOpponentScroll : MonoBehaviour
{
	[SerializeField]
	private GameObject itemTemplate;
	[SerializeField]
	private UIGrid grid;

	private List<GameObject> items = new List<GameObject>();
	private bool refreshing;

	void Start()
	{
		itemTemplate.SetActive(false);
		Refresh();
	}

	public void Refresh()
	{
		MonoSingleton<TurboNet>.instance.followings.Refresh();
		refreshing = true;
	}

	void Update()
	{
		Followings followings = MonoSingleton<TurboNet>.instance.followings;
		if (refreshing && !followings.isRefreshing)
		{
			refreshing = false;
			Populate(followings.followedUsers);
		}
	}

	private void Populate(List<Followings.FollowedUser> users)
	{
		foreach (GameObject item in items)
		{
			Destroy(item);
		}
		items.Clear();

		foreach (Followings.FollowedUser user in users)
		{
			GameObject item = Instantiate(itemTemplate) as GameObject;
			GameObjectTools.AddChild(grid.transform, item.transform);
			item.name = user.userId;
			item.SetActive(true);
			item.GetComponentInChildren<UILabel>().text = user.username;
			item.GetComponentInChildren<MenuButton>().SetArgument(0, user.userId);
			items.Add(item);
		}
		grid.Reposition();
	}
}
