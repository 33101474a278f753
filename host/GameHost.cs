// The engine's part that a player meets: starts the game, runs its frames and reads the player's
// commands, one a line (see README.md, "Start"). Tests drive it the same way.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameHost
{
    // Builds the start scene; the game's frames start with the first command.
    public void Start()
    {
        Scenes.Register();
        StartScene.Build();
    }

    // Runs one command and at least one frame after it; false when the program should end.
    public bool Execute(string command)
    {
        string[] words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return !Application.isQuitting;
        string arg = string.Join(" ", words.Skip(1));
        float seconds = Engine.FrameTime;
        try
        {
            switch (words[0].ToLowerInvariant())
            {
                case "quit": return false;
                case "wait": seconds = Number(words[1]); break;
                case "click": Click(arg); break;
                case "key": Input.PressKey(Enum.Parse<KeyCode>(arg, true)); break;
                case "mouse": Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0f); break;
                case "tap":
                    Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0f);
                    Input.PressMouseButton(0);
                    break;
                case "slide": Slide(words[1], Number(words[2])); break;
                case "screen": Console.Write(ScreenText()); break;
                default: Console.WriteLine("Unknown command: " + command); return true;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
        {
            Console.WriteLine("Bad command: " + command);
            return true;
        }
        for (float t = 0f; t < seconds - 1e-4f || t == 0f; t += Engine.FrameTime)
        {
            Engine.Step();
            if (Application.isQuitting) return false;
        }
        return true;
    }

    static float Number(string word) { return float.Parse(word, CultureInfo.InvariantCulture); }

    // A button or toggle is pressed as a click on it (it checks that it is active and interactable);
    // any other object of that name is clicked with the mouse where a click reaches its collider,
    // one that takes a click first (a door's spawn point at its foot bears its name too).
    static void Click(string name)
    {
        var controls = UnityEngine.Object.FindObjectsOfType<Selectable>().Where(s => s.name == name && (s is Button || s is Toggle)).ToList();
        var control = controls.FirstOrDefault(CanPress) ?? controls.FirstOrDefault();
        if (control != null && !CanPress(control)) Console.WriteLine(name + " can't be pressed");
        if (control is Button button) button.OnPointerClick(null);
        else if (control is Toggle toggle) toggle.OnPointerClick(null);
        else
        {
            Vector3? point = UnityEngine.Object.FindObjectsOfType<Collider2D>().Where(c => c.name == name && c.enabled)
                .OrderBy(c => c.GetComponent<IClickable>() == null).Select(TapPoint).FirstOrDefault(p => p != null);
            if (point == null) { Console.WriteLine("Nothing to click named " + name); return; }
            Input.mousePosition = point.Value;
            Input.PressMouseButton(0);
        }
    }

    // Drags a slider to a value.
    static void Slide(string name, float value)
    {
        var slider = UnityEngine.Object.FindObjectsOfType<Slider>().FirstOrDefault(s => s.name == name && CanPress(s));
        if (slider == null) Console.WriteLine("No slider to move named " + name);
        else slider.value = value;
    }

    static bool CanPress(Selectable s) { return s.IsActive() && s.IsInteractable(); }

    // A control's label is shown with the control.
    static bool InControl(Component c)
    {
        for (var t = c.transform; t != null; t = t.parent)
            if (t.GetComponent<Selectable>() != null) return true;
        return false;
    }

    // The texts shown, each on one line, without their rich-text tags; short texts side by side
    // under one parent (the clock's digits) read as one.
    static List<string> Texts(IEnumerable<Graphic> graphics)
    {
        var texts = new List<string>();
        Transform lastParent = null;
        foreach (var text in graphics)
        {
            string shown = text is TMP_Text tmp ? tmp.text : text is Text legacy ? legacy.text : null;
            if (string.IsNullOrEmpty(shown) || !text.isActiveAndEnabled) continue;
            shown = string.Join(" / ", Regex.Replace(shown, "<[^>]*>", "").Split('\n', StringSplitOptions.RemoveEmptyEntries));
            if (texts.Count > 0 && text.transform.parent == lastParent && shown.Length <= 2 && texts[^1].Length < 8) texts[^1] += shown;
            else texts.Add(shown);
            lastParent = text.transform.parent;
        }
        return texts;
    }

    // A hidden canvas draws nothing under it.
    static bool OnShownCanvas(Component c)
    {
        for (var t = c.transform; t != null; t = t.parent)
            if (t.GetComponent<Canvas>() is Canvas canvas && !canvas.enabled) return false;
        return true;
    }

    // The screen point at which a click reaches the collider: the one nearest its centre, of a grid
    // 3 pixels apart, where it is the topmost collider (the mouse, as the player's clicks, takes that
    // first); null when others cover it all.
    static Vector3? TapPoint(Collider2D collider)
    {
        Camera camera = Camera.main;
        Vector3 centre = camera.WorldToScreenPoint(collider.bounds.center), half = camera.WorldToScreenPoint(collider.bounds.max) - centre;
        int w = Mathf.FloorToInt(half.x / 3f), h = Mathf.FloorToInt(half.y / 3f);
        var points = from i in Enumerable.Range(-w, 2 * w + 1) from j in Enumerable.Range(-h, 2 * h + 1) orderby i * i + j * j
                     select (Vector3?)new Vector3(Mathf.RoundToInt(centre.x) + 3 * i, Mathf.RoundToInt(centre.y) + 3 * j, 0f);
        return points.FirstOrDefault(p => Physics2D.OverlapPoint(camera.ScreenToWorldPoint(p.Value)) == collider);
    }

    // A point of the screen, as "X Y" (null when none or off the screen).
    static string ScreenPoint(Vector3? point)
    {
        if (point is not Vector3 p || p.x < 0f || p.x > Screen.width || p.y < 0f || p.y > Screen.height) return null;
        return Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y);
    }

    // What the player sees: the scene, the texts, the controls with whether they can be used, and
    // in the world each person and vehicle, and each parking slot, door and prop that takes a click,
    // by its name, at the screen point where a click reaches it (a collider's TapPoint, else its
    // position); while aiming, the cross sight and its pointer.
    public string ScreenText()
    {
        var screen = new StringBuilder();
        screen.AppendLine("scene " + (SceneManager.GetActiveScene().name ?? "start"));
        foreach (string shown in Texts(UnityEngine.Object.FindObjectsOfType<Graphic>().Where(g => !InControl(g) && OnShownCanvas(g))))
            screen.AppendLine("  \"" + shown + "\"");
        foreach (var control in UnityEngine.Object.FindObjectsOfType<Selectable>())
        {
            string label = string.Join(" ", Texts(control.GetComponentsInChildren<Graphic>()));
            string state = control is Toggle toggle ? (toggle.isOn ? " on" : " off")
                : control is Slider slider ? " " + slider.value.ToString(CultureInfo.InvariantCulture) : "";
            screen.AppendLine("  [" + control.name + "]" + (string.IsNullOrEmpty(label) ? "" : " \"" + label + "\"")
                + state + (CanPress(control) ? "" : " (can't be pressed)"));
        }
        if (Camera.main == null) return screen.ToString();
        var things = UnityEngine.Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && c.GetComponent<IClickable>() is IClickable { IsClickable: true })
            .Select(c => c.gameObject).Concat(UnityEngine.Object.FindObjectsOfType<Actor>().Select(a => a.gameObject))
            .Concat(UnityEngine.Object.FindObjectsOfType<Car>().Select(c => c.gameObject)).Distinct();
        foreach (var go in things.OrderBy(go => go.transform.position.x))
        {
            var collider = go.GetComponents<Collider2D>().FirstOrDefault(c => c.enabled);
            if (ScreenPoint(collider != null ? TapPoint(collider) : Camera.main.WorldToScreenPoint(go.transform.position)) is string point)
                screen.AppendLine("  <" + go.name + "> at " + point);
        }
        foreach (var sight in UnityEngine.Object.FindObjectsOfType<CrossSight>())
            screen.AppendLine("  <sight> at " + ScreenPoint(Camera.main.WorldToScreenPoint(sight.transform.position))
                + ", pointer at " + ScreenPoint(Camera.main.WorldToScreenPoint(sight.pointer.position)));
        return screen.ToString();
    }
}
