/*
 * Moves a story pedestrian from a random spawn to a random goal, hides it there for a while, then
 * walks it to a random despawn. Reaching the despawn grants rewards and disposes the person. A
 * one-second timer checks fail conditions and sends the walker to Leave early.
 */
using System;
using Prime31.StateKitLite;
using SWS;
using UnityEngine;

public enum WalkerNPCStates {
	None,
	Initialized,
	Walk,
	Stay,
	Leave,
	Done
}

// Пешеход, если необходимы какие-то специальные механики, то делать это тут, в остальных случаях - в обычном пешеходе
// Выполняет требования условий, проходит между точкам, слоняется между ними какое-то время
public class WalkerNPC : StateKitLite<WalkerNPCStates> {

	// Визуальная модель и анимация привязаны к объекту пешехода
	public PolyNavAgent agent {
		get;
		private set;
	}
	People.ActorDefinition actorDef;

	Story.Event attachedEvent;

	float stayDuration;
	float stayDurationMin;
	float stayDurationMax;

	Actor actor;

	protected override void Awake()
	{
		base.Awake();
		actor = GetComponent<Actor>();
		initialState = WalkerNPCStates.Initialized;
	}

	public void Init(Story.Event attachedEvent, People.ActorDefinition actorDef) {
		agent = GetComponent<PolyNavAgent>();
		agent.enabled = true;
		this.actorDef = actorDef;
		this.attachedEvent = attachedEvent;
		// Exactly two aux values set the stay range; otherwise Stay falls back to 10–15 seconds.
		if(attachedEvent.aux.Count == 2) {
			stayDurationMin = attachedEvent.aux[0];
			stayDurationMax = attachedEvent.aux[1];
		}
		// Starts after one second and repeats every second while this component exists.
		InvokeRepeating("CheckTimeout", 1f, 1f);
		var spawn = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.spawns)).gameObject;
		transform.position = spawn.transform.position;
		currentState = WalkerNPCStates.Walk;
	}

	void Walk_Enter() {
		GameObject destination = null;
		agent.maxSpeed = actorDef.speed;
		// With no goals, the walker heads straight for a despawn.
		if(attachedEvent.goals.Count != 0) {
			destination = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.goals)).gameObject;
			if(! agent.SetDestination(destination.transform.position, WalkDestinationReached)) {
				Debug.LogWarning("[WalkerNPC] Destination is invalid");
			}
		} else {
			currentState = WalkerNPCStates.Leave;
		}
	}

	/// <summary>
	/// The reached flag is ignored, so a failed path still moves on to Stay.
	/// </summary>
	void WalkDestinationReached(bool isReached) {
		currentState = WalkerNPCStates.Stay;
	}

	void Stay_Enter() {
		// Renderers stay off for the whole stay and come back on in Stay_Exit.
		actor.EnableRenderers(false);
		if(attachedEvent.aux.Count == 2) {
			stayDuration = UnityEngine.Random.Range(stayDurationMin, stayDurationMax);
		} else {
			stayDuration = UnityEngine.Random.Range(10f, 15f);
		}
	}

	/// <summary>
	/// Counts down by frame time, and Leave begins on the first tick after the value reaches zero.
	/// </summary>
	void Stay_Tick() {
		if(stayDuration > 0f) {
			stayDuration -= Time.deltaTime;
		} else {
			currentState = WalkerNPCStates.Leave;
		}
	}

	void Stay_Exit(){
		actor.EnableRenderers(true);
	}

	void CheckTimeout() {
		// This check can fire in any state, including Walk and Stay.
		if(Globals.CheckFailConditions(attachedEvent.conditionsFail)) {
			currentState = WalkerNPCStates.Leave;
		}
	}

	void Leave_Enter() {
		var destination = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.despawns)).gameObject;
		agent.maxSpeed = actorDef.speed;
		if(!agent.SetDestination(destination.transform.position, LeaveDestinationReached)) {
			Debug.LogWarning("[WalkerNPC] Destination is invalid");
		}
	}

	void LeaveDestinationReached(bool isReached) {
		currentState = WalkerNPCStates.Done;
	}

	void Done_Enter() {
		Globals.Rewards(attachedEvent.rewards);
		Globals.Rewards(attachedEvent.done);
		People.DisposePerson(gameObject);
		// Only this component is destroyed, which also stops the repeating check.
		Destroy(this);
	}
}
