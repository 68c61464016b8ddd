using System;
using System.Collections.Generic;
using System.Linq;

namespace Drasania.Net
{
	/// <summary>
	/// Sends GET requests to the Facebook Graph API on behalf of the holder of an access token.
	/// </summary>
	public class FBGraphRequestHandler :
		Pollable
	{
		public delegate void FBResponseDelegate (IDictionary<String, object> responseData, Boolean success, Boolean validAccessToken);

		/// <summary>The Graph API's base URL: the setting FACEBOOK_GRAPH_URL, by default the server stand-in on this machine.</summary>
		public static String graphUrl {
			get { return Environment.GetEnvironmentVariable ("FACEBOOK_GRAPH_URL") ?? "http://127.0.0.1:8642/graph/"; }
		}

		readonly HTTPRequestHandler httpRequestHandler = new HTTPRequestHandler ();
		readonly String accessToken;

		public FBGraphRequestHandler (String accessToken)
		{
			this.accessToken = accessToken;
		}

		public void SendRequest (String path, FBResponseDelegate onResponse)
		{
			var url = graphUrl + path + (path.Contains ("?") ? "&" : "?") + "access_token=" + Uri.EscapeDataString (accessToken ?? "");
			httpRequestHandler.SendRequest (HTTPRequestHandler.Method.GET, url, null, delegate (IWWW www, Boolean success) {
				var responseData = MiniJSON.Json.Deserialize (www.text) as IDictionary<String, object>;
				// The Graph API refuses a token that is invalid or expired with HTTP 400 (or 401).
				String status;
				Boolean refused = www.responseHeaders != null && www.responseHeaders.TryGetValue ("STATUS", out status)
					&& status.Split (' ').Any (part => part == "400" || part == "401");
				onResponse (responseData, success && responseData != null && !responseData.ContainsKey ("error"), !refused);
			}, false);
		}

		/// <summary>The message of a Graph error answer {"error": {"message": ...}}.</summary>
		public static String GetErrorMessage (IDictionary<String, object> responseData)
		{
			var error = responseData.GetValue<IDictionary<String, object>> ("error", null);
			return error.GetValue<String> ("message", "Facebook request failed");
		}

		public void Poll ()
		{
			httpRequestHandler.Poll ();
		}
	}
}
