/*
 * Filters Unity key input through a whitelist, so only approved keys register. Awake builds the
 * static list and adds more keys in expo mode, or debug keys outside it. GetKey and GetKeyDown
 * return true only when Unity reports the key and the list contains it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GlobalInput : MonoBehaviour
{
    void Awake()
    {
        allowedKeyCodes = new List<KeyCode>()
        {
            KeyCode.Pause,
            KeyCode.P,
            KeyCode.Escape,
            KeyCode.LeftShift,
            KeyCode.R,
            KeyCode.Space,
        };

        if (GameSettings.ExpoMode)
        {
            // R is already in the base list, so this only adds a duplicate entry.
            allowedKeyCodes.AddRange(new List<KeyCode>()
            {
               KeyCode.Period,
               KeyCode.R,
               KeyCode.RightControl,
               KeyCode.LeftControl,
               KeyCode.Comma,
            });
        }

        // Debug keys are never added in expo mode, even when EnableDebugKeys is set.
        if (GameSettings.EnableDebugKeys && GameSettings.ExpoMode == false)
        {
            allowedKeyCodes.AddRange(new List<KeyCode>()
            {
                KeyCode.LeftBracket,
                KeyCode.RightBracket,
                KeyCode.Q,
                KeyCode.W,
                KeyCode.E,
                KeyCode.T,
                KeyCode.A,
                KeyCode.J,
                KeyCode.K,
                KeyCode.L,
                KeyCode.KeypadPlus,
                KeyCode.KeypadMinus,
            });
        }
    }

    /// <summary>
    /// Static and null until a GlobalInput has run Awake; a later Awake rebuilds it.
    /// </summary>
    private static List<KeyCode> allowedKeyCodes;

    public static bool GetKey(KeyCode keycode)
    {
        // The list is checked only while the key is held, so a key outside it reads as not
        // pressed.
        if (Input.GetKey(keycode))
        {
            return allowedKeyCodes.Contains(keycode);
        }
        return false;
    }

    public static bool GetKeyDown(KeyCode keycode)
    {
        if (Input.GetKeyDown(keycode))
        {
            return allowedKeyCodes.Contains(keycode);
        }
        return false;
    }
}
