/*
 * Game is a scene-wide singleton that holds references to the main managers and runs the day
 * clock. The clock stores the day length in gameTime and counts elapsedTime up each frame, scaled
 * by TimeScale and stopped by PauseTime. The static helpers convert between HHMM "military" times
 * and clock seconds, assuming 600 game minutes (0800 to 1800) per day, so one game minute lasts
 * DaysHandler.GetDayTime() / 600 seconds. Awake must run before other code reads Instance or
 * PlayerTransform, and Start subscribes to reward and scene-load events that OnDestroy removes.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using BehaviorDesigner.Runtime;
using System.Linq;

public class Game : MonoBehaviour {

	/// <summary>
	/// A second assignment logs an error but still replaces the stored instance.
	/// </summary>
	public static Game Instance {
		get { return _instance;}
		private set	{
			if(_instance != null) {
				Debug.LogError("[Game] Singleton already set");
			}
			
			_instance = value;
		}
	}

	public static Transform PlayerTransform { get; set; }

	public bool TimePaused { get; private set; }

	List<OverlayElement> overlayElements = new List<OverlayElement>();

	/// <summary>Tell the game manager that an overlay element is being displayed.</summary>
	/// <param name="oe">Object that is calling this method.</param>
	public void AddOverlayElement (OverlayElement oe){
		// The Contains check keeps each element in the list at most once, so the count equals the
		// number of distinct elements shown.
		if(!overlayElements.Contains(oe)) overlayElements.Add(oe);
	}

	/// <summary>Tell the game manager that an overlay element is no longer being displayed.</summary>
	/// <param name="oe">Object that is calling this method.</param>
	public void RemoveOverlayElement(OverlayElement oe){
		if(overlayElements.Contains(oe)) overlayElements.Remove(oe);
	}

	/// <summary>Returns true if there's an overlay element being shown.</summary>
	public bool IsOverlayElementActive() {return overlayElements.Count > 0? true: false;}

	/// <summary>
	/// Filled by OnSceneLoaded, and only when the loaded scene has a StoryManager.
	/// </summary>
	[HideInInspector] public StoryManager storyManager;
	[HideInInspector] public TrafficManager trafficManager;
	[HideInInspector] public CrowdGenerator crowdGenerator;
	[HideInInspector] public People people;
	
	public Player PC;
	public GameScenesManager sceneManager;
	public GameCamera gameCamera;
	public OutlineEffect outline;
	public ShadowEffect shadows;
	public ScreenFader screenFader;
	public GUIHelpers guiHelpers;
	public Conversations conversations;
	public IntercomGUI intercomGUI;
	public GameObject[] gameCanvases;
	public GameObject gamePaused;
	public RawImage playerImage;
	public VideoClip beatCatVideo;
	public CutsceneManager cutsceneManager;
	public ExBTrees trees;

	VideoPlayer videoPlayer;

	/// <summary>
	/// Reads and writes go straight to sceneManager, so setting this property changes the game
	/// state at once.
	/// </summary>
	public GameState CurrentState {
		get { return sceneManager.GetCurrentState();}
		set { sceneManager.ChangeState(value); }
	}

	public static int TotalDays {
		get { return DaysHandler.GetTotalDays(); }
	}

	public int dayToLoad;

	public static bool IsNewGame;
	public static bool IsContinueGame;
	public static bool IsRewindDay;
	public static bool IsLoadGame;
	public static bool IsGameOver;
	/// <summary>
	/// Set by SetPause; PauseOnOff reads it to decide which way to toggle.
	/// </summary>
	public static bool IsPaused;

	public static int RewindTimeIndex;

	public const float UPDATE_FREQ = 0.2f;
	public const float DECISION_TIMEOUT = 10;
	const float TEXT_SPEED = 0.08f;

	public static int DisplayScale { get; set; }

	CV_Camera collidersPainter;
	
	/// <summary>
	/// gameTime is the day length in clock seconds; elapsedTime is how far into it the clock has
	/// run and may pass gameTime, so readers clamp it.
	/// </summary>
	float gameTime;
	float elapsedTime;
	
	public List<Actor> highlightedActors = new List<Actor>();

	/// <summary>
	/// Needs Instance to be set; switches every canvas in gameCanvases together.
	/// </summary>
	public static void EnableGUI(bool enable) {
		foreach(GameObject go in Instance.gameCanvases) {
			go.gameObject.SetActive(enable);
		}
	}

	/// <summary>
	/// Duration is length × 0.08 × (100 / speed), at least 0.5 s: 50 characters at speed 100 gives
	/// 4.0 s, at speed 200 gives 2.0 s. A speed of 0 is written back as 100 before dividing.
	/// </summary>
	public static float TextVisibleTime(int length) {

		if(Conversations.conversationSpeedValue == 0f) {
			Conversations.conversationSpeedValue = 100f;
		}

		return Mathf.Max(0.5f, length * TEXT_SPEED * (100f / Conversations.conversationSpeedValue));
	}

	public static bool ValidateTime(int time) {
		// Both ends are inclusive, so 0800 and 1800 are valid.
		if(time < 800 || time > 1800) {
			return false; // time is not a part of the game day
		}

		return true;
	}

	/// <summary>
	/// Carries minutes of 60 or more into the hour: 1075 gives hours 10, minutes 75 % 60 = 15, plus
	/// 75 / 60 = 1 hour, so 1115.
	/// </summary>
	public static int CorrectMilitaryTime(int time) {
		int hours = time/100;
		int minutes = time%100%60;
		hours += (time%100)/60;
		return hours*100 + minutes;
	}

	/// <summary>
	/// Turns a plain minute count into HHMM and converts it with no start offset: 90 minutes
	/// becomes 0130, then 90 game minutes of clock seconds.
	/// </summary>
	public static float MilitaryMinutesToSeconds(int minutes) {
		int hours = minutes/60;
		int min = minutes%60;
		return MilitaryTimeToSeconds(hours*100 + min, 0);
	}

	/// <summary>
	/// Treats the argument as an HHMM duration added to the current game time: at 0950, adding 0020
	/// gives 0970, which is corrected to 1010.
	/// </summary>
	public static int AddTime(int time) {
		time = CorrectMilitaryTime(time);
		int hours = time / 100;
		int min = time % 100;
		return CorrectMilitaryTime(Game.CurrentGameTime() + (hours * 100) + min);
	}

	/// <summary>
	/// Returns game minutes from now until the given HHMM time, or 0 if it has passed: target 1030
	/// at 1000 gives 630 − 600 = 30.
	/// </summary>
	public static int SubtractTime(int time) {
		int calc_time = TimetoMinutes(time) - TimetoMinutes(Game.CurrentGameTime());
		if (calc_time<0) {
			calc_time = 0;
		}
		return calc_time;
	}

	/// <summary>
	/// Subtracts the day start (0800 by default), clamps at 0, then scales minutes by the seconds
	/// per game minute. With a 1200 s day the factor is 2, so 1030 becomes 0230, 150 minutes and
	/// 300 s; 0750 gives 0.
	/// </summary>
	public static float MilitaryTimeToSeconds(int time, int startAdjust = 800) {
		time = Mathf.Max(time - startAdjust, 0);
		int hours = time/100;
		int minutes = time%100%60;
		hours += (time%100)/60;
		float factor = DaysHandler.GetDayTime() / 600f;
		return ((hours * 60) + minutes) * factor;
	}

	public static float MilitaryMinuteInSeconds() {
		return DaysHandler.GetDayTime() / 600f;
	}

	/// <summary>
	/// Inverse of MilitaryTimeToSeconds, truncating to whole minutes: with a 1200 s day, 300 s
	/// gives 150 minutes, 0230, plus 800 = 1030.
	/// </summary>
	public static int SecondsToMilitaryTime(float seconds, int startAdjust = 800) {
		float factor = 600f / DaysHandler.GetDayTime();
		int mins = (int)(seconds * factor);
		return ((mins/60) * 100 + (mins%60)) + startAdjust;
	}

	public static int CurrentGameTime() {
		// Uses the clamped elapsed time, so when gameTime equals the day length the result stops
		// at 1800.
		return Game.SecondsToMilitaryTime(Instance.GetElapsedTime());
	}

	/// <summary>
	/// No carrying is done, so minutes above 59 are counted as given: 1030 gives 630.
	/// </summary>
	public static int TimetoMinutes (int time) {
		int hours = time / 100;
		int minutes = time % 100;
		return (hours * 60) + (minutes);
	}

	/// <summary>
	/// Returns null for a null or empty list; otherwise the nearest transform. The strict
	/// comparison means a tie with the first element keeps that element.
	/// </summary>
	public static Transform GetClosest(Transform single, List<Transform> list) {
		if(list == null || list.Count == 0) {
			return null;
		}
		float distance;
		Vector3 position = single.position;
		var closest = list[0];
		distance = Vector3.Distance(closest.position, position);
		
		float min = distance;
		for (int i = list.Count - 1; i >= 0; i--) {
			var p = list[i];
			distance = Vector3.Distance (p.position, position);
			if (distance < min) {
				closest = p;
				min = distance;
			}
		}
		return closest;
	}

	/// <summary>
	/// Picks a point up to ±10 × rndmodX across and ±5 × rndmodY up or down from pos, shifted by
	/// the offsets, and accepts it once the player's walkmesh reports it valid. After 10 rejected
	/// draws the last point is returned whether valid or not.
	/// </summary>
	public static Vector2 DrawRandomVectorNearToPosition(Vector2 pos, float rndmodX = 1, float rndmodY = 1, float offsetX = 0, float offsetY = 0) {
		Vector2 checkPos;
		int cnt = 0;

		while(true) {
			checkPos = new Vector2(pos.x + UnityEngine.Random.Range(-10.0f, 10.0f) * rndmodX + offsetX, pos.y + UnityEngine.Random.Range(-5.0f, 5.0f ) * rndmodY + offsetY);
			if (Instance.PC.walkmesh.PointIsValid(checkPos)){
				break;
			}
			else {
				cnt++;
				if (cnt == 10) {
					break;
				}
				continue;
			}
		}

		return checkPos;
	}

	public static void ShowColliders(bool show) {
		Instance.collidersPainter.enabled = show;
	}

	/// <summary>
	/// Sets the singleton first so that later Start methods and static helpers can use Instance;
	/// collider drawing starts off.
	/// </summary>
	void Awake() {
		Instance = this;
		Globals.ProcessingEnabled = false;
		TimeScale = 1.0f;
		DisplayScale = 1;

		PlayerTransform = PC.transform;

		collidersPainter = gameCamera.GetComponent<CV_Camera>();
		videoPlayer = GetComponent<VideoPlayer>();
		collidersPainter.enabled = false;
	}

	/// <summary>
	/// A new CutsceneManager object is created only when none named so exists in the scene;
	/// otherwise the current cutsceneManager field is used. Init runs in both cases.
	/// </summary>
	public void CreateCutscene(string cutsceneName){
		if (!GameObject.Find("CutsceneManager")){
			cutsceneManager = null;
			var cutsceneHandler = new GameObject("CutsceneManager");
			cutsceneManager = cutsceneHandler.AddComponent<CutsceneManager>();
		}
		cutsceneManager.Init(cutsceneName);
	}

	void Start() {
		Application.runInBackground = true;
		
		// Locale order: the saved preference, else the mapped platform language, then "en-us" if
		// the result is not among the allowed languages. A "dev" locale or ForceLocale skips all
		// of this.
		if(GameSettings.LocaleID != "dev" && !GameSettings.ForceLocale) {
			if (PlayerPrefs.HasKey("localeID")) GameSettings.LocaleID = PlayerPrefs.GetString("localeID"); 
			else GameSettings.LocaleID = Strings.LanguageToCode(Strings.GetSteamLanguage());
			if (!IsLanguageAllowed(GameSettings.LocaleID)) GameSettings.LocaleID = "en-us";
		}

		Globals.CurrentDay = GameSettings.CustomStartDay;
		CurrentState = GameState.Initialization;

		Strings.ChangeLanguage(Strings.CodeToLanguage(GameSettings.LocaleID));

		// Placeholder length; GameLevelController's Initialize_Exit resets the clock to the real
		// day length.
		ResetTimer(600);
		Globals.RewardsHandlers += HandleSlotMenuRewards;

		UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
	}

	/// <summary>
	/// Compares against the values of GameSettings.Languages, not its keys.
	/// </summary>
	private bool IsLanguageAllowed(string localeID) {
		for(int i = 0; i < GameSettings.Languages.Values.Count; i ++) {
			if (GameSettings.Languages.Values.ElementAt(i) == localeID) return true;
		}
		return false;
	}

	/// <summary>
	/// Processing stays off until GameLevelController's Initialize_Exit turns it back on. In a
	/// scene without a StoryManager, the three manager fields keep their previous values.
	/// </summary>
	void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
		Globals.ProcessingEnabled = false;

		storyManager = FindObjectOfType<StoryManager>();
		if(storyManager != null) {
			people = FindObjectOfType<People>();
			crowdGenerator = FindObjectOfType<CrowdGenerator>();
			trafficManager = FindObjectOfType<TrafficManager>();
		}
		Belt.Instance.IsActive = true;
		ParkingSlotMenu.IsPSlotSearchBtnActive = true;
	}

	void OnDestroy() {
		Globals.RewardsHandlers -= HandleSlotMenuRewards;
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
	}

	/// <summary>
	/// Each argument is an "enable:" or "disable:" command for one parking-slot menu button;
	/// unknown strings are ignored. "tickets" maps to the key "ticket", and only "search" also sets
	/// IsPSlotSearchBtnActive.
	/// </summary>
	void HandleSlotMenuRewards(List<string> arguments) {
		for(int i=0; i<arguments.Count; i++) {
			switch(arguments[i]) {
			case "enable:search" :
				Debug.Log("[Parking Slot Menu] Search enabled");
				ParkingSlotMenu.IsPSlotSearchBtnActive = true;
				ParkingSlotMenu.buttons["search"] = true;
				break;
			case "disable:search" :
				Debug.Log("[Parking Slot Menu] Search disabled");
				ParkingSlotMenu.IsPSlotSearchBtnActive = false;
				ParkingSlotMenu.buttons["search"] = false;
				break;
			case "enable:tires" :
				Debug.Log("[Parking Slot Menu] Tires enabled");
				ParkingSlotMenu.buttons["tires"] = true;
				break;
			case "disable:tires" :
				Debug.Log("[Parking Slot Menu] Tires disabled");
				ParkingSlotMenu.buttons["tires"] = false;
				break;
			case "enable:lights" :
				Debug.Log("[Parking Slot Menu] Lights enabled");
				ParkingSlotMenu.buttons["lights"] = true;
				break;
			case "disable:lights" :
				Debug.Log("[Parking Slot Menu] Lights disabled");
				ParkingSlotMenu.buttons["lights"] = false;
				break;
			case "enable:plates" :
				Debug.Log("[Parking Slot Menu] Plates enabled");
				ParkingSlotMenu.buttons["plates"] = true;
				break;
			case "disable:plates" :
				Debug.Log("[Parking Slot Menu] Plates disabled");
				ParkingSlotMenu.buttons["plates"] = false;
				break;
			case "enable:tickets" :
				Debug.Log("[Parking Slot Menu] Tickets enabled");
				ParkingSlotMenu.buttons["ticket"] = true;
				break;
			case "disable:tickets" :
				Debug.Log("[Parking Slot Menu] Tickets disabled");
				ParkingSlotMenu.buttons["ticket"] = false;
				break;
			}
		}
	}

	/// <summary>
	/// Scales only this class's day clock, separately from Unity's Time.timeScale.
	/// </summary>
	public float TimeScale { get; set; } // Time dilation factor, good for slo-mo

	/// <summary>
	/// Remaining clock time, clamped to 0; GameLevelController ends the day when this reaches
	/// exactly 0.
	/// </summary>
	public float GetTime() {
		if(elapsedTime > gameTime) {
			return 0.0f;
		}
		return gameTime - elapsedTime;
	}

	public float GetElapsedTime() {
		if(elapsedTime > gameTime) {
			return gameTime;
		}
		return elapsedTime;
	}

	/// <summary>
	/// Values beyond the day length are clamped to it; no lower bound is applied.
	/// </summary>
	public void SkipToTime(float value) {
		if(value > gameTime) {
			value = gameTime;
		}
		elapsedTime = value;
	}

	/// <summary>
	/// Also resets TimeScale to 1, so slow motion does not carry into a new day.
	/// </summary>
	public void ResetTimer(int value) {
		gameTime = value;
		elapsedTime = 0.0f;
		TimeScale = 1.0f;
	}

	/// <summary>
	/// Stops only this class's clock; Unity's Time.timeScale is untouched.
	/// </summary>
	public void PauseTime(bool value) {
		TimePaused = value;
	}

	public void EnableBehaviors() {
		List<BehaviorManager.BehaviorTree> behaviors = BehaviorManager.instance.BehaviorTrees;
		for(int i = 0; i < behaviors.Count; i++) {
			behaviors[i].behavior.EnableBehavior();
		}
	}

	public void DisableBehaviors() {
		List<BehaviorManager.BehaviorTree> behaviors = BehaviorManager.instance.BehaviorTrees;
		for(int i = 0; i < behaviors.Count; i++) {
			behaviors[i].behavior.DisableBehavior();
		}
	}

	public bool beatCat = false;

	/// <summary>
	/// beatCat is set before preparing, so another in-game pause during preparation does not start
	/// a second movie. The loop waits one frame per check until the clip is ready, then shows its
	/// texture in playerImage.
	/// </summary>
	IEnumerator PlayMovie(){
		videoPlayer.playOnAwake = false;
		videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
		videoPlayer.source = VideoSource.VideoClip;
		videoPlayer.clip = beatCatVideo;
		beatCat = true;
		videoPlayer.Prepare();
		while (!videoPlayer.isPrepared){
			yield return null;
		}	
		playerImage.texture = videoPlayer.texture;
		videoPlayer.Play();
		videoPlayer.isLooping = true;
		playerImage.color = Color.white;
		Debug.Log("[Game] Beat Cat Mode ON");	
	}

	void StopMovie(){
		videoPlayer.Stop();
		playerImage.color = Color.black;
		beatCat = false;
		Debug.Log("[Game] Beat Cat Mode OFF");	
	}

	/// <summary>
	/// Pausing sets Unity's time scale close to zero rather than to zero. The movie overlay is
	/// driven only when inGame is true: it starts on pause if not already playing and stops on
	/// resume only if it is playing.
	/// </summary>
	public void SetPause(bool activate, bool inGame = false) {
		if (activate) {
			Time.timeScale = 0.0000001f;
			IsPaused = true;
			Belt.Instance.CheckElementAvailability();
			if (inGame && !beatCat) {
				screenFader.Black();
				playerImage.gameObject.SetActive(true);
				StartCoroutine(PlayMovie());
			}
			Debug.Log("[Game] Paused");
		} else {
			Time.timeScale = 1.0f ;
			IsPaused = false;
			if (inGame && beatCat) {
				StopMovie();
				screenFader.Clear();
				playerImage.gameObject.SetActive(false);
			}
			Debug.Log("[Game] Unpaused");
		}
	}

	public void PauseOnOff(){
		if (Game.IsPaused)
			SetPause (false, true);
		else
			SetPause (true, true);
	}

	/// <summary>
	/// Needs an exact, case-sensitive match with one argument.
	/// </summary>
	public static bool IsCommandLineOptionPresent(string option) {
		string[] arguments = Environment.GetCommandLineArgs();
		for(int i = 0; i < arguments.Length; i++) {
			if(arguments[i] == option) {
				return true;
			}
		}
		return false;
	}

    void Update() {
		// The pause key works only during actual play: no menu open, game state Game, level
		// controller in PlayGame and no active cutscene.
		if (GlobalInput.GetKeyDown(KeyCode.P) || GlobalInput.GetKeyDown(KeyCode.Pause)) {
            if ( (Menus.Instance.GetCurrentState() == InGameMenuState.Hidden || Menus.Instance.GetCurrentState() == InGameMenuState.Initialized)  && Instance.CurrentState == GameState.Game && GameLevelController.Instance.GetCurrentState() == GameLevelControllerState.PlayGame && !CutsceneManager.IsActive) {
                PauseOnOff();
			}
		}

		if(!TimePaused) {
			elapsedTime += Time.deltaTime * TimeScale;
		}

		if(GameSettings.ExpoMode) {
			if(CurrentState == GameState.Game || CurrentState == GameState.Briefing || CurrentState == GameState.Debriefing || CurrentState == GameState.GameOver) {
                if(GlobalInput.GetKey(KeyCode.LeftControl) || GlobalInput.GetKey(KeyCode.LeftAlt)) {
					if(GlobalInput.GetKeyDown(KeyCode.Comma)) {
						Debug.Log("[Menus] Forced game reset");
						// While SkipTime is active the reset is refused, and the return also skips
						// the rest of this frame's Update.
						if(SkipTime.IsActive) {
							return;
						}
						Globals.ClearSavedGames();
						Globals.ClearCurrentScene();
						CurrentState = GameState.MainMenu;
					}
				}
			}
		}

		if(GameSettings.EnableDebugKeys) {
			// The bracket keys step Unity's time scale by whole units and clamp it between 1 and
			// 5.
			if(GlobalInput.GetKeyDown(KeyCode.LeftBracket)) {
				Time.timeScale --;	
				if (Time.timeScale < 1) { Time.timeScale = 1;}
			}
			if(GlobalInput.GetKeyDown(KeyCode.RightBracket)) {
				Time.timeScale ++;	
				if (Time.timeScale > 5) { Time.timeScale = 5;}
			}
		}

		if(Globals.Sleep > 0) {
			// Sleep counts down in milliseconds, truncating each frame: a 0.0166 s frame takes off
			// 16.
			Globals.Sleep = Mathf.Max(0, Globals.Sleep - (int)(Time.deltaTime * 1000));
		}
    }

	private static Game _instance = null;

	/// <summary>
	/// GameLevelController reads Globals.EndDay against these values to choose how the day ends and
	/// which game state follows.
	/// </summary>
	public enum EndDayReasons {
		None,
		GameOver,
		Restart,
		Abort,
		AbortNoFadeOut,
		MainMenu,
		DemoEnd,
	}
}
