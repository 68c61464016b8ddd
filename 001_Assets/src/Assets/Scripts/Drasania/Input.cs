/*
 * Wraps Unity's input with a deadzone-aware axis reader and a named-button layer, where each
 * action name maps to a list of joystick button names kept in a static dictionary.
 * ConfigureControls loads one saved binding per action for the chosen gamepad type, or falls back
 * to a per-type default, and passes each to AssignButton. AssignButton rebinds the action and
 * writes the binding back to PlayerPrefs. GetButton and GetButtonUp then OR Unity's state over
 * every button bound to the action. Init lazily fills the shared list of sixteen joystick button
 * names, and every public entry point except GetAxis calls it first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Drasania {
    public static class Input {

        /// <summary>
        /// Action name to the joystick button names that trigger it; a name whose list has been
        /// cleared stays as a key with no entries.
        /// </summary>
        static Dictionary<string, List<string> > mappings = new Dictionary<string, List<string>>();
        static List<string> targets = new List<string>();
        static bool initialized = false;

        /// <summary>
        /// Takes the raw axis value and drops the deadzone from its magnitude. It then rescales
        /// what is left so output starts at 0 just past the deadzone and reaches 1 at full
        /// deflection, applies scaling, clamps, and restores the sign. Example: raw -0.6, deadzone
        /// 0.2: (0.6 - 0.2) / 0.8 = 0.5, times scaling 1 gives -0.5.
        /// </summary>
        public static float GetAxis(string axisName, float deadzone, float scaling = 1) {
            deadzone = Mathf.Clamp01(deadzone);
            float value = UnityEngine.Input.GetAxisRaw(axisName);
            float sign = Mathf.Sign(value);
            float absValue = Mathf.Abs(value);

            absValue = Mathf.Clamp01(absValue - deadzone) / (1 - deadzone);
            absValue = Mathf.Clamp01(absValue * scaling);
            return sign * absValue;
        }

        /// <summary>
        /// True if any button bound to the action is held; an unbound name returns false. The local
        /// targets shadows the static list.
        /// </summary>
        public static bool GetButton(string buttonName) {
            Init();
            bool result = false;
            List<string> targets;
            if(mappings.TryGetValue(buttonName, out targets)) {
                for (int i = 0; i < targets.Count; i++) {
                    result = result || UnityEngine.Input.GetButton(targets[i]);
                }
            }
            return result;
        }

        public static bool GetButtonUp(string buttonName) {
            Init();
            bool result = false;
            List<string> targets;
            if (mappings.TryGetValue(buttonName, out targets)) {
                for (int i = 0; i < targets.Count; i++) {
                    result = result || UnityEngine.Input.GetButtonUp(targets[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// Runs once; the flag stops repeat calls from appending the sixteen names "Joystick Button
        /// 0" to "Joystick Button 15" again.
        /// </summary>
        static void Init() {
            if(initialized) return;
            initialized = true;
            const int numButtons = 16;
            for(int i = 0; i <= numButtons - 1; i++) {
                targets.Add("Joystick Button " + i);
            }
        }

        /// <summary>
        /// For each of the five actions, reads the key "Buttonmap:&lt;type&gt;:&lt;action&gt;",
        /// using the hard-coded default when nothing is saved. Because AssignButton removes the
        /// target from every other action, two actions configured to the same button end with only
        /// the later one bound.
        /// </summary>
        public static void ConfigureControls(Config.JoystickType gamepadType) {
            string gamepadTypeString = gamepadType.ToString();
            if (gamepadType == Config.JoystickType.MFi) {
                AssignButton("Accelerate", PlayerPrefs.GetString("Buttonmap:" + gamepadTypeString + ":Accelerate", "Joystick Button 14"), gamepadTypeString);
                AssignButton("Brake", PlayerPrefs.GetString("Buttonmap:" + gamepadTypeString + ":Brake", "Joystick Button 13"), gamepadTypeString);
                AssignButton("UseRocket", PlayerPrefs.GetString("Buttonmap:" + gamepadTypeString + ":UseRocket", "Joystick Button 15"), gamepadTypeString);
                AssignButton("Restart", PlayerPrefs.GetString("Buttonmap:" + gamepadTypeString + ":Restart", "Joystick Button 12"), gamepadTypeString);
                AssignButton("Pause", PlayerPrefs.GetString("Buttonmap:" + gamepadTypeString + ":Pause", "Joystick Button 0"), gamepadTypeString);
            } else if(gamepadType == Config.JoystickType.PS3) {
                AssignButton("Accelerate", PlayerPrefs.GetString("Buttonmap:" + gamepadTypeString + ":Accelerate", "Joystick Button 2"), gamepadTypeString);
                AssignButton("Brake", PlayerPrefs.GetString("Buttonmap:" + gamepadTypeString + ":Brake", "Joystick Button 3"), gamepadTypeString);
                AssignButton("UseRocket", PlayerPrefs.GetString("Buttonmap:" + gamepadTypeString + ":UseRocket", "Joystick Button 0"), gamepadTypeString);
                AssignButton("Restart", PlayerPrefs.GetString("Buttonmap:" + gamepadTypeString + ":Restart", "Joystick Button 1"), gamepadTypeString);
                AssignButton("Pause", PlayerPrefs.GetString("Buttonmap:" + gamepadTypeString + ":Pause", "Joystick Button 10"), gamepadTypeString);
            } else {
                AssignButton("Accelerate", PlayerPrefs.GetString("Buttonmap:" + gamepadTypeString + ":Accelerate", "Joystick Button 0"), gamepadTypeString);
                AssignButton("Brake", PlayerPrefs.GetString("Buttonmap:" + gamepadTypeString + ":Brake", "Joystick Button 1"), gamepadTypeString);
                AssignButton("UseRocket", PlayerPrefs.GetString("Buttonmap:" + gamepadTypeString + ":UseRocket", "Joystick Button 3"), gamepadTypeString);
                AssignButton("Restart", PlayerPrefs.GetString("Buttonmap:" + gamepadTypeString + ":Restart", "Joystick Button 4"), gamepadTypeString);
                AssignButton("Pause", PlayerPrefs.GetString("Buttonmap:" + gamepadTypeString + ":Pause", "Joystick Button 11"), gamepadTypeString);
            }
            // AssignButton only sets the PlayerPrefs strings; this call writes them to disk.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Creates a GameObject carrying a SenseInput component and hands it the shared
        /// sixteen-name list and the callback. It does not touch the mappings dictionary.
        /// </summary>
        public static SenseInput AssignButton(string name, System.Action<string> action) {
            Init();
            GameObject senseInputObject = new GameObject("SenseInput - " + name);
            SenseInput senseInput = senseInputObject.AddComponent<SenseInput>();
            senseInput.name = name;
            senseInput.targets = targets;
            senseInput.callback = action;

            return senseInput;
        }

        /// <summary>
        /// Strips the button from every action's list, so one physical button never drives two
        /// actions.
        /// </summary>
        public static void RemoveAssignmentsForTarget(string target) {
            Init();
            foreach(var kv in mappings) {
                kv.Value.RemoveAll(s => s == target);
            }
        }

        public static void RemoveAssignmentsForName(string name) {
            Init();
            if(mappings.ContainsKey(name)) {
                mappings[name].Clear();
            }
        }

        /// <summary>
        /// After this call the action is bound to exactly this one button, and no other action uses
        /// it. Example: Accelerate on Button 0, then AssignButton("Brake", "Joystick Button 0")
        /// leaves Accelerate with an empty list. A null type falls back to the configured joystick
        /// type for the save key.
        /// </summary>
        public static void AssignButton(string name, string target, string type = null) {
            Init();
            if (type == null) {
                type = Config.instance.joystickType.ToString();
            }

            RemoveAssignmentsForName(name);
            RemoveAssignmentsForTarget(target);

            if(!mappings.ContainsKey(name)) {
                mappings[name] = new List<string>();
            }

            var targets = mappings[name];
            if(!targets.Contains(target)) {
                mappings[name].Add(target);
            }
            // Stored but not saved to disk here; callers outside ConfigureControls must call
            // PlayerPrefs.Save themselves.
            PlayerPrefs.SetString("Buttonmap:" + type + ":" + name, target);
        }
    }

}
