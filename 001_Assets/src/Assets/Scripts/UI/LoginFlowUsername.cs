/*
 * A popup where the player picks a username, checked first against local rules and then with the
 * server for availability. Typing or submitting schedules a check one second later. Each check
 * tests length, allowed characters and, when mingan_support is on, a semicolon-separated word list
 * read from minganci. It then asks TurboNet whether the name is free and shows the outcome in
 * statusLabel and in the label color. Done runs the same check, but on a positive result it closes
 * the popup and passes the name to onClickDone. storedUsername keeps the last non-empty entry,
 * which is written back every frame while the on-screen keyboard is hidden.
 */
using UnityEngine;
using Drasania.Net;

public class LoginFlowUsername : Popup
{
    public System.Action<string> onClickDone;
    public System.Action onClickCancel;

    [SerializeField]
    private UILabel statusLabel;

    [SerializeField]
    private UIInput inputField;

    /// <summary>
    /// Last non-empty text seen by OnChanged. Update writes it back into the field whenever the
    /// on-screen keyboard is hidden.
    /// </summary>
    private string storedUsername;

    public bool mingan_support=true;
    public TextAsset minganci;
    /// <summary>
    /// Filled from minganci in Awake only when mingan_support is on. isValid rejects a name whose
    /// label text contains any non-empty entry.
    /// </summary>
    public System.Collections.Generic.List<string> inforall;
    public string[] s;

    /// <summary>
    /// These limits apply in both ValidateString and isValid. maxLength also caps typing through
    /// characterLimit in Awake.
    /// </summary>
    private static readonly int minLength = 3;
    private static readonly int maxLength = 15;
    /// <summary>
    /// ValidateString lowercases the name before comparing, so uppercase letters pass as well.
    /// </summary>
    private static readonly string validUsernamesChars = "abcdefghijklmnopqrstuvwxyz-_0123456789";

    private void Awake()
    {
		if(mingan_support)
		{
		     inforall = new System.Collections.Generic.List<string> ();
		     // A trailing ';' in the text yields an empty last entry, which isValid skips.
		     s = minganci.text.Split(new char[] {';'});
			}
		
		
        inputField.characterLimit = maxLength;
    }

    /// <summary>
    /// Prefills the field only with a name that passes ValidateString after being cut to maxLength.
    /// A valid 20-character name keeps its first 15 characters, while one with a space in those 15
    /// is dropped. A check is scheduled either way, so the status reflects whatever the field
    /// holds.
    /// </summary>
    public void SetDefaultText(string defaultUsername)
    {
        if (!string.IsNullOrEmpty(defaultUsername))
        {
            if (defaultUsername.Length > maxLength)
            {
                defaultUsername = defaultUsername.Substring(0, maxLength);
            }
            if (ValidateString(defaultUsername, validUsernamesChars))
            {
                inputField.value = defaultUsername;
            }
        }
        OnSubmit();
    }

    private void OnClickDone()
    {
        // Checks at once rather than after the one-second delay, with isTyping false, and acts
        // only on a positive result. A rejected or taken name just leaves the status set by
        // CheckInput.
        CheckInput(delegate(bool available)
        {
            if (available)
            {
                if (onClickDone != null)
                {
                    // The pop is requested before the callback receives the name.
                    DoBack();
                    onClickDone(inputField.value);
                }
                else
                {
                    // With no onClickDone handler, even an available name is reported to the
                    // player as invalid.
                    Alert.Show(Language.Get("UsernameInvalid"), Alert.Type.Ok);
                }
            }
        }, false);
    }

    private void OnClickCancel()
    {
        DoBack();
        if (onClickCancel != null)
            onClickCancel();
    }

    public void OnChanged()
    {
        // Empty text is ignored, so clearing the field does not erase storedUsername.
        if (!string.IsNullOrEmpty(inputField.value))
        {
            storedUsername = inputField.value;
        }
    }

    /// <summary>
    /// Replaces Popup.Update without calling it, so the Escape and Brake back handling there does
    /// not run for this popup.
    /// </summary>
    protected override void Update()
    {
        if (!TouchScreenKeyboard.visible)
        {
            inputField.value = storedUsername;
        }
    }

    public void OnSubmit()
    {
        // CancelInvoke before Invoke restarts the delay on every submit. The parameterless
        // CheckInput therefore runs once, one second after the last call.
        statusLabel.text = Language.Get("Processing");
        inputField.label.color = Color.white;
        CancelInvoke("CheckInput");
        Invoke("CheckInput", 1.0f);
    }

