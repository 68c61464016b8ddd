/// @file
/// @brief	Customize menu where you can pick custom cloths for your character.

using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// @brief	Customize menu where you can pick custom cloths for your character.
public class CustomizeCharacter : Menu {

    /// <summary>
    /// Pose read from PitsBikePose.data in Init and centered at the origin. SetupBike applies it
    /// again after every skin change, because SetSkin is always followed by SetupBike.
    /// </summary>
    private BikePose bikePose;
    /// <summary>
    /// Preview bike built by CreateBike one frame after Start. It stays null until then, and every
    /// item handler calls SetSkin on it.
    /// </summary>
    private MenuBike bike;

    /// <summary>
    /// Category list panel. OpenCategory swaps it with pickerPanel or pickerPlatePanel, and
    /// OnClickPickerBackButton swaps it back.
    /// </summary>
    [SerializeField]
    private MenuAnimation categoryPanel;
    [SerializeField]
    private MenuAnimation pickerPanel;
    /// <summary>
    /// Shown instead of pickerPanel when the category at index 2 is opened.
    /// </summary>
    [SerializeField]
    private MenuAnimation pickerPlatePanel;

    /// <summary>
    /// Cloned once per category by InstantiateCategories and hidden by Init once all clones exist.
    /// </summary>
    [SerializeField]
    private GameObject categoryButtonTemplate;
    /// <summary>
    /// Cloned for each ColorPack item by SetupPickers.
    /// </summary>
    [SerializeField]
    private GameObject colorPackButtonTemplate;
    /// <summary>
    /// Cloned for ColorItem items. Each clone must carry a CustomizeCharacterColorItem, or
    /// SetupPickers destroys and replaces it.
    /// </summary>
    [SerializeField]
    private GameObject colorItemButtonTemplate;
    /// <summary>
    /// Its parent is the container for all picker buttons, which keep their local positions there.
    /// Init hides the template itself.
    /// </summary>
    [SerializeField]
    private GameObject itemButtonTemplate;

    /// <summary>
    /// Shared objectToActivate of all three categories built in Init, so it stays visible while any
    /// of them is open.
    /// </summary>
    [SerializeField]
    private GameObject colorCategoryLabels;
    [SerializeField]
    private GameObject decalCategoryLabels;

    /// <summary>
    /// OnSubmitPlate reads the new plate text from its input.
    /// </summary>
    [SerializeField]
    private CustomizeCharacterPlateNumber platePicker;


    /// <summary>
    /// Parent transform of the preview bike.
    /// </summary>
    [SerializeField]
    private GameObject bikeNode;

    /// <summary>
    /// A category's index here is the argument on its button and the key OpenCategory(int) uses.
    /// The order from Init matters, because index 2 selects the plate panel.
    /// </summary>
    public List<Category> categories = new List<Category>();

    /// <summary>
    /// Picker buttons kept between categories. SetupPickers reuses them by position and hides the
    /// surplus instead of destroying it.
    /// </summary>
    private List<GameObject> currentItemButtons = new List<GameObject>();

    /// @brief	 <summary>The current content currently displayed.</summary>
    private MenuAnimation currentPanel;

    /// <summary>
    /// The third category added in Init, which has no items.
    /// </summary>
    private Category numberPlateCategory;
    /// <summary>
    /// Null while the category list is showing. OnClickBack uses it to decide between returning to
    /// the list and leaving the menu.
    /// </summary>
    private Category currentCategory;
    /// <summary>
    /// Looked up by path in Init and may stay null. In that case both back-button animation helpers
    /// return without doing anything.
    /// </summary>
    private MenuAnimation backButtonTipAnimation, backButtonAssAnimation;

    /// @brief	 <summary>True to mark this menu initialized.</summary>
    private bool initialized = false;

    /// <summary>
    /// One entry of the category list. SetupPickers turns its items into buttons, and the click
    /// handlers look items up by their index in the list.
    /// </summary>
    public class Category {
        public string id;
        public string name;
        /// @brief	 <summary>True to mark this category unlocked.</summary>
        public bool unlocked;
        public GameObject objectToActivate;
        public List<Item> items = new List<Item>();
        /// <summary>
        /// Chooses which icon object the category button shows. None also centers the label.
        /// </summary>
        public ButtonIcon icon;

