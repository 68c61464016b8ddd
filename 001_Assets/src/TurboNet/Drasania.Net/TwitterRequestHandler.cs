using System;
using System.Collections.Generic;
using System.Linq;

namespace Drasania.Net
{
	/// <summary>
	/// Sends requests to the Twitter REST API for the signed-in Twitter session.
	/// An answer is a JSON object (dictionary) or array (list); a refusal {"errors": [{"code", "message"}]}.
	/// </summary>
	public class TwitterRequestHandler :
		Pollable
	{
		public delegate void TwitterResponseDelegate (Boolean success, IDictionary<String, object> dictionary, IList<object> list, String error, Int32? errorCode);

		/// <summary>The REST API's base URL: the setting TWITTER_API_URL, by default the server stand-in on this machine.</summary>
		public static String apiUrl {
			get { return Environment.GetEnvironmentVariable ("TWITTER_API_URL") ?? "http://127.0.0.1:8642/twitter/1.1/"; }
		}

		/// <summary>The access token of the signed-in Twitter session, set by the Twitter sign-in; every request carries it.</summary>
		public static String accessToken { get; set; }

		readonly HTTPRequestHandler httpRequestHandler = new HTTPRequestHandler ();

		/// <summary>Sends to the API path (a leading '/' is allowed); GET parameters go in the query, POST ones in the form.</summary>
		public void SendRequest (HTTPRequestHandler.Method method, String path, IDictionary<String, object> parameters, TwitterResponseDelegate onResponse)
		{
			var query = new List<String> { "access_token=" + Uri.EscapeDataString (accessToken ?? "") };
			if (method == HTTPRequestHandler.Method.GET && parameters != null) {
				query.AddRange (parameters.Select (p => p.Key + "=" + Uri.EscapeDataString (Convert.ToString (p.Value))));
			}
			path = path.TrimStart ('/');
			var url = apiUrl + path + (path.Contains ("?") ? "&" : "?") + String.Join ("&", query.ToArray ());
			httpRequestHandler.SendRequest (method, url, method == HTTPRequestHandler.Method.POST ? parameters : null, delegate (IWWW www, Boolean success) {
				var response = MiniJSON.Json.Deserialize (www.text);
				var dictionary = response as IDictionary<String, object>;
				var errors = dictionary.GetValue<IList<object>> ("errors", null);
				if (errors != null && errors.Count > 0) {
					var first = errors [0] as IDictionary<String, object>;
					onResponse (false, dictionary, null, first.GetValue<String> ("message", "Twitter request failed"), first.GetValue<Int32?> ("code", null));
				} else if (!success || response == null) {
					onResponse (false, dictionary, null, www.error ?? "Invalid response from Twitter", null);
				} else {
					onResponse (true, dictionary, response as IList<object>, null, null);
				}
			}, false);
		}

		public void Poll ()
		{
			httpRequestHandler.Poll ();
		}
	}
}
