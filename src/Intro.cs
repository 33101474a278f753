using System.Collections;
using Prime31.StateKitLite;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public enum IntroStates
{
    None,

    Play,
    FadeOut,
    Done
}

/// <summary>
/// The intro of a new game: its film plays once (a mouse click skips it), the screen fades to black
/// and the first day's briefing follows. With GameSettings.SkipIntro the briefing follows at once.
/// </summary>
public class Intro : StateKitLite<IntroStates>
{
    public RawImage playerImage;
    public VideoClip introVideo;

    VideoPlayer videoPlayer;
    ScreenFader fader;

    protected override void Awake()
    {
        base.Awake();
        initialState = IntroStates.None;
        videoPlayer = GetComponent<VideoPlayer>();
    }

    /// <summary>
    /// The main menu leaves the screen black; the film shows over it once it plays.
    /// </summary>
    void Start()
    {
        fader = Game.Instance.screenFader;
        currentState = GameSettings.SkipIntro ? IntroStates.Done : IntroStates.Play;
    }

    IEnumerator PlayMovie()
    {
        videoPlayer.playOnAwake = false;
        videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
        videoPlayer.source = VideoSource.VideoClip;
        videoPlayer.clip = introVideo;
        videoPlayer.isLooping = false;
        videoPlayer.Prepare();

        // The texture is only valid once preparation finishes.
        while (!videoPlayer.isPrepared)
        {
            yield return null;
        }

        playerImage.texture = videoPlayer.texture;
        videoPlayer.Play();
        playerImage.color = Color.white;
        fader.Clear();
        Debug.LogFormat("[Intro] Starting movie playback: {0} ({1:0.0#}s)", introVideo.name, introVideo.length);

        while (videoPlayer.isPlaying)
        {
            yield return null;
        }

        Debug.Log("[Intro] Movie playback finished");
        currentState = IntroStates.FadeOut;
    }

    void Play_Enter()
    {
        StartCoroutine(PlayMovie());
    }

    void Play_Tick()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            Debug.Log("[Intro] Skipped");
            StopAllCoroutines();
            currentState = IntroStates.FadeOut;
        }
    }

    void FadeOut_Enter()
    {
        fader.FadeOut();
    }

    void FadeOut_Tick()
    {
        if (fader.IsBlack())
        {
            currentState = IntroStates.Done;
        }
    }

    /// <summary>
    /// A skipped film plays on under the fade and stops once the screen is black.
    /// </summary>
    void FadeOut_Exit()
    {
        videoPlayer.Stop();
        playerImage.color = Color.black;
    }

    void Done_Enter()
    {
        Game.Instance.CurrentState = GameState.Briefing;
    }
}
