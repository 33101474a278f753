using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene logic of the debrief at the end of a day. It fades the scene in, holds the comments that
/// DebriefAnimated plays, and ends the day when the player moves on: the day is raised and saved,
/// and the next briefing follows, or the demo's end once the last demo day is done.
/// </summary>
public class Debrief : MonoBehaviour
{
    public static Debrief Instance { get; private set; }

    /// <summary>
    /// Comments on the day with their stat changes; DebriefAnimated reads the list in its Start.
    /// </summary>
    public List<DebriefComment> debriefComments = new List<DebriefComment>();

    /// <summary>
    /// Set by the first EndScene: a click can reach both the resume button and EndDebrief in one
    /// frame, and the day is ended once.
    /// </summary>
    private bool ended;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// The day's play ends on a black screen, which is cleared here.
    /// </summary>
    private void Start()
    {
        Game.Instance.screenFader.FadeIn();
    }

    /// <summary>
    /// Raises the day and saves it (the save of day N is the start of day N), then goes to the next
    /// briefing. With a demo (GameSettings.DemoDays above 0), a day past the last demo day is not
    /// saved and the game-over scene shows the demo's end instead; past the game's last day it shows
    /// the ending. A restart of the day (Menus) goes back to the briefing, which replays the day from
    /// its own save.
    /// </summary>
    public void EndScene()
    {
        if (ended) return;
        ended = true;

        if (Globals.EndDay == Game.EndDayReasons.Restart)
        {
            Game.Instance.CurrentState = GameState.Briefing;
            return;
        }

        Globals.CurrentDay++;

        if (GameSettings.DemoDays > 0 && Globals.CurrentDay > GameSettings.DemoDays)
        {
            Debug.Log("[Debrief] Demo days done");
            Globals.EndDay = Game.EndDayReasons.DemoEnd;
            Game.Instance.CurrentState = GameState.GameOver;
            return;
        }

        if (Globals.CurrentDay > Game.TotalDays)
        {
            Debug.Log("[Debrief] The last day is done");
            Globals.EndDay = Game.EndDayReasons.GameOver;
            Globals.GameOverReason = "go_the_end";
            Game.Instance.CurrentState = GameState.GameOver;
            return;
        }

        Globals.SaveGame();
        Game.Instance.CurrentState = GameState.Briefing;
    }
}
