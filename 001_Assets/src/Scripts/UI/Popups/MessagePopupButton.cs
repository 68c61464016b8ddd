/*
 * A PopupButton that adds a public UILabel field; navigation is unchanged.
 */
using UnityEngine;

public class MessagePopupButton : PopupButton
{
    public UILabel label;
}
