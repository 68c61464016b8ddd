using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stack of menus kept as children of this object: the top one is active, the ones below are pushed out.
/// Push and Pop change the stack at once and play the menus' animations; the callbacks run when they end
/// (at the earliest in the next frame). A popped menu counts until it has left.
/// </summary>
public class MenuStack : MonoBehaviour
{
	public event Action onFinishedTransition;

	public Action onBecomeEmptyDelegate;

	private readonly List<Menu> menus = new List<Menu>();

	private readonly List<Menu> leaving = new List<Menu>();

	private int runningAnimations;

	/// <summary>The finish of each menu's running animation: a new play on that menu ends the earlier one at once.</summary>
	private readonly Dictionary<Menu, EventDelegate> animating = new Dictionary<Menu, EventDelegate>();

	public int Count
	{
		get { return menus.Count; }
	}

	public bool IsEmpty()
	{
		return menus.Count == 0 && leaving.Count == 0;
	}

	public Menu Peek()
	{
		return menus.Count > 0 ? menus[menus.Count - 1] : null;
	}

	public T Find<T>() where T : Menu
	{
		return menus.Find(m => m is T) as T;
	}

	public Menu[] ToArray()
	{
		return menus.ToArray();
	}

	public void Push(Action<Menu> onPushFinished, params Menu[] newMenus)
	{
		gameObject.SetActive(true);
		Menu previous = Peek();
		float delay = 0f;
		if (previous != null)
		{
			delay = previous.nextMenuAnimationDelay;
			previous.OnExit();
			Animate(previous, MenuAnimation.Direction.PushOut, 0f, delegate
			{
				if (previous && previous.deactivateOnPushOut && previous != Peek())
				{
					previous.gameObject.SetActive(false);
				}
			});
		}
		foreach (Menu menu in newMenus)
		{
			GameObjectTools.AddChild(transform, menu.transform);
			menu.gameObject.SetActive(false);
			menus.Add(menu);
		}
		Menu top = Peek();
		top.gameObject.SetActive(true);
		top.OnEnter();
		Animate(top, MenuAnimation.Direction.PushIn, delay, delegate
		{
			if (onPushFinished != null)
			{
				onPushFinished(top);
			}
		});
	}

	public void Pop(Action<Menu> onPopFinished)
	{
		Menu popped = Peek();
		menus.RemoveAt(menus.Count - 1);
		leaving.Add(popped);
		popped.OnExit();
		Animate(popped, MenuAnimation.Direction.PopOut, 0f, delegate
		{
			leaving.Remove(popped);
			Discard(popped);
			if (onPopFinished != null)
			{
				onPopFinished(popped);
			}
		});
		Menu top = Peek();
		if (top != null)
		{
			top.gameObject.SetActive(true);
			top.OnEnter();
			Animate(top, MenuAnimation.Direction.PopIn, popped.prevMenuAnimationDelay, null);
		}
	}

	/// <summary>Puts a menu into the stack at index (0 = bottom) under the top one: it waits pushed out.</summary>
	public void Insert(Menu menu, int index)
	{
		GameObjectTools.AddChild(transform, menu.transform);
		menu.gameObject.SetActive(false);
		menus.Insert(index, menu);
	}

	/// <summary>Takes a menu out of the stack; the top one is popped.</summary>
	public void Remove(Menu menu, Action<Menu> onRemoved)
	{
		if (menu == Peek())
		{
			Pop(onRemoved);
			return;
		}
		menus.Remove(menu);
		Discard(menu);
		if (onRemoved != null)
		{
			onRemoved(menu);
		}
	}

	private void Discard(Menu menu)
	{
		if (menu.destroyOnPopOut)
		{
			UnityEngine.Object.Destroy(menu.gameObject);
		}
		else
		{
			menu.gameObject.SetActive(false);
		}
	}

	private void Animate(Menu menu, MenuAnimation.Direction direction, float delay, Action onFinished)
	{
		runningAnimations++;
		EventDelegate earlier;
		if (animating.TryGetValue(menu, out earlier))
		{
			// The menu is still animating: its earlier animation is cut short and ends now.
			earlier.Execute();
		}
		EventDelegate finished = null;
		finished = new EventDelegate(delegate
		{
			EventDelegate current;
			if (!animating.TryGetValue(menu, out current) || current != finished)
			{
				return;
			}
			animating.Remove(menu);
			if (onFinished != null)
			{
				onFinished();
			}
			AnimationFinished();
		});
		animating[menu] = finished;
		if (menu.enableMenuAnimations && menu.GetComponentsInChildren<MenuAnimation>(true).Length > 0)
		{
			MenuAnimation.PlayAnimations(menu.gameObject, direction, delay, finished);
		}
		else
		{
			StartCoroutine(ExecuteNextFrame(finished));
		}
	}

	private IEnumerator ExecuteNextFrame(EventDelegate finished)
	{
		yield return null;
		finished.Execute();
	}

	private void AnimationFinished()
	{
		runningAnimations--;
		if (runningAnimations > 0)
		{
			return;
		}
		if (onFinishedTransition != null)
		{
			onFinishedTransition();
		}
		if (IsEmpty())
		{
			if (onBecomeEmptyDelegate != null)
			{
				onBecomeEmptyDelegate();
			}
			gameObject.SetActive(false);
		}
	}
}
