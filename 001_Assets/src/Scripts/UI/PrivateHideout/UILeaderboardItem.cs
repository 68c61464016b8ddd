/*
 * Holds the data for one leaderboard row and mirrors it into the row's labels and into numbered
 * arguments on its play, watch and delete buttons. Each property setter writes its own slot: slots
 * 0 to 2 go to all three buttons, and 3 to 9 go only to play and watch. The rank setter names the
 * object and stripes the separator, the type setter recolours text for the local player, and
 * SetNameAndTime lays out the name, username and time labels. OnEnable hides the picture,
 * LateUpdate shows it again whenever the spinner is also off, and SetPicture chooses between
 * picture and spinner by whether a texture was given.
 */
using System;
using UnityEngine;
using System.Reflection;

[ExecuteInEditMode]
public class LeaderboardItem : MonoBehaviour
{
    public enum ItemType
    {
        MYSELF, FACEBOOK_FRIEND, TWITTER_FOLLOWING, OTHER
    }

    [SerializeField] UILabel rankLabel;
    [SerializeField] UILabel usernameLabel;
    [SerializeField] UILabel nameLabel;
    [SerializeField] UILabel timeLabel;
    [SerializeField] MenuButton playButton;
    [SerializeField] MenuButton watchButton;
    [SerializeField] MenuButton deleteButton;
    [SerializeField] GameObject pictureSpinner;
    [SerializeField] UIButtonColor UIwatchButton;
    [SerializeField] GameObject meBackground;
    [SerializeField] UISprite separatorBackground;

    public GameObject picture;

    [SerializeField] Vector3 usernamePosition;
    [SerializeField] Vector3 namePosition;

    string m_userId;
    string m_realName;
    string m_username;
    ItemType m_type;
    bool m_hasScore;
    long? m_score;
    string m_facebookId;
    string m_twitterId;
    string m_twitterHandle;
    bool m_isFriend;
    uint m_rank;

    //Id not null when one of the below is not null which in turn
    //can be checked and used in UIPrivateHideoutLeaderboard.cs
    public string id
    {
        // Returns the first non-null of userId, facebookId, twitterId and twitterHandle, in that
        // order; an empty string counts as present and stops the search.
        get
        {
            if (userId != null)
                return userId;
            else if (facebookId != null)
                return facebookId;
            else if (twitterId != null)
                return twitterId;
            else if (twitterHandle != null)
                return twitterHandle;
            else
                return null;
        }
    }

    //These properties set the relevant argument for the play, watch, delete buttons
    //These arguments are later accessed when these buttons are clicked
    public string userId
    {
        get
        {
            return m_userId;
        }
        set
        {
            m_userId = value;
            // Slot numbers are positional: 0 is the user id, 1 the real name and 2 the username on
            // all three buttons.
            playButton.SetArgument(0, value);
            watchButton.SetArgument(0, value);
            deleteButton.SetArgument(0, value);
        }
    }

    public string realName
    {
        get
        {
            return m_realName;
        }
        set
        {
            m_realName = value;
            playButton.SetArgument(1, value);
            watchButton.SetArgument(1, value);
            deleteButton.SetArgument(1, value);
        }
    }

    public string username
    {
        get
        {
            return m_username;
        }
        set
        {
            m_username = value;
            playButton.SetArgument(2, value);
            watchButton.SetArgument(2, value);
            deleteButton.SetArgument(2, value);
        }
    }

    public ItemType type
    {
        get
        {
            return m_type;
        }
        set
        {
            m_type = value;
            // The type goes to slot 3 as its enum name, for example "MYSELF".
            playButton.SetArgument(3, value.ToString());
            watchButton.SetArgument(3, value.ToString());
            meBackground.gameObject.SetActive(type == ItemType.MYSELF);

            // Only MYSELF hides the separator, and no other type shows it again; the rank setter
            // re-enables it, so setting rank after type undoes this.
            if (type == ItemType.MYSELF)
            {
                rankLabel.color = Color.black;
                usernameLabel.color = Color.black;
                nameLabel.color = Color.black;
                timeLabel.color = Color.black;
                separatorBackground.enabled = false;
            }
            else
            {
                rankLabel.color = Color.white;
                usernameLabel.color = Color.white;
                nameLabel.color = Color.white;
                timeLabel.color = Color.white;
            }
        }
    }

    bool hasScore
    {
        get
        {
            return m_hasScore;
        }
        set
        {
            m_hasScore = value;
            // Booleans are stored in their string form, "True" or "False".
            playButton.SetArgument(4, value.ToString());
            watchButton.SetArgument(4, value.ToString());
        }
    }

    public long? score
    {
        get
        {
            return m_score;
        }
        set
        {
            m_score = value;
            if (value != null)
            {
                hasScore = true;
                playButton.SetArgument(5, value.ToString());
                watchButton.SetArgument(5, value.ToString());
            }
            else
            {
                // A null score only clears hasScore; argument slot 5 keeps whatever it held
                // before.
                hasScore = false;
            }
        }
    }

    public string facebookId
    {
        get
        {
            return m_facebookId;
        }
        set
        {
            m_facebookId = value;
            playButton.SetArgument(6, value);
            watchButton.SetArgument(6, value);
        }
    }

    public string twitterId
    {
        get
        {
            return m_twitterId;
        }
        set
        {
            m_twitterId = value;
            playButton.SetArgument(7, value);
            watchButton.SetArgument(7, value);
        }
    }

