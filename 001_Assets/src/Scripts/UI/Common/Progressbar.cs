using UnityEngine;

/// <summary>A progress bar: its fill sprite shows value, from 0 (empty) to 1 (full).</summary>
public class Progressbar : MonoBehaviour
{
	[SerializeField]
	private UISprite fill;

	public float value
	{
		get { return fill.fillAmount; }
		set { fill.fillAmount = value; }
	}
}
