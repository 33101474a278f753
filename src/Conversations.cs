using Newtonsoft.Json;
using PathologicalGames;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Loads the day's conversations and plays them in speech bubbles from the "Bubbles" pool, one
/// line at a time, each line up for Game.TextVisibleTime. Three things can play at once, each
/// with its own bubble: a talk (the player with someone; a new talk follows the running one, the
/// same one again starts it over), a chat (a passer-by's remark; one at a time) and a single line
/// said by the player.
/// </summary>
public class Conversations : MonoBehaviour
{
    public static Conversations Instance { get; private set; }

    /// <summary>
    /// Reading speed in percent, set by the options menu: 200 shows lines for half as long.
    /// </summary>
    public static float conversationSpeedValue = 100f;

    /// <summary>
    /// Set and cleared by the radio_start and radio_end Lua calls of the conversations.
    /// </summary>
    public bool RadioStarted { get; set; }

    public bool TalkInProgress { get { return talk.running; } }

    /// <summary>
    /// A new chat may start when no chat is showing and the player is not talking.
    /// </summary>
    public bool CanChat { get { return !chat.running && !talk.running; } }

    /// <summary>
    /// Speaker names in the data. Any other name speaks through the talk's other object.
    /// </summary>
    private const string PLAYER = "player";
    private const string MIDDLE = "middle";
    private const string RADIO = "radio";

    // ID LINES
    // LINES: ACTOR TEXT STRING_ID REWARDS OPTIONS; OPTIONS: TEXT STRING_ID REWARDS
    private class ConversationRow
    {
        public string ID { get; set; }
        public List<LineRow> LINES { get; set; }
    }

    private class LineRow
    {
        public string ACTOR { get; set; }
        public string TEXT { get; set; }
        public string STRING_ID { get; set; }
        public List<string> REWARDS { get; set; }
        public List<LineRow> OPTIONS { get; set; }
    }

    /// <summary>
    /// One line: its speaker, its text (or a string id to translate it) and the rewards given when
    /// it shows. A line with two options is a choice, and the chosen option's rewards are given.
    /// </summary>
    private class Line
    {
        public string actor;
        public string text;
        public string stringID;
        public List<string> rewards;
        public List<Line> options;
    }

    /// <summary>
    /// What one of the three players of lines is showing.
    /// </summary>
    private class Channel
    {
        public bool running;
        public Coroutine routine;
        public Bubble bubble;
    }

    private Dictionary<string, List<Line>> conversations = new Dictionary<string, List<Line>>();
    private Channel talk = new Channel();
    private Channel chat = new Channel();
    private Channel say = new Channel();
    private string talkID;
    private Queue<Action> followingTalks = new Queue<Action>();
    private Transform radioAnchor;

    void Awake()
    {
        Instance = this;
        radioAnchor = new GameObject("RadioAnchor").transform;
        radioAnchor.SetParent(transform);
    }

    /// <summary>
    /// Loads the everyday file (day 0, unless skipped by the settings) and the current day's, the
    /// same way as the notes; a missing file stops further days. A later day's conversation
    /// replaces one with the same id.
    /// </summary>
    public void LoadConversations()
    {
        conversations.Clear();
        List<int> dayIndices = GameSettings.GetDaysList();
        for (int i = 0; i < dayIndices.Count; ++i) {
            if ((!GameSettings.IgnoreDay0 && i == 0) || i == Globals.CurrentDay) {
                string path;
                if (i == 0) {
                    path = string.Format("Beat Cop Data Day {0:D3}/Conversations{0:D3}", i);
                } else {
                    path = string.Format("Beat Cop Data Day {0:D3}/Conversations{0:D3}", dayIndices[i]);
                }
                TextAsset textAsset = Resources.Load(path) as TextAsset;
                if (textAsset == null) {
                    break;
                }
                Debug.Log("[Conversations] Loaded data from: " + path);

                foreach (ConversationRow row in JsonConvert.DeserializeObject<List<ConversationRow>>(textAsset.text)) {
                    conversations[row.ID.ToLower()] = row.LINES.Select(ToLine).ToList();
                }
            }
        }
        Debug.Log("[Conversations] Number of conversations loaded: " + conversations.Count);
    }

    private static Line ToLine(LineRow row)
    {
        Line line = new Line();
        line.actor = string.IsNullOrEmpty(row.ACTOR) ? PLAYER : row.ACTOR.ToLower();
        line.text = row.TEXT ?? string.Empty;
        line.stringID = row.STRING_ID;
        line.rewards = Globals.PrecompileRewards(Globals.CleanData(row.REWARDS ?? new List<string>()));
        line.options = row.OPTIONS == null ? new List<Line>() : row.OPTIONS.Select(ToLine).ToList();
        return line;
    }

    private List<Line> Find(string id)
    {
        List<Line> lines;
        if (id != null && conversations.TryGetValue(id.ToLower(), out lines)) {
            return lines;
        }
        Debug.LogWarning("[Conversations] Conversation not found: " + id);
        return null;
    }

