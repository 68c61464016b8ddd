using System;
using UnityEngine;

/// <summary>
/// The screen after a challenge race against opponents; Continue (or Accelerate) leaves it for continueAction.
/// </summary>
public class PVPCollect : Menu
{
	public Action continueAction;

	void OnClickContinue()
	{
		MonoSingleton<MenuSystem>.instance.Pop(delegate(Menu menu)
		{
			if (continueAction != null)
				continueAction();
		});
	}

	protected override void DoNextMenu()
	{
		OnClickContinue();
	}
}
