/// <summary>The texture qualities under the names the social code uses for them.</summary>
public static class DeviceQuality
{
	public const Platform.TextureQuality hd = Platform.TextureQuality.Hi;

	public const Platform.TextureQuality normal = Platform.TextureQuality.Normal;
}
