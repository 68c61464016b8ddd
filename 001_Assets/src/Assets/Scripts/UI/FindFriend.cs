/*
 * Popup that looks up another player by username, shows their name, picture and follow state, and
 * lets the local user follow or unfollow them. A search validates the trimmed input and then
 * chains requests on a fresh authenticated client. The user lookup's success starts a picture
 * download and a follow-state query for that one user id. The returned id and follow flag are kept
 * in fields that the follow button reads later. Update polls the current client and picture
 * downloader each frame, and after the first search it grows the background from its collapsed
 * height to its designed height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drasania.Net;
using UnityEngine;
using static Drasania.Net.Client;

public class FindFriend : Popup
{
    /// <summary>
    /// Invoked after the popup has gone back when the user cancels; it may be left null.
    /// </summary>
    public Action onClickClose;

    [SerializeField] UIInput inputField = null;
    [SerializeField] GameObject searchNode = null;
    [SerializeField] GameObject workingNode = null;
    [SerializeField] GameObject friendNode = null;
    [SerializeField] GameObject errorNode = null;
    [SerializeField] UILabel errorLabel = null;
    [SerializeField] UISprite bgSprite = null;
    [SerializeField] UIButton followButton = null;
    [SerializeField] UILabel followButtonLabel = null;
    [SerializeField] UILabel usernameLabel = null;
    [SerializeField] UISprite imageSprite = null;
    [SerializeField] GameObject followSpinner = null;
    [SerializeField] GameObject imageSpinner = null;
    [SerializeField] UIPanel workingPanel = null;

    /// <summary>
    /// Only the first valid search starts the background expansion; later searches reuse the
    /// expanded layout.
    /// </summary>
    private bool isFirstSearch = true;
    private ProfilePictureDownloader profilePictureDownloader;
    private AuthenticatedClient client;

    /// <summary>
    /// Designed background height, read from the sprite in Awake before the sprite is shrunk to
    /// smallHeight; the expansion animation interpolates between the two.
    /// </summary>
    private int fullHeight;
    private int smallHeight = 250;
    private bool isAnimatingBackground;
    /// <summary>
    /// Animation progress from 0 to 1. It is never reset, so the expansion runs once per popup
    /// instance.
    /// </summary>
    private float tAnim;

    /// <summary>
    /// Set from the server's answer and changed afterwards only by successful follow or unfollow
    /// responses; OnClickFollow uses it to choose which request to send.
    /// </summary>
    private bool isFollowed;
    /// <summary>
    /// Id of the user last found. It is set only once the follow state has arrived, so the follow
    /// button targets that user.
    /// </summary>
    private string userId;

    /// <summary>
    /// Length bounds shared by ValidateString and the alert text; Awake also uses maxLength to cap
    /// the input field.
    /// </summary>
    static readonly int minLength = 3;
    static readonly int maxLength = 15;
    /// <summary>
    /// All lower case; ValidateString lowercases its input first, so upper-case letters also pass.
    /// </summary>
    static readonly string validUsernamesChars = "abcdefghijklmnopqrstuvwxyz-_0123456789";

    /// <summary>
    /// None hides the working, friend and error panels and leaves the search panel untouched.
    /// </summary>
    private enum Node
    {
        None,
        Working,
        Friend,
        Error,
    }

    /// <summary>
    /// The designed height must be read before bgSprite is collapsed, or fullHeight would equal
    /// smallHeight and the animation would do nothing.
    /// </summary>
    void Awake()
    {
        inputField.characterLimit = maxLength;
        inputField.label.color = Color.white;
        ShowNode(Node.None);
        fullHeight = bgSprite.height;
        bgSprite.height = smallHeight;
    }

    void ShowNode(Node node)
    {
        workingNode.SetActive(node == Node.Working);
        friendNode.SetActive(node == Node.Friend);
        errorNode.SetActive(node == Node.Error);
    }

    void OnClickCancel()
    {
        DoBack();
        if (onClickClose != null)
            onClickClose();
    }

    /// <summary>
    /// Example: input "  Bob_99 " trims to "Bob_99" and passes. "ab" is too short and "a b c"
    /// contains spaces, so both raise the alert and send no request.
    /// </summary>
    void OnClickSearch()
    {
        // Trim
        string username = inputField.value.Trim();

        // Validate username
        bool valid = ValidateString(username, validUsernamesChars);
        if (!valid)
        {
            Alert.Show(
                        Language.Get("UsernameInvalid"),
                        string.Format(Language.Get("UsernameInvalidDesc"),
                                    FindFriend.minLength,
                                    FindFriend.maxLength),
                        Alert.Type.Ok);
            return;
        }

        if (isFirstSearch)
        {
            isAnimatingBackground = true;
        }

        ShowNode(Node.Working);

        // Cleared before the lookup so a follow state left over from the previous result is not
        // reused if this search fails.
        isFollowed = false;

        // A new client per search; because the field is overwritten, Update polls only this latest
        // client.
        client = MonoSingleton<TurboNet>.instance.InstantiateAuthenticatedClient();
        client.GetUser(null, username, delegate(UserData userdata)
        {
            // The picture download runs alongside the follow-state query, and the two finish
            // independently.
            GetPicture(userdata.facebookId, userdata.twitterId);

            client.IsFollowing(delegate(Dictionary<string, bool> following)
            {
                ShowNode(Node.Friend);
                usernameLabel.text = userdata.username;
                followButton.gameObject.SetActive(true);
                followSpinner.SetActive(false);

                // Only one id is queried, so the dictionary's first entry is taken as this user's
                // follow state.
                isFollowed = following.First().Value;
                followButtonLabel.text = isFollowed
                    ? Language.Get("UnFollow")
                    : Language.Get("Follow");
                userId = userdata.userId;
            },
            delegate(ResponseStatus status, string msg)
            {
                ShowNode(Node.Error);
                errorLabel.text = msg;
            },
            new string[] { userdata.userId });
        },
        delegate(ResponseStatus status, string msg)
        {
            ShowNode(Node.Error);
            errorLabel.text = msg;
        });

        // Set while the requests are still pending, so a quick second search does not restart the
        // animation.
        isFirstSearch = false;
    }

    /// <summary>
    /// The spinner replaces the button until a response arrives, and every success and failure path
    /// below restores the button, so the user cannot start a second request meanwhile.
    /// </summary>
    void OnClickFollow()
    {
        followSpinner.SetActive(true);
        followButton.gameObject.SetActive(false);

        client = MonoSingleton<TurboNet>.instance.InstantiateAuthenticatedClient();

        if (isFollowed)
        {
            client.SetUnfollowed(
                userId,
                delegate
                {
                    isFollowed = false;
                    followButtonLabel.text = Language.Get("Follow");
                    followSpinner.SetActive(false);
                    followButton.gameObject.SetActive(true);
                },
                delegate(ResponseStatus status, string msg)
                {
                    Alert.ShowError(Language.Get("Failed"), string.Empty);
                    followSpinner.SetActive(false);
                    followButton.gameObject.SetActive(true);
                });
        }
        else
        {
            client.SetFollowing(
                delegate(List<AuthenticatedClient.ProcessedUser> processedUsers)
                {
                    // A follow counts as done only if the returned list includes this user;
                    // otherwise the state and label stay as they were.
                    if (processedUsers.Any(pu => pu.userId == userId))
                    {
                        isFollowed = true;
                        followButtonLabel.text = Language.Get("UnFollow");
                        followSpinner.SetActive(false);
                        followButton.gameObject.SetActive(true);
                    }
                    else
                    {
                        followSpinner.SetActive(false);
                        followButton.gameObject.SetActive(true);
                    }
                },
                delegate(ResponseStatus status, string msg)
                {
                    Alert.ShowError(Language.Get("Failed"), string.Empty);
                    followSpinner.SetActive(false);
                    followButton.gameObject.SetActive(true);
                },
                new string[] { userId });
        }
    }

    /// <summary>
    /// A new downloader replaces the previous one, so Update polls only the latest download. The
    /// spinner covers the picture until either callback fires.
    /// </summary>
    void GetPicture(string facebookId, string twitterId)
    {
        imageSpinner.SetActive(true);
        imageSprite.enabled = false;

        profilePictureDownloader = new ProfilePictureDownloader();
        profilePictureDownloader.Download(
            facebookId, twitterId,
            delegate (Texture2D tex)
            {
                SetPicture(tex);
                imageSpinner.SetActive(false);
            },
            delegate (string msg)
            {
                SetPicture(null);
                imageSpinner.SetActive(false);
            });
    }

    /// <summary>
    /// The picture shares a GameObject with the placeholder sprite. A null texture shows the sprite
    /// and hides any UITexture; a real texture hides the sprite and shows a UITexture in its place.
    /// </summary>
    void SetPicture(Texture2D texture)
    {
        int width = 90;
        int height = 90;
        int depth = 0;
        Material material = null;

        UITexture use;
        UITexture current = imageSprite.GetComponent<UITexture>();

        if (texture == null)
        {
            if (current != null)
                current.enabled = false;
            imageSprite.enabled = true;
            return;
        }
        else
        {
            imageSprite.enabled = false;
            width = imageSprite.width;
            height = imageSprite.height;
            material = imageSprite.material;
            depth = imageSprite.depth;

            // Created once, copying the sprite's size, depth and material so the picture fills the
            // same slot; later searches reuse it.
            if (current == null)
            {
                current = imageSprite.gameObject.AddComponent<UITexture>();
                current.width = width;
                current.height = height;
                use = current;
                // A copy of the sprite's material, so setting mainTexture below does not change
                // the material the sprite uses.
                use.material = new Material(material);
                use.depth = depth;
            }

            use = current;
            use.material.mainTexture = texture;
            use.enabled = true;
        }
    }

    protected override void Update()
    {
        if (client != null)
            client.Poll();

        if (profilePictureDownloader != null)
            profilePictureDownloader.Poll();

        if (isAnimatingBackground)
        {
            // Multiplying by 4 makes the expansion last about a quarter of a second.
            tAnim += Time.deltaTime * 4f;
            if (tAnim >= 1f)
            {
                tAnim = 1f;
                isAnimatingBackground = false;
            }
            // Example: with a designed height of 500 and tAnim at 0.5, the height is
            // (int)Lerp(250, 500, 0.5) = 375.
            bgSprite.height = (int)Mathf.Lerp(smallHeight, fullHeight, tAnim);
            // The vertical clip offset falls from the panel's full clip height to 0 as tAnim goes
            // from 0 to 1, bringing the clip region back to its base position as the background
            // grows.
            workingPanel.clipOffset = new Vector2(0, workingPanel.baseClipRegion.w * (1f - tAnim));
        }

        base.Update();
    }

    /// <summary>
    /// Submitting the input field takes the same path as the search button.
    /// </summary>
    public void OnSubmit()
    {
        OnClickSearch();
    }

    /// <summary>
    /// Returns true when the name is 3 to 15 characters and every character, after lowercasing, is
    /// in validChars. TrimStart strips all leading allowed characters, so an empty remainder means
    /// none were disallowed. Example: "Ab-1" becomes "ab-1", trims to "" and passes; "ab!c" leaves
    /// "!c" and fails.
    /// </summary>
    public static bool ValidateString(string username, string validChars)
    {
        if (username == null || username.Length < FindFriend.minLength || username.Length > FindFriend.maxLength)
            return false;

        var remainder = username.ToLower().TrimStart(validChars.ToCharArray());

        if (string.IsNullOrEmpty(remainder))
            return true;
        else
            return false;
    }

    /// <summary>
    /// Runs the same checks as ValidateString, and also turns the input label red on failure.
    /// </summary>
    bool isValid(string username)
    {
        if (username.Length < minLength)
        {
            inputField.label.color = Color.red;
            return false;
        }

        if (username.Length > maxLength)
        {
            inputField.label.color = Color.red;
            return false;
        }

        if (!ValidateString(username, validUsernamesChars))
        {
            inputField.label.color = Color.red;
            return false;
        }

        return true;
    }
}
