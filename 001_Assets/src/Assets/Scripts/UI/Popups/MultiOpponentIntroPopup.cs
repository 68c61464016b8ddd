/*
 * Pushes a fixed intro popup; OK pops it and then runs onClickOK if one is set.
 */
using System;
using UnityEngine;

public class MultiOpponentIntroPopup : Popup
{
  public Action onClickOK;

  private void OnClickOK(MenuButton.ClickEvent e)
  {
    MonoSingleton<PopupSystem>.instance.Pop();
    if (onClickOK != null)
        onClickOK();
  }
  
  public static MultiOpponentIntroPopup Show()
  {
    MultiOpponentIntroPopup popup = MonoSingleton<PopupSystem>.instance.CreatePopup<MultiOpponentIntroPopup>(
      "MultiOpponentIntroPopup");

    MonoSingleton<PopupSystem>.instance.Push(popup);

    return popup;
  }

}
