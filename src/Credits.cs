using Prime31.StateKitLite;
using UnityEngine;

public enum CreditsStates
{
    None,

    FadeIn,
    Roll,
    FadeOut,
    Done
}

/// <summary>
/// Credits scene: fades in, rolls the credits up the screen for rollTime seconds, then fades out
/// and goes back to the main menu; a mouse click during the roll ends it early.
/// </summary>
public class Credits : StateKitLite<CreditsStates>
{
    public RectTransform roll;
    public float rollSpeed = 40f;
    public float rollTime = 20f;

    ScreenFader fader;

    protected override void Awake()
    {
        base.Awake();
        initialState = CreditsStates.None;
    }

    /// <summary>
    /// The main menu leaves the screen black, so the credits fade in from it.
    /// </summary>
    void Start()
    {
        fader = Game.Instance.screenFader;
        currentState = CreditsStates.FadeIn;
    }

    void FadeIn_Enter()
    {
        fader.FadeIn();
    }

    void FadeIn_Tick()
    {
        if (fader.IsClear())
        {
            currentState = CreditsStates.Roll;
        }
    }

    void Roll_Tick()
    {
        roll.anchoredPosition += new Vector2(0f, rollSpeed * Time.deltaTime);

        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || elapsedTimeInState >= rollTime)
        {
            currentState = CreditsStates.FadeOut;
        }
    }

    void FadeOut_Enter()
    {
        Debug.Log("[Credits] Credits finished");
        fader.FadeOut();
    }

    void FadeOut_Tick()
    {
        // The scene changes only once the screen is fully black.
        if (fader.IsBlack())
        {
            currentState = CreditsStates.Done;
        }
    }

    void Done_Enter()
    {
        Game.Instance.CurrentState = GameState.MainMenu;
    }
}
