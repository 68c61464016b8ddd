/*
 * Popup where the player picks a country and, if that country has regions, a region, then hands
 * both to onClickDone. Start preselects the detected country and wires a handler that resets and
 * rebuilds the region list on every country change. Done refuses to close until the required
 * choices are made.
 */
using System;
using System.Linq;
using UnityEngine;

using Drasania.Net;

public class LoginFlowNation : Popup
{
    public Action<Nation, Region> onClickDone;
    public Action onClickCancel;

    [SerializeField] DropDownList countryDropDownList = null;
    [SerializeField] DropDownList regionDropDownList = null;
    [SerializeField] GameObject regionLabel = null;
    [SerializeField] GameObject regionDropDownButton = null;

    private Nation nation;
    private Region region;

    protected override void Start ()
    {
        base.Start();

        regionLabel.SetActive(false);
        regionDropDownButton.SetActive(false);

        // First, find locale

        Action<string> onSelectLocale = delegate(string nationStr)
        {
            // Ignores empty selections and reselecting the current country, so a chosen region
            // survives picking the same country again.
            if (string.IsNullOrEmpty(nationStr))
                return;

            var newNation = Nation.nations.First(n => n.name == nationStr);
            if (newNation == nation)
                return;
            nation = newNation;

            // A new country invalidates the old region, which stays null until the region list
            // reports a choice.
            region = null;

            bool hasRegions = nation.regions.Any();
            regionLabel.SetActive(hasRegions);
            regionDropDownButton.SetActive(hasRegions);

            if (hasRegions)
            {
                regionDropDownList.Init(
                    nation.regions.Select(r => r.name).ToList(), 
                    0, 
                    Language.Get("Region"));

                regionDropDownList.onSelect = delegate(string regionStr)
                {
                    if (string.IsNullOrEmpty(regionStr))
                        return;

                    region = nation.regions.First(r => r.name == regionStr);
                };
            }
        };

        // Falls back to US when the detected code is unknown. If US is also missing, FindIndex
        // returns -1, which is clamped to the first country.
        int index = Nation.nations.FindIndex(n => n.id == CountryDetection.instance.countryCode);
        if (index < 0)
            index = Mathf.Max(0, Nation.nations.FindIndex(n => n.id == "US"));

        countryDropDownList.Init(Nation.nations.Select(n => n.name).ToList(), index);
        // onSelect is assigned after Init, so the preselected country is applied by the direct
        // call that follows.
        countryDropDownList.onSelect = onSelectLocale;

        // This sets current nation and subsequently the regions
        onSelectLocale(Nation.nations[index].name);
    }

    void OnClickDone()
    {
        // Ignored while either list is open. A region is required only when the country has
        // regions, and DoBack runs before the callback.
        if (countryDropDownList.isOpen || regionDropDownList.isOpen)
            return;

        if (nation == null)
        {
            Alert.Show(Language.Get("CheckCountry"), Alert.Type.Ok);
            return;
        }

        if ((region == null) && (nation.regions.Count > 0))
        {
            Alert.Show(Language.Get("CheckRegion"), Alert.Type.Ok);
            return;
        }

        DoBack();
        if (onClickDone != null)
            onClickDone(nation, region);
    }

    void OnClickCancel()
    {
        DoBack();
        if (onClickCancel != null)
            onClickCancel();
    }

    /// <summary>
    /// Opening one list closes the other, so at most one list is open at a time.
    /// </summary>
    public void OnClickCountryDropDownButton()
    {
        countryDropDownList.Toggle();

        if (regionDropDownList.isOpen)
            regionDropDownList.Toggle();
    }

    public void OnClickRegionDropDownButton()
    {
        regionDropDownList.Toggle();

        if (countryDropDownList.isOpen)
            countryDropDownList.Toggle();
    }
}
