/*
 * Shows a newly unlocked bike and lets the player equip it. Awake loads a stored pose from the app
 * content folder. Initialize, which must follow, builds a preview bike on that pose with the
 * player's colours and plate text and labels it with the one-based number. Releasing Accelerate
 * stores the number as the profile's bike class, saves, and goes back.
 */
using UnityEngine;

public class UnlockedBike : Menu
{
	[SerializeField]
	private GameObject panel = null;
	[SerializeField]
	private UILabel bikeClassLabel = null;
	private BikePose bikePose = null;
	private int bikeNumber;
	private bool selected = false;

	private void Awake()
	{
		string demoBinaryPath = System.IO.Path.Combine(Paths.AppContentDataPath, "Menus/PitsBikePose.data");
		this.bikePose = new BikePose();
		this.bikePose.ReadFromFile(demoBinaryPath);
		this.bikePose.CenterBikeAt(0.0f, /*drop*/0.0f);
	}

	public void Initialize(int bikeNumber)
	{
		// Construct player skin preserving the colors
		PublicProfile me = PublicProfile.GetMe();
		BikeSkin playerSkin = me.bikeSkin;
		// Variation 0 of the new bike, recoloured from the current skin.
		BikeSkin testSkin = new BikeSkin(bikeNumber, /*variation*/ 0);
		testSkin.CopyColorsFromSkin(playerSkin);
		testSkin.numberPlateText = playerSkin.numberPlateText;
		Debug.Log(testSkin.numberPlateText);
		this.bikeNumber = bikeNumber;

		// Instantiate the bike menu object using the skin
		MenuBike menuBike = MenuBike.Create(testSkin, /*tilted*/false, /*license*/false, 60.0f);
		menuBike.SetPose(this.bikePose);
		menuBike.transform.localPosition = new Vector3(25.0f, 150.0f, 0.0f);
		
		panel.transform.AddChild(menuBike.transform);
	
		// Bike number 0 shows as #1.
		bikeClassLabel.text = "#" + (bikeNumber + 1);
	}

	public override void OnExit()
	{
		GameAnalytics.UpdateSessionUserProperties();
	}

	protected override void Update()
	{
		// Ignored while a scene loads or a menu transition runs.
		if (!SceneLoader.isLoading && !MonoSingleton<MenuSystem>.instance.IsTransitioning() && Drasania.Input.GetButtonUp("Accelerate"))
		{
			OnClickEquipBike();
		}

		base.Update();
	}

	private void OnClickEquipBike()
	{
		Debug.Log("Equip unlocked bike #" + (bikeNumber + 1));
		PublicProfile me = PublicProfile.GetMe();
		me.bikeSkin = new BikeSkin(me.bikeSkin);
		me.bikeClass = bikeNumber;
		me.UpdateModificationDateAndSave();
		OnClickBack();
	}
}
