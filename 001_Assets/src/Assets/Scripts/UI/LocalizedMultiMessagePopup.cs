/*
 * Picks the message set that matches the device language before the base popup starts; if none
 * matches, the messages already set stay in place.
 */
using UnityEngine;

public class LocalizedMultiMessagePopup : MultiMessagePopup
{
    [SerializeField]
    private MessageLanguage[] localizations;

    protected override void Start()
    {
        if (localizations != null)
        {
            SystemLanguage language = Application.systemLanguage;

            // Portuguese uses the Spanish messages
            if (language == SystemLanguage.Portuguese)
            {
                language = SystemLanguage.Spanish;
            }

            // The first matching entry wins, and Messages is assigned before base.Start() runs.
            for (int i = 0; i < localizations.Length; ++i)
            {
                if (localizations[i].language == language)
                {
                    Messages = localizations[i].messages;
                    break;
                }
            }
        }

        base.Start();
    }

    [System.Serializable]
    public class MessageLanguage
    {
        public SystemLanguage language;
        public string[] messages;
    }
}
