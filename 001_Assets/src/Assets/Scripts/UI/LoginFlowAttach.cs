using System;
using System.Collections.Generic;

using UnityEngine;
using Drasania.Net;
using Debug = UnityEngine.Debug;

public class LoginFlowAttach : Popup
{
    public System.Action onClickDone;

    [SerializeField] UIButton facebookButton = null;
    [SerializeField] UIButton facebookLikeButton = null;
    [SerializeField] UIButton twitterButton = null;
    [SerializeField] UIButton twitterFollowButton = null;
    [SerializeField] UIButton vendorSpecificButton = null;
    [SerializeField] UISprite vendorSpecificButtonIcon = null;

    private readonly SharedActivityPopup activityPopup = new SharedActivityPopup();
    private string openedFromMenu = "unknown";
    private ForcedSynchronization forcedSync;

    void Awake()
    {
        deactivateOnPushOut = false;

        vendorSpecificButton.GetComponentInChildren<UILabel>().text = "Google Play";
        vendorSpecificButtonIcon.spriteName = "google";

        ShowOrHideSocialLikeButtons();
    }

    private void ShowOrHideSocialLikeButtons()
    {
        Drasania.Net.User user = MonoSingleton<TurboNet>.instance.user;
        facebookLikeButton.gameObject.SetActive(!GamePrefs.isFacebookLiked && user.IsLoggedIn<FacebookCredentials>());
        twitterFollowButton.gameObject.SetActive(!GamePrefs.isTwitterFollowed && user.IsLoggedIn<TwitterCredentials>());
    }

    public void Init(string openedFromMenu)
    {
        this.openedFromMenu = openedFromMenu;
    } 

    void OnClickFacebook()
    {
        TrackStage("facebook", "start");

        FacebookLoginFlow.Login(
            gameObject,
            activityPopup,
            delegate(User user, FacebookFriendManager fbFriendManager)
            {
                TurboNet turboNet = MonoSingleton<TurboNet>.instance;

                if (fbFriendManager != null)
                {
                    turboNet.SetFacebookFriendManager(fbFriendManager, true);
                }

                turboNet.ConnectUser(user);

                PublicProfile profile = PublicProfile.GetMe();
                profile.CopyFromUser(turboNet.user);

                if (!PrivateProfile.instance.gotFacebookRockets)
                {
                    GiveBonusRockets();
                }
                else
                {
                    activityPopup.Hide();
                }

                ShowOrHideSocialLikeButtons();

                TrackStage("facebook", "success");
            },
            delegate
            {
                TrackStage("facebook", "fail");
            },
            delegate
            {
                TrackStage("facebook", "cancel");
            }
        );
    }

    void OnClickFacebookLike()
    {
        Alert.Show(
            "We will now direct you to our facebook page. Just tap on the thumbs up there to like us and then start the game again",
            Alert.Type.Ok,
            (popup, action) =>
            {
                Application.OpenURL("https://www.facebook.com/example.page");
                GamePrefs.isFacebookLiked = true;
                GamePrefs.Save();
                ShowOrHideSocialLikeButtons();
            });
    }

    void OnClickTwitter()
    {
        TrackStage("twitter", "start");

        TwitterLoginFlow.Login(
            gameObject,
            activityPopup,
            delegate(User user, TwitterFriendManager twFriendManager)
            {
                TurboNet turboNet = MonoSingleton<TurboNet>.instance;

                Debug.Log("OnClickTwitter: SUCCESS");

                if (twFriendManager != null)
                {
                    turboNet.SetTwitterFriendManager(twFriendManager, true);
                }

                turboNet.ConnectUser(user);

                PublicProfile profile = PublicProfile.GetMe();
                profile.CopyFromUser(turboNet.user);

                if (!PrivateProfile.instance.gotTwitterRockets)
                {
                    GiveBonusRockets();
                }
                else
                {
                    activityPopup.Hide();
                }

                ShowOrHideSocialLikeButtons();

                TrackStage("twitter", "success");
            },
            delegate
            {
                TrackStage("twitter", "fail");
            },
            delegate
            {
                TrackStage("twitter", "cancel");
            }
        );
    }

