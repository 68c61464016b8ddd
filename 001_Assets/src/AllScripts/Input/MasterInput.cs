/*
 * Keeps static flags for whether popups or Chartboost block all input, and after each change asks
 * the MenuSystem and PopupSystem singletons, when they exist, to recompute their input-enabled
 * state. Blocking starts at once, but clearing it waits until the end of the current frame.
 */
using System.Collections;
using UnityEngine;
using Drasania;

public class MasterInput : MonoBehaviour
{
	public static bool m_chartboostBlocksInput = false;
	static public bool chartboostBlocksInput
	{
		get
		{
			return m_chartboostBlocksInput;
		}

		set
		{
			m_chartboostBlocksInput = value;
			InputBlockingChanged();
		}
	}

	public static bool m_popupBlocksAllInput = false;
	public static bool popupBlocksAllInput
	{
		get
		{
			return m_popupBlocksAllInput || m_chartboostBlocksInput;
		}
	}

	public static void EnablePopupBlocksAllInput()
	{
		m_popupBlocksAllInput = true;
		InputBlockingChanged();
	}

	public static void DisablePopupBlocksAllInputNextFrame()
	{
		// A static method cannot start a coroutine, so a temporary object with a MasterInput
		// component runs it. DontDestroyOnLoad keeps that object alive through a scene load.
		GameObject o = new GameObject("Stop Blocking Input");
		DontDestroyOnLoad(o);
		var behaviour = o.AddComponent<MasterInput>();
		behaviour.StartCoroutine(behaviour.DoDisablePopupBlocksAllInputNextFrame());
	}

	IEnumerator DoDisablePopupBlocksAllInputNextFrame()
	{
		yield return new WaitForEndOfFrame();
		m_popupBlocksAllInput = false;
		InputBlockingChanged();
		Destroy(gameObject);
	}

	private static void InputBlockingChanged()
	{
		if (MonoSingleton<MenuSystem>.hasInstance)
		{
			MonoSingleton<MenuSystem>.instance.UpdateInputEnabledState();
		}

		if (MonoSingleton<PopupSystem>.hasInstance)
		{
			MonoSingleton<PopupSystem>.instance.UpdateInputEnabledState();
		}
	}
}
