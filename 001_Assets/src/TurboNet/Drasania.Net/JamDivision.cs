using System;
using System.Collections.Generic;
using System.IO;

namespace Drasania.Net
{
	/// <summary>
	/// The player's jam division, kept in a file; a round with another division makes it a new division
	/// (isNewDivision) until the jam screen has announced it and saved.
	/// </summary>
	public class JamDivision
	{
		readonly String filePath;

		internal JamDivision (String filePath)
		{
			this.filePath = filePath;
			if (File.Exists (filePath)) {
				var data = JSON.LoadFromFile (filePath);
				division = data.GetValue<int> ("division", 0);
				previousDivision = data.GetValue<int> ("previousDivision", 0);
				isNewDivision = data.GetValue<Boolean> ("isNewDivision", false);
			}
		}

		public int division { get; private set; }

		public int previousDivision { get; private set; }

		public Boolean isNewDivision { get; set; }

		internal void Update (int newDivision)
		{
			if (newDivision == 0 || newDivision == division) {
				return;
			}
			previousDivision = division == 0 ? newDivision : division;
			division = newDivision;
			isNewDivision = true;
			Save ();
		}

		public void Save ()
		{
			JSON.SaveToFile (filePath, new Dictionary<String, object> {
				{ "division", division },
				{ "previousDivision", previousDivision },
				{ "isNewDivision", isNewDivision }
			});
		}
	}
}