        /// @brief	 <summary>Constructor.</summary>
        /// @param	objectToActivate   	Object to activate.
        public Category(string id, string name, GameObject objectToActivate, ButtonIcon icon = ButtonIcon.None) {
            this.id = id;
            this.name = name;
            this.objectToActivate = objectToActivate;
            this.icon = icon;
        }

        /// @brief	 <summary>A category pack colors.</summary>
        public class ColorPack : Item {
            /// @brief	 <summary>List of colors.</summary>
            public List<Color> colors = new List<Color>();
        }

        /// @brief	 <summary>A category item.</summary>
        public class ColorItem : Item {
            /// @brief	 <summary>The color.</summary>
            public Color32 color;
            /// <summary>
            /// Black unless set through the constructor or an object initializer.
            /// </summary>
            public Color32 secondaryColor = Color.black;

            /// <summary>
            /// Used with object initializers in Init, so name and purchaseKey stay null for the
            /// standard colors.
            /// </summary>
            public ColorItem() { }

            /// @brief	 <summary>Constructor.</summary>
            ///
            /// @param	name  	The name.
            /// @param	color 	The color.
            public ColorItem(string name, Color32 color, Color32 secondaryColor, string purchaseKey) {
                this.name = name;
                this.color = color;
                this.secondaryColor = secondaryColor;
                this.purchaseKey = purchaseKey;
            }
        }

        /// <summary>
        /// Base of all items. CustomizeCharacterColorItemButton copies name and purchaseKey into
        /// click arguments 3 and 2.
        /// </summary>
        public class Item {
            /// @brief	 <summary>The name.</summary>
            public string name;
            /// @brief	 <summary>The purchase key.</summary>
            public string purchaseKey;
        }

        /// @brief	 <summary>Decal item.</summary>
        public class DecalItem : Item {
            /// @brief	 <summary>The decal.</summary>
            public BikeSkinPart.Decal decal;
        }
    }

    /// <summary>
    /// Selects the icon on a category button. Only Pro and Number have icon objects.
    /// </summary>
    public enum ButtonIcon {
        None,
        Pro,
        Number,
    }

