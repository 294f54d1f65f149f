/*
 * Shows the end-of-game result. A zero score gets a plain game-over title. Any other score is
 * checked against the records and, when it qualifies, uploaded as a "nickname|score" string.
 * Scores are shifted up by 100 before the check and the upload, and the progress overlay stays up
 * until the check or the upload answers.
 */
using System;
using Extensions;
using UnityEngine;
using UnityEngine.UI;

public class Finish : MonoBehaviour {
    public Text title;

    public void OnShow()
    {
        // A zero score makes no request, so no progress overlay is shown.
        if (Game.instance.Score == 0)
        {
            title.text = Languages.Get("text_game_over") + "\n" + Languages.Get("text_score") + ": " + Game.instance.Score;
        }
        else
        {
            ProgressScreen.Progress = -1f;
            ProgressScreen.Show();
            // The sent score is the game score plus 100, so 42 becomes "name|142"; the HighScore
            // rows subtract the 100 again. "noname" is used when no nickname was saved.
            string data = PlayerPrefs.GetString("Nickname", "noname") + "|" + (Game.instance.Score + 100).ToString();
            // The title stays blank until the record check calls back.
            title.text = String.Empty;
            HighScore.isRecord(Game.instance.Score + 100, (_isRecord) =>
            {
                if (_isRecord)
                {
                    title.text = Languages.Get("text_new_record") + "\nScore: " + Game.instance.Score;
                    HighScore.Upload(data, (res) =>
                    {
                        Debug.Log("UPLOADRES: " + res);
                        ProgressScreen.Hide();
                    });
                }
                else
                {
                    title.text = Languages.Get("text_game_over") + "\nScore: " + Game.instance.Score;
                    ProgressScreen.Hide();
                }
            });
        }
    }

    public void Records()
    {
        Menu.ChangeMenu("Records");
    }
    public void Restart()
    {
        Menu.ChangeMenu("GameMenu");
        // StartGame runs only 1.5 seconds after the switch to the game menu.
        Coroutines.CallTimeDelay(1.5f, () =>
        {
            Game.instance.StartGame();
        });
    }
    public void OnBackButton()
    {
        Menu.ChangeMenu("MainMenu");
    }
}
