/*
 * Runs the splash sequence as a StateKitLite state machine. Start picks the first state, and each
 * state's Enter method starts a coroutine that prepares one clip, plays it into a RawImage and
 * sets the next state when playback stops. The Tick methods poll the mouse so a click can cut a
 * clip short, post the matching stop sound and move to the next state. Leaving the last clip fades
 * the screen to black, and the static Done flag tells other code the sequence has finished.
 */
using Prime31.StateKitLite;
using System.Collections;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UnityEngine.Video;

public enum SplashStates
{
    None,

    Alienware,
    LanleNo,
    PrineFen,
    Done
}

/// <summary>
/// Plays the intro videos in order Alienware, LanleNo, PrineFen, then Done; a mouse click skips
/// the current one and sends one skip analytics event per run.
/// </summary>
public class SplashScreens : StateKitLite<SplashStates>
{
    public RawImage playerImage;
    public VideoClip alienwareVideo;
    public VideoClip lanleNoVideo;
    public VideoClip prineFenVideo;

    VideoPlayer videoPlayer;
    ScreenFader fader;

    bool analyticsSent;

    public static bool Done { get; private set; }

    /// <summary>
    /// initialState None keeps anything from playing until Start, which needs Game.Instance's
    /// fader, sets a real state.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        initialState = SplashStates.None;
        videoPlayer = GetComponent<VideoPlayer>();
    }

    /// <summary>
    /// Blacks out the image when a clip reaches its end, then unsubscribes itself so handlers do
    /// not pile up across clips.
    /// </summary>
    void EndReached(VideoPlayer vp)
    {
        Debug.Log("[Splash] Movie playback finished");
        playerImage.color = Color.black;
        vp.loopPointReached -= EndReached;
    }

    /// <summary>
    /// The video texture exists only after preparation, so it is assigned after the wait. Audio
    /// output is None because the sound comes from the posted Wwise event instead. When playback
    /// stops on its own, the loop exits and the next state is set.
    /// </summary>
    IEnumerator PlayMovie(VideoClip clip, string audioEvent, SplashStates nextState)
    {
        videoPlayer.playOnAwake = false;
        videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
        videoPlayer.source = VideoSource.VideoClip;
        videoPlayer.clip = clip;
        videoPlayer.loopPointReached += EndReached;
        videoPlayer.Prepare();

        while (!videoPlayer.isPrepared)
        {
            yield return null;
        }

        playerImage.texture = videoPlayer.texture;

        if (!string.IsNullOrEmpty(audioEvent))
        {
            AkSoundEngine.PostEvent(audioEvent, gameObject);
        }

        videoPlayer.Play();
        videoPlayer.isLooping = false;
        playerImage.color = Color.white;
        Debug.LogFormat("[Splash] Starting movie playback: {0} ({1:0.0#}s)", clip.name, clip.length);

        while (videoPlayer.isPlaying)
        {
            yield return null;
        }

        videoPlayer.Stop();
        playerImage.color = Color.black;
        currentState = nextState;
    }

    /// <summary>
    /// Stopping every coroutine keeps the interrupted PlayMovie from setting its own next state
    /// after a skip.
    /// </summary>
    void StopMovie()
    {
        videoPlayer.Stop();
        StopAllCoroutines();
        playerImage.color = Color.black;
    }

    void Start()
    {
        fader = Game.Instance.screenFader;
        fader.Clear();

        // Reset before the state is set so the static flag from a previous run does not linger;
        // Done_Enter sets it back to true.
        Done = false;

        // With SkipSplash the state goes straight to Done, so no clip plays and PrineFen_Exit
        // never runs.
        if (GameSettings.SkipSplash)
        {
            currentState = SplashStates.Done;
        }
        else
        {
            currentState = SplashStates.Alienware;
        }
    }

    void Alienware_Enter()
    {
        StartCoroutine(PlayMovie(alienwareVideo, null, SplashStates.LanleNo));
    }

    /// <summary>
    /// Unlike the later states, this skip does not check isPlaying, so a click during preparation
    /// also skips; this clip has no sound event to stop.
    /// </summary>
    void Alienware_Tick()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            StopMovie();

            if (!analyticsSent)
            {
                Analytics.CustomEvent("Splash Skipped");
                analyticsSent = true;
            }

            currentState = SplashStates.LanleNo;
        }
    }

    void LanleNo_Enter()
    {
        StartCoroutine(PlayMovie(lanleNoVideo, "Play_11bit", SplashStates.PrineFen));
    }

    void LanleNo_Tick()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            // Clicks made while the clip is still preparing are ignored.
            if (videoPlayer.isPlaying)
            {
                StopMovie();
                Sounds.PostEvent("Stop_11bit", gameObject);

                if (!analyticsSent)
                {
                    Analytics.CustomEvent("Splash Skipped");
                    analyticsSent = true;
                }

                currentState = SplashStates.PrineFen;
            }
        }
    }

    void PrineFen_Enter()
    {
        StartCoroutine(PlayMovie(prineFenVideo, "Play_PrineFen", SplashStates.Done));
    }

    void PrineFen_Tick()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            if (videoPlayer.isPlaying)
            {
                StopMovie();
                Sounds.PostEvent("Stop_PrineFen", gameObject);

                if (!analyticsSent)
                {
                    Analytics.CustomEvent("Splash Skipped");
                    analyticsSent = true;
                }

                currentState = SplashStates.Done;
            }
        }
    }

    /// <summary>
    /// Runs on leaving PrineFen, whether the clip ended or was skipped.
    /// </summary>
    void PrineFen_Exit()
    {
        fader.Black();
    }

    /// <summary>
    /// Other code reads this through the static Done property; Start resets it.
    /// </summary>
    void Done_Enter()
    {
        Done = true;
    }

}
