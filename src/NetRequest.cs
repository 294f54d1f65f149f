using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class NetResult
{
    public bool isSuccess;
    public string errorMessage;
    public string DataString;
}

/// <summary>
/// Plain GET requests run as coroutines on a runner object that survives scene loads and is made
/// again if it was destroyed.
/// </summary>
public class NetRequest : MonoBehaviour
{
    public static string checkURL = "http://www.example.com/";
    private static NetRequest instance;

    private static NetRequest Runner
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("_NET_REQUEST");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<NetRequest>();
            }
            return instance;
        }
    }

    /// <summary>
    /// Calls back once: with the body as text, or with the error once the request fails or the
    /// timeout (unscaled seconds) passes.
    /// </summary>
    public static void Download(string _url, Action<NetResult> _callBack, Action<float> _onProgress = null, float _timeout = 10f)
    {
        Runner.StartCoroutine(DownloadRoutine(_url, _callBack, _onProgress, _timeout));
    }

    public static void CheckInternet(Action<bool> _callBack)
    {
        Download(checkURL, (NetResult _res) => { _callBack(_res.isSuccess); }, null, 3f);
    }

    private static IEnumerator DownloadRoutine(string _url, Action<NetResult> _callBack, Action<float> _onProgress, float _timeout)
    {
        NetResult result = new NetResult();
        UnityWebRequest request = UnityWebRequest.Get(_url);
        // The request's own timeout is in whole seconds, so it is rounded up; the frame timer
        // below gives up at the exact time.
        request.timeout = (int)Math.Ceiling(_timeout);
        UnityWebRequestAsyncOperation op = request.SendWebRequest();
        float timer = 0f;

        while (!op.isDone && timer <= _timeout)
        {
            if (_onProgress != null) _onProgress(op.progress);
            yield return null;
            timer += Time.unscaledDeltaTime;
        }

        if (!op.isDone)
        {
            result.errorMessage = "Request timeout";
        }
        else if (!string.IsNullOrEmpty(request.error))
        {
            result.errorMessage = request.error;
        }
        else
        {
            result.isSuccess = true;
            result.DataString = request.downloadHandler.text;
            if (_onProgress != null) _onProgress(1f);
        }
        request.Dispose();

        if (_callBack != null) _callBack(result);
    }
}
