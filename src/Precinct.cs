using System;
using System.Collections.Generic;
using UnityEngine;
using Prime31.StateKitLite;

/// <summary>
/// The morning briefing at the precinct. A click on the briefer starts it: each line is said in a
/// bubble by its actor and is a note of the day (Notes), which goes into the notebook as it is said
/// and shows on the briefing page. A click skips to the next line. Once the lines are said, a click
/// on the exit leads on to the game.
/// </summary>
public class Precinct : StateKitLite<Precinct.States>
{
    public enum States
    {
        Wait,
        Briefing,
        Leave
    }

    /// <summary>
    /// One line of the briefing: who says it, and the name of the note that holds its text.
    /// </summary>
    [Serializable]
    public class Line
    {
        public PrecinctActor actor;
        public string note;
    }

    /// <summary>The actor whose click starts the briefing.</summary>
    public PrecinctActor briefer;

    /// <summary>The actor whose click leads on to the game once the briefing is over.</summary>
    public PrecinctActor exit;

    /// <summary>
    /// The briefing in order. A line whose note is not loaded (Notes) is left out, so the days'
    /// notes decide what is said.
    /// </summary>
    public List<Line> lines = new List<Line>();

    private int lineIndex;
    private PrecinctActor speaker;

    /// <summary>
    /// The menu and the intro leave the screen black: the precinct fades in.
    /// </summary>
    void Start()
    {
        Game.Instance.screenFader.FadeIn();
        initialState = States.Wait;
    }

    /// <summary>
    /// Called by a precinct actor when it is clicked while its button is on.
    /// </summary>
    public void Act(PrecinctActor actor)
    {
        if (currentState == States.Wait && actor == briefer)
        {
            currentState = States.Briefing;
        }
        else if (currentState == States.Leave && actor == exit)
        {
            Debug.Log("[Precinct] Briefing over - going on patrol");
            Game.Instance.CurrentState = GameState.Game;
        }
    }

    void Wait_Enter()
    {
        exit.EnableButton(false);
        briefer.EnableButton(true);
    }

    void Briefing_Enter()
    {
        Debug.Log("[Precinct] Briefing started");
        briefer.EnableButton(false);
        BriefingNotebook.Show();
        lineIndex = -1;
        NextLine();
    }

    /// <summary>
    /// The next line starts once the speaker's bubble has closed, after its reading time or a click.
    /// </summary>
    void Briefing_Tick()
    {
        if (!speaker.BubbleVisible)
        {
            NextLine();
        }
    }

    void Leave_Enter()
    {
        exit.EnableButton(true);
    }

    void NextLine()
    {
        while (++lineIndex < lines.Count)
        {
            Line line = lines[lineIndex];
            Notebook.Entry entry = Notes.GetEntry(line.note);
            if (entry == null) continue;

            speaker = line.actor;
            speaker.Show(Strings.GetString(entry.stringID, entry.text));
            Notebook.AddEntry(line.note);
            return;
        }

        currentState = States.Leave;
    }
}
