/*
 * Activates Google Play Games with a default configuration and signs the user in on start. The
 * static helpers report a score to a given leaderboard and open the leaderboard UI, and both
 * callbacks ignore the result.
 */
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class PlayGamesScript : MonoBehaviour
{
    void Start()
    {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();

        SignIn();
    }

    void SignIn()
    {
        Social.localUser.Authenticate(success => { });
    }

    public static void AddScoreToLeaderboard(string leaderboard, long score)
    {
        Social.ReportScore(score, leaderboard, success => { });
    }

    public static void ShowLeaderboards()
    {
        PlayGamesPlatform.Instance.ShowLeaderboardUI("LEADERBOARD_ID_PLACEHOLDER");
    }
}
