/*
 * Provides translated strings from a TSV table loaded from the "Languages" resource. As a
 * component, it also keeps a Text label filled from its ID. Only the codes "HU" and "EN" are used.
 * Changing the language raises OnLanguageChanged, so every live label refreshes itself. The table
 * loads on the first call to any static method.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Languages : MonoBehaviour
{
    public string ID;

    private static string lang = "EN";
    public static string CurrentLanguage { get { return lang; } }
    public static event Action OnLanguageChanged;

    private static Table table;

    private static void Init()
    {
        if (table == null)
            table = new Table((Resources.Load("Languages") as TextAsset).text, TableFormat.TSV);
    }

    public static void SetLanguage(SystemLanguage _language)
    {
        Init();
        string _lang = lang;
        // Hungarian maps to "HU" and every other language maps to "EN".
        if (_language == SystemLanguage.Hungarian)
        {
            _lang = "HU";
        }
        else
        {
            _lang = "EN";
        }
        // Only a real change raises the event, saves the choice and retitles the progress screen.
        // Since lang starts as "EN", selecting English on first run does none of these.
        if (_lang != lang)
        {
            lang = _lang;
            if (OnLanguageChanged != null) { OnLanguageChanged.Invoke(); }
            PlayerPrefs.SetInt("Language", (int)_language);
            PlayerPrefs.Save();

            ProgressScreen.TitleText = Languages.Get("text_loading");
            ProgressScreen.MessageText = Languages.Get("text_wait");
        }
    }

    public static string Get(string _id)
    {
        Init();
        // Reads the row keyed _id in the column named by the current language code.
        return table.GetValue(CurrentLanguage, _id);
    }
    
    /// <summary>
    /// Finds the column whose header in row 0 is the current code. It collects every row in that
    /// column whose key contains _id, then returns one of them at random. Only the first matching
    /// column is searched.
    /// </summary>
    public static string GetRandom(string _id)
    {
        Init();
        List<string> texts = new List<string>();
        for (int x = 0; x < table.LengthX; x++)
        {
            if (table.GetValue(x,0) == CurrentLanguage)
            {
                for (int y = 0; y < table.LengthY; y++)
                {
                    if (table.GetValue(0, y).Contains(_id))
                    {
                        texts.Add(table.GetValue(x, y));
                    }
                }
                break;
            }
        }
        return texts[UnityEngine.Random.Range(0, texts.Count)];
    }

    /// <summary>
    /// Returns the stored or system language when it is Hungarian. Anything else is replaced by
    /// English, which is saved and applied here. The int return is meant to be cast back to
    /// SystemLanguage.
    /// </summary>
    public static int LoadLanguage()
    {
        int _systemLang = PlayerPrefs.GetInt("Language", (int)Application.systemLanguage);
        SystemLanguage _language = (SystemLanguage)_systemLang;
        if (_language == SystemLanguage.Hungarian)
        {
            return _systemLang;
        }
        else
        {
            _systemLang = (int)SystemLanguage.English;
            PlayerPrefs.SetInt("Language", _systemLang);
            PlayerPrefs.Save();
            SetLanguage((SystemLanguage)_systemLang);
            return _systemLang;
        }
    }

    /// <summary>
    /// The text is filled at once and again on each later language change, until the label is
    /// destroyed.
    /// </summary>
    public void Awake()
    {
        OnChanged();
        OnLanguageChanged += OnChanged;
    }
    public void OnDestroy()
    {
        OnLanguageChanged -= OnChanged;
    }
    public void OnChanged()
    {
        // Objects without a Text component do the lookup but change nothing.
        string _value = Get(ID);
        Text _text = GetComponent<Text>();
        if (_text != null)
        {
            _text.text = _value;
        }
    }
}
