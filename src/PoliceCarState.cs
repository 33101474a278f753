/// <summary>
/// States of the squad car that comes for an arrest (PoliceCar). None comes first: the car is off
/// the street in it.
/// </summary>
public enum PoliceCarState
{
    None,
    ArrestCarArrive,
    ArrestCarWait,
    ArrestCarLeave
}
