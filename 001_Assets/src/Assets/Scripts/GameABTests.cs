/*
 * The first read of any property parses the "ABTests" JSON once and keeps it for the rest of the
 * session. Most properties cast the stored value directly. Only the two gumbler flags fall back to
 * false when their key is absent. The pack properties build new objects on every call, so editing
 * one does not change the stored values.
 */
using UnityEngine;

/// <summary>
/// The values of the game's A/B tests for this player: the resource "ABTests" holds the group's values.
/// </summary>
public static class GameABTests
{
	public class PremiumPack
	{
		public string purchaseId;
		public int numRounds;
	}

	public class RocketPack
	{
		public string purchaseId;
		public int numRockets;

		public RocketPack()
		{
		}

		/// <summary>
		/// Copies both fields into a separate instance.
		/// </summary>
		public RocketPack(RocketPack other)
		{
			purchaseId = other.purchaseId;
			numRockets = other.numRockets;
		}
	}

	/// <summary>
	/// Null until the first read; it is never reloaded afterwards.
	/// </summary>
	static MutableDictionary m_values;

	static MutableDictionary values
	{
		get
		{
			if (m_values == null)
			{
				m_values = MutableDictionary.DeserializeJSON(Resources.Load<TextAsset>("ABTests").text);
			}
			return m_values;
		}
	}

	public static int rateUsJamAttemptsRequirement { get { return (int)values["rateUsJamAttemptsRequirement"]; } }

	public static int rateUsShownNumberOfTimes { get { return (int)values["rateUsShownNumberOfTimes"]; } }

	public static PremiumPack[] premiumPacks
	{
		get
		{
			// Each element is an object with purchaseId and numRounds, and the result array
			// follows the same order. An empty array gives an empty result.
			MutableDictionary.Array packs = (MutableDictionary.Array)values["premiumPacks"];
			var result = new PremiumPack[packs.Count];
			for (int i = 0; i < packs.Count; i++)
			{
				result[i] = new PremiumPack { purchaseId = (string)packs[i]["purchaseId"], numRounds = (int)packs[i]["numRounds"] };
			}
			return result;
		}
	}

	public static string premiumPopupTitle { get { return (string)values["premiumPopupTitle"]; } }

	public static string premiumPopupText { get { return (string)values["premiumPopupText"]; } }

	public static RocketPack rocketPackSmall { get { return GetRocketPack("rocketPackSmall"); } }

	public static RocketPack rocketPackMedium { get { return GetRocketPack("rocketPackMedium"); } }

	public static RocketPack rocketPackLarge { get { return GetRocketPack("rocketPackLarge"); } }

	public static string rocketPopupTitle { get { return (string)values["rocketPopupTitle"]; } }

	public static string rocketPopupText { get { return (string)values["rocketPopupText"]; } }

	public static string rocketPopupRefillTitle { get { return (string)values["rocketPopupRefillTitle"]; } }

	public static string rocketPopupRefillText { get { return (string)values["rocketPopupRefillText"]; } }

	/// <summary>
	/// WithDefault lets a group without this key read as false.
	/// </summary>
	public static bool gumblerEnabled { get { return values["gumblerEnabled"].WithDefault(false); } }

	public static bool gumblerForceDisabled { get { return values["gumblerForceDisabled"].WithDefault(false); } }

	/// <summary>
	/// Shared by the three rocket-pack properties. The key must hold an object with purchaseId and
	/// numRockets.
	/// </summary>
	static RocketPack GetRocketPack(string key)
	{
		MutableDictionary pack = (MutableDictionary)values[key];
		return new RocketPack { purchaseId = (string)pack["purchaseId"], numRockets = (int)pack["numRockets"] };
	}
}
