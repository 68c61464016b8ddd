/*
 * Prepares the plate number input: three characters at most, filled from the profile's skin, and
 * in debug builds any character with the default keyboard.
 */
using UnityEngine;

public class CustomizeCharacterPlateNumber : MonoBehaviour {
    private const int numberOfDigits = 3;

    /// @brief	 <summary>The input.</summary>
    public UIInput input;

    // Use this for initialization
    void Start() {
        input.onValidate = Validate;
        input.characterLimit = numberOfDigits;

        var skin = PublicProfile.GetMe().bikeSkin;
        input.value = skin.numberPlateText != null
            ? skin.numberPlateText
            : string.Empty;

        if (Debug.isDebugBuild) {
            input.keyboardType = UIInput.KeyboardType.Default;
        }
    }

    /// <summary>
    /// Returning '\0' rejects the typed character. Digits pass while the text is at most three
    /// characters long, and debug builds accept everything.
    /// </summary>
    private char Validate(string text, int charIndex, char ch) {
        return (ch >= '0' && ch <= '9' && text.Length <= numberOfDigits || Debug.isDebugBuild) 
            ? ch 
            : '\0';
    }
}
