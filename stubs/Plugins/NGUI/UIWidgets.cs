// Stand-in for NGUI's widgets (UIRect, UIWidget, UILabel, UISprite, UITexture, UIPanel, UIAtlas, UISpriteData,
// UIDrawCall). Nothing is drawn: widgets hold their state (text, sprite, size, depth, colour, pivot) for the
// game's code and for the Player's `show`; rebuilding draw calls (MarkAsChanged, Refresh) has nothing to do.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	Color mColor = Color.white;
	Material mMaterial;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public int depth { get; set; }
	public int width { get; set; } = 100;
	public int height { get; set; } = 100;
	public Pivot pivot { get; set; } = Pivot.Center;
	public Pivot rawPivot { get { return pivot; } set { pivot = value; } }
	// A widget of a prefab draws with its atlas's or texture's material: here a blank one until one is set.
	public virtual Material material { get { return mMaterial ?? (mMaterial = new Material((Shader)null)); } set { mMaterial = value; } }
	// Nothing is drawn, so no widget has a draw call.
	public UIDrawCall drawCall { get { return null; } }
	public virtual Vector4 border { get { return new Vector4(); } }

	public virtual void MarkAsChanged() { }
	public virtual void MakePixelPerfect() { }
}

public static class NGUIText
{
	public enum Alignment { Automatic, Left, Center, Right, Justified }
}

public class UILabel : UIWidget
{
	string mText = "";

	public string text { get { return mText; } set { mText = value ?? ""; } }
	public Font trueTypeFont { get; set; }
	public int fontSize { get; set; } = 16;
	public NGUIText.Alignment alignment { get; set; }
	public int maxLineCount { get; set; }

	// The printed text's size: glyphs half as wide as the font size, one font size per line.
	public Vector2 printedSize
	{
		get
		{
			int longest = 0;
			string[] lines = mText.Split('\n');
			foreach (string line in lines) longest = System.Math.Max(longest, line.Length);
			return new Vector2(longest * fontSize * 0.5f, (mText.Length == 0 ? 0 : lines.Length) * fontSize);
		}
	}
}

public abstract class UIBasicSprite : UIWidget
{
	float mFillAmount = 1f;

	public float fillAmount { get { return mFillAmount; } set { mFillAmount = System.Math.Clamp(value, 0f, 1f); } }
}

public class UISprite : UIBasicSprite
{
	public UIAtlas atlas { get; set; }
	public string spriteName { get; set; }

	// Takes the size of the sprite in its atlas.
	public override void MakePixelPerfect()
	{
		UISpriteData sprite = atlas != null && spriteName != null ? atlas.GetSprite(spriteName) : null;
		if (sprite == null || sprite.width <= 0 || sprite.height <= 0) return;
		width = sprite.width;
		height = sprite.height;
	}
}

public class UITexture : UIBasicSprite
{
	public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
}

public class UIPanel : UIRect
{
	float mAlpha = 1f;

	public override float alpha { get { return mAlpha; } set { mAlpha = System.Math.Clamp(value, 0f, 1f); } }
	public Vector2 clipOffset { get; set; }
	// Clip area: x, y = centre, z = width, w = height (panel space, before clipOffset).
	public Vector4 baseClipRegion { get; set; }
	public bool widgetsAreStatic;
	public float width { get { return baseClipRegion.z; } }
	public float height { get { return baseClipRegion.w; } }

	public void Refresh() { }
}

public class UISpriteData
{
	public string name;
	public int x;
	public int y;
	public int width;
	public int height;
}

public class UIAtlas : MonoBehaviour
{
	readonly Dictionary<string, UISpriteData> mSprites = new Dictionary<string, UISpriteData>();
	Texture mTexture;

	public Material spriteMaterial { get; set; }

	public Texture texture { get { return spriteMaterial != null && spriteMaterial.mainTexture != null ? spriteMaterial.mainTexture : mTexture ?? (mTexture = new Texture()); } }

	// The atlas data is not shipped: a sprite is an empty area of the atlas, made when first asked for.
	public UISpriteData GetSprite(string name)
	{
		UISpriteData sprite;
		if (!mSprites.TryGetValue(name, out sprite))
			mSprites[name] = sprite = new UISpriteData { name = name };
		return sprite;
	}

	// Picks the texture for the device's quality; there is a single blank texture here.
	public void SetTextureQuality() { }
}

public class UIDrawCall : MonoBehaviour
{
}
