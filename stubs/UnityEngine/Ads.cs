// Stand-in for the Unity engine (UnityEngine.Advertisements): no ad is shown, every show reports Finished on a later frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static readonly List<ShowOptions> pending = new List<ShowOptions>();

        static Advertisement()
        {
            Engine.BeforeFrame += Answer;
        }

        public static bool isInitialized { get; private set; }

        /// <summary>
        /// The game id and test mode are ignored, and isInitialized turns true at once, while Unity
        /// finishes initializing asynchronously.
        /// </summary>
        public static void Initialize(string gameId, bool testMode = false)
        {
            isInitialized = true;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            pending.Add(showOptions);
        }

        static void Answer(float dt)
        {
            ShowOptions[] shows = pending.ToArray();
            pending.Clear();
            foreach (ShowOptions o in shows)
            {
                if (o != null && o.resultCallback != null) o.resultCallback(ShowResult.Finished);
            }
        }
    }
}
