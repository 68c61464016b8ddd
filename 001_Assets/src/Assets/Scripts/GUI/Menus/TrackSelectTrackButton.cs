// Simple container class used simply to associate track with button
using UnityEngine;

/// <summary>
/// Set by TrackSelect.SetTrackButton and read back in TrackSelect.ClickTrack.
/// </summary>
public class TrackSelectTrackButton : MonoBehaviour
{
	public TrackDescriptor trackDesc;
}
