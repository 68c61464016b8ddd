using UnityEngine;

public static class GameObjectTools
{
	/// <summary>Makes child a child of parent, placed at the parent's origin, unscaled, on the parent's layer.</summary>
	public static void AddChild(this Transform parent, Transform child)
	{
		child.parent = parent;
		child.localPosition = Vector3.zero;
		child.localRotation = Quaternion.identity;
		child.localScale = Vector3.one;
		child.gameObject.layer = parent.gameObject.layer;
	}
}
