/*
 * A coroutine wait measured in real seconds, so Time.timeScale does not stretch or pause it.
 */
using UnityEngine;

public class WaitForSecondsUnscaled : CustomYieldInstruction
{
    private float waitTime;

    public WaitForSecondsUnscaled(float time)
    {
        waitTime = Time.realtimeSinceStartup + time;
    }

    public override bool keepWaiting
    {
        get { return Time.realtimeSinceStartup < waitTime; }
    }
}
