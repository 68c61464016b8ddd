/*
 * Fills the buttons in riderButton and bikeButton with the same color item's colors, purchase key
 * and name, so both carry identical click arguments.
 */
using UnityEngine;

public class CustomizeCharacterColorItem : MonoBehaviour {

    [SerializeField]
    private CustomizeCharacterColorItemButton riderButton;
    [SerializeField]
    private CustomizeCharacterColorItemButton bikeButton;

    public void Init(CustomizeCharacter.Category.ColorItem item) {
        var primary = item.color;
        riderButton.Init(primary, item.secondaryColor, item.purchaseKey, item.name);
        bikeButton.Init(primary, item.secondaryColor, item.purchaseKey, item.name);
    }
	
}
