/*
 * Refreshes one pits list entry for an achievement-locked item. The button text and the tint of
 * the graphic show whether the item is equipped. The cup icons and the equip button depend on
 * whether the achievement named by achievementKey is unlocked. The requirement label shows the
 * description of the one achievement this achievement depends on.
 */
using UnityEngine;

public class EquipAchievementItem : PitsItem {
    // Holders

    [SerializeField] UILabel equipLabel;
    [SerializeField] UISprite graphics;

    [SerializeField] GameObject requirements;
    [SerializeField] GameObject cupEnabled;
    [SerializeField] GameObject cupDisabled;
    [SerializeField] UILabel requirementLabel;

    // Settings

    [SerializeField] MenuButton equipButton;
    [SerializeField] string equipButtonText;
    [SerializeField] string unequipButtonText;
    [SerializeField] string achievementKey;

    public void UpdateItem(bool equipped) {
        equipLabel.text = equipped ? unequipButtonText : equipButtonText;
        // Gray marks an item that is not equipped.
        graphics.color = equipped ? Color.white : Color.gray;
        requirements.SetActive( true );

        var achievement = MonoSingleton<AchievementSystem>.instance.GetAchievement( this.achievementKey );
        var enabled = (achievement != null && achievement.unlocked);
        cupEnabled.SetActive( enabled );
        cupDisabled.SetActive( !enabled );

        // The equip button is shown only once the achievement is unlocked, so locked items cannot
        // be equipped from here.
        equipButton.gameObject.SetActive( enabled );

        Achievements.UnlockedAchievementRequirement requirement = null;
        // A requirement is read only when the achievement has exactly one requirement and that
        // requirement is an UnlockedAchievementRequirement. In every other case requirement stays
        // null.
        if (achievement != null && achievement.requirements.Count == 1)
            requirement = achievement.requirements[0] as Achievements.UnlockedAchievementRequirement;
        
        // If the lookup throws, including when requirement is null, the exception is logged and
        // the requirements block is hidden. This reverses the SetActive(true) made earlier in this
        // method.
        try {
            requirementLabel.text = MonoSingleton<AchievementSystem>.instance.GetAchievement( requirement.achievementId ).description;
        } catch (System.Exception e) {
            Debug.LogException(e);
            requirements.SetActive( false );
        }
    }
}