    /// <summary>
    /// Builds three categories, then their buttons, then hides the templates and shows the category
    /// list. Start calls it only while initialized is false. Init itself has no such check, so each
    /// call appends another set of categories and buttons.
    /// </summary>
    public void Init() {
        string bikePosePath = Path.Combine(Paths.AppContentDataPath, "Menus/PitsBikePose.data");
        bikePose = new BikePose();
        bikePose.ReadFromFile(bikePosePath);
        // Centering the pose at the origin lets SetupBike place the bike by resetting its local
        // position to zero.
        bikePose.CenterBikeAt(0, 0);

        var skin = PublicProfile.GetMe().bikeSkin;
        // A null plate text becomes empty here, so the plate input and the comparison in
        // OnSubmitPlate always get a string.
        skin.numberPlateText = skin.numberPlateText != null 
            ? skin.numberPlateText 
            : string.Empty;

        // The path starts with this menu's own object name. Unity's GameObject.Find returns only
        // active objects, so an inactive back button leaves the field null.
        GameObject tempObjectHolder = GameObject.Find(name + "/Back/Button/Tip Animation");
        if (tempObjectHolder != null) {
            backButtonTipAnimation = tempObjectHolder.GetComponent<MenuAnimation>();
        }

        tempObjectHolder = GameObject.Find(name + "/Back/Button/Ass Animation");
        if (tempObjectHolder != null) {
            backButtonAssAnimation = tempObjectHolder.GetComponent<MenuAnimation>();
        }

        {//Standard colors category
            // Standard color items get no name or purchase key, so those click arguments are
            // empty.
            var category = new Category("standard colors", Language.Get("StandardColors"), colorCategoryLabels);
            //Default color (Red)
            category.items.Add(new Category.ColorItem() { color = BikeSkin.defaultPrimaryColor, secondaryColor = BikeSkin.defaultSecondaryBikeColor });
            //Green color
            category.items.Add(new Category.ColorItem() { 
                color = new Color32(95, 205, 129, 255),
                secondaryColor = BikeSkin.defaultSecondaryBikeColor 
            });
            //Cool blue
            category.items.Add(new Category.ColorItem() { 
                color = new Color32(0, 216, 255, 255), 
                secondaryColor = BikeSkin.defaultSecondaryBikeColor 
            });
            //Orange-brown
            category.items.Add(new Category.ColorItem() { 
                color = new Color32(144, 50, 8, 255),
                secondaryColor = BikeSkin.defaultSecondaryBikeColor 
            });
            //Purple
            category.items.Add(new Category.ColorItem() { 
                color = new Color32(100, 0, 157, 255),
                secondaryColor = BikeSkin.defaultSecondaryBikeColor 
            });
            //Dark blue
            category.items.Add(new Category.ColorItem() {
                color = new Color32(74, 95, 117, 255),
                secondaryColor = BikeSkin.defaultSecondaryBikeColor 
            });
            //Light red
            category.items.Add(new Category.ColorItem() { 
                color = new Color32(201, 96, 109, 255),
                secondaryColor = BikeSkin.defaultSecondaryBikeColor 
            });
            //Mud-green
            category.items.Add(new Category.ColorItem() { 
                color = new Color32(131, 121, 67, 255),
                secondaryColor = BikeSkin.defaultSecondaryBikeColor 
            });
            //Orange-yellow
            category.items.Add(new Category.ColorItem() { 
                color = new Color32(255, 144, 83, 255),
                secondaryColor = BikeSkin.defaultSecondaryBikeColor 
            });
            //Standard yamaha 450 (blueish gray)
            category.items.Add(new Category.ColorItem() { 
                color = new Color32(105, 115, 174, 255),
                secondaryColor = BikeSkin.defaultSecondaryBikeColor 
            });
            categories.Add(category);
        }

        {//Pro colors category
            // The ColorItem constructor takes name, color, secondary color and purchase key in
            // that order. Each pro item therefore gets purchaseKey as its name and category.id as
            // its purchase key.
            const string purchaseKey = "Pro Colors";
            const string categoryKey = "ProColors";
            const string categoryId = "pro colors";
            var category = new Category(categoryId, Language.Get(categoryKey), colorCategoryLabels, ButtonIcon.Pro);
            // One secondary color, parsed from hex, is shared by all ten pro items.
            var defaultSecondaryColor = ColorUtil.HexToColor("505050");

            category.items.Add(new Category.ColorItem(purchaseKey, new Color32(255, 0, 0, 255), defaultSecondaryColor, category.id));
            category.items.Add(new Category.ColorItem(purchaseKey, new Color32(0, 63, 224, 255), defaultSecondaryColor, category.id));
            category.items.Add(new Category.ColorItem(purchaseKey, new Color32(255, 102, 0, 255), defaultSecondaryColor, category.id));
            category.items.Add(new Category.ColorItem(purchaseKey, new Color32(39, 166, 0, 255), defaultSecondaryColor, category.id));
            category.items.Add(new Category.ColorItem(purchaseKey, new Color32(0, 0, 0, 255), defaultSecondaryColor, category.id));
            category.items.Add(new Category.ColorItem(purchaseKey, new Color32(217, 217, 217, 255), defaultSecondaryColor, category.id));
            category.items.Add(new Category.ColorItem(purchaseKey, new Color32(255, 57, 239, 255), defaultSecondaryColor, category.id));
            category.items.Add(new Category.ColorItem(purchaseKey, new Color32(127, 204, 207, 255), defaultSecondaryColor, category.id));
            category.items.Add(new Category.ColorItem(purchaseKey, new Color32(66, 99, 13, 255), defaultSecondaryColor, category.id));
            category.items.Add(new Category.ColorItem(purchaseKey, new Color32(185, 135, 82, 255), defaultSecondaryColor, category.id));

            categories.Add(category);
        }

        //Custom Category: Bike number
        numberPlateCategory = new Category("bike number", Language.Get("BikeNumber"), colorCategoryLabels, ButtonIcon.Number);
        // Added third, so it sits at index 2, which OpenCategory maps to pickerPlatePanel.
        categories.Add(numberPlateCategory);

        // Runs after all categories exist, because each button stores its category index.
        InstantiateCategories();

        // The templates are hidden only after cloning. SetupPickers later activates each item
        // clone explicitly.
        categoryButtonTemplate.SetActive(false);
        itemButtonTemplate.SetActive(false);
        colorPackButtonTemplate.SetActive(false);
        colorItemButtonTemplate.SetActive(false);

        // Starting state: category list visible, both pickers hidden.
        categoryPanel.gameObject.SetActive(true);
        pickerPanel.gameObject.SetActive(false);
        pickerPlatePanel.gameObject.SetActive(false);
        initialized = true;
    }

