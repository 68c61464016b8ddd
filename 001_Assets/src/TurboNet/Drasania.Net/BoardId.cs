using System;
using System.Collections.Generic;
using Drasania.Net;

/// <summary>
/// A leaderboard id: parts separated by '|'. A board of one division, nation or region of a track's (global) board
/// is the global id with one more part: "division:N", "nation:CC" or "region:CC:regionId".
/// </summary>
public class BoardId
{
	const char Separator = '|';
	const string DivisionScope = "division:";
	const string NationScope = "nation:";
	const string RegionScope = "region:";

	public BoardId(string id)
	{
		this.id = id;
	}

	public string id { get; private set; }

	string scope
	{
		get
		{
			int index = id.LastIndexOf(Separator);
			string last = index < 0 ? "" : id.Substring(index + 1);
			return last.StartsWith(DivisionScope) || last.StartsWith(NationScope) || last.StartsWith(RegionScope) ? last : null;
		}
	}

	/// <summary>The id of the global board this board belongs to.</summary>
	string globalId
	{
		get { return scope == null ? id : id.Substring(0, id.Length - scope.Length - 1); }
	}

	public string GetDivisionId(int division)
	{
		return globalId + Separator + DivisionScope + division;
	}

	public string GetNationalId(Nation nation)
	{
		return globalId + Separator + NationScope + nation.id;
	}

	public string GetRegionalId(Nation nation, Region region)
	{
		return globalId + Separator + RegionScope + nation.id + ":" + region.id;
	}

	public bool IsDivision()
	{
		return scope != null && scope.StartsWith(DivisionScope);
	}

	public bool IsNation()
	{
		return scope != null && scope.StartsWith(NationScope);
	}

	public bool IsRegion()
	{
		return scope != null && scope.StartsWith(RegionScope);
	}

	/// <summary>The boards a score on this track goes to: global, division, and the player's nation and region if any.</summary>
	public List<string> GetBoardIdList(Nation nation, Region region, int division)
	{
		var ids = new List<string> { globalId, GetDivisionId(division) };
		if (nation != null)
		{
			ids.Add(GetNationalId(nation));
			if (region != null)
			{
				ids.Add(GetRegionalId(nation, region));
			}
		}
		return ids;
	}

	/// <summary>The boards of a jam player: those of the profile's nation and region and of the jam division.</summary>
	public List<string> GetBoardIdList(Profile profile, JamDivision jamDivision)
	{
		return GetBoardIdList(profile.nation, profile.region, jamDivision.division);
	}

	/// <summary>The names of the boards of GetBoardIdList, in the same order.</summary>
	public List<string> GetBoardNameList(string boardName, Nation nation, Region region, string divisionName)
	{
		var names = new List<string> { boardName, boardName + " " + divisionName };
		if (nation != null)
		{
			names.Add(boardName + " " + nation.name);
			if (region != null)
			{
				names.Add(boardName + " " + region.name);
			}
		}
		return names;
	}
}
