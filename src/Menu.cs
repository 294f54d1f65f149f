using System;
using UnityEngine;

/// <summary>
/// Sits on the root whose children are the screens. Only one screen is shown at a time; every
/// change runs behind the colour mask.
/// </summary>
public class Menu : MonoBehaviour
{
    public static Menu instance;
    public static GameObject lastMenu;
    private static GameObject currentMenu;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Applies the saved settings (missing keys default to 1, as OptionsMenu reads them), then
    /// shows only the main menu and fades out the black mask the Loader's intro left.
    /// </summary>
    private void Start()
    {
        Game.Tutorial = PlayerPrefs.GetInt("Tutorial", 1) == 1;
        AudioManager.instance.mixer.SetFloat("FX", AudioManager.FloatToDecibel(PlayerPrefs.GetInt("FX", 1)));
        AudioManager.instance.mixer.SetFloat("Music", AudioManager.FloatToDecibel(PlayerPrefs.GetInt("Music", 1)));

        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
        lastMenu = null;
        Show("MainMenu");
        ColorMask.Set(false, ColorMask.defaultTime);
    }

    /// <summary>
    /// The mask fades in, then the current screen is hidden (it becomes lastMenu), the named one is
    /// shown and the mask fades out.
    /// </summary>
    public static void ChangeMenu(string _name)
    {
        ColorMask.Set(true, ColorMask.defaultTime, () =>
        {
            lastMenu = currentMenu;
            if (currentMenu != null)
                currentMenu.SetActive(false);
            instance.Show(_name);
            ColorMask.Set(false, ColorMask.defaultTime);
        });
    }

    /// <summary>
    /// OnShow goes out as a broadcast: several screens keep it private, and GameMenu's Game sits on
    /// a child object.
    /// </summary>
    private void Show(string _name)
    {
        currentMenu = transform.Find(_name).gameObject;
        currentMenu.SetActive(true);
        currentMenu.BroadcastMessage("OnShow", SendMessageOptions.DontRequireReceiver);
    }

    public void BuyNoAds(Action<PurchaseResult> _callBack)
    {
        Purchaser.Buy("noads", (PurchaseResult _result) =>
        {
            // The main menu hides its remove-ads button once "noads" is owned.
            MainMenu.Refresh();
            if (_callBack != null) _callBack(_result);
        });
    }
}