    /// <summary>
    /// Clones one button per category, stacked downward from the template by 150 units each. The
    /// third button, for example, sits 300 units below. Each button stores its index as its first
    /// click argument.
    /// </summary>
    private void InstantiateCategories() {
        for (int i = 0; i < this.categories.Count; ++i) {
            var category = categories[i];
            GameObject categoryButton = Instantiate(categoryButtonTemplate) as GameObject;
            categoryButton.name = category.name;
            Vector3 position = categoryButtonTemplate.transform.localPosition;
            position.y -= 150 * i;
            categoryButton.transform.localPosition = position;
            // Parented to the template's container, so the local position set above is kept
            // relative to it.
            GameObjectTools.AddChild(categoryButtonTemplate.transform.parent, categoryButton.transform);

            var label = categoryButton.GetComponentInChildren<UILabel>();
            if (label != null) {
                label.text = category.name;
                // A button without an icon gets a centered label at the button's center.
                if (category.icon == ButtonIcon.None) {
                    label.pivot = UIWidget.Pivot.Center;
                    label.transform.localPosition = Vector3.zero;
                }
            }

            var catBehaviour = categoryButton.GetComponent<CustomizeCategoryButton>();
            if (catBehaviour != null) {
                var proColors = catBehaviour.iconProColors;
                var bikeNumbers = catBehaviour.iconBikeNumbers;
                if (proColors != null) {
                    proColors.SetActive(category.icon == ButtonIcon.Pro);
                }
                if (bikeNumbers != null) {
                    bikeNumbers.SetActive(category.icon == ButtonIcon.Number);
                }
            }

            // OnClickCategoryButton parses this index string back. A template without a MenuButton
            // in its children would throw here.
            MenuButton button = categoryButton.GetComponentInChildren<MenuButton>();
            button.arguments.Add(i.ToString());
        }
    }

    /// @brief	 <summary>Starts this instance.</summary>
    protected override void Start() {
        // Init may already have run if it was called before Start.
        if (!initialized) {
            Init();
        }
        // The bike is built in a coroutine so it appears after the current frame ends.
        StartCoroutine(CreateBike());
        UIPanel panel = GetComponent<UIPanel>();
        // Refreshes the panel after Init may have added many widgets.
        panel.Refresh();
    }

    public override void OnEnter() {
    }

