using System.IO;
using UnityEngine;

/// <summary>The game's resources by name (prefabs, fonts, textures).</summary>
public static class GameResources
{
	/// <summary>True once the high-resolution texture pack is installed (the InstallAssets scene puts it in DocumentsPath/HighresPack).</summary>
	public static bool isHighresPackLoaded
	{
		get { return Directory.Exists(Paths.Combine(Paths.DocumentsPath, "HighresPack")); }
	}

	public static Object LoadPrefab(string name)
	{
		return Resources.Load(name);
	}

	/// <summary>An NGUI atlas: the UIAtlas of the prefab of that name.</summary>
	public static UIAtlas LoadAtlas(string name)
	{
		return Resources.Load<GameObject>(name).GetComponent<UIAtlas>();
	}

	public static Mesh LoadMesh(string name)
	{
		return Resources.Load<Mesh>(name);
	}

	public static Font LoadFont(string name)
	{
		return Resources.Load<Font>(name);
	}

	public static Texture2D LoadTexture(string name)
	{
		return Resources.Load<Texture2D>(name);
	}
}
