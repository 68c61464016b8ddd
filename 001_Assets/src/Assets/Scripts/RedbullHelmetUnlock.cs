/*
 * Popup that equips an unlocked helmet. It sets the equipped flag on the private profile, replaces
 * the rider head part in the public profile's bike skin, saves both profiles, then closes itself.
 */
using UnityEngine;

public class RedbullHelmetUnlock : Popup
{
    void OnClickEquip()
    {
        Debug.Log("Equip Red Bull helmet.");
        MonoSingleton<PrivateProfile>.instance.hasRedbullHelmetEquipped = true;
        MonoSingleton<PrivateProfile>.instance.UpdateModificationDateAndSave();

        PublicProfile profile = PublicProfile.GetMe();
        profile.bikeSkin.ReplacePart(BikePart.Head, BikeSkin.redbullHelmetId, "rider");
        profile.UpdateModificationDateAndSave();

        MonoSingleton<PopupSystem>.instance.Pop(null);
    }

    /// <summary>
    /// Releasing Accelerate acts as the equip button; base.Update still runs every frame.
    /// </summary>
    protected override void Update()
    {
        // Ignore input while transitioning or loading.
        if (!SceneLoader.isLoading && !MonoSingleton<MenuSystem>.instance.IsTransitioning())
        {
            // Check for accelerate.
            if (Drasania.Input.GetButtonUp("Accelerate"))
            {
                OnClickEquip();
            }
        }

        base.Update();
    }
}
