using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Finds the player's country (ISO 3166 code, as Nation ids) from the device's region settings.
/// LocateNow answers on the next frame unless StopLocating comes first.
/// </summary>
public class CountryDetection : MonoSingleton<CountryDetection>
{
    public string countryCode { get; private set; }

    Action onLocated;

    public void LocateNow(Action onDone)
    {
        onLocated = onDone;
    }

    public void StopLocating()
    {
        onLocated = null;
    }

    void Update()
    {
        if (onLocated == null)
        {
            return;
        }
        string region = RegionInfo.CurrentRegion.TwoLetterISORegionName;
        countryCode = region.Length == 2 && region != "IV" ? region : null;
        Action onDone = onLocated;
        onLocated = null;
        onDone();
    }
}
