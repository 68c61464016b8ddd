using UnityEngine;

/// <summary>The game's resources by name (prefabs, fonts, textures).</summary>
public static class GameResources
{
	public static Object LoadPrefab(string name)
	{
		return Resources.Load(name);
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
