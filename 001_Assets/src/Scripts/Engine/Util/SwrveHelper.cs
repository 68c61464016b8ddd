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

    public class NextActions
    {
        public string messageName;

        public bool showRocketCount;

        public string nextActions;

        public void DoActions()
        {
            if (showRocketCount)
            {
                Alert.Show(null, "You now have " + MonoSingleton<Purchases>.instance.GetNumberOfAvailableRockets() + " rockets!", Alert.Type.Ok, delegate(MessagePopup popup, string action)
                {
                    if (nextActions != null)
                    {
                        AnalyticsMessageButtonListener.HandleActions(nextActions, messageName);
                    }
                });
            }
            else if (nextActions != null)
            {
                AnalyticsMessageButtonListener.HandleActions(nextActions, messageName);
            }
        }
    }

	public AnalyticsMessageButtonListener(AnalyticsMessageListener messageListener)
	{
		this.messageListener = messageListener;
	}

	public void OnAction(string actionString)
	{
		string messageName = messageListener.currentMessageName;
		AnalyticsMessageButtonListener.HandleActions(actionString, messageName);
	}

	public static void HandleActions(string actionString, string messageName)
	{
		string text = null;
		string overrideNextActions = null;
		int num = actionString.IndexOf('|');
		if (num >= 0)
		{
			text = actionString.Substring(0, num);
			if (num + 1 < actionString.Length)
			{
				overrideNextActions = actionString.Substring(num + 1, actionString.Length - (num + 1));
			}
		}
		else
		{
			text = actionString;
		}
		string text2 = null;
		string queryString = null;
		int num2 = text.IndexOf('?');
		if (num2 >= 0)
		{
			text2 = text.Substring(0, num2);
			if (num2 + 1 < text.Length)
			{
				queryString = text.Substring(num2 + 1, text.Length - (num2 + 1));
			}
		}
		else
		{
			text2 = text;
		}
		Dictionary<string, string> dictionary = HTTPUtil.ParseQueryString(queryString);
		switch (text2)
		{
		case "buy":
			AnalyticsMessageButtonListener.OpenBuy(dictionary, messageName, overrideNextActions);
			break;
		case "shop":
			AnalyticsMessageButtonListener.OpenShop(dictionary);
			break;
		case "jam":
			AnalyticsMessageButtonListener.OpenJam(dictionary);
			break;
		case "rockets":
			AnalyticsMessageButtonListener.OpenRockets(dictionary, messageName);
			break;
		case "premium":
			AnalyticsMessageButtonListener.OpenPremium(dictionary, messageName);
			break;
		case "career":
			AnalyticsMessageButtonListener.OpenCareer(dictionary);
			break;
		case "customize":
			AnalyticsMessageButtonListener.OpenCustomize(dictionary);
			break;
		case "gift":
			AnalyticsMessageButtonListener.Gift(dictionary, messageName, overrideNextActions);
			break;
		default:
			break;
		}
	}

	private static void OpenBuy(Dictionary<string, string> parameters, string messageName, string overrideNextActions)
	{
		string text = null;
		int numPremium = 0;
		AnalyticsMessageButtonListener.NextActions nextActions = new AnalyticsMessageButtonListener.NextActions();
		nextActions.messageName = messageName;
		try
		{
			parameters.TryGetValue("id", out text);
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			text = PurchaseId.AddPrefix(text);
			PurchasableItem purchasableItem = MonoSingleton<Purchases>.instance.GetPurchasableItem(text);
			if (purchasableItem == null)
			{
				return;
			}
			if (parameters.ContainsKey("rockets"))
			{
				int rocketPurchaseCount = int.Parse(parameters["rockets"]);
				MonoSingleton<Purchases>.instance.SetRocketPurchaseCount(text, rocketPurchaseCount);
				nextActions.showRocketCount = true;
			}
			if (parameters.ContainsKey("premium"))
			{
				if (!MonoSingleton<TurboNet>.instance.IsAuthenticated())
				{
					return;
				}
				numPremium = int.Parse(parameters["premium"]);
				MonoSingleton<Purchases>.instance.SetPremiumPurchaseCount(text, numPremium);
			}
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
		if (overrideNextActions != null)
		{
			nextActions.nextActions = overrideNextActions;
		}
		AnalyticsMessageButtonListener.Buy(text, numPremium, nextActions);
	}

	private static void Buy(string purchaseId, int numPremium, AnalyticsMessageButtonListener.NextActions actions)
	{
		MonoSingleton<Purchases>.instance.InitiatePurchase(purchaseId, delegate(PurchasableItem item)
		{
			if (numPremium > 0)
			{
				AnalyticsMessageButtonListener.HandlePremiumPurchase(item, numPremium, actions);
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
			string text = "The purchase failed. Please verify you're logged in to the " + MonoSingleton<Purchases>.instance.storeName + ". Would you like to try again?";
			string purchaseErrors = MonoSingleton<Purchases>.instance.GetPurchaseErrors();
			Alert.ShowError(text, purchaseErrors, Alert.Type.YesNo, delegate(MessagePopup popup, string action)
			{
				if (action == "是")
				{
					AnalyticsMessageButtonListener.Buy(purchaseId, numPremium, actions);
				}
			});
		}
		);
	}

	private static void HandlePremiumPurchase(PurchasableItem item, int numRounds, AnalyticsMessageButtonListener.NextActions actions)
	{
		PurchaseReceipt lastReceipt = MonoSingleton<Purchases>.instance.GetLastReceipt(item);
		if (lastReceipt == null)
		{
			Alert.Show("Your purchase was cancelled because we couldn't get any receipt.", Alert.Type.Ok, null);
		}
		else
		{
			AnalyticsMessageButtonListener.AddPremiumRounds(numRounds, lastReceipt, null, actions);
		}
	}

	private static void OpenShop(Dictionary<string, string> parameters)
	{
		AnalyticsMessageButtonListener.LoadMenuScene(delegate
		{
			MainMenu menu = MonoSingleton<MenuSystem>.instance.CreateMenu<MainMenu>("MainMenu", null);
			Pits pits = MonoSingleton<MenuSystem>.instance.CreateMenu<Pits>();
			if (parameters.ContainsKey("item"))
			{
				string shopItemToScrollTo = parameters["item"];
				pits.ScrollToItem(shopItemToScrollTo);
			}
			MonoSingleton<MenuSystem>.instance.Push(new Menu[]
			{
				menu,
				pits
			});
		});
	}

	private static void OpenJam(Dictionary<string, string> parameters)
	{
		string text = "yes";
		parameters.TryGetValue("tutorial", out text);
		if (text == "no" && !MonoSingleton<PrivateProfile>.instance.HasSeen("PreJamTutorial"))
		{
			MonoSingleton<PrivateProfile>.instance.DidSee("PreJamTutorial");
		}
		AnalyticsMessageButtonListener.LoadMenuScene(delegate
		{
			MainMenu menu = MonoSingleton<MenuSystem>.instance.CreateMenu<MainMenu>("MainMenu", null);
			MonoSingleton<MenuSystem>.instance.Push(new Menu[]
			{
				menu
			});
			menu.OnClickJam();
		});
	}

	private static void OpenRockets(Dictionary<string, string> parameters, string messageName)
	{
		Dictionary<string, string> popupParams = new Dictionary<string, string>();
		popupParams["message"] = messageName;
		BuyRocketsPopup buyRocketsPopup = MonoSingleton<PopupSystem>.instance.CreatePopup<BuyRocketsPopup>("BuyRockets");
		buyRocketsPopup.Init(false, "message", popupParams);
		MonoSingleton<PopupSystem>.instance.Push(new Popup[]
		{
			buyRocketsPopup
		});
	}

	private static void OpenPremium(Dictionary<string, string> parameters, string messageName)
	{
		Dictionary<string, string> popupParams = new Dictionary<string, string>();
		popupParams["message"] = messageName;
		PremiumJamPopup premiumJamPopup = MonoSingleton<PopupSystem>.instance.CreatePopup<PremiumJamPopup>("PremiumJamPopup");
		premiumJamPopup.Init("message", popupParams);
		MonoSingleton<PopupSystem>.instance.Push(new Popup[]
		{
			premiumJamPopup
		});
	}

	private static void OpenCareer(Dictionary<string, string> parameters)
	{
		string divisionName = null;
		parameters.TryGetValue("division", out divisionName);
		AnalyticsMessageButtonListener.LoadMenuScene(delegate
		{
			GameMode.chosenMode = GameSystem.GameMode.Career;
			MainMenu mainMenu = MonoSingleton<MenuSystem>.instance.CreateMenu<MainMenu>("MainMenu", null);
			GameMode gameMode = MonoSingleton<MenuSystem>.instance.CreateMenu<GameMode>("GameMode", null);
			DivisionSelect divisionSelect = MonoSingleton<MenuSystem>.instance.CreateMenu<DivisionSelect>("DivisionSelect", null);
			TrackSelect trackSelect = null;
			for (int i = 0; i < Divisions.instance.NumDivisions; i++)
			{
				DivisionDescriptor divisionDescriptor = Divisions.instance.divisions[i];
				if (divisionDescriptor.filename == divisionName && divisionDescriptor.unlocked)
				{
					Divisions.instance.currentDivision = divisionDescriptor;
					trackSelect = MonoSingleton<MenuSystem>.instance.CreateMenu<TrackSelect>();
					break;
				}
			}
			if (trackSelect == null)
			{
				MonoSingleton<MenuSystem>.instance.Push(new Menu[]
				{
					mainMenu,
					gameMode,
					divisionSelect
				});
			}
			else
			{
				MonoSingleton<MenuSystem>.instance.Push(new Menu[]
				{
					mainMenu,
					gameMode,
					divisionSelect,
					trackSelect
				});
			}
		});
	}

	private static void OpenCustomize(Dictionary<string, string> parameters)
	{
		AnalyticsMessageButtonListener.LoadMenuScene(delegate
		{
			MainMenu menu = MonoSingleton<MenuSystem>.instance.CreateMenu<MainMenu>();
			Pits pits = MonoSingleton<MenuSystem>.instance.CreateMenu<Pits>();
			CustomizeCharacter customizeCharacter = MonoSingleton<MenuSystem>.instance.CreateMenu<CustomizeCharacter>();
			customizeCharacter.Init();
			if (parameters.ContainsKey("item"))
			{
				string category = AnalyticsMessageButtonListener.DecodeCustomizeKey(parameters["item"]);
				customizeCharacter.OpenCategory(category, false);
			}
			MonoSingleton<MenuSystem>.instance.Push(new Menu[]
			{
				menu,
				pits,
				customizeCharacter
			});
		});
	}

	private static void Gift(Dictionary<string, string> parameters, string messageName, string overrideNextActions)
	{
		AnalyticsMessageButtonListener.NextActions nextActions = new AnalyticsMessageButtonListener.NextActions();
		nextActions.messageName = messageName;
		int numPremium = 0;
		string giftCode = null;
		bool flag = false;
		bool flag2 = false;
		try
		{
			if (parameters.ContainsKey("rockets"))
			{
				int num = int.Parse(parameters["rockets"]);
				MonoSingleton<Purchases>.instance.AddFreeRockets(num, "message");
				flag = true;
				nextActions.showRocketCount = true;
			}
			if (parameters.ContainsKey("premium"))
			{
				numPremium = int.Parse(parameters["premium"]);
				giftCode = parameters["code"];
			}
			if (parameters.ContainsKey("customize"))
			{
				string text = parameters["customize"];
				string item = AnalyticsMessageButtonListener.DecodeCustomizeKey(text);
				MonoSingleton<Purchases>.instance.PurchaseCustomizeItem(item);
				flag = true;
				nextActions.nextActions = "customize?item=" + text;
			}
			string[] array = new string[]
			{
				"redbull_helmet",
				"golden_bike_frame"
			};
			for (int i = 0; i < array.Length; i++)
			{
				string key = array[i];
				if (parameters.ContainsKey(key))
				{
					Achievements.Achievement achievement = MonoSingleton<AchievementSystem>.instance.GetAchievement(key);
					achievement.Unlock(Achievements.DisplayMode.None);
					nextActions.nextActions = "shop?item=" + key;
				}
			}
			if (parameters.ContainsKey("bike"))
			{
				int num2 = int.Parse(parameters["bike"]);
				string key2 = "bike" + num2;
				Achievements.Achievement achievement2 = MonoSingleton<AchievementSystem>.instance.GetAchievement(key2);
				if (achievement2 != null)
				{
					achievement2.Unlock(Achievements.DisplayMode.None);
				}
				flag2 = true;
				nextActions.nextActions = "shop?item=" + key2;
			}
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
		if (flag)
		{
			MonoSingleton<Purchases>.instance.Save();
		}
		if (flag2)
		{
			MonoSingleton<AchievementSystem>.instance.Save();
		}
		if (overrideNextActions != null)
		{
			nextActions.nextActions = overrideNextActions;
		}
		if (numPremium > 0 && MonoSingleton<TurboNet>.instance.IsAuthenticated())
		{
			AnalyticsMessageButtonListener.AddPremiumRounds(numPremium, null, giftCode, nextActions);
		}
		else
		{
			nextActions.DoActions();
		}
	}

	private static void AddPremiumRounds(int numRounds, PurchaseReceipt receipt, string giftCode, AnalyticsMessageButtonListener.NextActions actions)
	{
		Drasania.Net.PremiumJam premiumJam = MonoSingleton<TurboNet>.instance.jamManager.premiumJam;
		Drasania.Net.PremiumJam.PurchaseListener listener = premiumJam.SavePurchase(numRounds, receipt, giftCode);
		GiftPremiumApplier.Create(listener, actions);
	}

	private static void LoadMenuScene(SceneLoader.OnDoneLoadingDelegate onDoneLoading)
	{
		MonoSingleton<GameSoundManager>.instance.muteRaceSounds = true;
		SceneLoader.Load(Scenes.menuScene, onDoneLoading, null, null);
	}

	private static string DecodeCustomizeKey(string key)
	{
		return key.Replace("_", " ");
	}
}
