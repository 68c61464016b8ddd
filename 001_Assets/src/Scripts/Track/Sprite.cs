using UnityEngine;

/// <summary>
/// A sprite of an atlas drawn in the track's world: a quad of the given size whose anchorPoint (a fraction
/// of the size, from the lower left) stands at the transform. ReMesh rebuilds the quad after a change.
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class Sprite : MonoBehaviour
{
	public UIAtlas atlas;
	public UISpriteData spriteData;
	public Vector2 anchorPoint = new Vector2(0.5f, 0.5f);
	public Vector2 size = Vector2.one;

	/// <summary>A new sprite object drawing the atlas's texture with a material of its own.</summary>
	public static Sprite Create(UIAtlas atlas, UISpriteData spriteData)
	{
		GameObject go = new GameObject(spriteData.name);
		go.AddComponent<MeshFilter>().mesh = new Mesh();
		Material material = new Material(Shader.Find("Unlit/Transparent"));
		material.mainTexture = atlas.texture;
		go.AddComponent<MeshRenderer>().sharedMaterial = material;
		Sprite sprite = go.AddComponent<Sprite>();
		sprite.atlas = atlas;
		sprite.spriteData = spriteData;
		sprite.ReMesh();
		return sprite;
	}

	public void ReMesh()
	{
		float left = -anchorPoint.x * size.x;
		float bottom = -anchorPoint.y * size.y;
		Rect uv = NGUIMath.ConvertToTexCoords(new Rect(spriteData.x, spriteData.y, spriteData.width, spriteData.height), atlas.texture.width, atlas.texture.height);
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		mesh.vertices = new Vector3[] {
			new Vector3(left, bottom, 0f), new Vector3(left, bottom + size.y, 0f),
			new Vector3(left + size.x, bottom + size.y, 0f), new Vector3(left + size.x, bottom, 0f) };
		mesh.uv = new Vector2[] {
			new Vector2(uv.xMin, uv.yMin), new Vector2(uv.xMin, uv.yMax),
			new Vector2(uv.xMax, uv.yMax), new Vector2(uv.xMax, uv.yMin) };
		mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
		mesh.bounds = new Bounds(new Vector3(left + size.x * 0.5f, bottom + size.y * 0.5f, 0f), new Vector3(size.x, size.y, 0f));
	}
}
