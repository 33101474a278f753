/*
 * Runs a single wanted pedestrian that the player can report. Init spawns it and starts a
 * half-second range check that shows a red icon near the player. Walk, Stay and Leave move it like
 * a walker, and TryReport pays rewards and marks it reported. Static fields expose the current
 * instance to other scripts. Reaching the exit applies penalties unless it was reported, and
 * OnDespawned grants the done rewards and clears the statics.
 */
using System;
using Prime31.StateKitLite;
using SWS;
using UnityEngine;

public enum WantedNPCStates {
	None,
	Initialized,
	Walk,
	Stay,
	Leave,
	Done
}

public class WantedNPC : StateKitLite<WantedNPCStates> {
	// Пешеход, если необходимы какие-то специальные механики, то делать это тут, в остальных случаях - в обычном пешеходе
	// Выполняет требования условий, проходит между точкам, слоняется между ними какое-то время

	public static bool IsActive = false;
	public static bool IsReported = false;
	/// <summary>
	/// Set in Awake and cleared in OnDespawned, so a second instance replaces the first.
	/// </summary>
	public static WantedNPC Instance;
	public Story.Event attachedEvent;

	People.ActorDefinition actorDef;
	GameObject leaveDestination;

	float stayDuration;
	float stayDurationMin;
	float stayDurationMax;

	float reportRange;
	bool isNoticed;

	GameObject icon;

    /// <summary>
    /// True only with a live, active, unreported instance within MaxDistanceToPc (150) of the
    /// player; this is a separate limit from the reportRange that TryReport uses.
    /// </summary>
    public static bool CanBeReported()
    {
        if (Instance != null && IsActive && !IsReported && CheckDistanceToPc())
        {
            return true;
        }

        return false;
    }

    private static bool CheckDistanceToPc()
    {
        if (Game.Instance.PC.GetDistanceToPC(Instance.transform.position) < MaxDistanceToPc)
        {
            return true;
        }

        return false;
    }

    public PolyNavAgent Agent {
		get;
		private set;
	}

	protected override void Awake() {
		base.Awake();
		initialState = WantedNPCStates.Initialized;
		Instance = this;
	}

