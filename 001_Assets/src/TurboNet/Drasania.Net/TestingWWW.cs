using System;
using System.Collections.Generic;
using System.Text;

namespace Drasania.Net
{
	/// <summary>
	/// A request that never reaches the network: a test reads what was sent and sets the answer.
	/// </summary>
	public class TestingWWW :
		IWWW
	{
		public TestingWWW (String url, IDictionary<String, object> form)
		{
			this.url = url;
			responseHeaders = new Dictionary<String, String> ();
		}

		public String url { get; set; }

		public String text { get; set; }

		public byte[] bytes { get { return text == null ? new byte[0] : Encoding.UTF8.GetBytes (text); } }

		public String error { get; set; }

		public Boolean isDone { get; set; }

		public Dictionary<String, String> responseHeaders { get; set; }
	}
}
