using System;

public static class UUID
{
	/// <summary>A new random identifier, as 32 lower-case hex digits.</summary>
	public static string Generate()
	{
		return Guid.NewGuid().ToString("N");
	}
}
