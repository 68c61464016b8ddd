/*
 * Lays out one tinted swatch per pack color by cloning a template sprite and spacing clones 60
 * units to the right, so the third color sits at x + 120.
 */
using UnityEngine;

public class CustomizeCharacterColorPack : MonoBehaviour {
    [SerializeField]
    private GameObject colorButtonTemplate;

    private System.Collections.Generic.List<GameObject> colorButtons;

    public void Init(CustomizeCharacter.Category.ColorPack pack) {
        for (int i = 0; i < pack.colors.Count; ++i) {
            var color = pack.colors[i];
            var colorButton = (GameObject)Instantiate(colorButtonTemplate);
            var position = colorButtonTemplate.transform.localPosition;
            position.x += 60 * i;
            colorButton.transform.localPosition = position;
            GameObjectTools.AddChild(colorButtonTemplate.transform.parent, colorButton.transform);
            var sprite = colorButton.GetComponent<UISprite>();
            sprite.color = color;
        }
        // Hidden only after the loop, since each clone copies the template's active state when
        // instantiated.
        colorButtonTemplate.SetActive(false);
    }
}
