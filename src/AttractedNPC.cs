/*
 * Holds a passing NPC in place, playing stand_back, for a random time, then sends it on to its
 * despawn point and removes itself. Init starts this once, LookAt schedules the departure, and
 * ForceGoAway can bring it forward.
 */
using UnityEngine;

public class AttractedNPC : MonoBehaviour 
{
	public PassingNPC 				passingNPC;
	public GameObject				spawn;
	public Attraction 				parent;

	private AutoAnimate				autoAnimate;
	private bool					isAttracted;
	private float 					attractionMinTime;
	private float 					attractionMaxTime;

	public void Init(float attractionMinTime = 10f, float attractionMaxTime = 20f)
	{
		if (isAttracted)
		{
			return;
		}

		// These are stored before LookAt, which reads them to schedule GoAway.
		this.attractionMinTime 	= attractionMinTime;
		this.attractionMaxTime 	= attractionMaxTime;

		LookAt();

		isAttracted				= true;
	}

	private void LookAt()
	{
		string lookAtAnimName	= string.Empty;

		autoAnimate 			= GetComponent<AutoAnimate>();
		autoAnimate.enabled 	= false;
		lookAtAnimName			= "stand_back";

		passingNPC.agent.Stop();

		Animator animator 		= GetComponent<Animator>();
		animator.speed			= 1f;
		animator.Play(lookAtAnimName, -1, 0);

		Invoke("GoAway", Random.Range(attractionMinTime, attractionMaxTime));
	}

	public void ForceGoAway()
	{
		CancelInvoke("GoAway");
		// Replaces the pending departure with one 1 to 5 seconds away.
		Invoke("GoAway", 	Random.Range(1f, 5f));
	}

	private void GoAway()
	{
		autoAnimate.enabled				= true;
		passingNPC.enabled				= true;
		passingNPC.agent.maxSpeed		= passingNPC.actor.speed;
		passingNPC.agent.SetDestination(passingNPC.despawn.transform.position, passingNPC.DestinationCallback);
		// The NPC walks on at its actor speed; the Attraction drops it, and this component is
		// removed.
		parent.RemoveAttractedNPC(this);
		Destroy(this);
	}

}
