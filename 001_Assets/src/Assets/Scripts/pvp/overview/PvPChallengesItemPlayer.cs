/*
 * Base for the player panels: Awake creates the level badge from the prefab and parents it at
 * scale 0.45, local position (78, 20). Callers must activate the panel before using levelBadge.
 */
using Drasania.Net;
using UnityEngine;

public abstract class PvPChallengesItemPlayer : MonoBehaviour
{
	[SerializeField]
	private GameObject levelBadgePrefab;

	[HideInInspector]
	public LevelBadge levelBadge;
	
	public UISprite profilePicture;
	
	public abstract void Setup(Challenge challenge, int challengeIndex);
	
	protected virtual void Awake()
	{
		this.levelBadge = GameObjectTools.Instantiate<LevelBadge>(this.levelBadgePrefab);
		LevelBadge badge = this.levelBadge;
		if (badge)
		{
			Transform badgeTransform = badge.transform;
			GameObjectTools.AddChild(transform, badgeTransform);
			badgeTransform.localScale = new Vector3(.45f, .45f, .45f);
			badgeTransform.localPosition = new Vector2(78, 20);
		}
	}
}