    public bool CheckConversation(string id)
    {
        return id != null && conversations.ContainsKey(id.ToLower());
    }

    public int GetNumberOfLines(string id)
    {
        List<Line> lines = Find(id);
        return lines == null ? 0 : lines.Count;
    }

    /// <summary>
    /// The line's text in the current language; empty for an unknown conversation.
    /// </summary>
    public string GetLine(string id, int line = 0)
    {
        List<Line> lines = Find(id);
        return lines == null ? string.Empty : Text(lines[line]);
    }

    /// <summary>
    /// Replaces a line's text with one already in the current language (an address, a plate)
    /// until the conversations are loaded again.
    /// </summary>
    public void UpdateLine(string id, int line, string text)
    {
        List<Line> lines = Find(id);
        if (lines == null) {
            return;
        }
        lines[line].text = text;
        lines[line].stringID = null;
    }

    /// <summary>
    /// The distinct speakers of a conversation, e.g. "player", "actor" and "middle" for an
    /// interior.
    /// </summary>
    public List<string> GetConversationActors(string id)
    {
        List<Line> lines = Find(id);
        return lines == null ? new List<string>() : lines.Select(l => l.actor).Distinct().ToList();
    }

    /// <summary>
    /// A random loaded conversation whose id starts with the prefix and ends with the suffix
    /// (empty for any), or null when there is none.
    /// </summary>
    public string GetRandomConversationID(string prefix, string suffix)
    {
        List<string> ids = conversations.Keys.Where(k => k.StartsWith(prefix.ToLower()) && k.EndsWith(suffix.ToLower())).ToList();
        return ids.Count == 0 ? null : Globals.RandomElement(ids);
    }

    private static string Text(Line line)
    {
        return string.IsNullOrEmpty(line.stringID) ? line.text : Strings.GetString(line.stringID, line.text);
    }

    /// <summary>
    /// Plays a conversation between the speaker (the player's avatar) and the other object, after
    /// the talk already running (or over again, if it is the same). In an interior (talker is an
    /// InteriorNPC with its interior shown) the lines are said by whoever sits on the player, actor
    /// and middle nodes.
    /// onEnd is called when the last line has been shown, not when the talk is stopped.
    /// </summary>
    public void Talk(GameObject speaker, GameObject other, string id, ITalkable talker = null, Action onEnd = null)
    {
        List<Line> lines = Find(id);
        if (lines == null) {
            return;
        }
        if (talk.running && talkID != id) {
            followingTalks.Enqueue(() => Talk(speaker, other, id, talker, onEnd));
            return;
        }
        Debug.Log("[Conversations] Talk: " + id);
        Stop(talk);
        talkID = id;
        talk.running = true;
        talk.routine = StartCoroutine(PlayTalk(lines, speaker, other, talker as InteriorNPC, onEnd));
    }

    IEnumerator PlayTalk(List<Line> lines, GameObject speaker, GameObject other, InteriorNPC interior, Action onEnd)
    {
        for (int i = 0; i < lines.Count; i++) {
            Bubble.Placement placement;
            Transform target = Speaker(lines[i].actor, speaker, other, interior, out placement);
            yield return PlayLine(talk, lines[i], target, placement);
            // The line's showactor: and hideactor: rewards show or hide a speaker, its goto: reward
            // carries the talk on with that conversation.
            ShowActor(Globals.ActorToShow, true, speaker, other, interior);
            ShowActor(Globals.ActorToHide, false, speaker, other, interior);
            string next = Globals.GoTo;
            Globals.ActorToShow = Globals.ActorToHide = Globals.GoTo = null;
            if (CheckConversation(next)) {
                lines = Find(next);
                i = -1;
            }
        }
        talk.running = false;
        if (onEnd != null) {
            onEnd();
        }
        if (!talk.running && followingTalks.Count > 0) {
            followingTalks.Dequeue()();
        }
    }

    private void ShowActor(string actor, bool visible, GameObject speaker, GameObject other, InteriorNPC interior)
    {
        if (string.IsNullOrEmpty(actor) || actor.ToLower() == PLAYER) {
            return;
        }
        Bubble.Placement placement;
        SpriteRenderer body = Speaker(actor.ToLower(), speaker, other, interior, out placement).GetComponent<SpriteRenderer>();
        if (body != null) {
            body.enabled = visible;
        }
    }

    private Transform Speaker(string actor, GameObject speaker, GameObject other, InteriorNPC interior, out Bubble.Placement placement)
    {
        placement = Bubble.Placement.Bottom;
        if (interior != null) {
            InteriorNPC.InteriorNode node = actor == PLAYER ? interior.playerNode : actor == MIDDLE ? interior.middleNode : interior.actorNode;
            Transform seated;
            if (interior.Actors.TryGetValue(node.transform, out seated)) {
                placement = node.placement;
                return seated;
            }
        }
        if (actor == PLAYER) {
            return speaker.transform;
        }
        if (actor == RADIO) {
            return RadioAnchor();
        }
        return other != null ? other.transform : speaker.transform;
    }

