/*
 * Drives a pooled policeman through an arrest. Approach walks him from the car's approach path to
 * just below the arrestee. Return walks him back along the return path while sending the arrestee
 * to the car. Hide closes the car, hides him and despawns him. StateKitLite calls the State_Enter
 * and State_Tick methods by name, and each tick moves on once the behavior tree stops running.
 * policeCar must be assigned and trees cached in OnEnable before Approach starts.
 */
using SWS;
using UnityEngine;
using Prime31.StateKitLite;
using BehaviorDesigner.Runtime;
using System.Collections.Generic;
using PathologicalGames;

public class PolicemanNPC : StateKitLite<PolicemanNPCState>
{
	[HideInInspector]
	public Car
		policeCar;

	BehaviorTree tree;
	PolyNavAgent agent;
	Actor actor;
	Dictionary<string, ExternalBehaviorTree> trees;

	public PolicemanNPCState CurrentState{ get { return currentState; } set { currentState = value; } }
	
	protected override void Awake()
	{
		base.Awake();
		
		initialState = PolicemanNPCState.None;
		agent = GetComponent<PolyNavAgent>();
		
		tree = GetComponent<BehaviorTree>();
		actor = GetComponent<Actor>();
	}
	void OnEnable(){
		// With no Game instance at enable, trees stays unset and entering Approach fails on the
		// lookup.
		if( Game.Instance != null ) trees = Game.Instance.trees.trees;
	}
	
	void Approach_Enter()
	{
		agent.enabled = true;
		actor.EnableRenderers(true);
		tree.enabled = true;
		tree.StartWhenEnabled = true;
		
		PathManager path = policeCar.arrestApproachPath;
		transform.position = path.waypoints[0].position;
		
		tree.ExternalBehavior = trees["policeman_arrest_begin"];
		tree.GetVariable("path").SetValue(path);
		tree.GetVariable("driver").SetValue(gameObject);
		
		Vector3 pcPos = Game.Instance.PC.underArrest.transform.position;
		
		// Stops 10 units below the arrestee; an arrestee at (200, 50) gives (200, 40, 0).
		tree.GetVariable("destination").SetValue(new Vector3(pcPos.x, pcPos.y - 10, 0));
		
		tree.EnableBehavior();
	}
	
	void Approach_Tick()
	{
		if (tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running)
		{
			CurrentState = PolicemanNPCState.Return;
		}
	}
	
	void Return_Enter()
	{
		PathManager path = policeCar.arrestReturnPath;
		
		tree.ExternalBehavior = trees["policeman_arrest_return"];
		tree.GetVariable("path").SetValue(path);
		tree.GetVariable("driver").SetValue(gameObject);
		tree.GetVariable("destination").SetValue(path.waypoints[0].position);
		tree.EnableBehavior();
		
		// The return tree is already running, so the policeman walks back even without an
		// arrestee.
		if (Game.Instance.PC.underArrest == null) {
			Debug.LogWarning("[PolicemanNPC] Arrestee is null");
			return;
		}
		
		Game.Instance.PC.underArrest.GetComponent<AutoAnimate>().enabled = true;
		
		Game.Instance.PC.underArrest.GetComponent<IArrestable>().GoToPoliceCar(policeCar);
	}
	
	void Return_Tick()
	{
		if (tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running)
		{
			CurrentState = PolicemanNPCState.Hide;
		}
	}

	void OnDestroy()
	{
		if (GetComponent<StoryNPC>() != null)
		
			GetComponent<StoryNPC>().enabled = true;
	}
	
	void Hide_Enter()
	{
		policeCar.OpenCloseAnimation(0.5f);
		actor.EnableRenderers(false);
		
		// Resets to None before despawning so a reused instance starts idle.
		CurrentState = PolicemanNPCState.None;
		
		policeCar.GetComponent<PoliceCar>().CurrentState = PoliceCarState.ArrestCarLeave;
		if (GetComponent<StoryNPC>() != null)
		
			GetComponent<StoryNPC>().enabled = true;

		PoolManager.Pools["People"].Despawn(transform);
	}
}
