using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Drasania.Net
{
	/// <summary>
	/// Sends HTTP requests and calls back, from Poll(), each one whose answer has arrived.
	/// The kind of request made (RealWWW or TestingWWW) is set for all handlers with SetWWWType.
	/// </summary>
	public class HTTPRequestHandler :
		Pollable
	{
		public enum Method
		{
			GET,
			POST
		}

		public delegate void ResponseDelegate (IWWW www, Boolean success);

		static Type wwwType = typeof(RealWWW);

		/// <summary>The request made last, by any handler.</summary>
		public static IWWW latestWww { get; private set; }

		/// <summary>The form (or query) fields of the request made last.</summary>
		public static IDictionary<String, object> latestParameters { get; private set; }

		public static void SetWWWType (Type type)
		{
			wwwType = type;
		}

		class Request
		{
			public IWWW www;
			public ResponseDelegate onResponse;
			public Boolean logResponse;
		}

		readonly List<Request> requests = new List<Request> ();

		public void SendRequest (Method method, String url, IDictionary<String, object> parameters, ResponseDelegate onResponse, Boolean logResponse)
		{
			var form = method == Method.POST ? parameters ?? new Dictionary<String, object> () : null;
			if (logResponse) {
				Debug.Log (method + " " + url);
			}
			var www = (IWWW)Activator.CreateInstance (wwwType, url, form);
			latestWww = www;
			latestParameters = parameters;
			requests.Add (new Request { www = www, onResponse = onResponse, logResponse = logResponse });
		}

		public void Poll ()
		{
			foreach (var request in requests.ToList ()) {
				if (!request.www.isDone) {
					continue;
				}
				requests.Remove (request);
				if (request.logResponse) {
					Debug.Log (request.www.url + " answered: " + (request.www.error ?? request.www.text));
				}
				request.onResponse (request.www, request.www.error == null);
			}
		}
	}
}
