/*
 * Lets the player pick a nickname stored in PlayerPrefs under "Nickname". The saved name is loaded
 * on show, every edit is filtered, and OK saves it and returns to the previous menu.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EnterName : MonoBehaviour{

    public InputField input;
    public Button okButton;

    private void OnShow()
    {
        string nameText = PlayerPrefs.GetString("Nickname", string.Empty);
        input.text = nameText;
        OnValueChanged(nameText);
    }

    public void OnValueChanged(string _str)
    {
        // Ignores _str and filters input.text itself, keeping only ASCII letters, digits and the
        // listed accented letters; at least three characters must remain to enable OK, so "ab"
        // keeps it disabled.
        input.text = System.Text.RegularExpressions.Regex.Replace(input.text, "[^a-zA-Z0-9öüóőúéáűíÖÜÓŐÚÉÁŰÍ]", string.Empty);
        if (input.text.Length > 2)
            okButton.interactable = true;
        else
            okButton.interactable = false;
    }

    public void OnOk()
    {
        PlayerPrefs.SetString("Nickname", input.text);
        PlayerPrefs.Save();
        Menu.ChangeMenu(Menu.lastMenu.name);
    }
}
