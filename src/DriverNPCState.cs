/// <summary>
/// States of a parked car's driver (DriverNPC). Away comes first: a driver starts in it, away from
/// the car. Return is the walk back, InCar the driver back inside, Approach and Dispute the driver
/// coming back to argue a ticket, Done the end of his part.
/// </summary>
public enum DriverNPCState
{
    Away,
    Return,
    InCar,
    Approach,
    Dispute,
    Done
}