    /// @brief	Creates the bike asynchronously.
    /// @return	An IEnumerator.
    private IEnumerator CreateBike() {
        // Waits for the end of the frame before building the bike from the profile's current skin.
        yield return new WaitForEndOfFrame();
        bike = MenuBike.Create(PublicProfile.GetMe().bikeSkin, true, false, 75f);
        GameObjectTools.AddChild(bikeNode.transform, bike.transform);
        SetupBike();

        yield return new WaitForEndOfFrame();

        // After another frame, unused assets are unloaded and a garbage collection is forced.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// @brief	 <summary>Setups a menu bike.</summary>
    private void SetupBike() {
        bike.SetPose(bikePose);
        bike.transform.localPosition = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Only changes the in-memory skin of the local profile, and rider selects which color pair.
    /// Callers save the profile and call SetSkin on the bike themselves.
    /// </summary>
    private void UseColor(Color primary, Color secondary, bool rider) {
        BikeSkin skin = PublicProfile.GetMe().bikeSkin;
        skin.SetColor(rider, primary, secondary);
    }

    /// @brief	 <summary>Creates color and part pickers based on custom category.</summary>
    private void SetupPickers() {
        // Builds or reuses one button per item of currentCategory, placed at the same slot index.
        // The number plate category has no items, so this loop does nothing and the second loop
        // hides every button.
        for (int i = 0; i < currentCategory.items.Count; ++i) {
            var catItem = currentCategory.items[i];
            // Null when the category has more items than buttons created so far.
            var button = i < currentItemButtons.Count
                ? currentItemButtons[i]
                : null;
            Vector3 position = Vector3.zero;
            // ColorPack buttons are always freshly cloned. Arguments 0 to 2 take the r, g and b of
            // the pack's first color, so a pack needs at least one color.
            if (catItem is Category.ColorPack) {
                button = Instantiate(colorPackButtonTemplate) as GameObject;
                position = colorPackButtonTemplate.transform.localPosition;

                var colorPack = catItem as Category.ColorPack;
                var menuButton = button.GetComponent<MenuButton>();
                menuButton.SetArgument(0, colorPack.colors[0].r.ToString());
                menuButton.SetArgument(1, colorPack.colors[0].g.ToString());
                menuButton.SetArgument(2, colorPack.colors[0].b.ToString());
                var customizePackPickerInit = button.GetComponent<CustomizeCharacterColorPack>();
                customizePackPickerInit.Init(colorPack);
            }
            else if (catItem is Category.ColorItem) {
                CustomizeCharacterColorItem colorItemInit = null;
                // A button is reused only if it already has a CustomizeCharacterColorItem.
                // Otherwise it is destroyed and a new clone is made. The assignment inside the
                // condition keeps the found component.
                if (button == null || (colorItemInit = button.GetComponent<CustomizeCharacterColorItem>()) == null) {
                    if (button != null) {
                        Destroy(button);
                    }
                    button = Instantiate(colorItemButtonTemplate) as GameObject;
                    colorItemInit = button.GetComponent<CustomizeCharacterColorItem>();
                }
                position = colorItemButtonTemplate.transform.localPosition;
                var colorItem = catItem as Category.ColorItem;
                colorItemInit.Init(colorItem);
            }

            if (button != null) {
                button.SetActive(true);
                // With a single column, the offset is 80 units per item. The fourth item, i = 3,
                // sits 240 units below the template.
                var columns = 1;
                position.y -= 80 * (i / columns);
                button.transform.localPosition = position;
                GameObjectTools.AddChild(itemButtonTemplate.transform.parent, button.transform);
                // The Contains check stops a reused button from being listed twice.
                if (!currentItemButtons.Contains(button)) currentItemButtons.Add(button);
            }
        }

        //Remove the unused button pickers
        for (int i = currentCategory.items.Count; i < currentItemButtons.Count; ++i) {
            GameObject destroyButton = currentItemButtons[i];
            destroyButton.SetActive(false);
        }
    }

    /// @brief	 <summary>Executes the click category button action.</summary>
    ///
    /// @param	e	Clicked event information.
    private void OnClickCategoryButton(MenuButton.ClickEvent e) {
        // Argument 0 is the index string stored by InstantiateCategories.
        int index;
        if (int.TryParse(e.arguments[0], out index)) {
            OpenCategory(index, animate:true);
        }
        else {
            Debug.LogError("could not parse index: " + e.arguments[0]);
        }
    }

    /// <summary>
    /// Opens the first category whose id matches. It returns false and changes nothing when no id
    /// matches.
    /// </summary>
    public bool OpenCategory(string categoryId, bool animate) {
        for (int i = 0; i < categories.Count; ++i) {
            var category = categories[i];
            if (category.id != categoryId) {
                continue;
            }
            OpenCategory(i, animate);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Switches from the category list to a picker panel, swaps the active label object and
    /// rebuilds the pickers. The index is not range-checked.
    /// </summary>
    private void OpenCategory(int index, bool animate) {
        Analytics analytics = Analytics.instance;
        float end;
        var category = categories[index];

        // Index 2 is the bike number category, given the order used in Init.
        if (index == 2) {
            currentPanel = pickerPlatePanel;

        } else {
            if (index == 1) {
                var tracking_id = Analytics.ToAnalyticsName("pro colors");
            }

            currentPanel = pickerPanel;
        }

        // Without animation, the panels are toggled at once, for a caller that opens a category
        // directly.
        if (animate) {
            currentPanel.Play(MenuAnimation.Direction.PushIn, 0, out end);
            categoryPanel.Play(MenuAnimation.Direction.PushOut, 0, out end);
        }
        else {
            currentPanel.gameObject.SetActive(true);
            categoryPanel.gameObject.SetActive(false);
        }

        // The old category's object is hidden before the new one's is shown. All three categories
        // share colorCategoryLabels, so reversing these steps would leave it hidden.
        if (currentCategory != null && currentCategory.objectToActivate != null) {
            currentCategory.objectToActivate.SetActive(false);
        }
        currentCategory = categories[index];
        if (currentCategory.objectToActivate != null) {
            currentCategory.objectToActivate.SetActive(true);
        }

        // Must follow the assignment above, since SetupPickers reads currentCategory.
        SetupPickers();
        if (animate) AnimateBackButtonOutThenIn();
    }

    private void OnClickEquipColorBike(MenuButton.ClickEvent e) {
        ClickColor(e, false);
    }

    private void OnClickEquipColorRider(MenuButton.ClickEvent e) {
        ClickColor(e, true);
    }

    /// <summary>
    /// Arguments 0 and 1 are hex strings written by CustomizeCharacterColorItemButton.Init and
    /// parsed back to colors.
    /// </summary>
    private void ClickColor(MenuButton.ClickEvent click, bool rider) {
        var primary = ColorUtil.HexToColor(click.arguments[0]);
        var secondary = ColorUtil.HexToColor(click.arguments[1]);
        if (rider) {
            // it doesnt make sense to have a visible secondaryColor on rider, since it isn't shown
            secondary = BikeSkin.defaultSecondaryRiderColor;
        }

        // Invoked immediately below. It writes the colors, saves the profile, rebuilds the preview
        // with the pose reapplied, and reports the achievement.
        var handlePurchaseSucceeded = new System.Action(() => {
            var me = PublicProfile.GetMe();
            var skin = me.bikeSkin;
            UseColor(primary, secondary, rider);
            me.UpdateModificationDateAndSave();
            bike.SetSkin(skin, false);
            SetupBike();

            GameAchievements.CustomizeChangedBikeColor();
            var params_ = new Dictionary<string, string>();
            params_["bike.customized"] = "true";
        });
        handlePurchaseSucceeded();
    }

    /// <summary>
    /// Uses argument 0 as an index into currentCategory.items and ignores anything that is not a
    /// ColorItem. It always sets bike colors, never rider colors, with a black secondary. An index
    /// outside the list throws.
    /// </summary>
    private void OnClickColorAdjustItem(MenuButton.ClickEvent e) {
        int index;
        if (int.TryParse(e.arguments[0], out index)) {
            Category.ColorItem colorItem = currentCategory.items[index] as Category.ColorItem;
            if (colorItem != null) {
                PublicProfile me = PublicProfile.GetMe();
                BikeSkin skin = me.bikeSkin;
                UseColor(colorItem.color, Color.black, false);
                me.UpdateModificationDateAndSave();
                bike.SetSkin(skin, false);
                SetupBike();
            }
        }
        else {
            Debug.LogError("could not parse index: " + e.arguments[0]);
        }
    }

    /// @brief	 <summary>Executes the submit plate action.</summary>
    public void OnSubmitPlate() {
        var skin = PublicProfile.GetMe().bikeSkin;

        var oldText = skin.numberPlateText;
        // The skin is changed in memory before any purchase check, so the preview always shows the
        // new text.
        skin.numberPlateText = platePicker.input.value;

        // The plate manager is told about the old text only when the text actually changed.
        if (oldText != skin.numberPlateText) {
            MonoSingleton<PlateRenderManager>.instance.CannotCareLessAboutPlate(oldText);
        }

        // The profile is saved only when the bike numbers item is purchased. Otherwise the new
        // text stays in memory unsaved.
        if (MonoSingleton<Purchases>.instance.IsCustomizeItemPurchased(PurchaseId.GetCustomizeItemKey("com.drasania.madskillsmotocross2.custom.bikenumbers"))) {
            PublicProfile.GetMe().UpdateModificationDateAndSave();
        }
        bike.SetSkin(skin, false);
        SetupBike();
    }

    /// @brief	 <summary>Executes the click decal item action.</summary>
    ///
    /// @param	e	Clicked event information.
    private void OnClickDecalItem(MenuButton.ClickEvent e) {
        int index;
        if (int.TryParse(e.arguments[0], out index)) {
            Category.DecalItem decalItem = currentCategory.items[index] as Category.DecalItem;
            if (decalItem != null) {
                PublicProfile me = PublicProfile.GetMe();
                BikeSkin skin = me.bikeSkin;
                BikeSkinPart part = skin.GetSkinPart(decalItem.decal.forPart);
                part.decals = new BikeSkinPart.Decal[] { decalItem.decal };
                me.UpdateModificationDateAndSave();
                bike.SetSkin(skin, false);
                SetupBike();
            }
        }
        else {
            Debug.LogError("could not parse index: " + e.arguments[0]);
        }
    }


    /// @brief	 <summary>Animate back button in.</summary>
    private void AnimateBackButtonIn() {
        // Both animations must have been found in Init. Otherwise the back button is not animated.
        if (backButtonAssAnimation == null || backButtonTipAnimation == null) return;
        float end;
        backButtonTipAnimation.Play(MenuAnimation.Direction.PopIn, 0, out end);
        // The second half starts 0.01 seconds after the first.
        backButtonAssAnimation.Play(MenuAnimation.Direction.PopIn, 0.01f, out end);
    }

    /// @brief	 <summary>Animate back button out then in.</summary>
    private void AnimateBackButtonOutThenIn() {
        if (backButtonAssAnimation == null || backButtonTipAnimation == null) return;
        float end;
        backButtonTipAnimation.Play(MenuAnimation.Direction.PopOut, 0f, out end);
        backButtonAssAnimation.Play(MenuAnimation.Direction.PopOut, 0.01f, out end);
        // Invoke finds the method by its name as a string, so renaming AnimateBackButtonIn
        // silently stops the pop-in.
        Invoke("AnimateBackButtonIn", 0.5f);
    }

    protected override void DoBack() {
        OnClickBack();
    }

    /// <summary>
    /// Inside a category, back returns to the category list. Only from the list does it fall
    /// through to the base menu's back.
    /// </summary>
    protected override void OnClickBack() {
        if (currentCategory != null) {
            OnClickPickerBackButton();
            AnimateBackButtonOutThenIn();
        }
        else {
            base.OnClickBack();
        }
    }

    /// <summary>
    /// Pops the current picker out and the category list in. Menu input is disabled until the
    /// pop-out finishes, then the picker is deactivated. If Play returns no animation, input is
    /// never disabled and the picker is not deactivated here.
    /// </summary>
    private void OnClickPickerBackButton() {
        float end;
        if (currentPanel == null) currentPanel = pickerPanel;
        ActiveAnimation activeAnimation = currentPanel.Play(MenuAnimation.Direction.PopOut, 0f, out end);
        categoryPanel.Play(MenuAnimation.Direction.PopIn, 0, out end);
        if (activeAnimation != null) {
            MonoSingleton<MenuSystem>.instance.inputEnabled = false;
            activeAnimation.onFinished.Add(new EventDelegate(delegate() {
                currentPanel.gameObject.SetActive(false);
                MonoSingleton<MenuSystem>.instance.inputEnabled = true;
            }));
        }
        // Cleared at once rather than in the finish callback, so a back press made before the
        // animation ends goes to the base menu.
        currentCategory = null;
    }
}
