// Stand-in for the Unity Ads service: no ad is fetched or played. Show answers on the next frame with `result`,
// Finished unless a test sets another.
using System;
using StandIn;

namespace UnityEngine.Advertisements;

public enum ShowResult { Failed, Skipped, Finished }

public class ShowOptions { public Action<ShowResult> resultCallback; }

public static class Advertisement
{
    public static ShowResult result = ShowResult.Finished;
    // The game id that Initialize was given.
    public static string gameId { get; private set; }

    public static void Initialize(string gameId)
    {
        Advertisement.gameId = gameId;
        Console.WriteLine("Ads started with game id " + gameId);
    }

    public static void Show(string placementId, ShowOptions showOptions)
    {
        Console.WriteLine("Ad shown: " + placementId);
        Engine.Schedule(null, 0f, () => showOptions.resultCallback(result));
    }
}
