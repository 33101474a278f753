/*
 * Every half second, skews and scales a ShadowEffect by the in-game clock so that shadows move
 * through the day.
 */
using UnityEngine;

public class PeopleShadowController : MonoBehaviour
{
    public ShadowEffect shadow;


    private void Start()
    {
        InvokeRepeating("UpdateShadow", 0.1f, 0.5f);
    }

    void UpdateShadow()
    {
        int curTime = Game.CurrentGameTime();
        // Time is HHMM, e.g. 1330 gives hours 5 and minutes 30, so angle = 0.05 + 0.5 =
        // 0.55.
        int timeDelta = (curTime - 800) % 100;
        int timeHours = (curTime - 800) / 100;
        // angle is 0 at 08:00 and grows by 0.1 per hour; at 13:00 it is 0.5, where skew is 0 and
        // scale peaks at 0.30, while at 08:00 skew is 0.54 and scale is 0.23.
        float angle = (float)timeDelta / 600 + (float)timeHours * 0.1f;
        shadow.horizontalSkew = -0.54f * Mathf.Sin(-Mathf.PI / 2f + angle * Mathf.PI);
        shadow.scale = 0.23f + Mathf.Sin(angle * Mathf.PI) * 0.07f;
    }
}
