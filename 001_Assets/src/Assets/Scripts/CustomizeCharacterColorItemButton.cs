/*
 * Tints a color button's background and stores four click arguments: primary and secondary colors
 * as hex strings, then purchase id and name.
 */
using UnityEngine;

public class CustomizeCharacterColorItemButton : MonoBehaviour {

    [SerializeField]
    private UISprite background;

    public void Init(Color32 primary, Color32 secondary, string purchaseId, string packName) {
        background.color = primary;
        var menuButton = GetComponent<MenuButton>();
        // ClickColor parses arguments 0 and 1 back with ColorUtil.HexToColor, so their positions
        // must match.
        menuButton.SetArgument(0, ColorUtil.ColorToHex(primary));
        menuButton.SetArgument(1, ColorUtil.ColorToHex(secondary));
        menuButton.SetArgument(2, purchaseId);
        menuButton.SetArgument(3, packName);
    }
	
}
