/*
 * Plays the end-of-day debrief animation: Start reads the stats saved at the start of the day and
 * the current Globals values, shows the saved values, and launches AnimationCor. The coroutine
 * first tweens each stat from its saved value to its current one, then slides the kartka panel
 * into place, then prints each Debrief comment and tweens that comment's stat changes on top of
 * the running totals in stats. Update feeds mouse-wheel scrolling and sets quickMode on any key
 * press, which speeds every tween by 100x and skips most waits. The resume button becomes
 * interactable only when the last comment has finished.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using PathologicalGames;

/// <summary>
/// Animate the debrief box.
/// </summary>
public class DebriefAnimated : MonoBehaviour {
  public TextMeshProUGUI daySummaryText;
  /// <summary>
  /// Stat values at the start of the day, read from Globals.GetSavedStats in Start; its five keys
  /// drive every per-stat loop in AnimationCor.
  /// </summary>
  public Dictionary<StatsChange.StatChangeType, int> startStats
      = new Dictionary<StatsChange.StatChangeType, int>();

  /// <summary>
  /// Current Globals value minus the saved one, e.g. saved Money 100 and Globals.Money 150 gives
  /// 50.
  /// </summary>
  public Dictionary<StatsChange.StatChangeType, int> initialStatsChange
      = new Dictionary<StatsChange.StatChangeType, int>();

  // Maintain a record of our moment to moment stats.
  public Dictionary<StatsChange.StatChangeType, int> stats
      = new Dictionary<StatsChange.StatChangeType, int>();

  // Need to keep text based on stat type.
  public Dictionary<StatsChange.StatChangeType, string> statTexts
      = new Dictionary<StatsChange.StatChangeType, string>();

  // Maintain a record of pre and post comment stats.
  public Dictionary<StatsChange.StatChangeType, int> commentInitialValues
      = new Dictionary<StatsChange.StatChangeType, int>();
  /// <summary>
  /// Together with commentInitialValues, per-comment scratch overwritten for each comment: the
  /// final value is the initial value plus the comment's change.
  /// </summary>
  public Dictionary<StatsChange.StatChangeType, int> commentFinalValues
      = new Dictionary<StatsChange.StatChangeType, int>();

  public Vector3 finalPos = Vector3.one;           // Where the debrief comes to rest.
  public float flySpeed;                           // Speed the debrief flies in.
  public float statChangeSpeed = 1.0f;             // Speed the stats change per comment.
  /// <summary>
  /// t grows by deltaTime times this value, so 0.5 makes each initial tween last about two seconds.
  /// </summary>
  public float initialStatChangeSpeed = 0.5f;      // Speed the initial stats change.
  /// <summary>
  /// Counted once per space character, so a comment with two spaces gives 0.4 seconds, which the
  /// one-second floor then raises to 1.
  /// </summary>
  public float waitPerWord      = 0.2f;            // How many seconds to wait between words being printed to the screen.

  // To figure out how long to hold the text on the screen.
  public int peopleStats;
  /// <summary>
  /// Recomputed from scratch for each comment before its delay.
  /// </summary>
  private float waitTimePerComment;

  // Local references.
  private float mouseScroll;
  /// <summary>
  /// Replaced in Start by the Debrief script's list, so anything assigned here in the inspector is
  /// discarded.
  /// </summary>
  public List<DebriefComment> comments = new List<DebriefComment>();

  // What to show.
  public Transform panelStats;
  /// <summary>
  /// Built in Awake from statsUIEdit; every lookup by stat type throws KeyNotFoundException if that
  /// type has no entry.
  /// </summary>
  public Dictionary<StatsChange.StatChangeType, StatsUI> statsUI = new Dictionary<StatsChange.StatChangeType, StatsUI>();

  /// <summary>
  /// Raised when a comment is added; Update consumes it once to set the scrollbar to 0.
  /// </summary>
  private bool updateScrollBar;
  /// <summary>
  /// Set by any key press in Update and never cleared by this class.
  /// </summary>
  private bool quickMode;

  public Debrief debriefScript;

  public GameObject commentPrefab;
  public GameObject bubblePrefab;

  public RectTransform kartka;
  public Scrollbar scrollBar;

  public Button resumeButton;

  public StatsUI[] statsUIEdit;

  void Awake()
  {
    // The first StatsUI listed for a type wins and later duplicates are ignored.
    for (int i = 0; i < statsUIEdit.Length; ++i)
    {
      if (!statsUI.ContainsKey(statsUIEdit[i].type))
        statsUI.Add(statsUIEdit[i].type, statsUIEdit[i]);
    }
  }

  // Use this for initialization
  void Start() {
    comments = debriefScript.debriefComments;

    daySummaryText.text = string.Format(Strings.GetCodeString("M_DEBRIEF_SUMMARY"), Globals.CurrentDay);
    statTexts[StatsChange.StatChangeType.Money] = Strings.GetCodeString("M_DEBRIEF_MONEY") + " $";
    statTexts[StatsChange.StatChangeType.Police] = Strings.GetCodeString("M_DEBRIEF_POLICE") + " ";
    statTexts[StatsChange.StatChangeType.Mafia] = Strings.GetCodeString("M_DEBRIEF_MAFIA") + " ";
    statTexts[StatsChange.StatChangeType.Gang] = Strings.GetCodeString("M_DEBRIEF_GANG") + " ";
    // The People entry is read only through ContainsKey checks in AnimationCor; the People label
    // is always rebuilt from peopleStats instead.
    statTexts[StatsChange.StatChangeType.People] = GetPeopleStandingsText();

    // The saved-stats dictionary must contain all five keys, or the indexer throws.
    startStats[StatsChange.StatChangeType.Money]    = Globals.GetSavedStats()["Money"];
    startStats[StatsChange.StatChangeType.Police]   = Globals.GetSavedStats()["Police"];
    startStats[StatsChange.StatChangeType.Mafia]    = Globals.GetSavedStats()["Mafia"];
    startStats[StatsChange.StatChangeType.Gang]     = Globals.GetSavedStats()["Gang"];
    startStats[StatsChange.StatChangeType.People]   = Globals.GetSavedStats()["People"];

    initialStatsChange[StatsChange.StatChangeType.Money]  = Globals.Money  - startStats[StatsChange.StatChangeType.Money];
    initialStatsChange[StatsChange.StatChangeType.Police] = Globals.Police - startStats[StatsChange.StatChangeType.Police];
    initialStatsChange[StatsChange.StatChangeType.Mafia]  = Globals.Mafia  - startStats[StatsChange.StatChangeType.Mafia];
    initialStatsChange[StatsChange.StatChangeType.Gang]   = Globals.Gang   - startStats[StatsChange.StatChangeType.Gang];
    initialStatsChange[StatsChange.StatChangeType.People] = Globals.People - startStats[StatsChange.StatChangeType.People];

    // Each stat is split across two sliders: e.g. -30 gives the positive slider 0 and the negative
    // slider 30.
    foreach (StatsChange.StatChangeType type in startStats.Keys)
    {
      // Set text.
      if (type != StatsChange.StatChangeType.People)
        statsUI[type].statText.text = statTexts[type] + startStats[type].ToString();
      
      // Set sliders.
      if (statsUI[type].statPositiveSlider != null)
        statsUI[type].statPositiveSlider.value = Mathf.Max(0.0f, startStats[type]);
      if (statsUI[type].statNegativeSlider != null)
        statsUI[type].statNegativeSlider.value = -Mathf.Min(startStats[type], 0.0f);
    }

    // Must be set before GetPeopleStandingsText, which reads this field rather than taking a
    // parameter.
    peopleStats = startStats[StatsChange.StatChangeType.People];
    statsUI[StatsChange.StatChangeType.People].statText.text = GetPeopleStandingsText();
    StartCoroutine(AnimationCor());
  }

  #region Color & Text Helpers.
  /// <summary>
  /// Zero counts as red; callers append the closing &lt;/color&gt; tag themselves.
  /// </summary>
  private string GetFontColor(int fromValue)
  {
    return (fromValue > 0) ? "<color=green>" : "<color=red>";
  }

  private Color GetColorFromValue(int fromValue)
  {
    return fromValue > 0 ? Color.green : Color.red;
  }

  /// <summary>
  /// Every call here passes StatChangeType.None, which matches no case, so the bubble shows just
  /// the signed number: 5 gives "+5", -3 gives "-3" and 0 gives "0".
  /// </summary>
  private string GetTextFromValue(int fromValue, StatsChange.StatChangeType statType)
  {
    if (statType == StatsChange.StatChangeType.People)
      return GetPeopleStandingsText();

    string prefix = string.Empty;
    switch (statType)
    {
      case StatsChange.StatChangeType.Gang:
      {
        prefix = "GANG: ";
      }
      break;

      case StatsChange.StatChangeType.Money:
      {
        prefix = "MONEY: ";
      }
      break;

      case StatsChange.StatChangeType.Police:
      {
        prefix = "POLICE: ";
      }
      break;

      case StatsChange.StatChangeType.Mafia:
      {
        prefix = "MAFIA: ";
      }
      break;
    }

    if (fromValue > 0)
      prefix += "+" + fromValue.ToString();
    else if (fromValue < 0)
      prefix += fromValue.ToString();
    else
      prefix += "0";

    return prefix;
  }

  /// <summary>
  /// The thresholds are inclusive: 25 or more reads as liking, -25 or less as disliking, so 24 and
  /// -24 stay neutral.
  /// </summary>
  private string GetPeopleStandingsText()
  {
    string text = Strings.GetCodeString("M_PEOPLE_NEUTRAL");
    if (peopleStats >= 25)
    {
      text = Strings.GetCodeString("M_PEOPLE_LIKE");
    }
    else if (peopleStats <= -25)
    {
      text = Strings.GetCodeString("M_PEOPLE_DISLIKE");
    }
    return text;
  }
  #endregion

  IEnumerator AnimationCor()
  {
    // Local vars.
    float t = 0.0f;
    float statValue = 0;
    float finalStatValue = 0;
    float initialStatValue = 0;

    // The first pass covers the gap between the saved and current stats.
    yield return new WaitForSeconds(1f);

    // We have to first add the initial stat adjustment to our stats.
    foreach (StatsChange.StatChangeType type in startStats.Keys)
    {
      // Stats with no change get neither a bubble nor a tween; the loop that follows still writes
      // their final values.
      if (initialStatsChange[type] == 0)
        continue;

      initialStatValue = startStats[type];
      finalStatValue = initialStatsChange[type] + initialStatValue;

      // Create and place bubble.
      GameObject go = PoolManager.Pools["Debrief"].Spawn("DebriefBubble").gameObject;
      go.transform.SetParent(statsUI[type].statText.transform);
      go.transform.localPosition = Vector3.right * statsUI[type].statText.rectTransform.rect.width;
      BubbleFX bfx = go.GetComponent<BubbleFX>();
      bfx.Init(GetColorFromValue(initialStatsChange[type]), GetTextFromValue(initialStatsChange[type], StatsChange.StatChangeType.None));

      // Wait a bit before starting.
      if (!quickMode)
        yield return new WaitForSeconds(0.5f);

      // Mathf.Lerp clamps t, but the loop runs one more frame once t passes 1, so the block at 247
      // writes the exact rounded end value.
      t = 0;
      while (t <= 1.0f)
      {
        statValue = Mathf.Lerp(initialStatValue, finalStatValue, t);

        // Do visual representations.
        if (statsUI[type].statPositiveSlider != null)
          statsUI[type].statPositiveSlider.value = Mathf.Max(0.0f, statValue);

        if (statsUI[type].statNegativeSlider != null)
          statsUI[type].statNegativeSlider.value = -Mathf.Min(0.0f, statValue);

        if (statTexts.ContainsKey(type))
        {
          if (type == StatsChange.StatChangeType.People)
          {
            peopleStats = (int)statValue;
            statsUI[type].statText.text = GetPeopleStandingsText();
          }
          else
          {
            statsUI[type].statText.text = statTexts[type] + GetFontColor(initialStatsChange[type]) + ((int)statValue).ToString() + "</color>";
          }
        }

        // Increment t with respect to whether we are in quick mode or not.
        if (quickMode)
          t += 100.0f * Time.deltaTime * initialStatChangeSpeed;
        else
          t += Time.deltaTime * initialStatChangeSpeed;

        if (t >= 1.0f && statTexts.ContainsKey(type))
        {
          if (type == StatsChange.StatChangeType.People)
          {
            peopleStats = Mathf.RoundToInt(finalStatValue);
            statsUI[type].statText.text = GetPeopleStandingsText();
          }
          else
            statsUI[type].statText.text = statTexts[type] + GetFontColor(initialStatsChange[type]) + Mathf.RoundToInt(finalStatValue).ToString() + "</color>";
        }
        yield return null;
      }
    }

    // Finish off by making sure the stats are correct.
    foreach (StatsChange.StatChangeType type in startStats.Keys)
    {
      // Seeds stats with the running totals that the comment loop reads and updates; it holds only
      // the five types read in Start, so a comment that changes any other type makes the lookup at
      // 325 throw.
      stats[type] = startStats[type] + initialStatsChange[type];

      if (type == StatsChange.StatChangeType.People)
      {
        peopleStats = stats[type];
        statsUI[type].statText.text = GetPeopleStandingsText();
      }
      else
        statsUI[type].statText.text = statTexts[type] + stats[type].ToString();

      // Set sliders.
      if (statsUI[type].statPositiveSlider != null)
        statsUI[type].statPositiveSlider.value = Mathf.Max(0.0f, stats[type]);
      if (statsUI[type].statNegativeSlider != null)
        statsUI[type].statNegativeSlider.value = -Mathf.Min(stats[type], 0.0f);
    }

    if (!quickMode)
      yield return new WaitForSeconds(1.0f);

    // Move panel to final position;
    while (Vector3.Distance(kartka.localPosition, finalPos) > 2.0f)
    {
      if (quickMode)
        kartka.localPosition = Vector3.Lerp(kartka.localPosition, finalPos, Time.deltaTime * flySpeed * 10.0f);
      else
        kartka.localPosition = Vector3.Lerp(kartka.localPosition, finalPos, Time.deltaTime * flySpeed);
      yield return null;
    }

    kartka.localPosition = finalPos;

    // Go through every comment, display it, then have the stats changes appear and animate.
    for (int i = 0; i < comments.Count; ++i)
    {
      waitTimePerComment = 0;
      // Words are approximated by counting spaces.
      for (int j = 0; j < comments[i].text.Length; ++j)
      {
        if (comments[i].text[j] == ' ')
          waitTimePerComment += waitPerWord;
      }

      if (!quickMode)
        yield return new WaitForSeconds(Mathf.Max(1f, waitTimePerComment));

      // Create comment.
      GameObject go = PoolManager.Pools["Debrief"].Spawn("Comment").gameObject;
      go.transform.SetParent(panelStats.transform);
      go.GetComponent<TextMeshProUGUI>().text = comments[i].text;
      Transform commentTransform = go.transform;
      // SetParent keeps world scale by default, so the local scale is reset after reparenting.
      commentTransform.localScale = Vector3.one;
      updateScrollBar = true;

      // Forces the canvas layout and waits for the end of the frame so the new comment is laid out
      // before the stats start to move.
      Canvas.ForceUpdateCanvases();
      yield return new WaitForEndOfFrame();

      yield return new WaitForSeconds(0.5f);

      // Set initial stat values.
      foreach (StatsChange.StatChangeType type in comments[i].statChanges.Keys)
      {
        // stats takes the comment's final value at once, so the next comment starts from it; the
        // tween below uses only the two scratch dictionaries.
        commentInitialValues[type] = stats[type];
        commentFinalValues[type] = comments[i].statChanges[type] + commentInitialValues[type];

        // Set current stat values.
        stats[type] = commentFinalValues[type];

        // A zero change still updates stats, but it gets no bubble, and the check at 361 also
        // leaves its text unchanged during the tween.
        if (comments[i].statChanges[type] == 0)
          continue;

        // Create and place bubble.
        go = PoolManager.Pools["Debrief"].Spawn("DebriefBubble").gameObject;
        go.transform.SetParent(statsUI[type].statText.transform);
        go.transform.localPosition = Vector3.right * statsUI[type].statText.rectTransform.rect.width;
        BubbleFX bfx = go.GetComponent<BubbleFX>();
        bfx.Init(GetColorFromValue(comments[i].statChanges[type]), GetTextFromValue(comments[i].statChanges[type], StatsChange.StatChangeType.None));
      }

      yield return new WaitForSeconds(0.1f);

      // Move stats to final values.
      t = 0;
      // Holds the tweened values for this comment only.
      Dictionary<StatsChange.StatChangeType, float> statValues = new Dictionary<StatsChange.StatChangeType, float>();
      while (t <= 1.0f)
      {
        foreach (StatsChange.StatChangeType type in comments[i].statChanges.Keys)
        {
          statValues[type] = Mathf.Lerp(commentInitialValues[type], commentFinalValues[type], t);

          // Do visual representations.
          if (statsUI[type].statPositiveSlider != null)
            statsUI[type].statPositiveSlider.value = Mathf.Max(0.0f, statValues[type]);

          if (statsUI[type].statNegativeSlider != null)
            statsUI[type].statNegativeSlider.value = -Mathf.Min(0.0f, statValues[type]);

          if (statTexts.ContainsKey(type) && comments[i].statChanges[type] != 0)
          {
            if (type == StatsChange.StatChangeType.People)
            {
              // Only the display is clamped: People to -100..100, Money to at least 0 and the
              // others to -100..100, e.g. Police 95 plus 10 shows 100 while stats keeps 105.
              peopleStats = Mathf.Clamp(Mathf.RoundToInt(statValues[type]), -100, 100);
              statsUI[type].statText.text = GetPeopleStandingsText();
            }
            else if (type == StatsChange.StatChangeType.Money)
            {
              statsUI[type].statText.text = "<line-height=130%>" + statTexts[type] + GetFontColor(comments[i].statChanges[type]) + " " + Mathf.Max(0, Mathf.RoundToInt(statValues[type])).ToString() + "</color>";
            }
            else
            {
              statsUI[type].statText.text = "<line-height=130%>" + statTexts[type] + GetFontColor(comments[i].statChanges[type]) + " " + Mathf.Clamp(Mathf.RoundToInt(statValues[type]), -100, 100).ToString() + "</color>";
            }
          }
        }

        if (quickMode)
          t += Time.deltaTime * statChangeSpeed * 100.0f;
        else
          t += Time.deltaTime * statChangeSpeed;

        yield return null;
      }

      // After the tween, sliders and text are snapped to the exact final values; the final text
      // has no color tag, so the number returns to the default color.
      foreach (StatsChange.StatChangeType type in comments[i].statChanges.Keys)
      {
        // Do visual representations.
        if (statsUI[type].statPositiveSlider != null)
          statsUI[type].statPositiveSlider.value = Mathf.Max(0.0f, commentFinalValues[type]);

        if (statsUI[type].statNegativeSlider != null)
          statsUI[type].statNegativeSlider.value = -Mathf.Min(0.0f, commentFinalValues[type]);

        if (statTexts.ContainsKey(type))
        {
          if (type == StatsChange.StatChangeType.People)
          {
            peopleStats = Mathf.Clamp(commentFinalValues[type], -100, 100);
            statsUI[type].statText.text = GetPeopleStandingsText();
          }
          else if (type == StatsChange.StatChangeType.Money)
          {
            statsUI[type].statText.text = "<line-height=130%>" + statTexts[type] + Mathf.Max(0, Mathf.RoundToInt(commentFinalValues[type])).ToString();
          }
          else
          {
            statsUI[type].statText.text = "<line-height=130%>" + statTexts[type] + Mathf.Clamp(Mathf.RoundToInt(commentFinalValues[type]), -100, 100).ToString();
          }
        }
      }
    }
    yield return null;

    // Enabled only after every comment has been shown and animated.
    resumeButton.interactable = true;
  }

  void Update()
  {
    // Read every frame, but applied only in frames where no scroll reset is pending.
    mouseScroll = Input.GetAxis("Mouse ScrollWheel");

    if (updateScrollBar)
    {
      scrollBar.value = 0;
      updateScrollBar = false;
    }
    else
      scrollBar.value += mouseScroll;

    // Input.anyKeyDown also fires for mouse buttons, so a click switches on quick mode as well.
    if (Input.anyKeyDown)
      quickMode = true;
  }
}
