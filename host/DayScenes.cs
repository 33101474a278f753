// The builders of the scenes around a day: the intro of a new game, the briefing at the precinct,
// the debrief and the game over. Each makes the objects its code finds, wires the fields it reads
// and the buttons' handlers, and no more. Art is blank.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

static class DayScenes
{
    public static void BuildIntro()
    {
        var root = Make.Root("Intro", typeof(Canvas), typeof(VideoPlayer));
        var intro = root.AddComponent<Intro>();
        intro.playerImage = Make.Child<RawImage>("Video", root.transform);
        intro.introVideo = new VideoClip("intro", 20.0);
        Make.Activate(false, root);
    }

    // The briefer says the day's lines (the notes of these names that the day loads), then the
    // door leads out to the street. An actor is clicked at its collider; its marker, shown while it
    // can be clicked, is a label with its name.
    public static void BuildPrecinct()
    {
        var root = Make.Root("Precinct");
        var precinct = root.AddComponent<Precinct>();
        precinct.briefer = Actor("sergeant", new Vector3(-300f, 0f, 0f), Bubble.Placement.BottomRight, precinct);
        precinct.exit = Actor("door", new Vector3(600f, 0f, 0f), Bubble.Placement.BottomLeft, precinct);
        foreach (string note in new[] { "briefing_1", "briefing_2", "briefing_3" })
            precinct.lines.Add(new Precinct.Line { actor = precinct.briefer, note = note });
        Make.Activate(false, root);
    }

    static PrecinctActor Actor(string name, Vector3 position, Bubble.Placement placement, Precinct precinct)
    {
        var go = Make.Child(name, precinct.transform, true, false);
        go.transform.position = position;
        go.AddComponent<BoxCollider2D>().size = new Vector2(150f, 300f);
        var actor = go.AddComponent<PrecinctActor>();
        actor.precinct = precinct;
        actor.placement = placement;
        actor.highlight = Make.Child("Highlight", go.transform, false, false);
        actor.marker = Make.Text("Marker", go.transform, name).gameObject;
        actor.marker.SetActive(false);
        return actor;
    }

    // The sheet flies in from below with the five stats; the button shows once the stats and
    // comments have played, and a click anywhere ends the debrief as well (EndDebrief).
    public static void BuildDebrief()
    {
        var root = Make.Root("Debrief", typeof(Canvas));
        var debrief = root.AddComponent<Debrief>();
        root.AddComponent<EndDebrief>().sceneLogic = debrief;
        var animated = root.AddComponent<DebriefAnimated>();
        animated.debriefScript = debrief;

        var sheet = animated.kartka = (RectTransform)Make.Child("Sheet", root.transform).transform;
        sheet.localPosition = new Vector3(0f, -1080f, 0f);
        animated.finalPos = Vector3.zero;
        animated.flySpeed = 5f;
        animated.daySummaryText = Make.Text("Summary", sheet);
        var types = new[] { StatsChange.StatChangeType.Money, StatsChange.StatChangeType.Police, StatsChange.StatChangeType.Mafia,
            StatsChange.StatChangeType.Gang, StatsChange.StatChangeType.People };
        animated.statsUIEdit = new StatsUI[types.Length];
        for (int i = 0; i < types.Length; i++)
        {
            var stat = animated.statsUIEdit[i] = new StatsUI { type = types[i], statText = Make.Text(types[i].ToString(), sheet) };
            // Money has no standing bars.
            if (types[i] == StatsChange.StatChangeType.Money) continue;
            stat.statPositiveSlider = Make.Child<Slider>(types[i] + "Positive", sheet);
            stat.statNegativeSlider = Make.Child<Slider>(types[i] + "Negative", sheet);
            stat.statPositiveSlider.maxValue = stat.statNegativeSlider.maxValue = 100f;
        }
        animated.panelStats = Make.Child("Comments", sheet).transform;
        animated.scrollBar = Make.Child<Scrollbar>("Scrollbar", sheet);
        animated.resumeButton = Make.Button("NextDay", sheet, "Continue", debrief.EndScene);
        animated.resumeButton.interactable = false;
        Make.Activate(false, root);
    }

    // The title (its parent hides when the newspaper shows), the newspaper with a background for
    // each reason of GameOverDB and "go_bomb" for the others, and the demo's end.
    public static void BuildGameOver()
    {
        var root = Make.Root("GameOver", typeof(Canvas));
        var gameOver = root.AddComponent<GameOver>();
        gameOver.DemoGroup = Make.Child("DemoEnd", root.transform, false);
        gameOver.gameOver = Make.Text("Title", Make.Child("TitleGroup", root.transform).transform);
        var paper = gameOver.newspaper = Make.Child("Newspaper", root.transform).transform;
        gameOver.headline1 = Make.Text("Headline1", paper);
        gameOver.headline2 = Make.Text("Headline2", paper);
        gameOver.excerpt = Make.Text("Excerpt", paper);
        gameOver.backgrounds = Make.Child("Backgrounds", paper);
        var rows = JsonConvert.DeserializeObject<List<GameOver.GameOverDBRow>>(((TextAsset)Resources.Load("Beat Cop Data/GameOverDB")).text);
        foreach (string reason in rows.Select(row => row.NAME.ToLower()).Append("go_bomb"))
            Make.Child<Image>(reason, gameOver.backgrounds.transform, false);
        gameOver.contButton = Make.Button("Continue", root.transform, "Continue", gameOver.EndScene).gameObject;
        Make.Activate(false, root);
    }
}
