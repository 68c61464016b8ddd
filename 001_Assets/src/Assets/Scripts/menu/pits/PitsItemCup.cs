/*
 * Cup widget fields: unlocked sprite, locked sprite and a label.
 */
using UnityEngine;

public class PitsItemCup : MonoBehaviour
{
	public UISprite cupEnabled;
	public UISprite cupDisabled;

	public UILabel label;
}
