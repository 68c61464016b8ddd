using UnityEngine;

/// <summary>A division on the division select screen: its button, its lock and the player's flags and aces in it.</summary>
public class DivisionButton : MonoBehaviour {
    public MenuButton button;

    [SerializeField]
    UILabel labelFlags;

    [SerializeField]
    UILabel labelAces;

    [SerializeField]
    UISprite lockIcon;

    public void UpdateStatus(DivisionDescriptor division, int numFlags, int numAces) {
        labelFlags.text = string.Format("{0}/{1}", numFlags, division.tracks.Count);
        labelAces.text = string.Format("{0}/{1}", numAces, division.tracks.Count);
        lockIcon.enabled = !division.unlocked;
        button.GetComponent<UIButton>().isEnabled = division.unlocked;
    }
}
