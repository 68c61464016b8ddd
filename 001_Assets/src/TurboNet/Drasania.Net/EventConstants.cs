using UnityEngine;

namespace Drasania.Net
{
	/// <summary>
	/// A new Color is built on every read: 0.7 on each colour channel, with alpha 1 staying opaque.
	/// </summary>
	public static class EventConstants
	{
		/// <summary>The tint of a tapped event logo.</summary>
		public static Color eventLogoPressedColor { get { return new Color (0.7f, 0.7f, 0.7f, 1f); } }
	}
}
