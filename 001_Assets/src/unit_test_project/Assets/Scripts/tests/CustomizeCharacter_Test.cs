using System.Collections.Generic;
using SharpUnit;
using UnityEngine;

public class CustomizeCharacter_Test : TestCase
{
    public override void TearDown()
    {
        EngineHost.Reset();
    }

    // The customise screen: a bike colour is tapped; the player's skin takes it and the bike is redrawn.
    [UnitTest]
    public void TestColorTheBike()
    {
        var menu = MonoSingleton<MenuSystem>.instance.CreateMenu<CustomizeCharacter>();
        for (int i = 0; i < 3; i++)
            EngineHost.RunFrame();

        menu.SendMessage("OnClickEquipColorBike", new MenuButton.ClickEvent(new List<string> { "27A600", "505050" }));

        var bike = PublicProfile.GetMe().bikeSkin.GetSkinPart(BikePart.Bike);
        Assert.Equal("27A600", ColorUtil.ColorToHex(bike.colors[0]));
        Transform bikeNode = menu.transform.Find("bikeNode");
        Assert.Equal(1, bikeNode.childCount);
        Assert.True(bikeNode.GetChild(0).GetComponent<MenuBike>().skin == PublicProfile.GetMe().bikeSkin);
    }
}
