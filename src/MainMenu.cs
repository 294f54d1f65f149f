/*
 * Handles the main menu: it switches to other menus, starts a game after a delay and confirms
 * exit. The remove-ads button is shown only while "noads" is not purchased. The static instance is
 * set in the constructor and used by the static Refresh.
 */
using Extensions;
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    public static MainMenu instance;
    public MainMenu()
    {
        instance = this;
    }

    public void OnShow()
    {
        // The exit button is hidden on WebGL builds.
        exitButton.gameObject.SetActive(Application.platform != RuntimePlatform.WebGLPlayer);
        Refresh();
    }

    public void StartGame()
    {
        Menu.ChangeMenu("GameMenu");
        // Game.StartGame runs 1.5 seconds after the switch to the game menu, the same delay
        // Finish.Restart uses.
        Coroutines.CallTimeDelay(1.5f, () =>
        {
            Game.instance.StartGame();
        });
    }
    public void Options()
    {
        Menu.ChangeMenu("Options");
    }
    public void Records()
    {
        Menu.ChangeMenu("Records");
    }

    public static void Refresh()
    {
        instance.adsButton.SetActive(!Purchaser.IsPurchased("noads"));
    }

    public Button exitButton;
    public GameObject adsButton;
    public void Credits()
    {
        Menu.ChangeMenu("Credits");
    }

    public void Exit()
    {
        // The app quits only on a Yes answer.
        MessageScreen.Show(Languages.Get("msg_sure_exit"), MessageButtons.YesNo, (res) =>
        {
            if (res == MessageResult.Yes)
            {
                Application.Quit();
            }
        });
    }
}
