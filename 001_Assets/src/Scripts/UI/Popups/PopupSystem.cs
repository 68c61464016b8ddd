/*
 * A singleton that runs the popup stack on a MenuStack. Push and Pop switch off input and set
 * isTransitioning until MenuStack raises onFinishedTransition, which turns both back. The popup
 * camera is enabled only while input is on and MasterInput.popupBlocksAllInput is false. Popups
 * come from named prefabs. Pushing onto an empty stack arranges for MenuSystem to refresh its
 * input state when the stack empties again.
 */
using Drasania.Net;
using System;
using UnityEngine;

[RequireComponent(typeof(MenuStack))]
public class PopupSystem : MonoSingleton<PopupSystem>
{
  [SerializeField]
  private UICamera popupCamera;
  [SerializeField]
  private GameObject background;

  MenuStack menuStack;
  bool isTransitioning;

  protected override void Init()
  {
    menuStack = GetComponent<MenuStack>();
    menuStack.onFinishedTransition += OnFinishedTransition;
    gameObject.SetActive(false);
    if (!popupCamera)
    {
      popupCamera = gameObject.AddComponent<UICamera>();
    }

    if (background)
    {
      background.SetActive(true);
    }
    UpdateInputEnabledState();
  }

  
  public T CreatePopup<T>(string name) where T : Popup
  {
    UnityEngine.Object prefab = GameResources.LoadPrefab(name);
    // If the instance is not a GameObject, the as cast gives null and the next line throws. A
    // prefab without a T component returns null.
    GameObject o = Instantiate(prefab) as GameObject;
    o.name = prefab.name;
    T popup = o.GetComponent<T>();
    return popup;
  }

  public void Push(string name)
  {
    Popup popup = CreatePopup<Popup>(name);
    Push(popup);
  }

  public void Push(params Popup[] popups)
  {
    Push(null, popups);
  }

  public void Push(Action<Popup> onPushFinished, params Popup[] popups)
  {
    inputEnabled = false;

    if (menuStack.IsEmpty())
    {
      // Registered only on an empty stack, so it is set once per run of popups.
      menuStack.onBecomeEmptyDelegate = AllPopupsDisappeared;
    }

    isTransitioning = true;
    menuStack.Push((Menu m) =>
      {
        if (onPushFinished != null)
        {
          onPushFinished(m as Popup);
        }
      }
      , popups);

    // Lets MenuSystem update its input state now that a popup is pushed.
    MonoSingleton<MenuSystem>.instance.UpdateInputEnabledState();
  }

  public void Pop(Action<Popup> onPopFinished = null)
  {
    inputEnabled = false;
    isTransitioning = true;

    Action<Menu> finishedCallback = (Menu m) =>
      {
        if (onPopFinished != null)
          onPopFinished(m as Popup);
      };

    menuStack.Pop(finishedCallback);
  }

  public Popup Peek()
  {
    Menu m = menuStack.Peek();
    return m as Popup;
  }

  public bool IsEmpty()
  {
    return menuStack.IsEmpty();
  }

  public bool IsActive()
  {
    return gameObject.activeSelf;
  }

  bool m_inputEnabled = true;
  public bool inputEnabled
  {
    get { return m_inputEnabled; }
    set
    {
      m_inputEnabled = value;
      UpdateInputEnabledState();
    }
  }
  
  public void UpdateInputEnabledState()
  {
    // The global block is combined here without changing the stored flag, so input returns once
    // the block lifts and this method runs again.
    bool inputEnabled = m_inputEnabled && !MasterInput.popupBlocksAllInput;

    if (popupCamera)
    {
      popupCamera.enabled = inputEnabled;
    }
  }

  void OnFinishedTransition()
  {
    inputEnabled = true;
    isTransitioning = false;
  }

  void AllPopupsDisappeared()
  {
    MonoSingleton<MenuSystem>.instance.UpdateInputEnabledState();
  }

  public bool IsTransitioning()
  {
    return isTransitioning;
  }
}
