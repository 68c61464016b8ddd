using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// A sponsor event of the jam: its texts and the files (atlas, textures) that skin the jam screens.
	/// The server answers a missing event with an empty one (exists false).
	/// </summary>
	public class Event
	{
		public const String atlasFile = "atlas";

		public Event (IDictionary<String, object> data)
		{
			texts = new Dictionary<String, String> ();
			files = new Dictionary<String, String> ();
			if (data == null) {
				return;
			}
			id = data.GetRequiredValue<String> ("id");
			exists = true;
			foreach (var text in data.GetValue<IDictionary<String, object>> ("texts", new Dictionary<String, object> ())) {
				texts [text.Key] = (String)text.Value;
			}
			foreach (var file in data.GetValue<IDictionary<String, object>> ("files", new Dictionary<String, object> ())) {
				files [file.Key] = (String)file.Value;
			}
		}

		public String id { get; private set; }

		public Boolean exists { get; private set; }

		public Dictionary<String, String> texts { get; private set; }

		/// <summary>File name to URL; the file "atlas" holds the event's sprites.</summary>
		public Dictionary<String, String> files { get; private set; }
	}
}
