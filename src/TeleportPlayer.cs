/*
 * Teleports the player behind a fade. It waits for the player's Teleport state and fades out. Once
 * the screen is black it waits half a second, then moves the player to target and resets the
 * camera. It fades back in and, when the screen is clear, clears the player's teleport flag and
 * destroys its own game object.
 */
using Prime31.StateKitLite;
using Random = UnityEngine.Random;
using UnityEngine;

public class TeleportPlayer : Prime31.StateKitLite.StateKitLite<TeleportPlayerStates>
{
    public Vector3 target;
    float start;
    float waitTime = .5f;

    public void Start()
    {
        initialState = TeleportPlayerStates.Wait;
    }

    private void Wait_Enter() {
        Debug.LogFormat("[Teleport Player] Teleport waiting...");
    }

    private void Wait_Tick()
    {
        if (Game.Instance.PC.CurrentState == PlayerState.Teleport)
        {
            currentState = TeleportPlayerStates.FadeOut;
        }
    }

    private void FadeOut_Enter()
    {
        Game.Instance.screenFader.FadeOut();
    }

    private void FadeOut_Tick()
    {
        if (Game.Instance.screenFader.IsBlack())
        {
            currentState = TeleportPlayerStates.Teleport;
        }
    }

    private void Teleport_Enter()
    {
        start = Time.time;
        Debug.LogFormat("[Teleport Player] Teleporting...");
    }

    /// <summary>
    /// The move waits waitTime on a black screen: entered at t=10, it fires on the first frame at
    /// or after t=10.5.
    /// </summary>
    private void Teleport_Tick() {
        if (Time.time >= (start + waitTime))
        {
            Game.Instance.PC.transform.position = target;
            Game.Instance.gameCamera.proCamera.Reset(true, true, true);

            currentState = TeleportPlayerStates.FadeIn;
        }
    }

    private void FadeIn_Enter() {
        Game.Instance.screenFader.FadeIn();
    }

    private void FadeIn_Tick() {
        if(Game.Instance.screenFader.IsClear()) {
            currentState = TeleportPlayerStates.Done;
        }
    }

    private void Done_Enter() {
        Game.Instance.PC.TeleportPlayer = false;
        Destroy(gameObject);
    }
}
