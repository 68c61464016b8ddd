/*
 * Profile menu whose buttons push the awards, pits and profile-picture menus, while the Twitter
 * and premium buttons only show a not-available alert.
 */
using System;
using UnityEngine;

public class JamProfile : Menu
{
    void OnClickAwards()
    {
        MonoSingleton<MenuSystem>.instance.Push("Awards");
    }

    void OnClickPits()
    {
        MonoSingleton<MenuSystem>.instance.Push("Pits");
    }

    void OnClickProfilePicture()
    {
        MonoSingleton<MenuSystem>.instance.Push(new string[]{"JamProfilePic"});
    }

    void OnClickTwitter()
    {
        Alert.Show(Language.Get("NOT YET AVAILABLE"), Alert.Type.Ok, null);
    }

    void OnClickPremium()
    {
        Alert.Show(Language.Get("NOT YET AVAILABLE"), Alert.Type.Ok, null);
    }
}
