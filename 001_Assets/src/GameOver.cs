/*
 * Handles the two game over choices, each of which reloads the menu scene and then rebuilds the
 * menu stack in the load callback. The first pushes MainMenu with DivisionSelect on top, and the
 * second pushes a MainMenu and calls its OnClickJam.
 */
using UnityEngine;

public class GameOver : Menu {

    void OnClickAce() {
        SceneLoader.Load (Scenes.menuScene, delegate() {
            MonoSingleton<MenuSystem>.instance.Push("MainMenu", "DivisionSelect");
        });
    }

    void OnClickJam() {
        SceneLoader.Load (Scenes.menuScene, delegate() {
            var mainMenu = MonoSingleton<MenuSystem>.instance.CreateMenu<MainMenu>();
            MonoSingleton<MenuSystem>.instance.Push(mainMenu);
            // OnClickJam is called only after the push, so it runs with the main menu already on
            // the stack.
            mainMenu.OnClickJam();
        });
    }
}
