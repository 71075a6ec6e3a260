// Stand-ins for UnityEngine.UI, UnityEngine.EventSystems, Unity Analytics, Social and Google Play
// Games sign-in and leaderboard. Nothing is drawn or sent anywhere: events are printed and scores
// kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames;

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
        public Color color = Color.white;
    }

    public class Image : Component
    {
        public Color color = Color.white;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; set; }

        void Awake() => current = this;
    }
}

namespace UnityEngine.Analytics
{
    public static class AnalyticsEvent
    {
        public static readonly List<(string name, IDictionary<string, object> data)> sent = new List<(string, IDictionary<string, object>)>();

        /// <summary>
        /// Returns nothing here, unlike Unity's AnalyticsEvent.Custom, which returns an
        /// AnalyticsResult.
        /// </summary>
        public static void Custom(string customEventName, IDictionary<string, object> eventData)
        {
            sent.Add((customEventName, eventData));
            Debug.Log("Analytics " + customEventName + ": " + string.Join(", ", eventData.Select(pair => pair.Key + "=" + pair.Value)));
        }
    }
}

namespace UnityEngine
{
    public class LocalUser
    {
        public bool authenticated { get; private set; }

        // Signs in once Play Games is the active platform.
        public void Authenticate(Action<bool> callback)
        {
            authenticated = Social.active != null;
            callback(authenticated);
        }
    }

    public static class Social
    {
        internal static PlayGamesPlatform active;
        public static LocalUser localUser { get; private set; } = new LocalUser();

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            bool reported = active != null && localUser.authenticated;
            if (reported)
            {
                active.Report(board, score);
            }
            callback(reported);
        }

        internal static void Clear()
        {
            active = null;
            localUser = new LocalUser();
            PlayGamesPlatform.Instance = null;
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames
{
    using GooglePlayGames.BasicApi;
    using UnityEngine;

    // Keeps each leaderboard's best score.
    public class PlayGamesPlatform
    {
        readonly Dictionary<string, long> best = new Dictionary<string, long>();
        public static PlayGamesPlatform Instance { get; internal set; }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) => Instance = new PlayGamesPlatform();

        public static PlayGamesPlatform Activate()
        {
            Instance ??= new PlayGamesPlatform();
            Social.active = Instance;
            return Instance;
        }

        public long BestScore(string board) => best.TryGetValue(board, out long score) ? score : 0;

        internal void Report(string board, long score) => best[board] = Math.Max(score, BestScore(board));

        public void ShowLeaderboardUI(string board) => Debug.Log("Leaderboard " + board + ": best score " + BestScore(board));
    }
}
