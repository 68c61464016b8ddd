// Stand-in for NGUI's helpers NGUITools (making children, sprites and colliders) and NGUIMath (texture
// coordinates, widget bounds). Positions are local positions summed up the hierarchy (no rotation or scale).
using UnityEngine;

public static class NGUITools
{
	// A new child of `parent` named after T (without NGUI's "UI" prefix), in the parent's layer, carrying a T.
	public static T AddChild<T>(GameObject parent) where T : Component
	{
		string name = typeof(T).Name;
		var go = new GameObject(name.StartsWith("UI") ? name.Substring(2) : name);
		go.layer = parent.layer;
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		return go.AddComponent<T>();
	}

	// A child sprite drawn above the widgets already under `go`.
	public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName)
	{
		int depth = 0;
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true)) depth = System.Math.Max(depth, w.depth + 1);
		UISprite sprite = AddChild<UISprite>(go);
		sprite.depth = depth;
		sprite.atlas = atlas;
		sprite.spriteName = spriteName;
		return sprite;
	}

	// A trigger BoxCollider covering the widgets of `go` and its children (the existing one is resized).
	public static BoxCollider AddWidgetCollider(GameObject go)
	{
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box == null)
		{
			box = go.AddComponent<BoxCollider>();
			box.isTrigger = true;
		}
		Vector3 min, max;
		NGUIMath.WidgetExtent(go.transform, out min, out max);
		box.center = new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, 0f);
		box.size = new Vector3(max.x - min.x, max.y - min.y, 0f);
		return box;
	}
}

public static class NGUIMath
{
	// Pixel rectangle (from the atlas's top-left) -> texture coordinates (0..1, from the bottom-left).
	public static Rect ConvertToTexCoords(Rect rect, int width, int height)
	{
		if (width == 0 || height == 0) return rect;
		return new Rect(rect.x / width, 1f - (rect.y + rect.height) / height, rect.width / width, rect.height / height);
	}

	// The box around the active widgets under `trans`, relative to `trans`.
	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		Vector3 min, max;
		WidgetExtent(trans, out min, out max);
		return new Bounds { size = new Vector3(max.x - min.x, max.y - min.y, 0f) };
	}

	// Corners of the box around the enabled widgets of active objects under `root`, in root's space;
	// false (and zero corners) when there are none.
	internal static bool WidgetExtent(Transform root, out Vector3 min, out Vector3 max)
	{
		min = max = Vector3.zero;
		bool found = false;
		foreach (UIWidget w in root.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			Vector3 pos = Vector3.zero;
			for (Transform t = w.transform; t != null && t != root; t = t.parent) pos = pos + t.localPosition;
			float px = (int)w.pivot % 3 * 0.5f, py = 1f - (int)w.pivot / 3 * 0.5f;
			float x0 = pos.x - px * w.width, y0 = pos.y - py * w.height;
			if (!found || x0 < min.x) min.x = x0;
			if (!found || y0 < min.y) min.y = y0;
			if (!found || x0 + w.width > max.x) max.x = x0 + w.width;
			if (!found || y0 + w.height > max.y) max.y = y0 + w.height;
			found = true;
		}
		return found;
	}
}
