/*
 * Carries out Swrve in-app message button actions. OnAction pairs each action string with the name
 * of the message currently shown, as recorded by AnalyticsMessageListener. HandleActions splits
 * the string into an action name, query parameters and an optional follow-up after a pipe. Each
 * action opens a menu or popup, starts a store purchase, or grants gifts. The purchase and gift
 * paths carry a NextActions object that runs after success: it can show the rocket count first and
 * then feeds its follow-up string back into HandleActions, so actions can chain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Swrve.Messaging;

public class AnalyticsMessageButtonListener : ISwrveCustomButtonListener
{
	private AnalyticsMessageListener messageListener;

	private static Dictionary<string, int> coins;

    private static Action<PurchasableItem> onPurchaseSucceeded;

    private static SceneLoader.OnDoneLoadingDelegate onCareerSelected;

    /// <summary>
    /// Work deferred until after a purchase or gift. nextActions is itself an action string that
    /// may hold further pipes, so chains can keep going.
    /// </summary>
    public class NextActions
    {
        public string messageName;

        public bool showRocketCount;

        public string nextActions;

        public void DoActions()
        {
            if (showRocketCount)
            {
                // The follow-up runs only inside the alert's callback, so it waits until the
                // rocket-count alert reports back.
                Alert.Show(null, "You now have " + MonoSingleton<Purchases>.instance.GetNumberOfAvailableRockets() + " rockets!", Alert.Type.Ok, delegate(MessagePopup popup, string action)
                {
                    if (nextActions != null)
                    {
                        HandleActions(nextActions, messageName);
                    }
                });
            }
            else if (nextActions != null)
            {
                HandleActions(nextActions, messageName);
            }
        }
    }

	public AnalyticsMessageButtonListener(AnalyticsMessageListener messageListener)
	{
		this.messageListener = messageListener;
	}

	public void OnAction(string actionString)
	{
		// The name recorded when the message appeared is passed on to popups and to NextActions.
		string messageName = messageListener.currentMessageName;
		HandleActions(actionString, messageName);
	}

	public static void HandleActions(string actionString, string messageName)
	{
		string action = null;
		string overrideNextActions = null;
		// Example: buy?id=x&rockets=5|shop?item=y gives the action buy?id=x&rockets=5 and the
		// follow-up shop?item=y. Only the first pipe splits, so later pipes stay in the follow-up,
		// and a trailing pipe with nothing after it leaves the follow-up null.
		int nextActionsStart = actionString.IndexOf('|');
		if (nextActionsStart >= 0)
		{
			action = actionString.Substring(0, nextActionsStart);
			if (nextActionsStart + 1 < actionString.Length)
			{
				overrideNextActions = actionString.Substring(nextActionsStart + 1, actionString.Length - (nextActionsStart + 1));
			}
		}
		else
		{
			action = actionString;
		}
		string actionName = null;
		string queryString = null;
		// Continuing the example, buy?id=x&rockets=5 splits at the first question mark into the
		// name buy and the query id=x&rockets=5. Without a question mark the whole action is the
		// name and the query stays null.
		int queryStart = action.IndexOf('?');
		if (queryStart >= 0)
		{
			actionName = action.Substring(0, queryStart);
			if (queryStart + 1 < action.Length)
			{
				queryString = action.Substring(queryStart + 1, action.Length - (queryStart + 1));
			}
		}
		else
		{
			actionName = action;
		}
		Dictionary<string, string> parameters = HTTPUtil.ParseQueryString(queryString);
		// Unrecognized action names fall through to default and do nothing.
		switch (actionName)
		{
		case "buy":
			OpenBuy(parameters, messageName, overrideNextActions);
			break;
		case "shop":
			OpenShop(parameters);
			break;
		case "jam":
			OpenJam(parameters);
			break;
		case "rockets":
			OpenRockets(parameters, messageName);
			break;
		case "premium":
			OpenPremium(parameters, messageName);
			break;
		case "career":
			OpenCareer(parameters);
			break;
		case "customize":
			OpenCustomize(parameters);
			break;
		case "gift":
			Gift(parameters, messageName, overrideNextActions);
			break;
		default:
			break;
		}
	}

	private static void OpenBuy(Dictionary<string, string> parameters, string messageName, string overrideNextActions)
	{
		string purchaseId = null;
		int numPremium = 0;
		NextActions nextActions = new NextActions();
		nextActions.messageName = messageName;
		try
		{
			// A missing or empty id ends here without starting a purchase.
			parameters.TryGetValue("id", out purchaseId);
			if (string.IsNullOrEmpty(purchaseId))
			{
				return;
			}
			// The message supplies a short id, and the prefix turns it into the id that Purchases
			// looks up.
			purchaseId = PurchaseId.AddPrefix(purchaseId);
			PurchasableItem purchasableItem = MonoSingleton<Purchases>.instance.GetPurchasableItem(purchaseId);
			if (purchasableItem == null)
			{
				return;
			}
			// The rocket count is registered against the purchase id before buying, and the
			// rocket-count alert is requested for afterwards.
			if (parameters.ContainsKey("rockets"))
			{
				int rocketPurchaseCount = int.Parse(parameters["rockets"]);
				MonoSingleton<Purchases>.instance.SetRocketPurchaseCount(purchaseId, rocketPurchaseCount);
				nextActions.showRocketCount = true;
			}
			if (parameters.ContainsKey("premium"))
			{
				// Premium rounds need an authenticated TurboNet session; without one the purchase
				// is not started.
				if (!MonoSingleton<TurboNet>.instance.IsAuthenticated())
				{
					return;
				}
				numPremium = int.Parse(parameters["premium"]);
				MonoSingleton<Purchases>.instance.SetPremiumPurchaseCount(purchaseId, numPremium);
			}
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
		// A follow-up after the pipe replaces whatever NextActions would otherwise run.
		if (overrideNextActions != null)
		{
			nextActions.nextActions = overrideNextActions;
		}
		Buy(purchaseId, numPremium, nextActions);
	}

	private static void Buy(string purchaseId, int numPremium, NextActions actions)
	{
		// Three callbacks follow: success runs the premium step or the next actions, the second
		// does nothing, and the third shows the purchase errors with an offer to try again.
		MonoSingleton<Purchases>.instance.InitiatePurchase(purchaseId, delegate(PurchasableItem item)
		{
			// For premium purchases the next actions wait until the rounds are recorded from the
			// receipt.
			if (numPremium > 0)
			{
				HandlePremiumPurchase(item, numPremium, actions);
			}
			else
			{
				actions.DoActions();
			}
		}

		, delegate(PurchasableItem item)
		{
		}
		, delegate(PurchasableItem item)
		{
			string message = "The purchase failed. Please verify you're logged in to the " + MonoSingleton<Purchases>.instance.storeName + ". Would you like to try again?";
			string purchaseErrors = MonoSingleton<Purchases>.instance.GetPurchaseErrors();
			Alert.ShowError(message, purchaseErrors, Alert.Type.YesNo, delegate(MessagePopup popup, string action)
			{
				if (action == "是")
				{
					// A retry calls Buy again with the same id, round count and NextActions, so
					// the chain survives repeated failures.
					Buy(purchaseId, numPremium, actions);
				}
			});
		}
		);
	}

	private static void HandlePremiumPurchase(PurchasableItem item, int numRounds, NextActions actions)
	{
		// Recording premium rounds needs the receipt of the purchase just made. Without one the
		// player is told, and the next actions never run.
		PurchaseReceipt lastReceipt = MonoSingleton<Purchases>.instance.GetLastReceipt(item);
		if (lastReceipt == null)
		{
			Alert.Show("Your purchase was cancelled because we couldn't get any receipt.", Alert.Type.Ok, null);
		}
		else
		{
			AddPremiumRounds(numRounds, lastReceipt, null, actions);
		}
	}

	private static void OpenShop(Dictionary<string, string> parameters)
	{
		// Runs after the menu scene loads: MainMenu goes under Pits, which first scrolls to the
		// item given in the item parameter, if any.
		LoadMenuScene(delegate
		{
			MainMenu menu = MonoSingleton<MenuSystem>.instance.CreateMenu<MainMenu>("MainMenu", null);
			Pits pits = MonoSingleton<MenuSystem>.instance.CreateMenu<Pits>();
			if (parameters.ContainsKey("item"))
			{
				string shopItemToScrollTo = parameters["item"];
				pits.ScrollToItem(shopItemToScrollTo);
			}
			MonoSingleton<MenuSystem>.instance.Push(menu, pits);
		});
	}

	private static void OpenJam(Dictionary<string, string> parameters)
	{
		string tutorial = "yes";
		// TryGetValue replaces the yes default with null when tutorial is absent, so only an
		// explicit no marks the pre-jam tutorial as seen.
		parameters.TryGetValue("tutorial", out tutorial);
		if (tutorial == "no" && !MonoSingleton<PrivateProfile>.instance.HasSeen("PreJamTutorial"))
		{
			MonoSingleton<PrivateProfile>.instance.DidSee("PreJamTutorial");
		}
		LoadMenuScene(delegate
		{
			MainMenu menu = MonoSingleton<MenuSystem>.instance.CreateMenu<MainMenu>("MainMenu", null);
			MonoSingleton<MenuSystem>.instance.Push(menu);
			// OnClickJam is called after the push, so MainMenu is already on the menu stack when
			// it runs.
			menu.OnClickJam();
		});
	}

	private static void OpenRockets(Dictionary<string, string> parameters, string messageName)
	{
		Dictionary<string, string> popupParams = new Dictionary<string, string>();
		popupParams["message"] = messageName;
		// The message name reaches the popup under the key message, next to the literal message
		// argument passed to Init.
		BuyRocketsPopup buyRocketsPopup = MonoSingleton<PopupSystem>.instance.CreatePopup<BuyRocketsPopup>("BuyRockets");
		buyRocketsPopup.Init(false, "message", popupParams);
		MonoSingleton<PopupSystem>.instance.Push(buyRocketsPopup);
	}

	private static void OpenPremium(Dictionary<string, string> parameters, string messageName)
	{
		Dictionary<string, string> popupParams = new Dictionary<string, string>();
		popupParams["message"] = messageName;
		PremiumJamPopup premiumJamPopup = MonoSingleton<PopupSystem>.instance.CreatePopup<PremiumJamPopup>("PremiumJamPopup");
		premiumJamPopup.Init("message", popupParams);
		MonoSingleton<PopupSystem>.instance.Push(premiumJamPopup);
	}

	private static void OpenCareer(Dictionary<string, string> parameters)
	{
		string divisionName = null;
		parameters.TryGetValue("division", out divisionName);
		LoadMenuScene(delegate
		{
			// Sets career mode before building the menus, which always stack MainMenu, GameMode
			// and DivisionSelect.
			GameMode.chosenMode = GameSystem.GameMode.Career;
			MainMenu mainMenu = MonoSingleton<MenuSystem>.instance.CreateMenu<MainMenu>("MainMenu", null);
			GameMode gameMode = MonoSingleton<MenuSystem>.instance.CreateMenu<GameMode>("GameMode", null);
			DivisionSelect divisionSelect = MonoSingleton<MenuSystem>.instance.CreateMenu<DivisionSelect>("DivisionSelect", null);
			TrackSelect trackSelect = null;
			for (int i = 0; i < Divisions.instance.NumDivisions; i++)
			{
				DivisionDescriptor divisionDescriptor = Divisions.instance.divisions[i];
				// Only an unlocked division whose filename equals the division parameter becomes
				// current and adds TrackSelect; otherwise the stack stops at DivisionSelect.
				if (divisionDescriptor.filename == divisionName && divisionDescriptor.unlocked)
				{
					Divisions.instance.currentDivision = divisionDescriptor;
					trackSelect = MonoSingleton<MenuSystem>.instance.CreateMenu<TrackSelect>();
					break;
				}
			}
			if (trackSelect == null)
			{
				MonoSingleton<MenuSystem>.instance.Push(mainMenu, gameMode, divisionSelect);
			}
			else
			{
				MonoSingleton<MenuSystem>.instance.Push(mainMenu, gameMode, divisionSelect, trackSelect);
			}
		});
	}

	private static void OpenCustomize(Dictionary<string, string> parameters)
	{
		LoadMenuScene(delegate
		{
			MainMenu menu = MonoSingleton<MenuSystem>.instance.CreateMenu<MainMenu>();
			Pits pits = MonoSingleton<MenuSystem>.instance.CreateMenu<Pits>();
			CustomizeCharacter customizeCharacter = MonoSingleton<MenuSystem>.instance.CreateMenu<CustomizeCharacter>();
			customizeCharacter.Init();
			if (parameters.ContainsKey("item"))
			{
				// Example: the item a_b opens the category a b, because underscores encode spaces.
				string category = DecodeCustomizeKey(parameters["item"]);
				customizeCharacter.OpenCategory(category, false);
			}
			MonoSingleton<MenuSystem>.instance.Push(menu, pits, customizeCharacter);
		});
	}

	private static void Gift(Dictionary<string, string> parameters, string messageName, string overrideNextActions)
	{
		// Gift parameters are applied one after another. The follow-up string is overwritten by
		// customize, then by the gift achievements, then by bike, so the last one present wins,
		// and a pipe follow-up overrides them all.
		NextActions nextActions = new NextActions();
		nextActions.messageName = messageName;
		int numPremium = 0;
		string giftCode = null;
		bool purchasesChanged = false;
		bool achievementsChanged = false;
		try
		{
			if (parameters.ContainsKey("rockets"))
			{
				int rockets = int.Parse(parameters["rockets"]);
				// Granted rockets mark purchases for saving and queue the rocket-count alert.
				MonoSingleton<Purchases>.instance.AddFreeRockets(rockets, "message");
				purchasesChanged = true;
				nextActions.showRocketCount = true;
			}
			if (parameters.ContainsKey("premium"))
			{
				// Premium is only noted here. The rounds are recorded at the end, after the saves,
				// and only if authentication holds.
				numPremium = int.Parse(parameters["premium"]);
				giftCode = parameters["code"];
			}
			if (parameters.ContainsKey("customize"))
			{
				string customizeKey = parameters["customize"];
				// The raw key, underscores included, goes into the customize follow-up, which
				// decodes it again.
				string item = DecodeCustomizeKey(customizeKey);
				MonoSingleton<Purchases>.instance.PurchaseCustomizeItem(item);
				purchasesChanged = true;
				nextActions.nextActions = "customize?item=" + customizeKey;
			}
			string[] giftAchievements = new string[]
			{
				"redbull_helmet",
				"golden_bike_frame"
			};
			for (int i = 0; i < giftAchievements.Length; i++)
			{
				string key = giftAchievements[i];
				if (parameters.ContainsKey(key))
				{
					Achievements.Achievement achievement = MonoSingleton<AchievementSystem>.instance.GetAchievement(key);
					achievement.Unlock(Achievements.DisplayMode.None);
					nextActions.nextActions = "shop?item=" + key;
				}
			}
			if (parameters.ContainsKey("bike"))
			{
				int bikeNumber = int.Parse(parameters["bike"]);
				string bikeKey = "bike" + bikeNumber;
				Achievements.Achievement bikeAchievement = MonoSingleton<AchievementSystem>.instance.GetAchievement(bikeKey);
				// A bike number with no matching achievement unlocks nothing, but the achievement
				// save and the shop follow-up still happen.
				if (bikeAchievement != null)
				{
					bikeAchievement.Unlock(Achievements.DisplayMode.None);
				}
				achievementsChanged = true;
				nextActions.nextActions = "shop?item=" + bikeKey;
			}
		}
		catch (Exception exception)
		{
			// A failed parse stops the later gifts but keeps the earlier ones, and the saves below
			// still run for those.
			Debug.LogException(exception);
		}
		// Each system is saved once, after all gifts, and only if some gift marked it as changed.
		if (purchasesChanged)
		{
			MonoSingleton<Purchases>.instance.Save();
		}
		if (achievementsChanged)
		{
			MonoSingleton<AchievementSystem>.instance.Save();
		}
		if (overrideNextActions != null)
		{
			nextActions.nextActions = overrideNextActions;
		}
		// Without authentication the premium gift is skipped and the next actions run directly.
		if (numPremium > 0 && MonoSingleton<TurboNet>.instance.IsAuthenticated())
		{
			AddPremiumRounds(numPremium, null, giftCode, nextActions);
		}
		else
		{
			nextActions.DoActions();
		}
	}

	private static void AddPremiumRounds(int numRounds, PurchaseReceipt receipt, string giftCode, NextActions actions)
	{
		Drasania.Net.PremiumJam premiumJam = MonoSingleton<TurboNet>.instance.jamManager.premiumJam;
		// Purchases pass a receipt and gifts pass a gift code, with the other argument null.
		Drasania.Net.PremiumJam.PurchaseListener listener = premiumJam.SavePurchase(numRounds, receipt, giftCode);
		GiftPremiumApplier.Create(listener, actions);
	}

	private static void LoadMenuScene(SceneLoader.OnDoneLoadingDelegate onDoneLoading)
	{
		// Race sounds are muted before the menu scene load begins, and onDoneLoading is handed to
		// the scene loader.
		MonoSingleton<GameSoundManager>.instance.muteRaceSounds = true;
		SceneLoader.Load(Scenes.menuScene, onDoneLoading);
	}

	private static string DecodeCustomizeKey(string key)
	{
		return key.Replace("_", " ");
	}
}