    void OnClickTwitterFollow()
    {
        var parameters = new Dictionary<string, string>
        {
            {"screen_name", "example_account"},
            {"follow", "true"}
        };

#if UNITY_EDITOR
#else
        TwitterSDK.PerformRequest("post", "/1.1/friendships/create.json", parameters);
#endif
    GamePrefs.isTwitterFollowed = true;
    GamePrefs.Save();

    ShowOrHideSocialLikeButtons();
}

void OnClickVendorSpecific()
{
    TrackStage("googleplay", "start");

        GooglePlayLoginFlow.Login(
            gameObject,
            activityPopup,
            delegate(User user, DummyFriendManager friendManager)
            {
                TurboNet turboNet = MonoSingleton<TurboNet>.instance;

                if (friendManager != null)
                {
                    turboNet.SetGooglePlayFriendManager(friendManager, true);
                }

                turboNet.ConnectUser(user);

                PublicProfile profile = PublicProfile.GetMe();
                profile.CopyFromUser(turboNet.user);

            if (!PrivateProfile.instance.gotGooglePlayRockets)
                {
                    GiveBonusRockets();
                }
                else
                {
                    activityPopup.Hide();
                }

                TrackStage("googleplay", "success");
            },
            delegate
            {
                TrackStage("googleplay", "fail");
            },
            delegate
            {
                TrackStage("googleplay", "cancel");
            }
        );
    }

    void GiveBonusRockets()
    {
        activityPopup.Show("Synchronizing...");

        bool enableSyncScaling = true;
        forcedSync = Synchronizer.instance.ForceSynchronization(
            enableSyncScaling,
            delegate
            {
                var prf = PrivateProfile.instance;
                var pur = Purchases.instance;

                activityPopup.Hide();

                User user = MonoSingleton<TurboNet>.instance.user;
                bool save = false;
                if (user.IsLoggedIn<FacebookCredentials>())
                {
                    if (!prf.gotFacebookRockets)
                    {
                        prf.gotFacebookRockets = true;
                        prf.UpdateModificationDateAndSave();
                        pur.AddFreeRockets(5, "facebook_login");
                        pur.Save();
                        save = true;
                    }
                }
                if (user.IsLoggedIn<TwitterCredentials>())
                {
                    if (!prf.gotTwitterRockets)
                    {
                        prf.gotTwitterRockets = true;
                        prf.UpdateModificationDateAndSave();
                        pur.AddFreeRockets(5, "twitter_login");
                        pur.Save();
                        save = true;
                    }
                }
                if (user.IsLoggedIn<GameCenterCredentials>())
                {
                    if (!prf.gotGameCenterRockets)
                    {
                        prf.gotGameCenterRockets = true;
                        prf.UpdateModificationDateAndSave();
                        pur.AddFreeRockets(5, "game_center_login");
                        pur.Save();
                        save = true;
                    }
                }
                if (user.IsLoggedIn<GooglePlayCredentials>())
                {
                    if (!prf.gotGooglePlayRockets)
                    {
                        prf.gotGooglePlayRockets = true;
                        prf.UpdateModificationDateAndSave();
                        pur.AddFreeRockets(5, "google_play_login");
                        pur.Save();
                        save = true;
                    }
                }
                if (save && DebugSettings.instance.syncWithTurboCloud)
                {
                    AuthenticatedClient client = MonoSingleton<TurboNet>.instance.InstantiateAuthenticatedClient();
                    client.SetUserData(delegate { }, delegate { }, prf);
                    client.SetUserData(delegate { }, delegate { }, pur);
                }
            },
            delegate(ResponseStatus status, string message)
            {
                activityPopup.Hide();
            }
        );
    }

    protected override void Update()
    {
        base.Update();

        if (forcedSync != null)
            forcedSync.Poll();

        Drasania.Net.User user = MonoSingleton<TurboNet>.instance.user;
        if (user != null)
        {
            facebookButton.isEnabled = !user.IsLoggedIn<FacebookCredentials>();
            twitterButton.isEnabled = !user.IsLoggedIn<TwitterCredentials>();
            vendorSpecificButton.isEnabled = !user.IsLoggedIn<GooglePlayCredentials>();
        }
    }

    void OnClickDone()
    {
        DoBack();
        if (onClickDone != null)
            onClickDone();
    }

    void TrackStage(string loginMethod, string stage)
    {
    }
}
