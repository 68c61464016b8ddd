/*
 * Shows a scrolling leaderboard of player entries and recycles row objects so that only a few
 * blocks of rows exist at once. Callers fill the panel with the Insert methods, which drop
 * duplicate entries. They then call ApplyChanges, which splits the entries into blocks of five,
 * ranks them in insertion order and builds rows for the first three blocks. Each frame, Update
 * loads profile pictures for the visible rows and swaps a whole block in or out when the scroll
 * position passes a threshold. When the scroll reaches the last block it asks for more remote
 * entries.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Drasania.Net;
using static Drasania.Net.LocalScores;

public class LeaderboardPanel : MonoBehaviour {
    /// <summary>
    /// Number of blocks that ApplyChanges loads at first, so it builds at most 15 rows (3 × 5) no
    /// matter how long the entry list is.
    /// </summary>
    private const int blocksActiveAtOnce = 3;
    private const int blockSize = 5;

    [SerializeField]
    private GameObject itemTemplate;

    /// <summary>
    /// The top panel is set here; Init makes the matching bottom copy, so it stays null until Init
    /// runs.
    /// </summary>
    [SerializeField]
    private GameObject findFriendPanel;
    private GameObject findFriendPanelBottom;

    [SerializeField]
    private GameObject activityIndicator;

    [SerializeField]
    private GameObject retryPanel;
    private GameObject retryPanelBottom;

    [SerializeField]
    private GameObject emptyLeaderboard;

    [SerializeField]
    private UIScrollView draggablePanel;

    [SerializeField]
    private UIGrid grid;

    /// <summary>
    /// Passed to SetNameAndTime cast to uint, so only non-negative values keep their meaning; the
    /// default int.MaxValue sets no practical limit.
    /// </summary>
    [SerializeField]
    private int maxNameLength = int.MaxValue;

    public Drasania.Net.Leaderboard lastRemoteLeaderboard { get; private set; }

    private Texture2D missingPicture;
    /// <summary>
    /// Counts the blocks whose rows exist right now; AddBlock and RemoveBlock keep it in step with
    /// each block's loaded flag, and Update uses it in its lower scroll threshold.
    /// </summary>
    private int loadedBlocks = 0;
    /// <summary>
    /// Vertical position of the scroll view right after Init, the reference point for both scroll
    /// thresholds in Update.
    /// </summary>
    private float startingPosition;
    private ProfilePictureDownloader pictureDownloader;

    public enum Type {
        Career,
        Jam,
        JamCombined
    }

    /// <summary>
    /// Career lets the player's own row always be played, JamCombined turns off play and watch and
    /// shows totals, and Jam uses the default rules.
    /// </summary>
    public Type type;
    public bool enablePlay = true;
    public bool isShowingRetry {
        get {
            return retryPanel != null && retryPanel.activeSelf;
        }
    }
    public bool isShowingFriendFinder {
        get {
            return findFriendPanel != null && findFriendPanel.activeSelf;
        }
    }
    /// <summary>
    /// When false, Update returns at once, so no pictures are polled and no blocks are swapped
    /// while the panel is hidden.
    /// </summary>
    private bool activeLeaderboard = true;
    private bool showNotPlayedYet = false;

    /// <summary>
    /// Raised by Update with the last remote board once the final block has been loaded; the
    /// handler is expected to insert more entries and call ApplyChanges.
    /// </summary>
    public Action<Drasania.Net.Leaderboard> onLoadMoreRequest;

    #region API for leaderboardentries


    public class LeaderboardEntry {

        /// <summary>
        /// Stores the values only; equality and hashing use a key built from type and ids, so name,
        /// username, friendship and score never make two entries different.
        /// </summary>
        public LeaderboardEntry(LeaderboardItem.ItemType type, string userId, string facebookId, string twitterId, string twitterHandle, string name, string username, bool isFriend, long? score) {
            this.type = type;
            this.userId = userId;
            this.facebookId = facebookId;
            this.twitterId = twitterId;
            this.twitterHandle = twitterHandle;
            this.name = name;
            this.username = username;
            this.isFriend = isFriend;
            this.score = score;
        }

        public LeaderboardItem.ItemType type { get; private set; }
        public string userId { get; private set; }
        public string facebookId { get; private set; }
        public string twitterId { get; private set; }
        public string twitterHandle { get; private set; }
        public string name { get; private set; }
        public string username { get; private set; }
        public bool isFriend { get; private set; }
        public long? score { get; private set; }
        private string GetKey() {
            if (type == LeaderboardItem.ItemType.MYSELF) {
                // There can be only one myself -entry, so just use the type as a key to make overriding work properly
                return type.ToString();
            }
            // Example: two OTHER entries with the same userId and empty social ids get equal keys,
            // so the second is rejected even if its score differs.
            return type.ToString() + userId + facebookId + twitterId + twitterHandle;
        }

        public override int GetHashCode() {
            return GetKey().GetHashCode();
        }
        /// <summary>
        /// Only exact LeaderboardEntry instances can be equal; for the MYSELF type, any two such
        /// entries are equal whatever their ids.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null || obj.GetType() != typeof(LeaderboardEntry)) {
                return false;
            }
            LeaderboardEntry other = (LeaderboardEntry)obj;

            return GetKey().Equals(other.GetKey());
        }
    }
    /// <summary>
    /// Used only to reject duplicates; entryList holds the same entries in insertion order, and
    /// that order becomes the displayed rank.
    /// </summary>
    private HashSet<LeaderboardEntry> entrySet = new HashSet<LeaderboardEntry>();
    private IList<LeaderboardEntry> entryList = new List<LeaderboardEntry>(); // entry list for sorting
    /// <summary>
    /// Rows parked by RemoveBlock and ApplyChanges; AddLeaderboardItem pops from here before it
    /// instantiates a new row.
    /// </summary>
    private Stack<GameObject> unusedGameObjects = new Stack<GameObject>(); // Unused objects in a stack for reuse

    #endregion


    private enum BlockInsertion {
        Top,
        Bottom
    }
    /// <summary>
    /// A group of up to blockSize entries whose rows are created or released together; loaded tells
    /// whether its items currently hold LeaderboardItem rows.
    /// </summary>
    protected class Block {
        public bool loaded = false;
        public List<Item> items = new List<Item>();
        public class Item {
            public LeaderboardEntry entry = null;
            public uint rank = 0;
            public LeaderboardItem item = null;
            public bool isPictureLoaded = false;
            public bool isPictureLoading = false;
        }
    }
    /// <summary>
    /// Rebuilt by ApplyChanges from entryList; Update and the picture callbacks read it.
    /// </summary>
    private List<Block> blocks = new List<Block>();
    /// <summary>
    /// Must run before Clear, Update scrolling or any Show method is used, because it creates the
    /// bottom panel copies those methods switch on and off.
    /// </summary>
    public void Init() {
        missingPicture = GameResources.LoadTexture("default_profile_picture");
        if (retryPanel != null) {
            // The prefixes make the top copies sort first and the bottom copies sort last by name.
            retryPanel.name = "AAAA-RetryPanel";
            this.retryPanelBottom = Instantiate(this.retryPanel) as GameObject;
            retryPanelBottom.transform.parent = this.retryPanel.transform.parent;
            retryPanelBottom.name = "ZZZZ-RetryPanel";
        }
        if (findFriendPanel != null) {
            findFriendPanel.name = "AAAB-FindFriendPanel";
            this.findFriendPanelBottom = Instantiate(this.findFriendPanel) as GameObject;
            findFriendPanelBottom.transform.parent = this.findFriendPanel.transform.parent;
            findFriendPanelBottom.name = "ZZZY-FindFriendPanel";
        }
        activityIndicator.name = "AAAC-ActivityIndicator";
        // Clear is called only after the bottom copies exist, because it sets them inactive.
        Clear();

        // Recorded after Clear, so the thresholds in Update measure from the scroll view's
        // position at this moment.
        startingPosition = draggablePanel.transform.localPosition.y;
        pictureDownloader = new ProfilePictureDownloader();
    }

    /// <summary>
    /// Until this runs the template stays active, and rows cloned before then get their child
    /// animations enabled in AddLeaderboardItem.
    /// </summary>
    private void Start() {
        // Hide the leaderboard item template
        itemTemplate.SetActive(false);
    }

    public void ScrollToTopInstant() {
        draggablePanel.ResetPosition();
        RestrictWithinBounds(true);
    }

    public int Count {
        get {
            return entryList.Count;
        }
    }

    /// <summary>
    /// Adds to the ordered list only when the set accepts the entry, so the first inserted copy of
    /// a key wins and later duplicates are dropped silently.
    /// </summary>
    private bool InsertEntry(LeaderboardEntry leaderboardEntry) {
        bool added = entrySet.Add(leaderboardEntry);
        if (added) {
            entryList.Add(leaderboardEntry);
        }
        return added;
    }
    /// <summary>
    /// Empties only the entry data and hides the status panels; the existing rows and blocks stay
    /// until ApplyChanges rebuilds them.
    /// </summary>
    public LeaderboardPanel Clear() {
        entrySet.Clear();
        entryList.Clear();
        if (activityIndicator != null) {
            activityIndicator.SetActive(false);
        }
        if (retryPanel != null) {
            retryPanel.SetActive(false);
            retryPanelBottom.SetActive(false);
        }
        if (findFriendPanel != null) {
            findFriendPanel.SetActive(false);
            findFriendPanelBottom.SetActive(false);
        }
        if (emptyLeaderboard != null) {
            emptyLeaderboard.SetActive(false);
        }

        // Clear turns this back on, so a caller that wants it off has to call
        // ShowNotPlayedYet(false) after every Clear.
        showNotPlayedYet = true;
        return this;
    }
    /// <summary>
    /// Entries are added in the order the board yields them, which becomes their rank after
    /// ApplyChanges.
    /// </summary>
    public LeaderboardPanel InsertRemoteBoard(Drasania.Net.Leaderboard leaderboard) {
        lastRemoteLeaderboard = leaderboard;
        foreach (Highscore userScore in leaderboard) {

            LeaderboardItem.ItemType type;
            string name = userScore.name;
            string username = userScore.username;

            // Checks run in order: the signed-in user first, then a Facebook id, then any Twitter
            // id or handle. An entry with both Facebook and Twitter ids becomes FACEBOOK_FRIEND.
            if (MonoSingleton<TurboNet>.instance.user != null && userScore.userId == MonoSingleton<TurboNet>.instance.user.userId) {
                type = LeaderboardItem.ItemType.MYSELF;
            } else if (!string.IsNullOrEmpty(userScore.facebookId)) {
                type = LeaderboardItem.ItemType.FACEBOOK_FRIEND;
            } else if (!string.IsNullOrEmpty(userScore.twitterId) || !string.IsNullOrEmpty(userScore.twitterHandle)) {
                type = LeaderboardItem.ItemType.TWITTER_FOLLOWING;
            } else {
                type = LeaderboardItem.ItemType.OTHER;
            }

            InsertEntry(new LeaderboardEntry(type, userScore.userId, userScore.facebookId, userScore.twitterId, userScore.twitterHandle, name, username, userScore.isFriend, userScore.score));
        }

        return this;
    }

    /// <summary>
    /// Because all MYSELF entries share one key, this adds nothing when the remote board already
    /// contained the user.
    /// </summary>
    public LeaderboardPanel InsertMissingSelf(Score localScore = null) {

        User user = MonoSingleton<TurboNet>.instance.user;
        string userId = user != null ? user.userId : null;
        // With no signed-in user the entry has a null userId and the localized "Yourself" label.
        string username = user != null ? user.username : Language.Get("Yourself");
        LeaderboardEntry entry;

        string facebookId = user != null && user.IsLoggedIn<FacebookCredentials>() ? user.GetCredentials<FacebookCredentials>().facebookId : null;
        string twitterId = user != null && user.IsLoggedIn<TwitterCredentials>() ? user.GetCredentials<TwitterCredentials>().twitterId : null;
        string twitterHandle = user != null && user.IsLoggedIn<TwitterCredentials>() ? user.GetCredentials<TwitterCredentials>().twitterHandle : null;

        // The display name goes in the name slot and username is empty; with no local score the
        // entry has a null score, which later disables play and watch.
        entry = new LeaderboardEntry(LeaderboardItem.ItemType.MYSELF, userId, facebookId, twitterId, twitterHandle, username, string.Empty, false, localScore != null ? (long?)localScore.score : null);
        InsertEntry(entry);

        return this;
    }

    /// <summary>
    /// Adds friends who are missing from the board as unscored FACEBOOK_FRIEND entries, so call it
    /// after InsertRemoteBoard for them to appear below the ranked players.
    /// </summary>
    public LeaderboardPanel InsertMissingFacebookFriends() {
        FacebookFriendManager friendManager = MonoSingleton<TurboNet>.instance.facebookFriendManager;

        if (friendManager == null) {
            return this;
        }

        IList<string> friendsIds = friendManager.GetFriendIds();

        // Removes every Facebook id already present, so only friends not yet listed remain.
        foreach (LeaderboardEntry entry in entryList) {
            friendsIds.Remove(entry.facebookId);
        }

        foreach (string friendId in friendsIds) {
            string name = friendManager.GetFriendName(friendId);
            string username = string.Empty;
            InsertEntry(new LeaderboardEntry(LeaderboardItem.ItemType.FACEBOOK_FRIEND, null, friendId, null, null, name, username, true, null));
        }

        return this;
    }

    public LeaderboardPanel InsertTestData(int facebookUsersCount = 20, int twitterUsersCount = 20) {
        return this;
    }

    /// <summary>
    /// Call this after any Insert or Clear, since rows reflect entryList only once it runs; it
    /// returns the panel for chaining.
    /// </summary>
    public LeaderboardPanel ApplyChanges(bool resetView = true) {
        // Remove delete old items
        int firstBlockIndex = -1;
        // Releases every existing row to the reuse stack and notes the first loaded block, so the
        // view can stay at the same block index when resetView is false.
        for (int blockIndex = 0; blockIndex < blocks.Count; blockIndex++) {
            Block block = blocks[blockIndex];
            if (block.loaded && firstBlockIndex == -1) {
                firstBlockIndex = blockIndex;
            }
            for (int j = 0; j < block.items.Count; j++) {
                Block.Item item = block.items[j];
                if (item.item != null) {
                    item.item.gameObject.SetActive(false);
                    unusedGameObjects.Push(item.item.gameObject);
                    item.item = null;
                }
            }
        }
        blocks.Clear();

        // Initialize new blocks
        loadedBlocks = 0;
        Block currentBlock = new Block();
        blocks.Add(currentBlock);
        int currentBlockItemCount = 0;
        // Ranks start at 1 and follow entryList order.
        uint rank = 0;
        foreach (LeaderboardEntry entry in entryList) {
            Block.Item blockItem = new Block.Item();
            blockItem.entry = entry;
            blockItem.rank = ++rank;
            currentBlock.items.Add(blockItem);

            currentBlockItemCount++;
            // A new block starts as soon as one fills. Example: 12 entries give blocks of 5, 5 and
            // 2, while exactly 10 entries give 5, 5 and one empty block, and 0 entries give one
            // empty block.
            if (currentBlockItemCount >= blockSize) {
                currentBlock = new Block();
                blocks.Add(currentBlock);
                currentBlockItemCount = 0;
            }
        }

        // Add the first blocks
        if (resetView) {
            firstBlockIndex = 0;
        }
        // Loads at most three consecutive blocks starting at firstBlockIndex, stopping early at
        // the end of the list.
        for (int i = firstBlockIndex; i < firstBlockIndex + blocksActiveAtOnce && i < blocks.Count; i++) {
            AddBlock(blocks[i], BlockInsertion.Bottom);
        }
        grid.Reposition();
        return this; // for chaining
    }

    /// <summary>
    /// Does nothing for a loaded block, so calling it twice cannot duplicate rows; the insertion
    /// argument is not read here, and the grid decides order when repositioned.
    /// </summary>
    private void AddBlock(Block block, BlockInsertion insertion = BlockInsertion.Bottom) {

        if (block.loaded) {
            return;
        }
        for (int i = 0; i < block.items.Count; i++) {
            Block.Item blockItem = block.items[i];

            // Play needs enablePlay plus a valid score; watch needs only a valid score.
            bool canPlay = enablePlay && (blockItem.entry.score != null && RaceTimeUtil.IsValid(blockItem.entry.score));
            bool showWatch = blockItem.entry.score != null && RaceTimeUtil.IsValid(blockItem.entry.score);
            bool showAsTotals = false;

            // Own score is always watchabke
            if (type == Type.Career) {
                // In career mode the player's own row can always be played, even without a score
                // or with enablePlay off, which starts a fresh time attack in WatchOrPlay.
                canPlay |= blockItem.entry.type == LeaderboardItem.ItemType.MYSELF;
            } else if (type == Type.JamCombined) {
                canPlay = false;
                showWatch = false;
                showAsTotals = true;
            }

            blockItem.item = AddLeaderboardItem(blockItem, canPlay, showWatch, showAsTotals);
        }
        block.loaded = true;
        loadedBlocks++;
    }

    /// <summary>
    /// Skips unloaded blocks; clearing the picture flags makes Update load the picture again if
    /// this block comes back.
    /// </summary>
    private void RemoveBlock(Block block) {
        if (!block.loaded) {
            return;
        }

        for (int i = 0; i < block.items.Count; i++) {
            Block.Item blockItem = block.items[i];

            blockItem.item.gameObject.SetActive(false);
            unusedGameObjects.Push(blockItem.item.gameObject);
            blockItem.item = null;
            blockItem.isPictureLoaded = false;
            blockItem.isPictureLoading = false;
        }
        block.loaded = false;
        loadedBlocks--;
    }

    /// <summary>
    /// The frame order matters: picture callbacks are polled first, then missing pictures are
    /// requested for loaded rows, then at most one block swap happens.
    /// </summary>
    void Update() {
        if (!activeLeaderboard) {
            return;
        }

        if (pictureDownloader != null) {
            pictureDownloader.Poll();
        }

        if (blocks.Count == 0) {
            // No items in the leaderboard
            return;
        }

        // Find loaded blocks
        int firstLoadedIndex = -1;
        int lastLoadedIndex = -1;

        for (int blockIndex = 0; blockIndex < blocks.Count; blockIndex++) {
            Block block = blocks[blockIndex];
            if (block.loaded) {
                if (firstLoadedIndex == -1) {
                    firstLoadedIndex = blockIndex;
                }
                lastLoadedIndex = blockIndex;

                // Download profile pictures
                for (int i = 0; i < block.items.Count; i++) {
                    Block.Item blockItem = block.items[i];
                    // Requests each picture once per load of its block; the flags are reset by
                    // RemoveBlock and by creating fresh items in ApplyChanges.
                    if (!blockItem.isPictureLoading && !blockItem.isPictureLoaded) {
                        LoadProfilePicture(blockItem);
                    }
                }
            }
        }

        Transform window = draggablePanel.transform;
        float cellHeight = grid.cellHeight;

        // With a single loaded block nothing is removed and the scroll is not corrected, so the
        // view only grows.
        bool addToEnd = loadedBlocks > 1;

        if (firstLoadedIndex > 0) {
            // Check if enough distance has been moved upwards from the item start position to remove blocks from the end / add on top
            if (window.localPosition.y < startingPosition + cellHeight * blockSize * 0.5f) {
                // Remove the last block
                if (addToEnd) {
                    RemoveBlock(blocks[lastLoadedIndex]);
                }

                // Add the upper block
                if (firstLoadedIndex - 1 >= 0) {
                    AddBlock(blocks[firstLoadedIndex - 1], BlockInsertion.Top);
                }

                // Reposition
                grid.Reposition();

                // Correct the move
                if (addToEnd) {
                    // Removing a block at one end and adding one at the other shifts all rows by
                    // one block height; moving the view by the same amount keeps the visible rows
                    // in place.
                    draggablePanel.MoveRelative(Vector3.up * cellHeight * blockSize);
                }

                // Collect some garbage
                System.GC.Collect();
                Resources.UnloadUnusedAssets();
                // Returning here keeps both swaps from happening in the same frame.
                return;
            }
        }

        if (firstLoadedIndex >= 0 && lastLoadedIndex < blocks.Count - 1) {
            // Example with cellHeight 100 and three loaded blocks: the threshold is
            // startingPosition + 100 × 2 × 5 − 250 = startingPosition + 750.
            if (window.localPosition.y > (startingPosition + cellHeight * (loadedBlocks - 1) * blockSize - cellHeight * blockSize * 0.5f)) {

                // Remove first block
                if (addToEnd) {
                    RemoveBlock(blocks[firstLoadedIndex]);
                }

                if (lastLoadedIndex + 1 < blocks.Count) {
                    // Add new block to end
                    AddBlock(blocks[lastLoadedIndex + 1]);

                    // See if we need to load more from the remote leaderboard...
                    if (lastLoadedIndex + 2 >= blocks.Count && lastRemoteLeaderboard != null && onLoadMoreRequest != null) {
                        onLoadMoreRequest(lastRemoteLeaderboard);
                    }
                }

                // Reposition
                grid.Reposition();

                // Correct the move
                if (addToEnd) {
                    draggablePanel.MoveRelative(Vector3.down * cellHeight * blockSize);
                }

                // Collect some garbage
                System.GC.Collect();
                Resources.UnloadUnusedAssets();
            }
        }
    }

    private void LoadProfilePicture(Block.Item blockItem) {
        LeaderboardItem item = blockItem.item;

        // Marked before the download starts, so Update does not request the same picture again
        // while it is pending.
        blockItem.isPictureLoading = true;

        DownloadPicture(item.id, item.facebookId, item.twitterId);
    }

    /// <summary>
    /// Success and failure both go to PictureDownloaded with the row id, and failure passes null to
    /// show the default picture.
    /// </summary>
    private void DownloadPicture(string itemId, string facebookId, string twitterId) {
        pictureDownloader.Download(facebookId, twitterId,
            (Texture2D texture) => {
                PictureDownloaded(itemId, texture);
            },
            (string errorMessage) => {
                PictureDownloaded(itemId, null);
            }
        );
    }

    /// <summary>
    /// The id is looked up again at completion because the block may have been unloaded or rebuilt
    /// meanwhile; in that case the result is dropped.
    /// </summary>
    private void PictureDownloaded(string itemId, Texture2D texture) {
        Block.Item blockItem = GetBlockItemById(itemId);
        if (blockItem == null) {
            return;
        }

        blockItem.isPictureLoading = false;
        blockItem.isPictureLoaded = true;

        if (texture == null) {
            blockItem.item.SetPicture(missingPicture);
        } else {
            blockItem.item.SetPicture(texture);
        }
    }

    /// <summary>
    /// Searches loaded blocks only, since rows in unloaded blocks have been released and their item
    /// is null.
    /// </summary>
    private Block.Item GetBlockItemById(string itemId) {
        for (int i = 0; i < blocks.Count; i++) {
            Block block = blocks[i];
            if (!block.loaded) {
                continue;
            }

            for (int j = 0; j < block.items.Count; j++) {
                Block.Item item = block.items[j];
                if (item.item.id == itemId) {
                    return blocks[i].items[j];
                }
            }
        }
        return null;
    }
    protected LeaderboardItem AddLeaderboardItem(Block.Item item, bool playButton = true, bool watchButton = true, bool showTotal = false) {
        return AddLeaderboardItem(item.entry.userId, item.entry.facebookId, item.entry.twitterId, item.entry.twitterHandle, item.rank, item.entry.name, item.entry.username, item.entry.isFriend, item.entry.score, item.entry.type, playButton, watchButton, showTotal);
    }

    /// <summary>
    /// Hides the activity indicator whenever a row is shown, and each call repositions the grid
    /// through ShowActivityIndicator.
    /// </summary>
    protected LeaderboardItem AddLeaderboardItem(string userId, string facebookId, string twitterId, string twitterHandle, uint rank, string name, string username, bool isFriend, long? score, LeaderboardItem.ItemType type, bool playButton = true, bool watchButton = true, bool showTotal = false) {

        ShowActivityIndicator(false);
        GameObject item;
        bool resetPicture = false;

        if (unusedGameObjects.Count > 0) {
            // Reuse used GameObject
            item = unusedGameObjects.Pop();
            // A reused row may still show the picture of its previous entry, so the picture is
            // cleared once the new values are set.
            resetPicture = true;
        } else {
            // Create new item
            item = GameObject.Instantiate(itemTemplate) as GameObject;
            if (itemTemplate.activeSelf) {
                MenuAnimation.EnableAnimationsInChildren(item.transform, true);
            }

            // Only newly made rows are parented to the grid; reused rows are already its children.
            GameObjectTools.AddChild(grid.transform, item.transform);

            // Without this the drag on the items does not propagate to the grid
            item.GetComponent<UIDragScrollView>().scrollView = null;
        }

        item.SetActive(true);
        LeaderboardItem leaderboardItem = item.GetComponent<LeaderboardItem>();
        leaderboardItem.rank = rank;
        leaderboardItem.userId = userId;
        leaderboardItem.facebookId = facebookId;
        leaderboardItem.twitterId = twitterId;
        leaderboardItem.twitterHandle = twitterHandle;
        // showNotPlayedYet is read at row creation, so changing it affects rows built after the
        // change.
        leaderboardItem.SetNameAndTime(name, username, RaceTimeUtil.ScoreToTime(score), showNotPlayedYet, (uint)maxNameLength);
        leaderboardItem.playButtonEnabled = playButton;
        leaderboardItem.watchButtonEnabled = watchButton;
        leaderboardItem.deleteButtonEnabled = false;
        leaderboardItem.type = type;
        leaderboardItem.score = score;
        leaderboardItem.isFriend = isFriend;

        if (resetPicture) {
            leaderboardItem.SetPicture(null);
        }

        return leaderboardItem;
    }

    public void RestrictWithinBounds(bool instant) {
        draggablePanel.RestrictWithinBounds(instant);
    }

    public void SetLeaderboardActive(bool active, bool instant = false) {
        // Repeated calls with the same state do nothing, so animations and input locks are not
        // started twice.
        if (active == activeLeaderboard) {
            return;
        }

        activeLeaderboard = active;
        ActiveAnimation anim = null;
        float breakdownTime = 0f;

        if (active) {
            gameObject.SetActive(true);
            grid.Reposition();
            if (!instant) {
                anim = MenuAnimation.PlayAnimations(gameObject, MenuAnimation.Direction.PushIn, 0f, out breakdownTime);
            }

            if (anim != null) {
                // Menu input is disabled for the push-in animation and enabled again when it
                // finishes.
                MonoSingleton<MenuSystem>.instance.inputEnabled = false;
                anim.onFinished.Add(new EventDelegate(delegate() {
                    MonoSingleton<MenuSystem>.instance.inputEnabled = true;
                }));
            }
        } else {
            if (!instant) {
                anim = MenuAnimation.PlayAnimations(gameObject, MenuAnimation.Direction.PopOut, 0f, out breakdownTime);
            }

            if (anim != null) {
                // Deactivation waits for the pop-out animation to finish; without an animation the
                // object is hidden at once.
                anim.onFinished.Add(new EventDelegate(delegate() {
                    gameObject.SetActive(false);
                }));
            } else {
                gameObject.SetActive(false);
            }
        }
    }
    public LeaderboardPanel ShowActivityIndicator(bool show) {
        activityIndicator.SetActive(show);
        grid.Reposition();
        return this;
    }

    public LeaderboardPanel ShowRetry(bool show) {
        if (retryPanel != null) {
            // The bottom copy appears only for lists longer than seven entries; with eight entries
            // both copies show, and the empty message is hidden.
            retryPanelBottom.SetActive(show && this.Count > 7);
            retryPanel.SetActive(show);
            ShowMessageIfEmpty(false);
        }
        return this;
    }

    public LeaderboardPanel ShowFriendFinder(bool show) {
        if (findFriendPanel != null) {
            findFriendPanelBottom.SetActive(show && this.Count > 7);
            findFriendPanel.SetActive(show);
            ShowMessageIfEmpty(false);
        }
        return this;
    }

    public LeaderboardPanel ShowMessageIfEmpty(bool show) {
        if (emptyLeaderboard != null) {
            // The message appears only when asked for and no entries are present, so a filled list
            // never shows it.
            emptyLeaderboard.SetActive(show && this.entryList.Count == 0);
        }
        grid.Reposition();
        return this;
    }

    public LeaderboardPanel ShowNotPlayedYet(bool show) {
        this.showNotPlayedYet = show;
        return this;
    }

    /// <summary>
    /// Starts a replay or a race for one leaderboard row; the player's own row may use the local
    /// replay file, while other rows always download the board's replay.
    /// </summary>
    public static void WatchOrPlay(ReplayDownloader replayDownloader, TrackDescriptor track, string boardId, Profile profile, LeaderboardItem.ItemType type, long? score, GameSystemSettings settings) {
        bool runHasScore = score != null;
        GameSystem.GameMode mode = track.isJamTrack ? GameSystem.GameMode.JAM_TIME_ATTACK : GameSystem.GameMode.CAREER_RACE;

        if (type == LeaderboardItem.ItemType.MYSELF) {
            // Play against own replay (or start Record is score==null)

            Score localScore = MonoSingleton<TurboNet>.instance.GetLocalScores().FindScore(boardId);

            if (runHasScore) {
                // Downloads instead of using the local file when no local score exists, when the
                // local value is greater than the row's score, or when its replay file path is
                // missing or the file is absent.
                if (localScore == null || (score != null && localScore.score > (long)score || localScore.blobFilePath == null || !System.IO.File.Exists(localScore.blobFilePath))) {
                    replayDownloader.DownloadAndPlayReplay(track, boardId, profile, settings, mode, true);
                } else {
                    settings.isPlayingAgainstMyself = true;

                    GameSystem.StartLevel(mode,
                        track,
                        settings,
                        new OpponentDetails(
                            profile,
                            localScore.blobFilePath
                        )
                    );
                }
            } else {
                // With no score there is nothing to race against, so career tracks switch to a
                // plain time attack with no opponent.
                mode = track.isJamTrack ? GameSystem.GameMode.JAM_TIME_ATTACK : GameSystem.GameMode.CAREER_TIME_ATTACK;
                GameSystem.StartLevel(mode, track, settings);
            }
        } else {

            // Download the replay from the scoreboard
            replayDownloader.DownloadAndPlayReplay(track, boardId, profile, settings, mode);
        }
    }
}
