/*
 * Drives the records screen. Each Refresh downloads all server lists once and caches the raw
 * reply. The cache is re-parsed whenever the tab changes, and the error object is shown when
 * parsing fails. Tabs run from 0 to 4, with 4 being the local list.
 */
using System;
using Extensions;
using UnityEngine;
using UnityEngine.UI;

public class HighscoreMenu : MonoBehaviour {

    public GameObject highscores;
    public Text winnerText;
    public GameObject error;
    private string scoresData;

    private int _type;
    public Text typeText;

    /// <summary>
    /// Setting wraps around, so 5 becomes 0 and -1 becomes 4, then shows the chosen tab from the
    /// cached reply.
    /// </summary>
    public int CurretType
    {
        get { return _type;  }
        set
        {
            _type = value;
            if (_type > 4)
                _type = 0;
            if (_type < 0)
                _type = 4;
            if (!HighScore.ParseString(scoresData, _type))
            {
                error.SetActive(true);
            }else {
                error.SetActive(false);
            }
            typeText.text = Languages.Get(HighScore.scoreTypes[_type]);
        }
    }
    
    private void OnShow()
    {
        HighScore.Initialize(highscores.transform, winnerText);
        Refresh();
        // This runs before the download answers. On the first show the cache is still null, so tab
        // 0 shows the error until OnGetRecord arrives.
        CurretType = 0;
    }

    public void OnBackButton()
    {
        Menu.ChangeMenu("MainMenu");
    }

    public void Refresh()
    {
        HighScore.EmptyScores();
        error.SetActive(false);
        ProgressScreen.BackgroundColor = new Color(0, 0, 0, 0.5f);
        ProgressScreen.Progress = -1;
        ProgressScreen.Show();
        HighScore.DownloadRecords(OnGetRecord);
    }
    
    private void OnGetRecord(string _data)
    {
        Debug.Log(_data);
        scoresData = _data;
        // Parses for the current tab, which may have changed while the request was pending.
        if (!HighScore.ParseString(scoresData, _type))
        {
            error.SetActive(true);
        }else
        {
            error.SetActive(false);
        }
        ProgressScreen.Hide() ;
    }
    
    public void NextType()
    {
        CurretType++;
    }
    public void PrevType()
    {
        CurretType--;
    }
}
