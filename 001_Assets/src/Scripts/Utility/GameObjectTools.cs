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

	/// <summary>A copy of the prefab (made a sibling of it when the prefab is in the scene); its component T.</summary>
	public static T Instantiate<T>(GameObject prefab) where T : Component
	{
		GameObject copy = Object.Instantiate(prefab) as GameObject;
		copy.transform.parent = prefab.transform.parent;
		return copy.GetComponent<T>();
	}

	/// <summary>Puts the object and all its children on the layer.</summary>
	public static void SetLayer(this GameObject gameObject, int layer)
	{
		gameObject.layer = layer;
		foreach (Transform child in gameObject.transform)
		{
			child.gameObject.SetLayer(layer);
		}
	}
}
