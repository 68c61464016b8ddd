using Drasania.Net;
using SharpUnit;
using UnityEngine;

public class DropDownList_Test : TestCase
{
    public override void TearDown()
    {
        EngineHost.Reset();
    }

    // LoginFlowNation: the player picks a country, then a region, from the drop-down lists.
    [UnitTest]
    public void TestPickCountryAndRegion()
    {
        var popups = MonoSingleton<PopupSystem>.instance;
        var popup = popups.CreatePopup<LoginFlowNation>("LoginFlowNation");
        Nation nation = null;
        Region region = null;
        popup.onClickDone = delegate(Nation n, Region r) { nation = n; region = r; };
        popups.Push(popup);
        EngineHost.RunFrame();

        popup.SendMessage("OnClickCountryDropDownButton");
        UICamera.Notify(popup.transform.Find("countryDropDownList/list/Sweden").gameObject, "OnClick", null);
        popup.SendMessage("OnClickRegionDropDownButton");
        UICamera.Notify(popup.transform.Find("regionDropDownList/list/Gotland County").gameObject, "OnClick", null);
        popup.SendMessage("OnClickDone");

        Assert.Equal("SE", nation.id);
        Assert.Equal("gotlandcounty", region.id);
    }
}