    /// <summary>
    /// Radio lines are shown at the radio speaker on the player's belt.
    /// </summary>
    private Transform RadioAnchor()
    {
        radioAnchor.position = Camera.main.ScreenToWorldPoint(Game.Instance.PC.radioSpeakerBelt.transform.position);
        return radioAnchor;
    }

    /// <summary>
    /// Shows one line in the channel's bubble: a choice waits for an option to be clicked, at most
    /// Game.DECISION_TIMEOUT seconds (the bubble's slider shows the time left; no option is taken
    /// when it runs out), any other line stays up for its reading time.
    /// </summary>
    IEnumerator PlayLine(Channel channel, Line line, Transform target, Bubble.Placement placement)
    {
        Globals.Rewards(line.rewards);

        Bubble bubble = PoolManager.Pools["Bubbles"].Spawn("SpeechBubble").GetComponent<Bubble>();
        channel.bubble = bubble;
        string text = Text(line);
        bubble.AddText(text);

        // The time left and the two options are shown for a choice only.
        bool choosing = line.options.Count == 2;
        bubble.slider?.gameObject.SetActive(choosing);
        bubble.option1Text?.transform.parent.gameObject.SetActive(choosing);
        bubble.option2Text?.transform.parent.gameObject.SetActive(choosing);

        if (choosing) {
            bubble.AddOptions(Text(line.options[0]), Text(line.options[1]));
            bubble.Show(target, placement);
            float timeLeft = Game.DECISION_TIMEOUT;
            while (bubble.GetChoice() == 0 && timeLeft > 0f) {
                if (bubble.slider != null) {
                    bubble.slider.value = timeLeft / Game.DECISION_TIMEOUT;
                }
                yield return null;
                timeLeft -= Time.deltaTime;
            }
            int choice = bubble.GetChoice();
            Debug.LogFormat("[Conversations] Option chosen: {0}", choice);
            if (choice > 0) {
                Globals.Rewards(line.options[choice - 1].rewards);
            }
        } else {
            bubble.Show(target, placement);
            yield return new WaitForSeconds(Game.TextVisibleTime(text.Length));
        }

        CloseBubble(channel);
    }

    private void CloseBubble(Channel channel)
    {
        // The bubble closes itself when its speaker is destroyed.
        if (channel.bubble != null && channel.bubble.Open) {
            channel.bubble.CloseWindow();
        }
        channel.bubble = null;
    }

    private void Stop(Channel channel)
    {
        if (channel.routine != null) {
            StopCoroutine(channel.routine);
            channel.routine = null;
        }
        CloseBubble(channel);
        channel.running = false;
    }

    public void TalkStop()
    {
        followingTalks.Clear();
        Stop(talk);
    }

    /// <summary>
    /// Plays a conversation over the radio: the player's lines over the avatar, the others at the
    /// radio speaker.
    /// </summary>
    public void RadioCall(string id)
    {
        Talk(Game.Instance.PC.AvatarTransform.gameObject, RadioAnchor().gameObject, id);
    }

    /// <summary>
    /// A passer-by's remark: its lines over the speaker (the player's over the avatar), replacing
    /// a chat already showing.
    /// </summary>
    public void Chat(GameObject speaker, string id)
    {
        List<Line> lines = Find(id);
        if (lines == null) {
            return;
        }
        ChatStop();
        chat.running = true;
        chat.routine = StartCoroutine(PlayChat(lines, speaker));
    }

    IEnumerator PlayChat(List<Line> lines, GameObject speaker)
    {
        for (int i = 0; i < lines.Count; i++) {
            Bubble.Placement placement;
            Transform target = Speaker(lines[i].actor, Game.Instance.PC.AvatarTransform.gameObject, speaker, null, out placement);
            yield return PlayLine(chat, lines[i], target, placement);
        }
        chat.running = false;
    }

    public void ChatStop()
    {
        Stop(chat);
    }

    /// <summary>
    /// The player says a text of the code's over the avatar. A line said before and still up is
    /// replaced when interrupt is set; otherwise the new text is dropped.
    /// </summary>
    public void Say(string text, bool interrupt = true)
    {
        if (say.running) {
            if (!interrupt) {
                return;
            }
            Stop(say);
        }
        Line line = new Line();
        line.actor = PLAYER;
        line.text = text;
        line.rewards = new List<string>();
        line.options = new List<Line>();
        say.running = true;
        say.routine = StartCoroutine(PlaySay(line));
    }

    IEnumerator PlaySay(Line line)
    {
        yield return PlayLine(say, line, Game.Instance.PC.AvatarTransform, Bubble.Placement.Bottom);
        say.running = false;
    }
}