	public void Init(Story.Event attachedEvent, People.ActorDefinition actorDef) {
		IsReported = false;
		isNoticed = false;
		Agent = GetComponent<PolyNavAgent>();
		Agent.enabled = true;
		this.actorDef = actorDef;
		// Without three aux values, the stay range and report range keep their previous values,
		// which are zero on a fresh component.
		if(attachedEvent.aux.Count == 3) {
			stayDurationMin = attachedEvent.aux[0];
			stayDurationMax = attachedEvent.aux[1];
			reportRange = attachedEvent.aux[2];
		} else {
			Debug.LogWarning("[WantedNPC] AUX requires three arguments: stayDurationMin, stayDurationMax, reportRange");
		}
		// This only warns; the spawn lookup below still runs with an empty list.
		if(attachedEvent.spawns.Count == 0) {
			Debug.LogWarning("[WantedNPC] Spawns field requires argument.");
		}
		var spawn = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.spawns)).gameObject;
		transform.position = spawn.transform.position;
		// Starts after one second and repeats every half second until a report or Done cancels it.
		InvokeRepeating("CheckReportRange", 1f, 0.5f);
		currentState = WantedNPCStates.Walk;
		IsActive = true;
	}

	private void CheckReportRange() {
		if(IsWithinRange()) {
			// While the player is in range, the red icon is destroyed and re-created on every
			// check.
			SetIcon(WantedIcon.Red);
			if(!isNoticed) {
				// Range(1, 3) on ints yields 1 or 2, and the line is said only once per run.
				Game.Instance.conversations.Say(Strings.GetCodeString("M_COMMNETWANTED_" + UnityEngine.Random.Range(1, 3)));
				isNoticed = true;
			}

		} else {
			SetIcon(WantedIcon.None);
		}
	}

	private bool IsWithinRange() {
		float distance = Game.Instance.PC.GetDistanceToPC(transform.position);
		if(distance <= reportRange) {
			return true;
		}
		return false;
	}


	private static float MaxDistanceToPc = 150;

	void Walk_Enter() {
		GameObject destination = null;
		Agent.maxSpeed = actorDef.speed;
		if(attachedEvent.goals.Count != 0) {
			destination = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.goals)).gameObject;
			if(! Agent.SetDestination(destination.transform.position, WalkDestinationReached)) {
				Debug.LogWarning("[WalkerNPC] Destination is invalid");
			}
		} else {
			currentState = WantedNPCStates.Leave;
		}
	}

	void WalkDestinationReached(bool isReached) {
		currentState = WantedNPCStates.Stay;
	}

	void Stay_Enter() {
		stayDuration = UnityEngine.Random.Range(stayDurationMin, stayDurationMax);
	}

	void Stay_Tick() {
		if(stayDuration > 0f) {
			stayDuration -= Time.deltaTime;
		} else {
			currentState = WantedNPCStates.Leave;
		}
	}

	void Leave_Enter() {
		if(attachedEvent.despawns.Count == 0) {
			// Without despawns, it leaves on the side away from the player: an NPC left of the
			// player goes to "right".
			if(transform.position.x < Game.Instance.PC.transform.position.x) {
				leaveDestination = SpawnPointsPool.GetSpawn("right").gameObject;
			} else {
				leaveDestination = SpawnPointsPool.GetSpawn("left").gameObject;
			}
		} else {
			leaveDestination = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.despawns)).gameObject;
		}
		if(!Agent.SetDestination(leaveDestination.transform.position, AreaLeft)) {
			Debug.LogWarning("[WantedNPC] Destination is invalid");
		}
	}

	/// <summary>
	/// A false result keeps it in Leave with no new destination.
	/// </summary>
	void AreaLeft(bool value) {
		if(value) {
			currentState = WantedNPCStates.Done;
		}
	}

	enum WantedIcon { None = 0, Green = 1, Red = 2 };

	/// <summary>
	/// Each icon type first destroys the current icon, so at most one icon is attached.
	/// </summary>
	void SetIcon(WantedIcon iconType) {
		switch (iconType) {
			case WantedIcon.None:
				DestroyIcon();
				break;
			
			case WantedIcon.Green:
				DestroyIcon();
				icon = Instantiate(Resources.Load("Gameplay/WantedIconGreen")) as GameObject;
				icon.transform.SetParent(transform);
				icon.transform.localScale = Vector2.one;
				icon.transform.localPosition = Vector2.zero;
				break;

			case WantedIcon.Red:
				DestroyIcon();
				icon = Instantiate(Resources.Load("Gameplay/WantedIconRed")) as GameObject;
				icon.transform.SetParent(transform);
				icon.transform.localScale = Vector2.one;
				icon.transform.localPosition = Vector2.zero;
				break;
			
			default:
				break;
		}
	}

	void DestroyIcon() {
		Destroy(icon);
		icon = null;
	}
	void Done_Enter() {
		DestroyIcon();
		CancelInvoke("CheckReportRange");
		// When the player never reported, the penalties are applied through Globals.Rewards.
		if(!IsReported){
			Globals.Rewards(attachedEvent.penalties);
		}
		People.DisposePerson(gameObject);
		// Only this component goes, so a passer-by who reuses the body pays nothing again.
		Destroy(this);
	}

	void OnDespawned() {
		// The statics are reset here rather than in Done_Enter.
		Globals.Rewards(attachedEvent.done);
		IsActive = false;
		IsReported = false;
		Instance = null;
	}

	public bool TryReport() {
		// Reporting uses reportRange, not the 150-unit limit from CanBeReported; an out-of-range
		// attempt says one of three lines.
		if(!IsWithinRange()) {
			Game.Instance.conversations.Say(Strings.GetCodeString("M_REPORTEDOUTOFRANGE_" + UnityEngine.Random.Range(1, 4)));
			return false;
		}
		Globals.Rewards(attachedEvent.rewards);
		IsReported = true;
		SetIcon(WantedIcon.Green);
		// Cancelling the check keeps the green icon from being replaced by later range updates.
		CancelInvoke("CheckReportRange");
		Globals.SetDailyFlag("wanted_reported");
		return true;
	}

    
}
