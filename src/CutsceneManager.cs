using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Plays the cut scene that a "cutscene:NAME" reward names: the clip of the VideoPlayer on the
/// prefab at Resources "Cutscenes/NAME", over the whole screen on Game's playerImage. While it
/// plays, IsActive keeps the player's clicks and the pause key off. Game creates the object that
/// holds this, on the first cut scene of a scene.
/// </summary>
public class CutsceneManager : MonoBehaviour
{
    public static bool IsActive { get; private set; }

    private VideoPlayer videoPlayer;
    private RawImage screen;

    private void Awake()
    {
        videoPlayer = gameObject.AddComponent<VideoPlayer>();
        videoPlayer.playOnAwake = false;
        videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
        videoPlayer.source = VideoSource.VideoClip;
        videoPlayer.isLooping = false;
    }

    /// <summary>
    /// Starts the named cut scene; one still playing is cut short.
    /// </summary>
    public void Init(string cutsceneName)
    {
        GameObject cutscene = Resources.Load("Cutscenes/" + cutsceneName) as GameObject;
        if (cutscene == null)
        {
            Debug.LogError("[Cutscene Manager] Unknown cut scene: " + cutsceneName);
            return;
        }

        ForceQuit();
        StartCoroutine(Play(cutscene.GetComponent<VideoPlayer>().clip));
    }

    private IEnumerator Play(VideoClip clip)
    {
        IsActive = true;
        screen = Game.Instance.playerImage;
        videoPlayer.clip = clip;
        videoPlayer.Prepare();
        // The texture is valid once preparation is done.
        while (!videoPlayer.isPrepared)
        {
            yield return null;
        }

        screen.texture = videoPlayer.texture;
        screen.color = Color.white;
        screen.gameObject.SetActive(true);
        videoPlayer.Play();
        Debug.LogFormat("[Cutscene Manager] Playing: {0} ({1:0.0#}s)", clip.name, clip.length);

        while (videoPlayer.isPlaying)
        {
            yield return null;
        }

        Stop();
    }

    /// <summary>
    /// Ends the cut scene playing, if any, at once.
    /// </summary>
    public void ForceQuit()
    {
        StopAllCoroutines();
        if (IsActive)
        {
            Debug.Log("[Cutscene Manager] Cut scene stopped");
            Stop();
        }
    }

    private void Stop()
    {
        videoPlayer.Stop();
        screen.color = Color.black;
        screen.gameObject.SetActive(false);
        IsActive = false;
    }

    /// <summary>
    /// The object goes with its scene; a cut scene still playing ends with it.
    /// </summary>
    private void OnDestroy()
    {
        if (IsActive) Stop();
    }
}
