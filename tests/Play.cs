using UnityEngine;

/// <summary>A player's hands: picking a stage, starting it, and tapping at the turns.</summary>
static class Play
{
    public static PlayerController Player => MapRegenaration.instance.player;

    /// <summary>
    /// Clicks the stage entry twice (focus, then play) and waits while the stage loads: its map is
    /// built on a thread in real time, so the wait is bounded by a minute of real time.
    /// </summary>
    public static void Open(string title)
    {
        Host.Click(title);
        Host.Wait(1);
        Host.Click(title);
        Host.Wait(1);
        var bound = System.DateTime.Now.AddMinutes(1);
        while (GameUIManager.GameStatus == GameStatus.LOADING && System.DateTime.Now < bound)
        {
            EngineHost.Step();
        }
        Host.Wait(0.5f);
    }

    /// <summary>
    /// Plays a stage through without tapping (so the first turn is missed, unless auto-play taps)
    /// and goes Home.
    /// </summary>
    public static void Through(string title)
    {
        Open(title);
        Start();
        UntilGameOver();
        Host.Click("Home");
        Host.Wait(1);
    }

    /// <summary>The first tap starts the run once the music has begun.</summary>
    public static void Start()
    {
        Host.Tap();
        Host.Wait(0.5f);
    }

    /// <summary>
    /// Taps as the character reaches each of the next turns (at the turn, or at the frame nearest
    /// to it); the turn numbered early is tapped at the frame nearest to 5 frames before it.
    /// </summary>
    public static void TapTurns(int turns, int early = -1)
    {
        float last = float.MaxValue;
        for (int turn = 0; turn < turns && Player.isStart;)
        {
            var next = Player.nextAction;
            float distance = next != null ? (next.point - Player.transform.position).magnitude : float.MaxValue;
            if (turn == early ? distance < 5.5f * Player.speed : distance < 0.1f || distance > last)
            {
                Host.Tap();
                turn++;
                last = float.MaxValue;
            }
            else
            {
                last = distance;
                EngineHost.Step();
            }
        }
    }

    /// <summary>Waits until the run ends and its popup has come up.</summary>
    public static void UntilGameOver()
    {
        for (int i = 0; i < 60 * 60 && GameUIManager.GameStatus != GameStatus.GAMEOVER; i++)
        {
            EngineHost.Step();
        }
        Host.Wait(0.5f);
    }

    public static UserData Saved => JsonUtility.FromJson<UserData>(PlayerPrefs.GetString("UserData", ""));
}
