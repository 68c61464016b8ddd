using UnityEngine;

/// <summary>The "no connection" notice of a panel whose content failed to load.</summary>
public class NoConnection : MonoBehaviour
{
	public bool isVisible
	{
		get { return gameObject.activeSelf; }
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
