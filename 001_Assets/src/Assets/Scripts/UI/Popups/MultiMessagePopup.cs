/*
 * Pages through a string array one message at a time, with a caption, an "n/N" page count, and
 * either a next button or a final-page button. Going past the last page, or pressing back while
 * backAction is set, hands an action string to popupDelegate together with the popup. Without a
 * delegate, the popup pops itself. Show builds the popup from a named prefab, sets caption,
 * delegate and backAction, and pushes it.
 */
using System;
using UnityEngine;


public class MultiMessagePopup : Popup
{
  public const string ActionClose = "Close";
  
  [SerializeField]
  private UILabel captionLabel;
  [SerializeField]
  private UILabel messageLabel;
  [SerializeField]
  private UILabel pageCountLabel;

  [SerializeField]
  private PopupButton finalPageButton;

  [SerializeField]
  private PopupButton nextButton;

  [SerializeField]
  private string[] messages;
  private int numPages;
  /// <summary>
  /// Stays -1 until Start or Reset, so ShowCurrentMessage leaves the label alone before paging
  /// starts.
  /// </summary>
  private int curPage = -1;
  
  public String backAction;

  public Delegate popupDelegate;
  


  protected string[] Messages { set { messages = value; } }
  
  protected override void Start()
  {
    base.Start();
    // numPages is taken only here. ShowCurrentMessage and the page count use it, while OnClickNext
    // compares against messages.Length.
    numPages = messages.Length;
    curPage = 0;
    
    Apply();
  }

  public override void OnEnter()
  {
    Reset();
  }

  void OnClickNext(MenuButton.ClickEvent e)
  {
    // With three messages, a click on page index 2 moves curPage to 3 and ends paging. The first
    // click argument, if any, becomes the action string.
    curPage++;
    if (curPage >= messages.Length)
    {
      if (e.arguments == null || e.arguments.Count <= 0)
      {
        CallDelegate(null);
      }
      else {

        CallDelegate(e.arguments[0]);
      };
    }
    else
    {
      Apply();
    }
    
    
  }

  protected void Apply()
  {
    ShowCurrentMessage();
    ShowPageCount();
    ShowFinalOrNextButton();
  }

  protected void Reset()
  {
    curPage = 0;
    Apply();
  }

  protected void ShowCurrentMessage()
  {
    if (curPage >= 0 && curPage < numPages)
    {
      messageLabel.text = messages[curPage];
    }
  }





  protected void ShowPageCount()
  {
    if (pageCountLabel != null)
    {
      pageCountLabel.text = String.Format("{0}/{1}", (curPage + 1), numPages);
      // Hidden here and shown again by ShowFinalOrNextButton. It therefore appears only when
      // finalPageButton is assigned and the page is not the last.
      pageCountLabel.gameObject.SetActive(false);
    }
  }
  
  protected void ShowFinalOrNextButton()
  {
    if (finalPageButton != null)
    {
      bool showEnd = (curPage == numPages - 1);
      
      finalPageButton.gameObject.SetActive(showEnd);
      // nextButton must be assigned whenever finalPageButton is.
      nextButton.gameObject.SetActive(!showEnd);

      if (pageCountLabel != null)
      {
        pageCountLabel.gameObject.SetActive(!showEnd);
      }
    }
  }


  public string caption
  {
    get { return captionLabel.text; }
    set { captionLabel.text = value; }
  }

  private string message
  {
    get { return messageLabel.text; }
    set
    {
      messageLabel.text = value;
      BoxCollider collider = messageLabel.GetComponent<BoxCollider>();
      // Keeps the collider 750 wide and as tall as the printed text.
      collider.size = new Vector3(750, messageLabel.printedSize.y, 1);
    }
  }

  //留出供调用backAction方法，可以为空字符串
  protected override void DoBack() {
    // While backAction is null, back input does nothing, so the popup stays until a button ends
    // it.
    if(this.backAction != null){
      CallDelegate(backAction);
    }
  }

  void CallDelegate(string action)
  {
    if (popupDelegate != null)
    {
      popupDelegate(this, action);
    }
    else
    {
      MonoSingleton<PopupSystem>.instance.Pop();
    }
  }

  public static MultiMessagePopup Show(string popupPrefabName, Delegate doneDelegate)
  {
    return Show(popupPrefabName,doneDelegate,null,null);
  }
    public static MultiMessagePopup Show(string popupPrefabName, Delegate doneDelegate, String caption, String backAction)
    {
      MultiMessagePopup popup = MonoSingleton<PopupSystem>.instance.CreatePopup<MultiMessagePopup>(popupPrefabName);

      if (caption != null)
      {
        popup.caption = caption;
      }
      popup.popupDelegate = doneDelegate;
      
      if(backAction!=null)
        popup.backAction=backAction;
      MonoSingleton<PopupSystem>.instance.Push(popup);
      return popup;
    }

  public delegate void Delegate(MultiMessagePopup popup, string action);
}
