using UnityEngine;

/// <summary>
/// What the device running the game can show: the texture quality it wants, decided by its screen,
/// and how menu widgets are sized for the textures of that quality.
/// </summary>
public static class Platform
{
	public enum TextureQuality
	{
		Low,
		Normal,
		Hi
	}

	public class Device
	{
		public Device(int screenWidth, int screenHeight)
		{
			int shortSide = Mathf.Min(screenWidth, screenHeight);
			wantedQuality = shortSide >= 1080 ? TextureQuality.Hi : shortSide >= 600 ? TextureQuality.Normal : TextureQuality.Low;
		}

		public TextureQuality wantedQuality { get; private set; }

		/// <summary>Track decorations stand twice as far apart on a device of low texture quality: fewer to draw.</summary>
		public float doodadSpacingMultiplier
		{
			get { return wantedQuality == TextureQuality.Low ? 2f : 1f; }
		}
	}

	static Device m_device;

	public static Device device
	{
		get { return m_device ?? (m_device = new Device(Screen.width, Screen.height)); }
	}

	/// <summary>Texture pixels per menu unit: hi-res textures are twice, low-res half the size of normal ones.</summary>
	public static float textureScale
	{
		get
		{
			switch (device.wantedQuality)
			{
			case TextureQuality.Hi:
				return 2f;
			case TextureQuality.Low:
				return 0.5f;
			default:
				return 1f;
			}
		}
	}

	/// <summary>The menu size of a widget measured in texture pixels.</summary>
	public static int GetMenuWidgetSize(int size)
	{
		return Mathf.RoundToInt(size / textureScale);
	}
}
