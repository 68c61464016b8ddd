using UnityEngine;

/// <summary>
/// Lets the player choose auto-throttle. Only its two buttons close it.
/// </summary>
public class AutoThrottleIntroPopup : Popup
{
	private void OnClickOK(MenuButton.ClickEvent e)
	{
		// Set the type of In-Game Popup Controls to use
		Config.instance.useAutoThrottle = true;

		// Show HUD 
		MonoSingleton<PopupSystem>.instance.Pop();
		// The popup is popped before the HUD is shown again.
		MonoSingleton<GameSystem>.instance.ShowHUD(true);
	}

	private void OnClickRevert(MenuButton.ClickEvent e)
	{
		// Set the type of In-Game Popup Controls to use
		Config.instance.useAutoThrottle = false;	
		
		// Show HUD 
		MonoSingleton<PopupSystem>.instance.Pop();
		MonoSingleton<GameSystem>.instance.ShowHUD(true);
	}

	public static AutoThrottleIntroPopup Show()
	{
		PopupSystem popups = MonoSingleton<PopupSystem>.instance;
		AutoThrottleIntroPopup popup = popups.CreatePopup<AutoThrottleIntroPopup>("AutoThrottleIntroPopup");
		popups.Push(popup);
		
		return popup;
	}

	/// <summary>
	/// Back, context and next are blocked, so the player must pick one of the two options.
	/// </summary>
	protected override void DoBack()	{ }
	protected override void DoContextMenu() { }
	protected override void DoNextMenu() { }
}
