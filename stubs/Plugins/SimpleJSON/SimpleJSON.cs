// Stand-in for the SimpleJSON library (JSON.Parse, JSONNode), read on top of MiniJSON. A missing key gives a
// node whose Value is "" and whose string conversion is null, as in SimpleJSON.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SimpleJSON
{
	public class JSONNode
	{
		readonly object data;

		internal JSONNode(object data) { this.data = data; }

		public virtual JSONNode this[string aKey]
		{
			get
			{
				var dict = data as Dictionary<string, object>;
				object value = null;
				if (dict != null) dict.TryGetValue(aKey, out value);
				return new JSONNode(value);
			}
		}

		public virtual string Value
		{
			get
			{
				if (data == null || data is Dictionary<string, object> || data is List<object>) return "";
				if (data is bool) return (bool)data ? "true" : "false";
				return Convert.ToString(data, CultureInfo.InvariantCulture);
			}
		}

		public static implicit operator string(JSONNode d) { return d == null || d.data == null ? null : d.Value; }
	}

	public static class JSON
	{
		// null when the text is not JSON.
		public static JSONNode Parse(string aJSON)
		{
			object data = MiniJSON.Json.Deserialize(aJSON);
			return data == null ? null : new JSONNode(data);
		}
	}
}
