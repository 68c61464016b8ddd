using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A menu button as the prefabs wire it: a tap calls functionName on clickTarget with the button's arguments,
/// and/or switches to nextMenu ("Back" pops). A button without a click target calls the menu it is put into (the
/// Back prefab that Menu.Start adds calls its menu's OnClickBack).
/// </summary>
public class MenuButton : MonoBehaviour
{
	public class ClickEvent
	{
		public List<string> arguments;

		public ClickEvent(List<string> arguments)
		{
			this.arguments = arguments;
		}
	}

	public string functionName;

	public MonoBehaviour clickTarget;

	public List<string> arguments = new List<string>();

	public string nextMenu;

	public Action<MenuButton> clickListener;

	public void SetArgument(int index, string value)
	{
		while (arguments.Count <= index)
		{
			arguments.Add(null);
		}
		arguments[index] = value;
	}

	protected virtual void Start()
	{
		if (clickTarget == null && !String.IsNullOrEmpty(functionName))
		{
			clickTarget = GetComponentInParent<Menu>();
		}
		AssertStart();
	}

	/// <summary>A button from a prefab must lead somewhere.</summary>
	protected virtual void AssertStart()
	{
		if ((clickTarget == null || String.IsNullOrEmpty(functionName)) && String.IsNullOrEmpty(nextMenu))
		{
			Debug.LogError("MenuButton '" + name + "' has neither a click target and function nor a next menu");
		}
	}

	private void OnClick()
	{
		if (clickListener != null)
		{
			clickListener(this);
		}
		if (clickTarget != null && !String.IsNullOrEmpty(functionName))
		{
			clickTarget.SendMessage(functionName, new ClickEvent(new List<string>(arguments)));
		}
		if (!String.IsNullOrEmpty(nextMenu))
		{
			SwitchMenu(nextMenu);
		}
	}

	protected virtual void SwitchMenu(string nextMenu)
	{
		if (nextMenu == "Back")
		{
			MonoSingleton<MenuSystem>.instance.Pop();
		}
		else
		{
			MonoSingleton<MenuSystem>.instance.Push(nextMenu);
		}
	}
}
