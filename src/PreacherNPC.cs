/*
 * Runs a preacher tied to a story event. After Init places him at a random event spawn, he
 * alternates between walking to a random goal point and staying there for 10 to 15 seconds. He
 * chats with the player at intervals when close enough. He leaves when the player comes within the
 * event's first aux value or its fail conditions hold. On reaching a despawn point he grants the
 * done rewards and returns to the pool. Init must be called after spawning, since it sets the
 * agent and event every state uses.
 */
using Prime31.StateKitLite;
using UnityEngine;

public class PreacherNPC : StateKitLite<PreacherNPCStates>
{
	

	private Story.Event attachedEvent;
	private People.ActorDefinition actorDef;
	private float stayDuration;
	private float distanceToGoAway;
	private float minDistanceToChat = 400;

	public PolyNavAgent agent{ get; private set;}

	// Initialize the StateKitLite machine
	protected override void Awake()
	{
		base.Awake();

		initialState = PreacherNPCStates.Initialized;
	}

	public void Init(Story.Event attachedEvent, People.ActorDefinition actorDef)
	{
		agent = GetComponent<PolyNavAgent>();
		agent.enabled = true;

		this.actorDef = actorDef;
		this.attachedEvent = attachedEvent;

		if (this.attachedEvent.aux.Count > 0) {
			// A value of 0, or no aux value at all, disables the go-away check in Stay_Tick.
			distanceToGoAway = this.attachedEvent.aux[0];
		} else {
			distanceToGoAway = 0;
		}

		InvokeRepeating("CheckTimeout", 1.0f, 1.0f);

		// Integer Range excludes the max, so the first line comes after 3 to 9 seconds and later
		// ones every 10 to 14.
		Invoke("SaySomething",Random.Range(3,10));

		GameObject spawn = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.spawns)).gameObject;
		
		transform.position = spawn.transform.position;
		
		currentState = PreacherNPCStates.Walk;
	}

	void SaySomething()
	{
		// Speaks only within 400 units and when the player can talk; the rescheduling below runs
		// either way.
		if(Game.Instance.PC.CanTalk && 
		   Game.Instance.PC.GetDistanceToPC(gameObject.transform.position) < minDistanceToChat)
			Game.Instance.conversations.Chat(gameObject, attachedEvent.conversations[Random.Range(0,attachedEvent.conversations.Count)]);


		Invoke("SaySomething",Random.Range(10,15));
	}

	void Walk_Enter()
	{
		string goal = attachedEvent.goals[Random.Range(0,attachedEvent.goals.Count)];

		GameObject preacherWalkPoint = SpawnPointsPool.GetPreacherSpawn(goal).gameObject;
		
		agent.maxSpeed = actorDef.speed;

		if (!agent.SetDestination(preacherWalkPoint.transform.position, WalkDestinationReached)) {
			Debug.LogWarning("[PreacherNPC] Destination is invalid");
		}
	}

	void WalkDestinationReached(bool isReached)
	{
		// Moves on whether or not isReached is true.
		currentState = PreacherNPCStates.Stay;
	}

	void Stay_Enter()
	{
		stayDuration = Random.Range(10f,15f);
	}

	void Stay_Tick()
	{
		// The player coming near sends him off; otherwise he walks on once stayDuration has run out.
		if (distanceToGoAway > 0 && 
		    Game.Instance.PC.GetDistanceToPC(transform.position) < distanceToGoAway) {
			Globals.Rewards(attachedEvent.rewards);
		    currentState = PreacherNPCStates.Leave;
		}
		else if (stayDuration > 0)
			stayDuration -= Time.deltaTime;
		else
			currentState = PreacherNPCStates.Walk;
	}

	void CheckTimeout()
	{
		// Checked once a second from Init's InvokeRepeating, in any state.
		if (Globals.CheckFailConditions(attachedEvent.conditionsFail))
			currentState = PreacherNPCStates.Leave;
	}

	void Leave_Enter()
	{
		GameObject spawn = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.despawns)).gameObject;
		agent.maxSpeed = actorDef.speed;

		if (!agent.SetDestination(spawn.transform.position, LeaveDestinationReached)) {
			Debug.LogWarning("[PreacherNPC] Destination is invalid");
		}

		CancelInvoke("SaySomething");
	}

	void LeaveDestinationReached(bool isReached)
	{
		currentState = PreacherNPCStates.Done;
	}

	void Done_Enter()
	{
		Globals.Rewards(attachedEvent.done);
		People.DisposePerson(gameObject);
		// Removes only this component; the pooled object itself goes back through DisposePerson.
		Destroy(this);
	}
}
