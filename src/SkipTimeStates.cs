/// <summary>
/// States of a time skip (SkipTime): it fades out, shows its text, moves the clock and fades in.
/// </summary>
public enum SkipTimeStates
{
    None,
    FadeOut,
    Wait,
    FadeIn
}
