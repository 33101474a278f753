/*
 * Loads notebook entries from per-day JSON files into a static dictionary keyed by lowercased note
 * name, and GetEntry looks entries up there. LoadNotes has to run first, or every lookup returns
 * null with a warning. Each row's TARGET text is mapped to a notebook tab, and Story entries are
 * marked to keep and may not use lua conditions.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Notes {
    /// <summary>
    /// Never cleared, so a later row or a repeated load with the same name replaces the earlier
    /// entry.
    /// </summary>
    private static Dictionary<string, Notebook.Entry> notes = new Dictionary<string, Notebook.Entry>();

    /// <summary>
    /// Matches the key exactly, so callers have to pass the lowercased name.
    /// </summary>
    public static Notebook.Entry GetEntry(string name) {
        if (notes.ContainsKey(name)) {
            return notes[name];
        }
        else {
            Debug.LogWarning("[Notes] Entry not found: " + name);
            return null;
        }
    }

    // NAME TARGET TEXT DONE_CONDITIONS STRING_ID
    // 1    2      3    4               5
    private class NotepadDBRow {
        // Properties
        public string NAME { get; set; }
        public string TARGET { get; set; }
        public string TEXT { get; set; }
        public List<string> DONE_CONDITIONS { get; set; }
        public string STRING_ID { get; set; }
    }
    private static List<NotepadDBRow> loadedNotes = null;
    /// <summary>
    /// Keys are the lowercased TARGET values a row may use.
    /// </summary>
    private static Dictionary<string, Notebook.Tabs> allowedTargets = new Dictionary<string, Notebook.Tabs>() { 
        { "notes", Notebook.Tabs.Notes },
        { "apb", Notebook.Tabs.APB },
        { "story", Notebook.Tabs.Story },
    };
   
    public static void LoadNotes() {
        List<int> dayIndices = GameSettings.GetDaysList();
        for (int i = 0; i < dayIndices.Count; ++i) {
            // The same day selection as InteriorsManager: index 0 unless IgnoreDay0, plus the
            // index equal to CurrentDay.
            if ((!GameSettings.IgnoreDay0 && i == 0) || i == Globals.CurrentDay) {
                string path;
                if (i == 0) {
                    path = string.Format("Beat Cop Data Day {0:D3}/Notes{0:D3}", i);
                } else {
                    path = string.Format("Beat Cop Data Day {0:D3}/Notes{0:D3}", dayIndices[i]);
                }
                TextAsset textAsset = Resources.Load(path) as TextAsset;
                if (textAsset == null) {
                    // A missing file stops loading, so a missing day 0 file also skips the current
                    // day.
                    break;
                }
                Debug.Log("[Notes] Loaded data from: " + path);

                loadedNotes = JsonConvert.DeserializeObject<List<NotepadDBRow>>(textAsset.text);

                foreach (NotepadDBRow nr in loadedNotes) {
                    string name = nr.NAME.ToLower();
                    Notebook.Entry ne = new Notebook.Entry();
                    ne.name = name;
                    string target = nr.TARGET.ToLower();
                    // An unknown target is logged and the note falls back to the Notes tab.
                    if (!allowedTargets.ContainsKey(target)) {
                        Debug.LogWarningFormat("[Notes] Invalid target: {0} in note: {1}", target, ne.name);
                        ne.target = Notebook.Tabs.Notes;
                    }
                    else {
                        ne.target = allowedTargets[target];
                    }
                    // Only Story notes are marked keep.
                    ne.keep = ne.target == Notebook.Tabs.Story;
                    ne.text = nr.TEXT;
                    ne.conditions = Globals.CleanData(nr.DONE_CONDITIONS);
                    // One "lua:" condition empties the whole list for a Story note, and the loop
                    // then ends: ["a", "lua:x"] becomes empty at j = 1, and j = 2 fails the bound
                    // of 0.
                    for (int j = 0; j < ne.conditions.Count; ++j) {
                        if ((ne.target == Notebook.Tabs.Story) && ne.conditions[j].StartsWith("lua:")) {
                            Debug.LogError("[Notes] Lua conditions not allowed for Story note: " + name);
                            ne.conditions = new List<string>();
                        }
                    }
                    // Precompiles only the conditions that survived the lua check.
                    Globals.PrecompileConditions(ne.conditions);
                    Globals.CheckConditions(ne.conditions);
                    ne.stringID = nr.STRING_ID;
                    notes[name] = ne;
                }
            }
        }
        Debug.Log("[Notes] Number of entries loaded: " + notes.Count);
    }

}
