/*
 * Keeps the high-score table: a fixed set of UI rows, a local top list stored in PlayerPrefs under
 * "Scores", and requests to a score server. Scores travel as "name|score" entries joined by "||".
 * A server reply holds several such lists joined by "|||", and its last section carries the last
 * winners. Initialize must run before ParseString or the row helpers, since they use the static
 * rows and the winner label it sets up. Stored scores carry a +100 offset that the rows subtract
 * for display, and values below 10 count as empty slots.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Extensions;

public class HighScore : MonoBehaviour {
    /// <summary>
    /// One visual row of the table, wrapping an object with children "Name", "Score" and "Nth".
    /// Setting Name or ScoreValue also updates the matching text.
    /// </summary>
    [Serializable]
    public class Score
    {
        public readonly GameObject gameObject;

        private string _name = "empty";
        private UnityEngine.UI.Text nameText;

        private int _score;
        private UnityEngine.UI.Text scoreText;

        public UnityEngine.UI.Text nthText;

        private UnityEngine.UI.Image BG;
        private bool isHide = false;

        public Score(GameObject _go)
        {
            gameObject = _go;
            if (gameObject != null)
            {
                nameText = gameObject.transform.Find("Name").GetComponentInChildren<UnityEngine.UI.Text>();
                scoreText = gameObject.transform.Find("Score").GetComponentInChildren<UnityEngine.UI.Text>();
                nthText = gameObject.transform.Find("Nth").GetComponentInChildren<UnityEngine.UI.Text>();
                BG = gameObject.GetComponent<Image>();
            }
        }

        public int ScoreValue
        {
            get { return _score; }
            set
            {
                _score = value;
                if (scoreText != null)
                {
                    // Shows the stored value minus the 100 offset, passed through Separate(" ",
                    // 3); a stored 1342 displays from 1242. Zero or below shows "-".
                    if (ScoreValue > 0)
                        scoreText.text = (_score - 100).ToString().Separate(" ", 3);
                    else scoreText.text = "-";
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                if (nameText != null)
                    nameText.text = _name;
            }
        }

        public void Set(string _nm, int _scr)
        {
            UnHide();
            // Values under 10 match the placeholder scores 0 to 9 of the default list, so such
            // rows show "-" for both name and score.
            if (_scr < 10)
            {
                ScoreValue = 0;
                Name = "-";
            }
            else
            {
                ScoreValue = _scr;
                Name = _nm;
            }
        }

        public void Hide()
        {
            // The isHide flag turns repeated Hide or UnHide calls into no-ops. Set calls UnHide,
            // so a row hidden by ClearScores becomes visible again when it is filled.
            if (!isHide)
            {
                isHide = true;
                scoreText.enabled = false;
                nameText.enabled = false;
                nthText.enabled = false;
                if (BG)
                    BG.enabled = false;
            }
        }
        public void UnHide()
        {
            if (isHide)
            {
                isHide = false;
                scoreText.enabled = true;
                nameText.enabled = true;
                nthText.enabled = true;
                if (BG)
                    BG.enabled = true;
            }
        }

        public override string ToString()
        {
            return Name + "|" + ScoreValue.ToString();
        }
    }
    public static List<Score> scores = new List<Score>();
    /// <summary>
    /// Cached copy of the local list, re-read from PlayerPrefs before use. It starts as ten
    /// placeholder entries with scores 9 down to 0.
    /// </summary>
    public static string localScores = "noname|9||noname|8||noname|7||noname|6||noname|5||noname|4||noname|3||noname|2||noname|1||noname|0";
    /// <summary>
    /// Fallback used when PlayerPrefs holds no local list.
    /// </summary>
    public static string defaultScores = "noname|9||noname|8||noname|7||noname|6||noname|5||noname|4||noname|3||noname|2||noname|1||noname|0";
    /// <summary>
    /// Localisation keys of the five tabs. The index into this array is the _index of ParseString,
    /// and 4 means the local list.
    /// </summary>
    public static string[] scoreTypes = new string[] { "text_daily", "text_weekly", "text_monthly", "text_alltime", "text_local" };

    public static UnityEngine.UI.Text lastWinnerText;
    
    public static string baseURL = "http://scores.example/coord/index.php";
    public static string hashURL = "?data=tim";
    public static string getURL = "?data=get";
    public static string minURL = "?data=min";
    public static string setURL = "?data=set";
    public static float outTime = 5f;

    /// <summary>
    /// Only the first call does any work, because the row list is empty only then; later calls keep
    /// the first rows and label.
    /// </summary>
    public static void Initialize(Transform scoreParent, UnityEngine.UI.Text _lastWinnerText)
    {
        if (scores.Count == 0)
        {
            localScores = PlayerPrefs.GetString("Scores", localScores);
            lastWinnerText = _lastWinnerText;
            for (int i = 0; i < scoreParent.childCount; i++)
            {
                Transform item = scoreParent.GetChild(i);
                // Only children whose names have at most five characters become rows. The rows are
                // sorted by ordinal name comparison and numbered "01", "02" and so on in that
                // order.
                if (item.name.Length <= 5)
                    scores.Add(new Score(item.gameObject));
            }
            scores.Sort
            (
                (a, b) => { return String.CompareOrdinal(a.gameObject.name, b.gameObject.name); }
            );
            for (int i = 0; i < scores.Count; i++)
            {
                scores[i].nthText.text = (i + 1).ToString("00");
            }
        }
    }

    /// <summary>
    /// For a server tab, this hides all rows and returns false when the tab has no data, too few
    /// "|||" sections or a bad number. For tab 4 it ignores _data and shows the PlayerPrefs list.
    /// The winner label is reset to "-" first and refilled only for tabs 0 to 2.
    /// </summary>
    public static bool ParseString(string _data, int _index)
    {
        lastWinnerText.text = "-";
        if (_data == null)
            _data = String.Empty;
        if (_data.Length == 0 && _index != 4)
        {
            ClearScores();
            return false;
        }
        if (_index == 4)
        {
            localScores = PlayerPrefs.GetString("Scores", HighScore.defaultScores);
            return TryParse(localScores);
        }

        string[] args = _data.Split(new string[] { "|||" }, System.StringSplitOptions.None);
        if (args.Length <= _index)
        {
            ClearScores();
            return false;
        }
        string lastWinner = args[args.Length - 1];
        if (!TryParse(args[_index]))
        {
            ClearScores();
            return false;
        }

        // The last section holds three "name|score" winners joined by "||", one for each of tabs 0
        // to 2. If it does not split into exactly three, false is returned, but the rows already
        // filled stay shown.
        if (_index < 3)
        {
            string[] lastInputs = lastWinner.Split(new string[] { "||" }, System.StringSplitOptions.None);
            if (lastInputs.Length != 3) { return false; }
            string[] winner = lastInputs[_index].Split(new string[] { "|" }, System.StringSplitOptions.None);
            int lastScore = 0;
            if (int.TryParse(winner[1], out lastScore))
            {
                // Winner scores above 10 are shown without the offset, so "Name|250" becomes "Name
                // - 150"; other values show "-".
                if (lastScore > 10)
                {
                    lastScore -= 100;
                    lastWinnerText.text = Languages.Get("text_last_winner") + ": " + winner[0] + " - " + lastScore;
                }
                else
                {
                    lastWinnerText.text = Languages.Get("text_last_winner") + ": - ";
                }
            }
            else
            {
                lastWinnerText.text = Languages.Get("text_last_winner") + ": - ";
            }
        }
        return true;
    }

    /// <summary>
    /// Writes entry i into row i, in order. Entries without a "|" are skipped and leave their row
    /// unchanged. A non-numeric score returns false after the earlier rows have already been set.
    /// </summary>
    private static bool TryParse(string _data)
    {
        if (_data.Length == 0)
            return false;
        string[] inputs = _data.Split(new string[] { "||" }, System.StringSplitOptions.None);
        if(inputs.Length == 0)
            return false;
        for (int i = 0; i < inputs.Length; i++)
        {
            string[] score = inputs[i].Split(new string[] { "|" }, System.StringSplitOptions.None);
            if (score.Length > 1)
            {
                int value = 0;
                if (!int.TryParse(score[1], out value))
                {
                    return false;
                }
                scores[i].Set(score[0], value);
            }
        }
        return true;
    }
    
    public static void ClearScores()
    {
        for (int i = 0; i < scores.Count; i++)
        {
            scores[i].Hide();
        }
    }
    /// <summary>
    /// Unlike ClearScores, this keeps the rows visible: Set with 0 falls under the below-10 rule
    /// and shows "-".
    /// </summary>
    public static void EmptyScores()
    {
        for (int i = 0; i < scores.Count; i++)
        {
            scores[i].Set("-", 0);
        }
    }

    /// <summary>
    /// Fetches all server lists in one request. On failure the callback gets an empty string, which
    /// ParseString treats as no data for tabs 0 to 3.
    /// </summary>
    public static void DownloadRecords(Action<string> _callBack)
    {
        localScores = PlayerPrefs.GetString("Scores", localScores);
        string url = baseURL + getURL;
        NetRequest.Download(url, (res) =>
        {
            Debug.Log(res.isSuccess);
            Debug.Log(res.errorMessage);
            if (res.isSuccess)
            {
                _callBack.Invoke(res.DataString);
            }
            else
            {
                _callBack.Invoke(string.Empty);
            }
        }, null, outTime);
    }

    /// <summary>
    /// Checks the local list first and answers true at once, with no request, if the score beats
    /// any local entry; only otherwise is the server asked for its minimum. With the default local
    /// list the lowest entry is 0, so any positive score counts as a local record.
    /// </summary>
    public static void isRecord(int _score, Action<bool> callBack)
    {
        localScores = PlayerPrefs.GetString("Scores", localScores);
        if (isRecordLocal(_score))
        {
            callBack.Invoke(true);
            return;
        }

        string url = baseURL + minURL;
        NetRequest.Download(url, (res) =>
        {
            if (res.isSuccess)
            {
                int lastScore = 0;
                // An unparsable reply leaves lastScore at 0, so any positive score then counts as
                // a record.
                int.TryParse(res.DataString, out lastScore);
                // The score must be strictly greater, so a tie with the server minimum is not a
                // record.
                if (_score > lastScore)
                {
                    if (callBack != null) { callBack.Invoke(true); }
                }
                else
                {
                    if (callBack != null) { callBack.Invoke(false); }
                }
            }
            else
            {
                if (callBack != null) { callBack.Invoke(false); }
                Console.Log("isRecord ERROR: " + res.errorMessage);
            }
        }, null);
    }

    /// <summary>
    /// True when the score is above any entry, which means above the lowest one. Each entry needs a
    /// numeric second field, or int.Parse throws.
    /// </summary>
    private static bool isRecordLocal(int _score)
    {
        string[] localInputs = localScores.Split(new string[] { "||" }, System.StringSplitOptions.None);
        for (int i = 0; i < localInputs.Length; i++)
        {
            string[] localScore = localInputs[i].Split(new string[] { "|" }, System.StringSplitOptions.None);
            if (_score > int.Parse(localScore[1]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Saves to the local list first, so it is updated even when the server steps fail. It then
    /// fetches a "first|second" reply, runs the first part through Decode, and sends a request
    /// built from the second part as the query, "&amp;data=set", the decoded text and _data. The
    /// callback gets the server's reply text, or "Error" if either request fails.
    /// </summary>
    public static void Upload(string _data, Action<string> _callBack)
    {
        UploadLocal(_data);

        string hash = baseURL + hashURL;
        NetRequest.Download(hash, (res) =>
        {
            if (res.isSuccess)
            {
                string[] args = res.DataString.Split(new string[] { "|" }, System.StringSplitOptions.None);

                string hashStr = Decode(args[0]);
                string query = args[1];

                string url = baseURL + "?" + query + "&data=set" + hashStr + "|" + _data;
                NetRequest.Download(url, (result) =>
                {
                    if (result.isSuccess)
                    {
                        Console.Log("UPLOAD OK: " + result.DataString);
                        _callBack.Invoke(result.DataString);
                    }
                    else
                    {
                        Console.Log("ERROR UPLOAD: " + result.errorMessage);
                        _callBack.Invoke("Error");
                    }
                });
            }
            else
            {
                Console.Log("ERROR GetHash: " + res.errorMessage);
                _callBack.Invoke("Error");
            }
        });
    }
    
    /// <summary>
    /// Inserts _data before the first stored entry with a lower score and drops the last entry, so
    /// the list length stays fixed; if no entry is lower, nothing changes. A new 150 in the default
    /// list goes first and "noname|0" is dropped, while a score equal to an entry goes after it.
    /// </summary>
    private static void UploadLocal(string _data)
    {
        string[] dataStrings = _data.Split(new string[] { "|" }, System.StringSplitOptions.None);
        int dataScore = int.Parse(dataStrings[1]);
        localScores = PlayerPrefs.GetString("Scores", defaultScores);

        List<string> inputs = new List<string>(localScores.Split(new string[] { "||" }, System.StringSplitOptions.None));

        for (int i = 0; i < inputs.Count; i++)
        {
            string[] score = inputs[i].Split(new string[] { "|" }, System.StringSplitOptions.None);
            if (dataScore > int.Parse(score[1]))
            {
                inputs.Insert(i, _data);
                inputs.RemoveAt(inputs.Count - 1);
                break;
            }
        }

        // Rejoins the entries with "||" and saves them under "Scores".
        string value = string.Empty;
        for (int i = 0; i < inputs.Count; i++)
        {
            value += inputs[i];
            if(i + 1 < inputs.Count)
                value += "||";
        }

        localScores = value;
        PlayerPrefs.SetString("Scores", localScores);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Rearranges the bits of each character's low byte: the byte is padded to eight bits and the
    /// two 3-bit groups after the first two bits swap places, so 'A' (01000001) becomes 01001000,
    /// which is 'H'. The result is then UTF-8 encoded and returned as Base64.
    /// </summary>
    private static string Decode(string _string)
    {
        string newString = String.Empty;
        for (int i = 0; i < _string.Length; i++)
        {
            byte _byte = (byte)_string[i];
            string _bitstring = Convert.ToString(_byte, 2);
            char _char = _string[i];
            if (_bitstring.Length <= 8)
            {
                while (_bitstring.Length < 8)
                {
                    _bitstring = "0" + _bitstring;
                }
                _bitstring = _bitstring.Substring(0, 2) + _bitstring.Substring(5, 3) + _bitstring.Substring(2, 3);
                _char = Convert.ToChar(Convert.ToByte(_bitstring, 2));
            }
            else
            {
                _bitstring = _string[i].ToString();
            }
            newString += _char;
        }

        byte[] valueBytes = System.Text.Encoding.UTF8.GetBytes(newString)  ;
        newString = System.Convert.ToBase64String(valueBytes);
        return newString;
    }
}
