// Stand-in for the Wwise sound engine's AkSoundEngine: plays nothing; hands out playing ids and keeps the last RTPC values.
using System.Collections.Generic;
using UnityEngine;

public enum AKRESULT
{
    AK_Success = 1,
}

public static class AkSoundEngine
{
    private static uint lastPlayingId;
    private static readonly Dictionary<string, float> rtpcValues = new Dictionary<string, float>();

    // Last value set for each RTPC name (for the host and tests to read back).
    public static IReadOnlyDictionary<string, float> RTPCValues
    {
        get { return rtpcValues; }
    }

    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        return ++lastPlayingId;
    }

    public static AKRESULT SetRTPCValue(string name, float value)
    {
        rtpcValues[name] = value;
        return AKRESULT.AK_Success;
    }
}
