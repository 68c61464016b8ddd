using System;
using System.Collections.Generic;
using UnityEngine;

namespace Drasania {
    /// <summary>
    /// Waits for one of the target buttons (gamepad buttons) to be pressed, assigns the game button of this
    /// object's name to it, tells the callback which target it was, and goes away.
    /// </summary>
    public class SenseInput : MonoBehaviour {
        public List<string> targets;
        public Action<string> callback;

        void Update() {
            foreach (string target in targets) {
                if (UnityEngine.Input.GetButtonUp(target)) {
                    Input.AssignButton(name, target);
                    callback(target);
                    Destroy(gameObject);
                    return;
                }
            }
        }
    }
}
