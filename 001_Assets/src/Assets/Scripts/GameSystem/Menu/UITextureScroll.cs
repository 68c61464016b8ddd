/*
 * Scrolls a UITexture's UV rectangle by scrollSpeed per second and keeps only the fractional part,
 * so 0.98 + 0.05 becomes 0.03.
 */
using UnityEngine;

public class UITextureScroll : MonoBehaviour 
{
    [SerializeField]
    private Vector2 scrollSpeed = Vector2.zero;

    private UITexture uiTexture;

	// Use this for initialization
	void Start ()
    {
        uiTexture = GetComponent<UITexture>();	
	}
	
	// Update is called once per frame
	void Update () 
    {
        Rect uv = uiTexture.uvRect;

        Vector2 xy;
        xy.x = uv.x + scrollSpeed.x * Time.deltaTime;
        xy.y = uv.y + scrollSpeed.y * Time.deltaTime;

        xy.x -= (int)xy.x;
        xy.y -= (int)xy.y;

        uv.x = xy.x;
        uv.y = xy.y;

        uiTexture.uvRect = uv;
	}
}
