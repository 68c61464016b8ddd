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
		LevelBadge instance = this.levelBadge;
		if (instance)
		{
			Transform component = instance.transform;
			GameObjectTools.AddChild(base.transform, component);
			component.localScale = new Vector3(.45f, .45f, .45f);
			component.localPosition = new Vector2(78, 20);
		}
	}
}
