using System;
using System.Collections.Generic;
using UnityEngine;

namespace Drasania.Net
{
	/// <summary>
	/// A request sent for real through UnityEngine.WWW: a GET, or a POST of the form's strings and byte arrays.
	/// </summary>
	public class RealWWW :
		IWWW
	{
		readonly WWW www;

		public RealWWW (String url, IDictionary<String, object> form)
		{
			if (form == null) {
				www = new WWW (url);
				return;
			}
			var wwwForm = new WWWForm ();
			foreach (var field in form) {
				if (field.Value is byte[]) {
					wwwForm.AddBinaryData (field.Key, (byte[])field.Value);
				} else {
					wwwForm.AddField (field.Key, Convert.ToString (field.Value));
				}
			}
			www = new WWW (url, wwwForm);
		}

		public String url { get { return www.url; } }

		public String text { get { return www.text; } }

		public byte[] bytes { get { return www.bytes; } }

		public String error { get { return www.error; } }

		public Boolean isDone { get { return www.isDone; } }

		public Dictionary<String, String> responseHeaders { get { return www.responseHeaders; } }
	}
}
