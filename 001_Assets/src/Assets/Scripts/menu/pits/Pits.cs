using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The pits: a row per bike class (equip the bikes the player has; see what unlocks the others, or buy them in
/// order), and the golden frame and Red Bull helmet prizes. Each row is a PitsItem known by its id.
/// </summary>
public class Pits : Menu
{
	// The speed and acceleration dots of each bike class, one bike class a row.
	private static readonly int[,] bikeStats = { { 1, 1 }, { 2, 2 }, { 3, 2 }, { 3, 4 }, { 4, 4 }, { 5, 5 } };

	[SerializeField]
	private UIGrid bikeGrid;

	[SerializeField]
	private PitsBikeItem templateBikeItem;

	[SerializeField]
	private EquipAchievementItem goldenFrameItem;

	[SerializeField]
	private EquipAchievementItem redbullHelmetItem;

	[SerializeField]
	private UIScrollView scrollView;

	private readonly List<PitsBikeItem> bikeItems = new List<PitsBikeItem>();

	private BikePose bikePose;

	private string itemToScrollTo;

	private void Awake()
	{
		bikePose = new BikePose();
		// One pose is read and centred at the origin, then shared by every bike row.
		bikePose.ReadFromFile(System.IO.Path.Combine(Paths.AppContentDataPath, "Menus/PitsBikePose.data"));
		bikePose.CenterBikeAt(0.0f, 0.0f);
	}

	protected override void Start()
	{
		base.Start();
		// The template becomes row 0, with one clone for each further row of bikeStats, so there
		// is one row per class.
		bikeItems.Add(templateBikeItem);
		for (int n = 1; n < bikeStats.GetLength(0); n++)
		{
			bikeItems.Add(GameObjectTools.Instantiate<PitsBikeItem>(templateBikeItem.gameObject));
		}
		for (int n = 0; n < bikeItems.Count; n++)
		{
			PitsBikeItem item = bikeItems[n];
			item.name = "Bike" + n;
			item.transform.parent = bikeGrid.transform;
			item.pits = this;
			item.bikeNumber = n;
			item.SetupStats(bikeStats[n, 0], bikeStats[n, 1]);
			item.bike = MenuBike.Create(new BikeSkin(n, 0), true, false, 60.0f);
			item.bike.SetPose(bikePose);
			item.bikePosition.AddChild(item.bike.transform);
		}
		bikeGrid.Reposition();
		goldenFrameItem.pits = this;
		goldenFrameItem.id = "golden_bike_frame";
		redbullHelmetItem.pits = this;
		redbullHelmetItem.id = "redbull_helmet";
		UpdateItems();
		// A scroll asked for before the rows existed was kept and is done now.
		if (itemToScrollTo != null)
		{
			ScrollToItem(itemToScrollTo);
		}
	}

	/// <summary>Back in the pits (from customising, a purchase...): the rows show the player's bike as it is now.</summary>
	public override void OnEnter()
	{
		base.OnEnter();
		// OnEnter can come before Start has built the rows. Start then updates them itself.
		if (bikeItems.Count > 0)
		{
			UpdateItems();
		}
	}

	private static bool IsBikeAvailable(int bikeNumber)
	{
		Achievements.Achievement achievement = MonoSingleton<AchievementSystem>.instance.GetAchievement("bike" + bikeNumber);
		// A bike is available if it is the default class, was bought, or its "bike" + n
		// achievement is unlocked. The achievement may be missing.
		return bikeNumber == Bike.defaultClass || MonoSingleton<Purchases>.instance.IsBikePurchased(bikeNumber) || (achievement != null && achievement.unlocked);
	}

	/// <summary>Shows the bikes in the player's colours, which is equipped, which can be, and what the locked ones need.</summary>
	private void UpdateItems()
	{
		int equippedBike = PublicProfile.GetMe().bikeClass;
		BikeSkin playerSkin = PublicProfile.GetMe().bikeSkin;
		for (int n = 0; n < bikeItems.Count; n++)
		{
			PitsBikeItem item = bikeItems[n];
			if (!IsBikeAvailable(n))
			{
				// Unlocks the bike when the requirements are met.
				item.SetAchievements(MonoSingleton<AchievementSystem>.instance.GetAchievement("bike" + n));
			}
			// Asked again because SetAchievements may just have unlocked it.
			bool available = IsBikeAvailable(n);
			if (available)
			{
				item.SetAchievements(null);
			}
			item.equipped.gameObject.SetActive(n == equippedBike);
			item.equipButton.gameObject.SetActive(available && n != equippedBike);
			item.buyButton.gameObject.SetActive(!available);
			// Bikes are bought in order.
			item.ShowStopSign(!available && !IsBikeAvailable(n - 1));
			item.bike.skin.CopyColorsFromSkin(playerSkin);
			item.bike.skin.numberPlateText = playerSkin.numberPlateText;
			// The locked flag is set for bikes not yet available.
			item.bike.SetSkin(item.bike.skin, !available);
		}
		PrivateProfile privateProfile = MonoSingleton<PrivateProfile>.instance;
		goldenFrameItem.UpdateItem(privateProfile.hasGoldenFrameEquipped);
		redbullHelmetItem.UpdateItem(privateProfile.hasRedbullHelmetEquipped);
	}

	/// <summary>The bike row has equipped the bike.</summary>
	public void OnClickEquip(int bikeNumber)
	{
		// The row has already equipped the bike; the rows only need redrawing.
		UpdateItems();
	}

	/// <summary>The golden frame row's button: the frame goes on the player's bike in gold, or back to its grey.</summary>
	private void OnClickEquipGoldenFrame()
	{
		PrivateProfile privateProfile = MonoSingleton<PrivateProfile>.instance;
		// Toggled and saved in the private profile. The public skin then follows that flag.
		privateProfile.hasGoldenFrameEquipped = !privateProfile.hasGoldenFrameEquipped;
		privateProfile.UpdateModificationDateAndSave();
		PublicProfile me = PublicProfile.GetMe();
		// 252, 213, 78 is FCD54E in hex.
		me.bikeSkin.SetColor(false, null, null, privateProfile.hasGoldenFrameEquipped ? new Color32(252, 213, 78, 255) : BikeSkin.defaultFrameColor);
		me.UpdateModificationDateAndSave();
		UpdateItems();
	}

	/// <summary>The Red Bull helmet row's button: the rider wears the helmet, or the own head again.</summary>
	private void OnClickEquipRedbullHelmet()
	{
		PrivateProfile privateProfile = MonoSingleton<PrivateProfile>.instance;
		privateProfile.hasRedbullHelmetEquipped = !privateProfile.hasRedbullHelmetEquipped;
		privateProfile.UpdateModificationDateAndSave();
		PublicProfile me = PublicProfile.GetMe();
		// Head part 0 is set when the helmet comes off.
		me.bikeSkin.ReplacePart(BikePart.Head, privateProfile.hasRedbullHelmetEquipped ? BikeSkin.redbullHelmetId : 0, "rider");
		me.UpdateModificationDateAndSave();
		UpdateItems();
	}

	public void OnClickBuy(int bikeNumber)
	{
		// The alert's format gets the bike number.
		if (!bikeItems[bikeNumber].isPurchaseAllowed)
		{
			Alert.Show(string.Format(Language.Get("GetBikeFirst"), bikeNumber), Alert.Type.Ok, null);
			return;
		}
		// Success redraws the rows, the second callback does nothing, and failure shows the
		// purchase-failed alert.
		MonoSingleton<Purchases>.instance.InitiatePurchase(PurchaseId.GetBikePurchaseId(bikeNumber), delegate(PurchasableItem item)
		{
			UpdateItems();
		}, delegate(PurchasableItem item)
		{
		}, delegate(PurchasableItem item)
		{
			MonoSingleton<Purchases>.instance.ShowPurchaseFailedAlert();
		});
	}

	/// <summary>Scrolls the row of that id ("bike2", "golden_bike_frame"...) into the middle of the view.</summary>
	public void ScrollToItem(string itemId)
	{
		// Kept until a row with that id is found. If none exists yet, Start tries again.
		itemToScrollTo = itemId;
		foreach (PitsItem item in GetComponentsInChildren<PitsItem>())
		{
			if (item.id == itemId)
			{
				itemToScrollTo = null;
				// Moving the view by minus the offset between row and view centres the row.
				// RestrictWithinBounds then pulls it back inside the content's edges.
				Vector3 offset = item.transform.position - scrollView.transform.position;
				scrollView.MoveRelative(new Vector3(-offset.x, -offset.y, 0.0f));
				scrollView.RestrictWithinBounds(true);
				return;
			}
		}
	}
}
