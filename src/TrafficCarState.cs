/// <summary>
/// States of a car of the parking lane (TrafficCar). Parked comes first: a car starts in it. Pass
/// is a car driving along the lane, WaitForDriver a parked car whose driver is walking back,
/// WaitForQueue a car waiting to pull out into the lane.
/// </summary>
public enum TrafficCarState
{
    Parked,
    Pass,
    WaitForDriver,
    WaitForQueue
}
