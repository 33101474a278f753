// Stand-in for the SRDebugger in-game console's SRDebug entry point: initialising it does nothing here.
public static class SRDebug
{
    public static void Init()
    {
    }
}