    public string twitterHandle
    {
        get
        {
            return m_twitterHandle;
        }
        set
        {
            m_twitterHandle = value;
            playButton.SetArgument(8, value);
            watchButton.SetArgument(8, value);
        }
    }

    public bool isFriend
    {
        get
        {
            return m_isFriend;
        }
        set
        {
            m_isFriend = value;
            playButton.SetArgument(9, value.ToString());
            watchButton.SetArgument(9, value.ToString());
        }
    }

    public uint rank
    {
        get
        {
            return m_rank;
        }
        set
        {
            m_rank = value;
            rankLabel.text = m_rank.ToString();
            rankLabel.MarkAsChanged();
            // Eight-digit padding keeps names sortable by rank, so rank 7 becomes "Score
            // 00000007".
            this.gameObject.name = string.Format("Score {0:D8}", m_rank);
            this.separatorBackground.enabled = true;

            // even
            if (m_rank % 2 == 0)
            {
                // Rows alternate at 15% opacity: even ranks get a black stripe and odd ranks a
                // white one, so rank 7 is white.
                this.separatorBackground.color = Color.black;
            }
            else
            {
                this.separatorBackground.color = Color.white;
            }
            this.separatorBackground.alpha = 0.15f;
        }
    }

    //These two properties are used in UIPrivateHideoutLeaderboard.cs
    public int pictureWidth
    {
        get
        {
            // Reads the UIWidget on the picture at each call.
            return picture.GetComponent<UIWidget>().width;
        }
    }

    public int pictureHeight
    {
        get
        {
            return picture.GetComponent<UIWidget>().height;
        }
    }

    void Awake()
    {
        // The spinner starts hidden, so LateUpdate keeps showing the picture until SetPicture is
        // given a null texture.
        pictureSpinner.SetActive(false);
        picture.SetActive(true);
    }

    public bool playButtonEnabled
    {
        get
        {
            return playButton.gameObject.activeSelf;
        }
        set
        {
            playButton.gameObject.SetActive(value);
        }
    }

    public bool watchButtonEnabled
    {
        get
        {
            return watchButton.gameObject.activeSelf;
        }
        set
        {
            watchButton.gameObject.SetActive(value);
        }
    }

    public bool deleteButtonEnabled
    {
        get
        {
            return deleteButton.gameObject.activeSelf;
        }
        set
        {
            deleteButton.gameObject.SetActive(value);
        }
    }

    //Force each picture to be disable at first
    //Enabled only when its done loading its PNG file
    void OnEnable()
    {
        picture.SetActive(false);
    }

    //Failsafe for any object other than picture
    //This one will be disabled when switching to another FB or Twitter tab
    //(e.g. when switching to FB, the Twitter UI will be disabled)
    //When it's switched back to the Twitter tab, this gets enabled and
    //will restore (but not in Editor due to [ExecuteInEditMode])

    void LateUpdate()
    {
        // Runs after OnEnable has hidden the picture: if the spinner is not active either, the
        // picture comes back, so only an active spinner keeps it hidden.
        if (!picture.activeSelf && !pictureSpinner.activeSelf)
            picture.SetActive(true);
    }

    public void SetNameAndTime(string name, string username, float? time, bool showNotPlayedYet, uint maxNameLength = uint.MaxValue, bool showTime = true)
    {
        // Writes the button argument slots 1 and 2 first, then lays out the labels from the same
        // values.
        realName = name;
        this.username = username;
        bool hasRealName = !String.IsNullOrEmpty(name);

        // An empty username puts the real name on the username label instead, or "<Missing
        // Nickname>" when the name is null, and hides the name label so the name is not shown
        // twice.
        if(String.IsNullOrEmpty(username))
        {
            hasRealName = false;
            usernameLabel.text = name ?? "<Missing Nickname>";
        }
        else
        {
            usernameLabel.text = username;
        }
        
        if (hasRealName)
        {
            nameLabel.text = name;
        }

        // The time text comes from RaceTimeUtil when the time is valid, otherwise from the
        // localised "not_played_yet" string if allowed; failing both, showTime becomes false and
        // the time label is hidden.
        if (showTime)
        {
            if (RaceTimeUtil.IsValid(time))
            {
                string formattedTime = RaceTimeUtil.FormatTime(time, "N/A");
                timeLabel.text = formattedTime;
            }
            else if(showNotPlayedYet)
            {
                timeLabel.text = Language.Get("not_played_yet");
            }
            else
            {
                showTime = false; 
            }
        }
            
        nameLabel.gameObject.SetActive(hasRealName);
        timeLabel.gameObject.SetActive(showTime);

        // With one label the username is centred vertically by zeroing its y; with two, both
        // labels go back to their stored positions.
        if (hasRealName == false)
        {
            var newUsernamePosition = usernamePosition;
            newUsernamePosition.y = 0;
            usernameLabel.transform.localPosition = newUsernamePosition;
        }
        else
        {
            nameLabel.transform.localPosition = namePosition;
            usernameLabel.transform.localPosition = usernamePosition;
        }
    }

    public void SetPicture(Texture2D texture)
    {
        // A null texture shows the spinner and hides the picture; any other texture does the
        // opposite.
        ProfilePictureDownloader.SetPicture(texture, picture.GetComponent<UISprite>());
        picture.SetActive(texture != null);
        pictureSpinner.SetActive(texture == null);
    }
}
