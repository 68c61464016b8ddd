using System;
using System.Collections.Generic;
using UnityEngine;

namespace Drasania.Net
{
	/// <summary>
	/// Sends requests to a TurboNet servlet. The request is a form with one field "json" holding the envelope
	/// {game, platform, version, protocolVersion, userId, password, data}, plus an optional binary blob field.
	/// The answer is a JSON object whose "result" is SUCCESS or the name of another ResponseStatus.
	/// </summary>
	public class TNRequestHandler :
		Pollable
	{
		public delegate void TNResponseDelegate (IDictionary<String, object> responseData, Boolean success, ResponseStatus status);

		/// <summary>The server's base URL: the setting TURBONET_URL, by default the server stand-in on this machine.</summary>
		public static String turbonetUrl {
			get { return Environment.GetEnvironmentVariable ("TURBONET_URL") ?? "http://127.0.0.1:8642/turbonet"; }
		}

		readonly HTTPRequestHandler httpRequestHandler = new HTTPRequestHandler ();
		readonly String game;
		readonly String gameVersion;
		readonly String platform;
		readonly String protocolVersion;
		readonly String userId;
		readonly String password;

		public TNRequestHandler (String game, String gameVersion, String platform, String protocolVersion, String userId, String password)
		{
			this.game = game;
			this.gameVersion = gameVersion;
			this.platform = platform;
			this.protocolVersion = protocolVersion;
			this.userId = userId;
			this.password = password;
		}

		/// <summary>
		/// Sends data to the servlet (a path under turbonetUrl, or a whole URL such as an upload URL the server handed out).
		/// </summary>
		public void SendRequest (String servletPath, IDictionary<String, object> data, TNResponseDelegate onResponse, String blobName = null, byte[] blobData = null)
		{
			var envelope = new Dictionary<String, object> ();
			envelope ["game"] = game;
			envelope ["platform"] = platform;
			envelope ["version"] = gameVersion;
			envelope ["protocolVersion"] = protocolVersion;
			if (userId != null) {
				envelope ["userId"] = userId;
				envelope ["password"] = password;
			}
			envelope ["data"] = data;

			var form = new Dictionary<String, object> ();
			form ["json"] = JSON.Serialize (envelope);
			if (blobName != null && blobData != null) {
				form [blobName] = blobData;
			}

			var url = servletPath != null && servletPath.Contains ("://") ? servletPath : turbonetUrl + "/" + servletPath;
			httpRequestHandler.SendRequest (HTTPRequestHandler.Method.POST, url, form, delegate (IWWW www, Boolean success) {
				HandleResponse (www, success, onResponse);
			}, false);
		}

		static void HandleResponse (IWWW www, Boolean success, TNResponseDelegate onResponse)
		{
			String date;
			DateTime serverTime;
			if (www.responseHeaders != null && www.responseHeaders.TryGetValue ("DATE", out date) && DateTime.TryParse (date, out serverTime)) {
				TimeUtil.SetServerTime (serverTime.ToUniversalTime ());
			}

			var responseData = success ? MiniJSON.Json.Deserialize (www.text) as IDictionary<String, object> : null;
			if (!success) {
				responseData = new Dictionary<String, object> { { "errorMessage", www.error } };
				onResponse (responseData, false, ResponseStatus.WWW_ERROR);
			} else if (responseData == null) {
				Debug.LogWarning ("Invalid response from " + www.url + ": " + www.text);
				responseData = new Dictionary<String, object> { { "errorMessage", "Invalid response from server" } };
				onResponse (responseData, false, ResponseStatus.INVALID_RESPONSE);
			} else {
				var result = responseData.GetValue<String> ("result", null);
				ResponseStatus status;
				if (result == null || !Enum.TryParse<ResponseStatus> (result, out status)) {
					status = result == null ? ResponseStatus.INVALID_RESPONSE : ResponseStatus.FAILED;
				}
				onResponse (responseData, status == ResponseStatus.SUCCESS, status);
			}
		}

		public void Poll ()
		{
			httpRequestHandler.Poll ();
		}
	}
}
