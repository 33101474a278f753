/*
 * Waits a set span of game time for a story event, then sets its daily flag, grants rewards and
 * destroys the object.
 */
using UnityEngine;
using Prime31.StateKitLite;

public enum WaitNPCStates {
	None,
	Wait,
	Done
}

public class WaitNPC : StateKitLite<WaitNPCStates> {

	public Story.Event attachedEvent;

	int time;

	public void Run(){
		initialState = WaitNPCStates.None;
		// Unlike TimerNPC, this caps now + aux[0] at 1755 before CorrectMilitaryTime normalizes
		// it.
		time = Game.CorrectMilitaryTime(Mathf.Min(Game.CurrentGameTime() + attachedEvent.aux[0], 1755));
		currentState = WaitNPCStates.Wait;
		Debug.LogFormat("[Wait NPC] Waiting from: {0} till: {1}", Game.CurrentGameTime(), time);
	}

	void Wait_Tick(){
		if(Game.CurrentGameTime() >= time) {
			currentState = WaitNPCStates.Done;
		}
	}

	void Done_Enter(){
		Debug.Log("[Wait NPC] Waiting is over");
		Globals.SetDailyFlag(attachedEvent.name);
		Globals.Rewards(attachedEvent.rewards);
		Destroy(gameObject);
	}
}
