/// <summary>
/// Adds nothing to Popup. TrackSelect pushes this name for locked bonus tracks.
/// </summary>
public class BonusTrackLockedPopup : Popup
{
}
