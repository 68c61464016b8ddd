/*
 * Holds one result row's widgets, which the ranked RaceResultVS.Init clones, fills, colours and
 * positions.
 */
using UnityEngine;

public class RaceResultVsScore : MonoBehaviour
{
    public UILabel rank;
    public UISprite rankBG;
    public new UILabel name;
    public UILabel time;
    public Transform offset;
    public UISprite bg;
    public UISprite pic;
}
