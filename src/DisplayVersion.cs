/*
 * Sets this object's text label from Build.Version and the demo settings, and logs the version.
 * Demo or expo builds get a "Limited Demo" label and also set the static watermarkText that other
 * code can read. Minor version 9 of major 0 is labelled beta, 8 alpha, and below 8 pre-alpha; any
 * major version above 0 gets the plain label.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Show the game version, marking demo and pre-release builds.
/// </summary>
[RequireComponent(typeof(TextMeshProUGUI))]
public class DisplayVersion : MonoBehaviour
{
  private TextMeshProUGUI text;

  /// <summary>
  /// Static, so it keeps its value across scenes; only the demo branch assigns it, so in other
  /// builds it stays at its current value, empty by default.
  /// </summary>
  public static string watermarkText = string.Empty;

  private void Awake()
  {
    text = GetComponent<TextMeshProUGUI>();
  }

  // Use this for initialization
  private void Start()
  {
    int status = 0;
    // A build counts as a demo when DemoDays is positive or ExpoMode is on.
    if (GameSettings.DemoDays > 0 || GameSettings.ExpoMode)
    {
      if (Build.Version.majorVersion == 0 && Build.Version.minorVersion == 9)
      {
        // Beta.
        text.text = string.Format("Beat Cop Limited Demo Beta Version {0}", Build.Version.VersionString);
        watermarkText = "Beta Limited Demo";
      }
      else if (Build.Version.majorVersion == 0 && Build.Version.minorVersion == 8)
      {
        // Alpha.
        text.text = string.Format("Beat Cop Limited Demo Alpha Version {0}", Build.Version.VersionString);
        watermarkText = "Alpha Limited Demo";
      }
      else if (Build.Version.majorVersion == 0 && Build.Version.minorVersion < 8)
      {
        text.text = string.Format("Beat Cop Limited Demo Pre-Alpha Version {0}", Build.Version.VersionString);
        watermarkText = "Pre-AlphaLimited Demo (Work In Progress)";
      }
      else if (Build.Version.majorVersion > 0)
      {
        text.text = string.Format("Beat Cop Limited Demo Version {0}", Build.Version.VersionString);
        watermarkText = "Limited Demo";
      }
    }
    else
    {
      // Same version mapping as the demo branch, without the demo wording and without touching
      // watermarkText.
      if (Build.Version.majorVersion == 0 && Build.Version.minorVersion == 9)
      {
        // Beta.
        text.text = string.Format("Beat Cop Beta Version {0}", Build.Version.VersionString);
      }
      else if (Build.Version.majorVersion == 0 && Build.Version.minorVersion == 8)
      {
        // Alpha.
        text.text = string.Format("Beat Cop Alpha Version {0}", Build.Version.VersionString);
      }
      else if (Build.Version.majorVersion == 0 && Build.Version.minorVersion < 8)
      {
        text.text = string.Format("Beat Cop Pre-Alpha Version {0}", Build.Version.VersionString);
      }
      else if (Build.Version.majorVersion > 0)
      {
        text.text = string.Format("Beat Cop Version {0}", Build.Version.VersionString);
      }
    }

    if (status != 0)
      Debug.LogFormat("[Display Version] Beat Cop version {0} Steam build: {1}", Build.Version.VersionString, status);
    else
      Debug.LogFormat("[Display Version] Beat Cop version {0}", Build.Version.VersionString);
  }
}
