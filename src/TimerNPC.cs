/*
 * Shows an on-screen countdown for a story event. Run sets a game-clock deadline and spawns a
 * pooled display, and Wait_Tick refreshes it each tick. If the leave conditions pass first the
 * event gives rewards; if the deadline passes first it gives penalties. Both paths despawn the
 * display and destroy the object.
 */
using UnityEngine;
using Prime31.StateKitLite;
using TMPro;
using PathologicalGames;
using System.Collections.Generic;

public enum TimerNPCStates {
	None,
	Wait,
	Exit,
	Timeout
}

public class TimerNPC : StateKitLite<TimerNPCStates> {

	public Story.Event attachedEvent;

	int time;
	float closeTime;
	string description;
	Transform display;
	RectTransform dispRT;
	TextMeshProUGUI text;

	public void Run(){
		initialState = TimerNPCStates.None;
		// The deadline is in HHMM form: now plus aux[0], normalized by CorrectMilitaryTime and
		// capped at 1755.
		int time = Game.CurrentGameTime() + Game.CorrectMilitaryTime(attachedEvent.aux[0]);
		time = Game.CorrectMilitaryTime(time);
		this.time = Mathf.Min(time, 1755);

		description = attachedEvent.conversations == null ? string.Empty : "<color=\"red\">"+ Game.Instance.conversations.GetLine(attachedEvent.conversations[0]) + "</color>";

		display = PoolManager.Pools["Timers"].Spawn("StoryTimer");
		text = display.GetComponentInChildren<TextMeshProUGUI>();
		dispRT = display.GetComponent<RectTransform>();

		UpdateAndPlace();
		currentState = TimerNPCStates.Wait;
		Debug.Log("[Timer NPC] " + text.text);
	}

	void UpdateAndPlace(){
		int conversionTime = Game.CurrentGameTime();
		// HHMM becomes minutes, e.g. 1412 turns into 14*60+12 = 852. A 1500 deadline is 900, which
		// leaves 48, shown as " :45" because the second field is rounded down to a multiple of 5.
		conversionTime = conversionTime / 100 * 60 + conversionTime % 100;
		int compareTime = time / 100 * 60 + time % 100;
		int remain = compareTime - conversionTime;
		int min = remain / 60;
		int sec = remain % 60 / 5 * 5;
		if(min == 0) text.text = description +  string.Format(" :{0:00}", sec);
		else text.text = description + string.Format(" {0}:{1:00}", min, sec);
		text.color = Color.Lerp(Color.white, Color.red, (Mathf.Cos(3 * Time.time % (Mathf.PI*2)) + 1) * 0.5f);
		// Stacks the timers by their order in the pool, 20 units apart starting from -80.
		List<Transform> list = new List<Transform>(PoolManager.Pools["Timers"]);
		int index = list.IndexOf(display);
		dispRT.anchoredPosition = new Vector2(0, -80 + index * 20);
	}

	void Wait_Tick(){
		UpdateAndPlace();
		// Leave conditions are tested first, so they win if the deadline also passes in the same
		// tick.
		if(Globals.CheckConditions(attachedEvent.conditionsLeave)) currentState = TimerNPCStates.Exit;
		else if (Game.CurrentGameTime() >= time) currentState = TimerNPCStates.Timeout;
	}

	void Exit_Enter(){
		Debug.Log("[Timer NPC] Timer exited before timeout");
		Globals.SetDailyFlag(attachedEvent.name);
		Globals.Rewards(attachedEvent.rewards);
		// Calls the Timeout cleanup directly to despawn the display and destroy the object.
		Timeout_Exit();
	}

	void Timeout_Enter(){
		UpdateAndPlace();
		Debug.Log("[Timer NPC] Time out");
		Globals.SetDailyFlag(attachedEvent.name);
		Globals.Penalties(attachedEvent.penalties);
		closeTime = Time.time;
	}

	void Timeout_Tick(){
		text.text = description + " :00";
		// Holds ":00" for just over a second, then switches to None, which runs Timeout_Exit.
		if(Time.time - closeTime > 1) currentState = TimerNPCStates.None;
	}

	void Timeout_Exit(){
		PoolManager.Pools["Timers"].Despawn(display);
		Destroy(gameObject);
	}
}
