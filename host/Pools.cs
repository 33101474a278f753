// The shared pools that the kept objects and several scenes spawn from (PoolManager): speech
// bubbles, notebook entries, the floating texts and the debrief's bubbles and comments. Made once
// with the start scene and kept. The game scene makes its own pools.
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static class Pools
{
    public static void Build()
    {
        var bubbles = Pool("Bubbles");
        bubbles.AddPrefab(SpeechBubble(bubbles.group));

        // Notebook and BriefingNotebook: a line of text and the rule between lines.
        var entries = Pool("Entries");
        entries.AddPrefab(Make.Child<TextMeshProUGUI>("NotebookEntry", entries.group, false).gameObject);
        entries.AddPrefab(Make.Child<Image>("NotebookSeparator", entries.group, false).gameObject);
        entries.AddPrefab(Make.Child<Image>("NotebookTires", entries.group, false).gameObject);

        // TextEmitter's notices; BigText reads the text on its own object.
        var bigText = Pool("BigText");
        var big = Make.Child<TextMeshProUGUI>("BigText", bigText.group, false);
        big.gameObject.AddComponent<BigText>();
        bigText.AddPrefab(big.gameObject);

        // DebriefAnimated: the change shown beside a stat, and a comment on the day.
        var debrief = Pool("Debrief");
        var change = Make.Child<TextMeshProUGUI>("DebriefBubble", debrief.group, false);
        change.gameObject.AddComponent<BubbleFX>().textComponent = change;
        debrief.AddPrefab(change.gameObject);
        debrief.AddPrefab(Make.Child<TextMeshProUGUI>("Comment", debrief.group, false).gameObject);
    }

    // A pool kept across scene loads.
    static SpawnPool Pool(string name)
    {
        var pool = PoolManager.Pools.Create(name);
        Object.DontDestroyOnLoad(pool.gameObject);
        return pool;
    }

    // The bubble with its text, its five tails, the time-left slider of a choice and the two
    // options (hidden but for a choice), whose clicks give Bubble.Choice the option's number.
    static GameObject SpeechBubble(Transform group)
    {
        var go = Make.Child("SpeechBubble", group, false);
        var t = go.transform;
        var bubble = go.AddComponent<Bubble>();
        bubble.tailBottom = Make.Child("TailBottom", t, false);
        bubble.tailBottomLeft = Make.Child("TailBottomLeft", t, false);
        bubble.tailBottomRight = Make.Child("TailBottomRight", t, false);
        bubble.tailLeft = Make.Child("TailLeft", t, false);
        bubble.tailRight = Make.Child("TailRight", t, false);
        bubble.text = Make.Text("Text", t);
        bubble.slider = Make.Child<Slider>("TimeLeft", t, false);
        bubble.option1Text = Make.Button("Option1", t, "", () => bubble.Choice(1)).GetComponentInChildren<TextMeshProUGUI>(true);
        bubble.option2Text = Make.Button("Option2", t, "", () => bubble.Choice(2)).GetComponentInChildren<TextMeshProUGUI>(true);
        bubble.option1Text.transform.parent.gameObject.SetActive(false);
        bubble.option2Text.transform.parent.gameObject.SetActive(false);
        return go;
    }
}
