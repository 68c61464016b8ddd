using System;

namespace Drasania.Net
{
	/// <summary>A region of a nation with its own leaderboards.</summary>
	public class Region
	{
		public Region (String id, String name)
		{
			this.id = id;
			this.name = name;
		}

		public String id { get; private set; }

		public String name { get; private set; }
	}
}
