// Stand-in for NGUI's controls (UIButton, UIInput, UIGrid, UIScrollView, UIProgressBar, UICamera, ...).
// Taps arrive as OnClick messages (UICamera.Notify, used by the Player); there is no touch input, so no drags:
// scroll views move only when the game moves them, and every move lands at its end position at once.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour
{
}

public class UIButtonColor : UIWidgetContainer
{
	public Color hover = Color.white;
	public Color pressed = Color.white;
	public Color disabledColor = Color.gray;
	public float duration = 0.2f;

	public Color defaultColor { get; set; } = Color.white;
}

public class UIButton : UIButtonColor
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	// A button takes taps while it is enabled and its collider (if any) is enabled.
	public virtual bool isEnabled
	{
		get { Collider col = collider; return enabled && (col == null || col.enabled); }
		set { Collider col = collider; if (col != null) col.enabled = value; else enabled = value; }
	}

	public UISprite sprite { get { return GetComponent<UISprite>() ?? GetComponentInChildren<UISprite>(); } }

	// The idle sprite is the target sprite's; the pressed one is only kept (nothing is drawn).
	public string normalSprite { get { UISprite s = sprite; return s != null ? s.spriteName : null; } set { UISprite s = sprite; if (s != null) s.spriteName = value; } }
	public string pressedSprite { get; set; }

	void OnClick()
	{
		if (current != null || !isEnabled) return;
		current = this;
		try { EventDelegate.Execute(onClick); } finally { current = null; }
	}
}

public class UIImageButton : MonoBehaviour
{
}

public class UIInput : MonoBehaviour
{
	public enum KeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }
	public delegate char OnValidate(string text, int charIndex, char addedChar);

	public static UIInput current;

	public int characterLimit;
	public KeyboardType keyboardType;
	public OnValidate onValidate;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	UILabel mLabel;
	string mValue = "";

	// The label showing the text: the one under the input, made when there is none.
	public UILabel label
	{
		get { return mLabel ?? (mLabel = GetComponentInChildren<UILabel>() ?? NGUITools.AddChild<UILabel>(gameObject)); }
	}

	// Text set here goes through onValidate and characterLimit, as typed text does; a change runs onChange.
	public string value
	{
		get { return mValue; }
		set
		{
			var text = new StringBuilder();
			foreach (char added in value ?? "")
			{
				char c = onValidate != null ? onValidate(text.ToString(), text.Length, added) : added;
				if (c != 0) text.Append(c);
			}
			if (characterLimit > 0 && text.Length > characterLimit) text.Length = characterLimit;
			bool changed = mValue != text.ToString();
			mValue = text.ToString();
			label.text = mValue;
			if (!changed) return;
			current = this;
			try { EventDelegate.Execute(onChange); } finally { current = null; }
		}
	}

	// The keyboard's Done: runs onSubmit, or when nothing is hooked there, sends OnSubmit(value) upwards.
	public void Submit()
	{
		current = this;
		try
		{
			if (onSubmit.Count > 0) EventDelegate.Execute(onSubmit);
			else gameObject.SendMessageUpwards("OnSubmit", mValue, SendMessageOptions.DontRequireReceiver);
		}
		finally { current = null; }
	}
}

public class UIProgressBar : UIWidgetContainer
{
	float mValue = 1f;
	float mAlpha = 1f;

	public float value { get { return mValue; } set { mValue = System.Math.Clamp(value, 0f, 1f); } }

	// The bar's alpha is the alpha of its widgets.
	public float alpha
	{
		get { return mAlpha; }
		set
		{
			mAlpha = value;
			foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true)) w.alpha = value;
		}
	}
}

public class UIGrid : UIWidgetContainer
{
	public enum Arrangement { Horizontal, Vertical }
	public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	// Like NGUI, the grid lays out its children once when it starts, then switches itself off.
	void Start()
	{
		Reposition();
		enabled = false;
	}

	// Puts the active children one cell apart, in order (by name when sorting is Alphabetic).
	public void Reposition()
	{
		var children = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform child = transform.GetChild(i);
			if (child.gameObject.activeSelf) children.Add(child);
		}
		if (sorting == Sorting.Alphabetic) children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		for (int i = 0; i < children.Count; ++i)
		{
			float z = children[i].localPosition.z;
			children[i].localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * i, 0f, z) : new Vector3(0f, -cellHeight * i, z);
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

	public Movement movement = Movement.Horizontal;

	// Momentum comes from dragging, and nothing drags here.
	public Vector3 currentMomentum { get; set; }

	// Moves the content and the panel's clip area together, so the clip area shows what lies `relative` away.
	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition = transform.localPosition + relative;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel == null) return;
		Vector2 offset = panel.clipOffset;
		offset.x -= relative.x;
		offset.y -= relative.y;
		panel.clipOffset = offset;
	}

	// Scrolls back to the start: the content's top-left corner at the clip area's top-left corner.
	public void ResetPosition()
	{
		Vector3 min, max, areaMin, areaMax;
		if (!ContentAndArea(out min, out max, out areaMin, out areaMax)) return;
		Vector3 move = new Vector3(areaMin.x - min.x, areaMax.y - max.y, 0f);
		MoveRelative(Restrict(move));
	}

	// Scrolls the least distance that keeps the clip area inside the content (or the content inside the clip
	// area, when it is smaller); true when it had to move.
	public bool RestrictWithinBounds(bool instant)
	{
		Vector3 min, max, areaMin, areaMax;
		if (!ContentAndArea(out min, out max, out areaMin, out areaMax)) return false;
		Vector3 move = Restrict(new Vector3(Constrain(min.x, max.x, areaMin.x, areaMax.x),
			Constrain(min.y, max.y, areaMin.y, areaMax.y), 0f));
		if (move.x * move.x + move.y * move.y < 0.1f) return false;
		MoveRelative(move);
		return true;
	}

	// How far the content must move along one axis to be kept within the clip area (NGUI's rule: content
	// larger than the area may lie anywhere that covers it).
	static float Constrain(float min, float max, float areaMin, float areaMax)
	{
		float diff = (max - min) - (areaMax - areaMin);
		if (diff > 0f) { areaMin -= diff; areaMax += diff; }
		float move = 0f;
		if (min < areaMin) move += areaMin - min;
		if (max > areaMax) move -= max - areaMax;
		return move;
	}

	Vector3 Restrict(Vector3 move)
	{
		if (movement == Movement.Horizontal) move.y = 0f;
		else if (movement == Movement.Vertical) move.x = 0f;
		return move;
	}

	bool ContentAndArea(out Vector3 min, out Vector3 max, out Vector3 areaMin, out Vector3 areaMax)
	{
		areaMin = areaMax = new Vector3();
		UIPanel panel = GetComponent<UIPanel>();
		if (!NGUIMath.WidgetExtent(transform, out min, out max) || panel == null || panel.width <= 0f || panel.height <= 0f)
			return false;
		Vector4 clip = panel.baseClipRegion;
		float cx = clip.x + panel.clipOffset.x, cy = clip.y + panel.clipOffset.y;
		areaMin = new Vector3(cx - clip.z * 0.5f, cy - clip.w * 0.5f, 0f);
		areaMax = new Vector3(cx + clip.z * 0.5f, cy + clip.w * 0.5f, 0f);
		return true;
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}

public class UIAnchor : MonoBehaviour
{
	public Camera uiCamera;
}

public class UICamera : MonoBehaviour
{
	// Delivers an NGUI event (OnClick, OnPress, ...) to an active object; no receiver is required.
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy)
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}
}
