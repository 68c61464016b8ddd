using UnityEngine;

public class Menu : MonoBehaviour
{
	public float nextMenuAnimationDelay;

	public float prevMenuAnimationDelay;

	public bool addBackButton = true;

	[HideInInspector]
	public bool deactivateOnPushOut = true;

	[HideInInspector]
	public bool destroyOnPopOut = true;

	[HideInInspector]
	public bool enableMenuAnimations = true;

	protected virtual void Start()
	{
		if (addBackButton && base.transform.Find("Back") == null)
		{
			Object original = GameResources.LoadPrefab("Back");
			GameObject gameObject = Object.Instantiate(original) as GameObject;
			gameObject.name = original.name;
			GameObjectTools.AddChild(base.transform, gameObject.transform);
			UIAnchor component = gameObject.GetComponent<UIAnchor>();
			int num = 1 << gameObject.layer;
			for (Transform transform = gameObject.transform; transform != null; transform = transform.parent)
			{
				Debug.Log(transform.gameObject);
				Camera camera = transform.camera;
				if (camera != null && (camera.cullingMask & num) != 0)
				{
					component.uiCamera = camera;
					break;
				}
			}
		}
	}

	public virtual void StashRestore()
	{
	}

	public virtual void OnEnter()
	{
	}

	public virtual void OnExit()
	{
	}

	protected virtual void OnClickBack()
	{
		MonoSingleton<MenuSystem>.instance.Pop();
	}

	protected virtual void DoBack()
	{
		MonoSingleton<MenuSystem>.instance.Pop();
	}

	protected virtual void DoContextMenu()
	{
	}

	protected virtual void DoNextMenu()
	{
	}

	protected virtual void Update()
	{
		if (!SceneLoader.isLoading && MonoSingleton<PopupSystem>.instance.IsEmpty() && !MonoSingleton<MenuSystem>.instance.IsTransitioning())
		{
			if (Input.GetKeyUp(KeyCode.Escape))
			{
				DoBack();
			}
			else if (Input.GetKeyUp(KeyCode.Menu))
			{
				DoContextMenu();
			}
			if (Drasania.Input.GetButtonUp("Brake"))
			{
				DoBack();
			}
		}
	}
}
