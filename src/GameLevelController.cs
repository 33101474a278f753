/*
 * GameLevelController runs one game day as a StateKitLite state machine; the base class calls each
 * state's Enter, Tick and Exit methods by name. Initialize fast-forwards with the screen black,
 * then WaitForFadeIn waits for the fade-in and PlayGame runs until the clock reaches 0 or
 * Globals.EndDay is set. WaitForFadeOut (skipped for AbortNoFadeOut) leads to Finish, which hands
 * control back to Game's state and leaves the machine in None.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class GameLevelController : Prime31.StateKitLite.StateKitLite<GameLevelControllerState> {
	public static bool IsSpeedUpScale = false;
	TrafficManager trafficManager;
	Game game;

	public static event System.Action EndDay;

	bool noFadeout;

	const float TITLE_SHOW_TIME = 0.5f;
	const float SPEED_UP_TIME = 2.0f;
	public const float SPEED_UP_SCALE = 15;

	/// <summary>
	/// Instance is set even when no Game exists; the component is then disabled, so Unity stops
	/// calling its Update and no state ticks.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		Instance = this;
		if(Game.Instance == null) {
			enabled = false;
			return;
		}
	}

	public GameLevelControllerState GetCurrentState() {
		return currentState;
	}

	void Start() {
		game = Game.Instance;
		// Assigning initialState starts the machine in Initialize.
		initialState = GameLevelControllerState.Initialize;
	}

	float start;

	void Initialize_Enter() {
		Debug.Log("[Game Level Controller] Initialization (speed up)");
		trafficManager = FindObjectOfType<TrafficManager>();

		// Runs the day for two real seconds at 15 times speed behind a black screen, timed with
		// realtimeSinceStartup because scaled time runs fast. SaveStats(0) runs only on day 1.
		game.screenFader.Black();

		Globals.EndDay = Game.EndDayReasons.None;
		Globals.Stamina = 0;
		Globals.SaveStats(1);
		if (Globals.CurrentDay==1) {
			Globals.SaveStats(0);
		}
		IsSpeedUpScale = true;
		Time.timeScale = GameLevelController.SPEED_UP_SCALE;
		start = Time.realtimeSinceStartup;

		first = true;

		Analytics.CustomEvent("Gameplay Started", new Dictionary<string, object>{
			{"Day", Globals.CurrentDay}
		});
	}

	bool first;

	void Initialize_Tick() {
		// The first tick resets car stats and fills the parking slots once.
		if (first){
			Globals.CarStats.Reset();
			first = false;
			trafficManager.PopulateParkingSlots();
		}	
		if(Time.realtimeSinceStartup >= start + SPEED_UP_TIME) {
			currentState = GameLevelControllerState.WaitForFadeIn;			
		}

	}

	void Initialize_Exit() {
		Debug.Log("[Game Level Controller] Initialization done (normal speed)");
		Time.timeScale = 1.0f;
		IsSpeedUpScale = false;

		// The clock is set to the day length, then skipped to the start time: with a 1200 s day
		// and a start of 1000, SkipToTime gets 240 s.
		game.ResetTimer(0);
		game.ResetTimer(DaysHandler.GetDayTime());
		Debug.LogFormat("[Game Level Controller] Day {0} time: {1}", Globals.CurrentDay, DaysHandler.GetDayTime());
		game.SkipToTime(Game.MilitaryTimeToSeconds(GameSettings.CustomStartTime));

		game.screenFader.FadeIn();
		// Turns back on the processing that Game.OnSceneLoaded switched off.
		Globals.ProcessingEnabled = true;
	}

	void WaitForFadeIn_Tick() {
		if(game.screenFader.IsClear()) {
			currentState = GameLevelControllerState.PlayGame;
		}
	}

	void PlayGame_Enter() {
		Debug.Log("[Game Level Controller] PlayGame_Enter");
		trafficManager.IsParkingLaneStopped = false;

		Menus.EnableInGameMenu(true);
	}

	void PlayGame_Tick() {
		// The day ends when the clock runs out or any EndDay reason is set. EndDay listeners run
		// before the state change, and only AbortNoFadeOut skips the fade-out.
		if(game.GetTime() == 0 || Globals.EndDay != Game.EndDayReasons.None) {
			noFadeout = false;

			switch(Globals.EndDay) {
				case Game.EndDayReasons.GameOver:
					Debug.Log("[Game Level Controller] Game Over");
					break;
				case Game.EndDayReasons.Abort:
					Debug.Log("[Game Level Controller] Game aborted - finishing day");
					break;
				case Game.EndDayReasons.AbortNoFadeOut:
					Debug.Log("[Game Level Controller] Game aborted without fade out - finishing day");
					noFadeout = true;
					break;
				case Game.EndDayReasons.Restart:
					Debug.Log("[Game Level Controller] Restarting day");
					break;
				default:
					break;
			}

			if(game.GetTime() == 0) {
				Debug.Log("[Game Level Controller] Regular end of day - time is out");
			}

			if(EndDay != null) {
				EndDay();
			}

			if(!noFadeout) {
				currentState = GameLevelControllerState.WaitForFadeOut;
				game.screenFader.FadeOut();
			}
			else {
				currentState = GameLevelControllerState.Finish;
			}
		}
	}

	void PlayGame_Exit() {
		Menus.EnableInGameMenu(false);
		Debug.Log("[Game Level Controller] PlayGame_Exit");
	}

	void WaitForFadeOut_Tick() {
		if(game.screenFader.IsBlack()) {
			currentState = GameLevelControllerState.Finish;
		}
	}

	void Finish_Enter() {
		Debug.Log("[Game Level Controller] Finish_Enter");
		Globals.ClearCurrentScene();
		HardwareFX.CarLightsOff();

		Game.Instance.PC.AvatarTransform.gameObject.SetActive(false);
		Game.Instance.PC.ChangeState(PlayerState.Idle);

		if(NPCMarker.storyMarkers.Count > 0) {
			Debug.LogWarningFormat("[Game Level Controller] There's {0} undisposed marker(s) - purging", NPCMarker.storyMarkers.Count);
		}
		NPCMarker.storyMarkers.Clear();
		Globals.CarStats.Dump();
	
		// Restart returns to Briefing and GameOver goes to GameOver; every other reason, including
		// None at time-out, records analytics and goes to Debriefing.
		if(Globals.EndDay == Game.EndDayReasons.Restart) {
			game.CurrentState = GameState.Briefing;
		} else if (Globals.EndDay == Game.EndDayReasons.GameOver) {
			game.CurrentState = GameState.GameOver;
		} else {
			Analytics.CustomEvent("Gameplay Ended", new Dictionary<string, object>{
				{"Day", Globals.CurrentDay}
			});
			game.CurrentState = GameState.Debriefing;
		}
	}

	void Finish_Tick() {
		// Leaves the machine idle in None until it is set up again.
		currentState = GameLevelControllerState.None;
	}

	public static GameLevelController Instance = null;
}
