/*
 * Keeps button navigation inside the popup stack: "Back" pops the top popup, and any other name is
 * loaded as a popup prefab and pushed.
 */
using UnityEngine;

public class PopupButton : MenuButton
{
  protected override void SwitchMenu(string nextMenu)
  {
    if (nextMenu == "Back")
      MonoSingleton<PopupSystem>.instance.Pop();
    else
      MonoSingleton<PopupSystem>.instance.Push(nextMenu);
  }

  protected override void AssertStart()
  {
    // Run time buttons don't need AssertStart
  }
}
