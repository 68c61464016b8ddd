/*
 * Holds the parts of a level button that UpdateRound fills on each clone, plus its vertical
 * spacing.
 */
using UnityEngine;


public class JamMainLevelButton : MonoBehaviour
{
    public UISprite sprFlag;
    public UISprite sprDisabledFlag;
    public UILabel lblBestScore;
    public UILabel lblButtonText;
    public UIImageButton btnButtonImage;
    public MenuButton menuButton;
    public float heightAndMargins;
}
