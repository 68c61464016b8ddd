/*
 * Fetches an event from the servlet "getevent" through the event manager's request handler and
 * keeps it at the path EventManager.GetCachePath gives for its id. GetFiles places each of the
 * event's files at the disk path where EventManager later looks for it.
 */
using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// An event (the current one when eventId is null) from the servlet "getevent", with its files, cached under
	/// Paths.DocumentsPath/Events.
	/// </summary>
	public class CachedEvent :
		FileCache<Event>
	{
		internal readonly EventManager manager;
		readonly String eventId;

		internal CachedEvent (EventManager manager, String eventId) :
			base (EventManager.GetCachePath (eventId))
		{
			this.manager = manager;
			this.eventId = eventId;
		}

		protected override TNRequestHandler requestHandler { get { return manager.requestHandler; } }

		protected override String servlet { get { return "getevent"; } }

		protected override IDictionary<String, object> requestData {
			get { return new Dictionary<String, object> { { "eventId", eventId } }; }
		}

		protected override Event Parse (IDictionary<String, object> data)
		{
			// A missing "event" record gives null, and Event(null) is an empty event whose exists
			// is false.
			return new Event (data.GetValue<IDictionary<String, object>> ("event", null));
		}

		protected override IDictionary<String, String> GetFiles (Event evnt)
		{
			var files = new Dictionary<String, String> ();
			foreach (var file in evnt.files) {
				// Event.files maps a file name to its URL, so the result maps each file's path
				// under the events directory to that URL.
				files [EventManager.GetFilePath (evnt, file.Key)] = file.Value;
			}
			return files;
		}
	}
}
