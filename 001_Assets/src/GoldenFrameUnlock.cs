/*
 * Shows a one-time popup offering the golden bike frame and equips the frame when the player
 * accepts. CheckAchievement is the static entry point: after an ace, it pushes the popup once the
 * golden_bike_frame achievement is unlocked, as long as the popup has not been shown and the frame
 * is not already equipped. OnClickEquip saves the equipped flag in PrivateProfile, paints the
 * public profile's bike skin gold and closes the popup.
 */
using UnityEngine;

public class GoldenFrameUnlock : Popup {
    void OnClickEquip() {
        Debug.Log("Equip golden frame.");

        MonoSingleton<PrivateProfile>.instance.hasGoldenFrameEquipped = true;
        MonoSingleton<PrivateProfile>.instance.UpdateModificationDateAndSave();

        var profile = PublicProfile.GetMe();
        // The skin is replaced by a new BikeSkin built from the current one before it is refreshed
        // and recolored.
        profile.bikeSkin = new BikeSkin(profile.bikeSkin);
        profile.RefreshSkin();
        // The color 252, 213, 78 with alpha 255 is the gold tint applied to the frame.
        profile.bikeSkin.SetColor( false, null, null, new Color32(252, 213, 78, 255) );
        profile.UpdateModificationDateAndSave();

        MonoSingleton<PopupSystem>.instance.Pop();
    }

    public static void CheckAchievement(bool didAce) {
        var achievementSystem = MonoSingleton<AchievementSystem>.instance;
        var achievement = achievementSystem.GetAchievement( "golden_bike_frame" );
        var wasUnlocked = achievement != null && achievement.unlocked;

        if (didAce && wasUnlocked) {
            var key = "did_show_golden_frame";
            bool didShowGoldenFrame = achievementSystem.GetVariable<bool>(key, false);
            // Having the frame equipped counts as already shown, so a player who equipped it once
            // is never offered the popup again.
            didShowGoldenFrame |= MonoSingleton<PrivateProfile>.instance.hasGoldenFrameEquipped;

            if (!didShowGoldenFrame) {
                achievementSystem.SetVariable<bool>( key, true );
                // The flag is set before the popup is pushed and marked persisting with
                // MergeOperator.Max. For a bool flag, that means a true value should win over
                // false when values are merged.
                achievementSystem.MarkVariableAsPersisting (key, Achievements.MergeOperator.Max);

                var popup = MonoSingleton<PopupSystem>.instance.CreatePopup<GoldenFrameUnlock>("GoldenFrameUnlocked");
                MonoSingleton<PopupSystem>.instance.Push (popup);
            }
        }
    }

    protected override void Update() {
        // Releasing the Accelerate input equips the frame, but not during a scene load or a menu
        // transition.
        if (!SceneLoader.isLoading && !MonoSingleton<MenuSystem>.instance.IsTransitioning() && Drasania.Input.GetButtonUp("Accelerate"))
            OnClickEquip();
        
        base.Update();
    }
}
