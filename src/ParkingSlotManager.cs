using UnityEngine;

/// <summary>
/// The story's hold on the parking slots: a "clearparking" event empties the slots it names.
/// </summary>
public class ParkingSlotManager : MonoBehaviour
{
	public static ParkingSlotManager Instance = null;

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Calls the driver of the car in the 1-based slot back at once, whatever holds him there, so
	/// the car leaves as soon as the lane lets it. A driver already on the way back, arguing or
	/// gone is left as he is.
	/// </summary>
	public void ForceClearSlot(int number)
	{
		ParkingSlot slot = TrafficManager.Instance.GetSlot(number);
		if (slot == null)
		{
			Debug.LogWarning("[Parking Slot Manager] No slot " + number);
			return;
		}
		if (!slot.IsFull || slot.trafficCar.CurrentState != TrafficCarState.Parked || slot.driver.CurrentState != DriverNPCState.Away)
		{
			return;
		}
		slot.timeToReturnDriver = 0f;
		slot.driver.CurrentState = DriverNPCState.Return;
		slot.trafficCar.CurrentState = TrafficCarState.WaitForDriver;
	}
}
