/*
 * Loads saved settings into the toggles and language dropdown when shown, then writes each change
 * straight back to PlayerPrefs, saving at once and applying it to the audio mixer, tutorial flag
 * or language.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenu : MonoBehaviour {
	public Toggle fx;
	public Toggle music;
	public Toggle tutorial;
	public Dropdown lang;

	void OnShow() {
		// Missing keys default to 1, so a fresh install shows every toggle on.
		fx.isOn = PlayerPrefs.GetInt("FX", 1) == 1;
		music.isOn = PlayerPrefs.GetInt("Music", 1) == 1;
		tutorial.isOn = PlayerPrefs.GetInt("Tutorial", 1) == 1;
		// Index 0 means English and every other language shows index 1, the same mapping
		// OnLangChanged reads back.
		lang.value = Languages.CurrentLanguage == "EN" ? 0 : 1;
	}

	public void OnFxChanged (bool _value) {
		PlayerPrefs.SetInt("FX", _value ? 1 : 0);
		PlayerPrefs.Save();
		// The on or off state becomes a mixer level of 1 or 0 converted to decibels.
		AudioManager.instance.mixer.SetFloat("FX", AudioManager.FloatToDecibel(_value ? 1 : 0));
	}

	public void OnMusicChanged (bool _value) {
		PlayerPrefs.SetInt("Music", _value ? 1 : 0);
		PlayerPrefs.Save();
		AudioManager.instance.mixer.SetFloat("Music", AudioManager.FloatToDecibel(_value ? 1 : 0));
	}
	public void OnTutorialChanged (bool _value) {
		PlayerPrefs.SetInt("Tutorial", _value ? 1 : 0);
		PlayerPrefs.Save();
		Game.Tutorial = _value;
	}

	public void OnLangChanged (int _index) {
		if (_index == 0)
			Languages.SetLanguage(SystemLanguage.English);
		else
			Languages.SetLanguage(SystemLanguage.Hungarian);
	}

	public void OnBackButton() {
		Menu.ChangeMenu("MainMenu");
	}

	public void OnNickName() {
		Menu.ChangeMenu("EnterName");
	}
}
