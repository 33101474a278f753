/// <summary>
/// States a shoplifter passes through (ShoplifterNPC). Initialized comes first: the shoplifter
/// waits in it until Init; None is where it stops when no shop is found.
/// </summary>
public enum ShoplifterNPCState
{
    Initialized,
    None,
    Appear,
    Attack,
    Leave,
    WaitForPoliceman,
    GoToPoliceCar,
    Done
}
