/*
 * Loads the nations and their regions from nations.json on first use and keeps them in one static
 * list for the rest of the run. GetNation and GetRegion look entries up by id in that list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Drasania.Net
{
	/// <summary>
	/// A nation with national leaderboards (id: its ISO country code), and its regions; read from the game's content file nations.json.
	/// </summary>
	public class Nation
	{
		static List<Nation> loadedNations;

		Nation (String id, String name, List<Region> regions)
		{
			this.id = id;
			this.name = name;
			this.regions = regions;
		}

		public static List<Nation> nations {
			get {
				if (loadedNations == null) {
					// The list is assigned only after the whole chain finishes. If reading throws,
					// loadedNations stays null and the next access reads the file again. A nation
					// with no regions entry gets an empty list.
					loadedNations = JSON.LoadFromFile (Path.Combine (Paths.AppContentDataPath, "nations.json"))
						.GetRequiredValue<List<object>> ("nations")
						.Cast<IDictionary<String, object>> ()
						.Select (nation => new Nation (nation.GetRequiredValue<String> ("id"),
							nation.GetRequiredValue<String> ("name"),
							nation.GetValue<List<object>> ("regions", new List<object> ())
								.Cast<IDictionary<String, object>> ()
								.Select (region => new Region (region.GetRequiredValue<String> ("id"), region.GetRequiredValue<String> ("name")))
								.ToList ()))
						.ToList ();
				}
				return loadedNations;
			}
		}

		public static Nation GetNation (String id)
		{
			// Returns null when no nation has this id. Ids are compared by exact, case-sensitive
			// string equality.
			return nations.FirstOrDefault (nation => nation.id == id);
		}

		public String id { get; private set; }

		public String name { get; private set; }

		public List<Region> regions { get; private set; }

		public Region GetRegion (String id)
		{
			return regions.FirstOrDefault (region => region.id == id);
		}
	}
}
