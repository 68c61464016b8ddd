using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The menus of the menu scene: a stack whose top menu is shown. Menus are made from the prefab of their
/// name. The stack can be stashed while a race runs and restored when the menu scene is back.
/// </summary>
[RequireComponent(typeof(MenuStack))]
public class MenuSystem : MonoSingleton<MenuSystem>
{
	private static List<StashedMenu> stash = new List<StashedMenu>();

	[SerializeField]
	private UICamera menuCamera;

	[SerializeField]
	private Renderer background;

	private Texture defaultBackground;

	private bool isBackgroundChanged;

	private MenuStack menuStack;

	private bool isTransitioning;

	private bool m_inputEnabled = true;

	protected override void Init()
	{
		menuStack = GetComponent<MenuStack>();
		menuStack.onFinishedTransition += OnFinishedTransition;
		if (background == null)
		{
			GameObject o = new GameObject("Background");
			o.transform.parent = transform;
			background = o.AddComponent<MeshRenderer>();
		}
		if (menuCamera == null)
		{
			menuCamera = gameObject.AddComponent<UICamera>();
		}
	}

	/// <summary>Shows the texture behind the menus (an event's background) until RestoreBackground.</summary>
	public void ChangeBackground(Texture texture)
	{
		if (!isBackgroundChanged)
		{
			defaultBackground = background.material.mainTexture;
			isBackgroundChanged = true;
		}
		background.material.mainTexture = texture;
	}

	public void RestoreBackground()
	{
		if (isBackgroundChanged)
		{
			background.material.mainTexture = defaultBackground;
			isBackgroundChanged = false;
		}
	}

	public bool inputEnabled
	{
		get { return m_inputEnabled; }
		set
		{
			m_inputEnabled = value;
			UpdateInputEnabledState();
		}
	}

	/// <summary>Menus take input unless switched off, blocked, in a transition or under a popup.</summary>
	public void UpdateInputEnabledState()
	{
		bool enabled = m_inputEnabled && !isTransitioning && !MasterInput.popupBlocksAllInput && MonoSingleton<PopupSystem>.instance.IsEmpty();
		if (menuCamera)
		{
			menuCamera.enabled = enabled;
		}
	}

	public int Count
	{
		get { return menuStack.Count; }
	}

	public bool IsEmpty()
	{
		return menuStack.IsEmpty();
	}

	public bool IsTransitioning()
	{
		return isTransitioning;
	}

	public T CreateMenu<T>() where T : Menu
	{
		return CreateMenu(typeof(T).Name) as T;
	}

	/// <summary>The menu of that prefab, put under parent when one is given.</summary>
	public T CreateMenu<T>(string prefabName, Transform parent) where T : Menu
	{
		T menu = CreateMenu(prefabName) as T;
		if (parent != null)
		{
			parent.AddChild(menu.transform);
		}
		return menu;
	}

	private Menu CreateMenu(string prefabName)
	{
		UnityEngine.Object prefab = GameResources.LoadPrefab(prefabName);
		GameObject o = UnityEngine.Object.Instantiate(prefab) as GameObject;
		o.name = prefab.name;
		return o.GetComponent<Menu>();
	}

	public void Push(params string[] menuNames)
	{
		Push(Array.ConvertAll(menuNames, CreateMenu));
	}

	public void Push(params Menu[] menus)
	{
		Push(null, menus);
	}

	public void Push(Action<Menu> onPushFinished, params Menu[] menus)
	{
		StartTransition();
		menuStack.Push(onPushFinished, menus);
	}

	public void Pop(Action<Menu> onPopFinished = null)
	{
		StartTransition();
		menuStack.Pop(onPopFinished);
	}

	public void Insert(Menu menu, int index)
	{
		menuStack.Insert(menu, index);
	}

	public void Remove<T>() where T : Menu
	{
		T menu = menuStack.Find<T>();
		if (menu != null)
		{
			if (menu == menuStack.Peek())
			{
				StartTransition();
			}
			menuStack.Remove(menu, null);
		}
	}

	/// <summary>Takes every menu but the top one out of the stack, so that the next Pop leaves it empty.</summary>
	public void Collapse()
	{
		Menu top = menuStack.Peek();
		foreach (Menu menu in menuStack.ToArray())
		{
			if (menu != top)
			{
				menuStack.Remove(menu, null);
			}
		}
	}

	/// <summary>Keeps the stacked menus in the stash, which outlives the scene, e.g. while a race runs.</summary>
	public void Stash()
	{
		stash = new List<StashedMenu>(Array.ConvertAll(menuStack.ToArray(), m => new StashedMenu(m)));
	}

	public List<StashedMenu> GetStashedMenus()
	{
		return stash;
	}

	/// <summary>Pushes the stashed menus back, the last one on top, and clears the stash.</summary>
	public void StashPop()
	{
		List<StashedMenu> stashed = stash;
		stash = new List<StashedMenu>();
		if (stashed.Count > 0)
		{
			Push(stashed.ConvertAll(s => s.ToMenu()).ToArray());
		}
	}

	private void StartTransition()
	{
		isTransitioning = true;
		UpdateInputEnabledState();
	}

	private void OnFinishedTransition()
	{
		isTransitioning = false;
		UpdateInputEnabledState();
	}
}
