/*
 * Handles the credits screen's back button by switching the menu system to the main menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class Credits :MonoBehaviour {
    
    public void OnBackBUtton()
    {
        Menu.ChangeMenu("MainMenu");
    }
}