    public static bool ValidateString(string username, string validChars)
    {
        if (username == null || username.Length < minLength || username.Length > maxLength)
            return false;
        // TrimStart strips leading characters found in validChars, and the name passes only if
        // nothing is left. "ab_1" trims to an empty string and passes; "ab c" stops at the space
        // and fails.
        return string.IsNullOrEmpty(username.ToLower().TrimStart(validChars.ToCharArray()));
    }

    /// <summary>
    /// Checks run in this order: length, characters, then the word list. Each failure stops the
    /// check with a red label and a localized status. The word list is matched against
    /// inputField.label.text.
    /// </summary>
    bool isValid(string username)
    {
        if (username.Length < minLength)
        {
            statusLabel.text = "Too short. Minimum length is " + minLength + ".";
            statusLabel.text = Language.Get("TooShort");
            inputField.label.color = Color.red;
            return false;
        }

        if (username.Length > maxLength)
        {
            statusLabel.text = "Too long. Maximum length is " + maxLength + ".";
            statusLabel.text = Language.Get("TooLong");
            inputField.label.color = Color.red;
            return false;
        }

        if (!ValidateString(username, validUsernamesChars))
        {
            statusLabel.text = "Invalid characters.";
            statusLabel.text = Language.Get("Invalidcharactersss");
            inputField.label.color = Color.red;
            return false;
        }

		if(mingan_support)
		{
            string labelText = inputField.label.text;
		    for(int i =0;i<s.Length;i++)
		     {
				// Contains with an empty string is true for any text, so the empty-entry test
				// keeps a blank list entry from rejecting every name.
				if( labelText.Contains(s[i].ToString())  && s[i]!= string.Empty)
				 {
					   	statusLabel.text = Language.Get("MinGan");
			            inputField.label.color = Color.red;
				            return false;
					}
			
			 }
			}

        return true;
    }

    void CheckInput()
    {
        // Typing-mode check whose callback ignores the result, so only the status and color
        // change. Invoke by name in OnSubmit and in the retry below reaches this overload.
        CheckInput(delegate(bool b) { }, true);
    }

    /// <summary>
    /// Applies the local rules first, then asks the server, passing isTyping negated as the second
    /// argument. action receives the outcome, and server errors report false.
    /// </summary>
    void CheckInput(System.Action<bool> action, bool isTyping)
    {
        string username = inputField.label.text;

        if (!isValid(username))
        {
            action(false);
            return;
        }


        TurboNet.instance.IsUsernameAvailable(username,
 		!isTyping,
 		delegate(string name, bool available)
        {
            if (available)
            {
                statusLabel.text = string.Empty;
                inputField.label.color = Color.green;
                action(true);
            }
            else
            {
 // 这个位置的操作是用户名已经被使用过了！
                if (name != null)
                {
                    // name holds the alternative offered by the server. The localized text on the
                    // next line is what stays in the label.
                    statusLabel.text = "Not available, try '" + name + "'";

                    statusLabel.text = Language.Get("NOT YET AVAILABLE");
                }
                else
                {
                    statusLabel.text = "Not available";

                    statusLabel.text = Language.Get("NOT YET AVAILABLEss");
                }
                // Yellow marks a name that is well-formed but taken, as opposed to red for rule or
                // parameter errors.
                inputField.label.color = Color.yellow;
                action(false);
            }
        },
        delegate(Drasania.Net.ResponseStatus status, string errorMessage)
        {
            // Reported as not available before the status is updated, so a Done click does nothing
            // on a server error.
            action(false);
            if (status == ResponseStatus.WRONG_PARAMETERS)
            {
                statusLabel.text = "Invalid characters.";

                statusLabel.text = Language.Get("Invalidcharacters");

                inputField.label.color = Color.red;
            }
            else
            {
                Debug.Log("IsUsernameAvailable failed: " + errorMessage);
                statusLabel.text = "Failed. Retrying...";

                statusLabel.text = Language.Get("NOT YET AVAILABLE");

                inputField.label.color = Color.white;
                // The retry goes through the parameterless overload, so it only refreshes the
                // status and never completes a Done click.
                Invoke("CheckInput", 3.0f);
            }
        });
    }
}
