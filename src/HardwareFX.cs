/*
 * Flashes car-style lights on keyboard and chassis lighting through the Logitech LED SDK and the
 * AlienFX LightFX API. Awake registers the singleton and initializes both SDKs, recording in
 * static flags which ones succeeded; every other method checks those flags. CarLightsOn saves the
 * Logitech lighting and starts FlashingCoroutine on the instance; CarLightsOff stops it and
 * restores the previous colors. effectOn keeps the effect from starting twice and makes
 * CarLightsOff do nothing when no effect is running.
 */
using System.Collections;
using UnityEngine;
using AlienFXManagedWrapper;
using LedCSharp;

public class HardwareFX : MonoBehaviour
{
    private static HardwareFX _instance;
    private static bool alienFX;
    private static bool logitechFX;

    private static bool effectOn;
    private static ILightFXController lightFX;
    private static bool squadCar;

    /// <summary>
    /// Set in Awake; the static methods start and stop coroutines through it, so they need an
    /// instance that has already awakened.
    /// </summary>
    public static HardwareFX Instance
    {
        get
        {
            return _instance;
        }
        private set
        {
            _instance = value;
        }
    }

    private void Awake()
    {
        Instance = this;

        logitechFX = LogitechGSDK.LogiLedInit();
        if (logitechFX)
        {
            Debug.Log("[Hardware FX] Logitech FX initialized");
        }
        else
        {
            Debug.Log("[Hardware FX] Logitech FX NOT initialized");
        }

        //Alienware FX
        lightFX = new LightFXController();
        var result = lightFX.LFX_Initialize();
        alienFX = (result == LFX_Result.LFX_Success);

        if (alienFX)
        {
            Debug.Log("[Hardware FX] Alienware FX initialized");
        }
        else
        {
            Debug.Log("[Hardware FX] Alienware FX NOT initialized");
        }

        effectOn = false;
    }

    private void OnDestroy()
    {
        if (logitechFX || alienFX)
        {
            // Stopping the coroutine first keeps it from calling an SDK after shutdown or release.
            StopAllCoroutines();

            if (logitechFX)
            {
                LogitechGSDK.LogiLedShutdown();
            }

            if (alienFX)
            {
                lightFX.LFX_Release();
            }
        }
    }

    public static void CarLightsOn(bool squad = true)
    {
        // A second call while the lights are flashing returns here, so the saved Logitech lighting
        // is not overwritten by the flashing colors.
        if (effectOn)
        {
            return;
        }

        if (alienFX || logitechFX)
        {
            Debug.Log("[Hardware FX] Car Lights On");

            squadCar = squad;

            if (logitechFX)
            {
                LogitechGSDK.LogiLedSaveCurrentLighting();
            }

            // Static methods cannot start coroutines, so the flashing runs on the singleton
            // instance.
            Instance.StartCoroutine(Instance.FlashingCoroutine());

            effectOn = true;
        }
    }

    /// <summary>
    /// Loops until stopped, switching colors every 0.3 seconds, so a full cycle takes 0.6 seconds.
    /// With squadCar the lights alternate blue then red; otherwise they alternate two shades of
    /// orange, with the Logitech percentages going from 40/20/0 to 100/50/0.
    /// </summary>
    private IEnumerator FlashingCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.3f);

            if (alienFX)
            {
                //set red/blue light
                if (squadCar)
                {
                    //blue=FF, red=00
                    lightFX.LFX_Light(LFX_Position.LFX_All, 0xFF0000FF);
                }
                else
                {
                    //orange
                    lightFX.LFX_Light(LFX_Position.LFX_All, 0x40FFD700);
                }
                
                lightFX.LFX_Update();
            }
            if (logitechFX)
            {
                if (squadCar)
                {
                    LogitechGSDK.LogiLedSetLighting(0, 0, 100);
                }
                else
                {
                    LogitechGSDK.LogiLedSetLighting(40, 20, 0);
                }
            }

            yield return new WaitForSeconds(0.3f);

            if (alienFX)
            {
                //set red/blue light
                if (squadCar)
                {
                    //blue=00, red=FF
                    lightFX.LFX_Light(LFX_Position.LFX_All, 0xFFFF0000);
                }
                else
                {
                    //orange
                    lightFX.LFX_Light(LFX_Position.LFX_All, 0xFFFFD700);
                }
                
                lightFX.LFX_Update();
            }
            if (logitechFX)
            {
                if (squadCar)
                {
                    LogitechGSDK.LogiLedSetLighting(100, 0, 0);
                }
                else
                {
                    LogitechGSDK.LogiLedSetLighting(100, 50, 0);
                }
            }
        }
    }

    /// <summary>
    /// Acts only while the effect is on; it restores the Logitech lighting saved by CarLightsOn and
    /// resets the AlienFX lights.
    /// </summary>
    public static void CarLightsOff()
    {
        if (alienFX || logitechFX)
        {
            if (effectOn)
            {
                Instance.StopAllCoroutines();

                Debug.Log("[Hardware FX] Car Lights Off");

                if (alienFX)
                {
                    //restore colors from main menu
                    lightFX.LFX_Reset();
                    lightFX.LFX_Update();
                }
                if (logitechFX)
                {
                    LogitechGSDK.LogiLedRestoreLighting();
                }

                effectOn = false;
            }
        }
    }
}
