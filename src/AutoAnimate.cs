/*
 * Picks a walk or idle clip every frame from the MoveVector's direction and scales playback to its
 * speed. Awake maps each Animations value to the hash of a state with the same name. Update turns
 * the damped heading into a sector, and UpdateState plays a clip only when layer 0 is not already
 * in it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(MoveVector))]
public class AutoAnimate : MonoBehaviour
{
	private DampedAngle		_dampedHeading	= new DampedAngle { Tolerance = 3 };
	private MoveVector		mvc;

	private static bool 	DrawDebug		= true;

	[Range(0, 50)]
	public float			normalSpeed		= 17;

	internal enum Animations
	{
		WalkLeft 		= 0,
		WalkRight 		= 1,
		WalkFront 		= 2,
		WalkBack 		= 3,
		Idle 			= 4,
		StandFront 		= 5,
	}

	internal Animator									animator;
	internal Dictionary<Animations, int> 				animations 	= new Dictionary<Animations, int>();

	private int 										currentAnim;
	public int[]										stateNameHashes;
	private int											stateAmount = Enum.GetValues(typeof(Animations)).Length;

	private float 										dampedHeading;
	private Vector3										mv;

	void Awake ()
	{
		// The enum values run 0 to 5 in declaration order, so each array index equals its enum
		// value; Animator states must be named exactly WalkLeft, Idle and so on.
		stateNameHashes 			= new int[stateAmount];

		int index = 0;

		foreach(Animations key in Enum.GetValues(typeof(Animations)))
		{
			stateNameHashes[index] = Animator.StringToHash(key.ToString());
			index++;
		}

		mvc 						= GetComponent<MoveVector>();
		animator 					= GetComponent<Animator>();
	}

	// remove redundant play of animations
	public void UpdateState (int stateNum)
	{
		// get the current state
		currentAnim 				= animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
		// convert stateNum to the hash value for which we want to check
		int targetHash 				= stateNameHashes[stateNum];

		// check if the new hash is different from the old hash and play the new hash if true
		if (targetHash != currentAnim)
		{
			animator.Play(targetHash);
		}
	}

	private void OnSpawned()
	{
		animator.Play(stateNameHashes[(int)Animations.Idle]);
	}

	Vector3 GetVector (float angle)
	{
		return Quaternion.Euler(0, 0, angle) * Vector3.right;
	}

	void DrawLine (Vector3 vector, Color color)
	{
		Debug.DrawLine(transform.position, transform.position + vector, color);
	}

	void OnDrawGizmos ()
	{
		if (DrawDebug)
		{
			DampedAngle damped = _dampedHeading;
			
			if (mvc)
			{
				// White is the move vector, red the raw heading, and green the damped heading plus
				// and minus the tolerance.
				DrawLine(mvc.GetMoveVector * 15f, Color.white);
			}

			DrawLine(GetVector(damped.Direct) 				* 10, Color.red);

			DrawLine(GetVector(damped.Damped - damped.Tolerance) * 10, Color.green);

			DrawLine(GetVector(damped.Damped + damped.Tolerance) * 10, Color.green);
		}
	}

	void Update ()
	{
		mv = mvc.GetMoveVector;

		if (mv.magnitude > 0)
		{
			// Atan2 gives -180..180 degrees, with 0 to the right and 90 up. For example, (0,-1)
			// gives -90 and WalkFront, (0,1) gives 90 and WalkBack, and (-1,0) gives 180 and
			// WalkLeft, as does anything below -135.
			_dampedHeading.SetDirect(Mathf.Atan2(mv.y, mv.x) * Mathf.Rad2Deg);

			dampedHeading = _dampedHeading.Damped;

			if (dampedHeading < -135) { UpdateState((int)Animations.WalkLeft);}
			else if (dampedHeading < -45) UpdateState((int)Animations.WalkFront);
			else if (dampedHeading < 45) UpdateState((int)Animations.WalkRight);
			else if (dampedHeading < 135) UpdateState((int)Animations.WalkBack);
			else UpdateState((int)Animations.WalkLeft);
		}
		else
		{
			UpdateState((int)Animations.Idle);
			_dampedHeading.Zero();
		}

		// Playback speed follows movement; a speed of 34 with normalSpeed 17 plays at 2x.
		// StandFront is never chosen by this method.
		animator.speed = mvc.GetSpeed / normalSpeed;
	}
}
