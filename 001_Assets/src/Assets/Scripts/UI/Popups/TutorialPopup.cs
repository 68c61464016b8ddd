using UnityEngine;

/// <summary>
/// A tutorial shown page by page: the children of <c>pages</c>, one at a time; Next past the last page closes it.
/// </summary>
public class TutorialPopup : Popup
{
	[SerializeField] Transform pages = null;

	int page;

	protected override void Start()
	{
		base.Start();
		ShowPage(0);
	}

	void ShowPage(int index)
	{
		page = index;
		for (int i = 0; i < pages.childCount; i++)
			pages.GetChild(i).gameObject.SetActive(i == page);
	}

	void OnClickNext()
	{
		if (page + 1 < pages.childCount)
			ShowPage(page + 1);
		else
			MonoSingleton<PopupSystem>.instance.Pop();
	}

	void OnClickOK()
	{
		MonoSingleton<PopupSystem>.instance.Pop();
	}
}
