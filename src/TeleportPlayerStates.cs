/// <summary>
/// States of a teleport (TeleportPlayer): it waits for the player's Teleport state, fades out,
/// moves the player, fades in and is done.
/// </summary>
public enum TeleportPlayerStates
{
    Wait,
    FadeOut,
    Teleport,
    FadeIn,
    Done
}
