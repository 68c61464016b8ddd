/*
 * Base class for menu screens. Start can add a shared Back button tied to a matching UI camera.
 * Update turns Escape and the Brake input into DoBack, and the Menu key into DoContextMenu, but
 * only while no scene load, popup or menu transition is active. By default the back actions pop
 * the menu system.
 */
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
		// Instantiated only when no child named Back exists. Renaming the instance to the prefab's
		// name, dropping Unity's "(Clone)" suffix, lets this check find it on later starts.
		if (addBackButton && base.transform.Find("Back") == null)
		{
			Object prefab = GameResources.LoadPrefab("Back");
			GameObject back = Object.Instantiate(prefab) as GameObject;
			back.name = prefab.name;
			GameObjectTools.AddChild(base.transform, back.transform);
			UIAnchor anchor = back.GetComponent<UIAnchor>();
			// Walks up from the button to the first camera whose culling mask includes the
			// button's layer; for example, layer 8 gives mask 256.
			int layerMask = 1 << back.layer;
			for (Transform transform = back.transform; transform != null; transform = transform.parent)
			{
				Debug.Log(transform.gameObject);
				Camera camera = transform.camera;
				if (camera != null && (camera.cullingMask & layerMask) != 0)
				{
					anchor.uiCamera = camera;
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
			// Brake is checked separately from the key presses and also triggers DoBack.
			if (Drasania.Input.GetButtonUp("Brake"))
			{
				DoBack();
			}
		}
	}
}
