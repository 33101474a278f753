using UnityEngine;

/// <summary>
/// One window of a burning building; it fades in a burnt sprite over a random duration and reports
/// heat-up and burn-out through callbacks.
/// </summary>
public class FireWindow : MonoBehaviour, IFireObject {

	public FireBuilding fireBuilding;
	public ParticleSystem PSRoot;
	public ParticleSystem PSSparks;
	public ParticleSystem PSTopFire;
	public ParticleSystem PSSmoke;
	public ParticleSystem PSBottomFire;
	public SpriteRenderer burntWindow;  // sprite to show, while window's burning

	private ParticleSystemRenderer PSSparksRenderer;
	private ParticleSystemRenderer PSTopFireRenderer;
	private ParticleSystemRenderer PSSmokeRenderer;
	private ParticleSystemRenderer PSBottomFireRenderer;

	[HideInInspector]
	public bool isBurning;

	[HideInInspector]
	public bool isLast;

	System.Action<bool> OnWindowBurntCallback;
	System.Action OnWindowHeatUpCallback;

	bool isHeatedUp;
	float fireDuration;				// fire duration
	float fireDurationLeft; 		// fire duration
	float fireDurationRatio; 		// fire duration
	float minFireDuration;
	float maxFireDuration;
	float putOutFireDuration;
	const float heatUpThreshold = 0.75f;

	void Start() {
		PSSparksRenderer = PSSparks.GetComponent <ParticleSystemRenderer>();
		PSTopFireRenderer = PSTopFire.GetComponent <ParticleSystemRenderer>();
		PSSmokeRenderer = PSSmoke.GetComponent <ParticleSystemRenderer>();
		PSBottomFireRenderer = PSBottomFire.GetComponent <ParticleSystemRenderer>();
	
	    PSSparksRenderer.sortingLayerName = "Fire";
		PSTopFireRenderer.sortingLayerName = "Fire";
		PSSmokeRenderer.sortingLayerName = "Fire";
		PSBottomFireRenderer.sortingLayerName = "Fire";
		burntWindow.sortingLayerName = "Fire";

		// Within the "Fire" layer, fire sits above sparks, sparks above smoke, and the burnt
		// sprite lowest so flames cover it.
		PSSparksRenderer.sortingOrder = 3;
		PSTopFireRenderer.sortingOrder = 4;
		PSSmokeRenderer.sortingOrder = 2;
		PSBottomFireRenderer.sortingOrder = 4;
		burntWindow.sortingOrder = 1;
	}

	/// <summary>
	/// Reset to fully transparent on every enable, so a reused window starts unburnt.
	/// </summary>
	void OnEnable() {
		// make burntWindow transparent
		burntWindow.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
	}

	// will begin the timer for gradual fade to burnt window and 
	// invokes callbacks when it changes appearence or window burnt out completely
	public void StartFire(System.Action OnWindowHeatUpCallback, System.Action<bool> OnWindowBurntCallback) {
		// get min and max fire duration from events

		minFireDuration = fireBuilding.fireManager.storyEvent.aux[2];
		// The story event's aux values 2, 3 and 4 are read as minimum duration, maximum duration
		// and the time left once the fire is put out, all in seconds.
		maxFireDuration = fireBuilding.fireManager.storyEvent.aux[3];
		putOutFireDuration = fireBuilding.fireManager.storyEvent.aux[4];

		// Both fields start equal, so the burnt-sprite alpha starts at 0 and reaches 1 as the time
		// left runs out.
		fireDurationLeft = fireDuration = Random.Range (minFireDuration, maxFireDuration);
		this.OnWindowBurntCallback = OnWindowBurntCallback;
		this.OnWindowHeatUpCallback = OnWindowHeatUpCallback;

		// begin fire FX
		PSRoot.Play(true);
		// Update does nothing until this is set.
		isBurning = true;
		isHeatedUp = false;
	}

	// called when the window is burnt down
	public void WindowBurnt() {
		// Stop(true) also stops the child particle systems under the root.
		PSRoot.Stop(true);

		// call the callback
		if(OnWindowBurntCallback != null) OnWindowBurntCallback(isLast);
	}

	public GameObject GetObject() {
		return gameObject;
	}

	public void PutOutFire() {
		// Only ever shortens the remaining time; with 10 seconds left and a put-out time of 3 it
		// becomes 3, while 2 seconds left stays 2.
		if (fireDurationLeft > putOutFireDuration) fireDurationLeft = putOutFireDuration;
	}

	void Update () {
		if (!isBurning) return;	// return if window is not burning

		if(fireDurationLeft > 0.0f) {
			// fire duration
			fireDurationLeft -= Time.deltaTime;
			// With a duration of 20 seconds and 10 left the ratio is 0.5, which is past the 0.75
			// heat-up threshold and gives an alpha of 0.5.
			fireDurationRatio = fireDurationLeft / fireDuration;
	        // isHeatedUp makes the heat-up callback fire only once per StartFire.
	        if(fireDurationRatio < heatUpThreshold && !isHeatedUp){
	           if(OnWindowHeatUpCallback != null) OnWindowHeatUpCallback();
	           isHeatedUp = true;
	        }

			// alpha
			burntWindow.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - fireDurationRatio);
		}
		else {
			// Cleared before the callback so the burn-out branch runs only once.
			isBurning = false;
			WindowBurnt();
			// Callbacks are dropped after burn-out so a later StartFire must supply fresh ones.
			OnWindowBurntCallback = null;
			OnWindowHeatUpCallback = null;
		}
	}

	public bool IsBurning() {
		return isBurning;
	}
}
