/// <summary>
/// States of the tow truck (TowCar). None comes first: the truck is off the street in it.
/// </summary>
public enum TowCarState
{
    None,
    Arrive,
    Hook,
    Leave
}
