/*
 * Gives time-of-day spawn rates by splitting the game time into hour and minute and interpolating
 * between adjacent hourly entries of one table.
 */
using UnityEngine;

public static class TimeOfDay
{
    static readonly float[] CarSpawnFrequency = { 1.4f, 1.3f, 1.0f, 0.5f, 0.3f, 0.3f, 0.5f, 1.0f, 1.3f, 1.4f };
    static readonly float[] ParkingCarSpawnFrequency = { 1.0f, 0.8f, 0.6f, 0.4f, 0.3f, 0.2f, 0.1f, 0.05f, 0.025f, 0.001f };
    static readonly float[] CrowdSpawnFrequency = { 1.0f, 0.9f, 0.5f, 0.5f, 1.1f, 1.1f, 0.5f, 0.5f, 0.9f, 1.0f };

    static float GetFrequency(float[] table)
    {
        int gameTime = Game.CurrentGameTime();
        int hour = gameTime / 100;
        int minute = gameTime % 100;
        float interpFactor = (minute / 60.0f);
        // Index 0 is hour 8, with earlier and later hours clamped to the ends; for example, 1330
        // gives indices 5 and 6 with a factor of 0.5, which yields 0.4 from the car table.
        int hour1 = Mathf.Clamp(hour - 8, 0, table.Length - 1);
        int hour2 = Mathf.Clamp(hour - 7, 0, table.Length - 1);

        // The floor raises the late parking entries below 0.1 to 0.1.
        return Mathf.Max(0.1f, Mathf.Lerp(table[hour1], table[hour2], interpFactor));
    }

    public static float GetCarSpawnFrequency()
    {
        return GetFrequency(CarSpawnFrequency);
    }

    public static float GetParkingCarSpawnFrequency()
    {
        return GetFrequency(ParkingCarSpawnFrequency);
    }

    public static float GetCrowdSpawnFrequency()
    {
        return GetFrequency(CrowdSpawnFrequency);
    }
}
