/*
 * The base class for popups: back actions pop the popup stack, and Start and the context menu do
 * nothing. Update maps Escape and the Brake button to DoBack and the Menu key to DoContextMenu.
 * These only fire while no scene is loading, popups exist, and neither stack is mid-transition.
 */
using UnityEngine;

public class Popup : Menu
{
  protected override void Start()
  {
  }

  protected override void OnClickBack()
  {
    MonoSingleton<PopupSystem>.instance.Pop();
  }

  protected override void DoBack()
  {
    MonoSingleton<PopupSystem>.instance.Pop();
  }

  protected override void DoContextMenu()
  {
  }

  protected override void Update()
  {
    if (SceneLoader.isLoading == false &&
        MonoSingleton<PopupSystem>.instance.IsEmpty() == false &&
        MonoSingleton<PopupSystem>.instance.IsTransitioning() == false && 
        MonoSingleton<MenuSystem>.instance.IsTransitioning() == false)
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
