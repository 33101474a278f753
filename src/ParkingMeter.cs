/*
 * Mirrors a parking slot's paid timer on an animator, playing the Expired state when no time is
 * left and the Valid state otherwise.
 */
using UnityEngine;

public class ParkingMeter : MonoBehaviour
{
	public ParkingSlot slot;
	private Animator animator;
	private bool expired;
	private int expiredState, validState;
	
	void Start()
	{
		animator = GetComponent<Animator>();
		expiredState = Animator.StringToHash ("Base Layer.Expired");
		validState = Animator.StringToHash ("Base Layer.Valid");
		expired = true;
		animator.Play(expiredState);
	}

	void Update()
	{
		bool isExpired = slot.GetTimeLeftToPaidTimerComplete() == 0;
		// Play is called only when the state flips, as tracked by expired, rather than every
		// frame.
		if(expired != isExpired)
		{
			if(isExpired)
				animator.Play(expiredState);
			else
				animator.Play(validState);
			expired = isExpired;
		}
	}
}
