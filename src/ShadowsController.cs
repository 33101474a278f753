/*
 * Picks one of five shadow sprites by in-game time and cross-fades between neighbouring sprites
 * over the half hour around 10:00, 12:00, 14:00 and 16:00. Start refuses to run without exactly
 * five sprites, and it schedules UpdateShadows every half second at a random offset so that
 * instances do not all update together.
 */
using UnityEngine;

public class ShadowsController : MonoBehaviour
{
    public SpriteRenderer[] shadows;

    void Start()
    {
        if (shadows.Length == 0)
        {
            Debug.LogError("[Shadows Controller] Shadows not attached for: " + name);
            enabled = false;
            return;
        }
        if (shadows.Length != 5)
        {
            Debug.LogError("[Shadows Controller] Exactly 5 shadow sprites needed for: " + name);
            enabled = false;
            return;
        }
        InvokeRepeating("UpdateShadows", Random.Range(0f, 0.5f), 0.5f);
    }

    void UpdateShadows()
    {
        // All alphas are zeroed first, so only the one or two sprites set below stay visible.
        foreach (SpriteRenderer shadow in shadows)
        {
            Color color = shadow.color;
            color.a = 0f;
            shadow.color = color;
        }
        int time = Game.CurrentGameTime();
        bool transit = false;
        float tDelta = 1.0f;
        int shadowIdx = 0;
        int destIdx = 0;
        if (time < 945)
        {
            shadowIdx = 0;
        }
        if ((time >= 945) && (time <= 1015))
        {
            // Time is HHMM, so the minutes jump from 59 to 00, and each half of the window is
            // mapped separately: 945 gives 0, 959 gives 0.47, 1000 gives 0.5 and 1015 gives 1.0.
            tDelta = time < 1000 ? (time - 945) / 30f : (time - 1000) / 30f + 0.5f;
            shadowIdx = 0;
            destIdx = 1;
            transit = true;
        }
        if ((time > 1015) && (time < 1145))
        {
            shadowIdx = 1;
        }
        if ((time >= 1145) && (time <= 1215))
        {
            tDelta = time < 1200 ? (time - 1145) / 30f : (time - 1200) / 30f + 0.5f;
            shadowIdx = 1;
            destIdx = 2;
            transit = true;
        }
        if ((time > 1215) && (time < 1345))
        {
            shadowIdx = 2;
        }
        if ((time >= 1345) && (time <= 1415))
        {
            tDelta = time < 1400 ? (time - 1345) / 30f : (time - 1400) / 30f + 0.5f;
            shadowIdx = 2;
            destIdx = 3;
            transit = true;
        }
        if ((time > 1415) && (time < 1545))
        {
            shadowIdx = 3;
        }
        if ((time >= 1545) && (time <= 1615))
        {
            tDelta = time < 1600 ? (time - 1545) / 30f : (time - 1600) / 30f + 0.5f;
            shadowIdx = 3;
            destIdx = 4;
            transit = true;
        }
        // Times before 945 keep sprite 0, and times after 1615 keep sprite 4.
        if (time > 1615)
        {
            shadowIdx = 4;
        }
        // During a transition the current sprite fades out as the next one fades in, and their
        // alphas add up to 1.
        if (transit)
        {
            Color dest = shadows[shadowIdx].color;
            dest.a = 1f - tDelta;
            shadows[shadowIdx].color = dest;
            dest = shadows[destIdx].color;
            dest.a = tDelta;
            shadows[destIdx].color = dest;
        }
        else
        {
            Color c = shadows[shadowIdx].color;
            c.a = 1f;
            shadows[shadowIdx].color = c;
        }
    }
}
