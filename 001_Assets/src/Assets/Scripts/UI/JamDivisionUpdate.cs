/*
 * Popup announcing a division change. Init picks one of two prepared panels, fills its old and new
 * division labels and sets the title and text. OnEnter plays that panel's animation after a delay.
 * OK closes the popup and may push a one-time helmet unlock popup.
 */
using UnityEngine;

public class JamDivisionUpdate : Popup
{
    public UILabel            titleLabel;
    public UILabel            descriptionLabel;

    public DivInfo[]          divInfo;
    int                       divIndex;

    /// <summary>
    /// A lower or equal number counts as qualifying: old 3 and new 2 selects panel 0 and the
    /// congratulation text, while old 2 and new 3 selects panel 1. divInfo needs at least two
    /// entries.
    /// </summary>
    public void Init(int oldDivision, int newDivision)
    {
        if(newDivision <= oldDivision)
        {
            divIndex                = 0;
            titleLabel.text         = "Congratulations!";
            descriptionLabel.text   = "You've qualified for Division #" + newDivision;
        }
        else
        {
            divIndex                = 1;
            titleLabel.text         = "Sorry";
            descriptionLabel.text   = "You've moved down to Division #" + newDivision;
        }

        divInfo[divIndex].oldDivisionLabel.text = oldDivision.ToString();
        divInfo[divIndex].newDivisionLabel.text = newDivision.ToString();

        divInfo[0].divRoot.gameObject.SetActive(false);
        divInfo[1].divRoot.gameObject.SetActive(false);

        divInfo[divIndex].divRoot.gameObject.SetActive(true);
    }

#region [Popup]
    public override void OnEnter()
    {
        // StartAnim reads divIndex, so Init must run before the popup is entered.
        Invoke("StartAnim", 1.5f);
    }
#endregion

#region [Animation]
    void StartAnim()
    {
        divInfo[divIndex].divAnim.Play();
    }
#endregion

#region [Events]
    /// <summary>
    /// The unlock popup needs the helmet achievement unlocked, the persisted flag unset and the
    /// helmet not equipped. The flag is saved before the push, so later OK clicks skip the popup.
    /// </summary>
    void OnClickOK()
    {
        AchievementSystem   achievements        = AchievementSystem.instance;
        Achievements.Achievement redBullAward   = achievements.GetAchievement("redbull_helmet");

        PopupSystem         popups              = PopupSystem.instance;

        popups.Pop();

        if(redBullAward.unlocked)
        {
            const string disabledKey   = "did_show_redbull_helmet";

            bool disabled              = achievements.GetVariable(disabledKey, false);
            disabled                  |= PrivateProfile.instance.hasRedbullHelmetEquipped;

            if(!disabled)
            {
                achievements.SetVariable(disabledKey, true);
                achievements.MarkVariableAsPersisting(disabledKey, Achievements.MergeOperator.Max);
                achievements.Save();
                
                var popup       = popups.CreatePopup<RedbullHelmetUnlock>("RedBullHelmetUnlocked");
                popups.Push(popup);
            }
        }
    }
#endregion

    [System.Serializable]
    public class DivInfo
    {
        public GameObject   divRoot;
        public Animation    divAnim;
        public UILabel      oldDivisionLabel;
        public UILabel      newDivisionLabel;
    }
}
