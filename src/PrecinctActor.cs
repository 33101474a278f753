/*
 * Makes a precinct character clickable and gives it a timed speech bubble. Hovering shows a
 * highlight, and clicking hands the actor to its Precinct. Show spawns a bubble from the "Bubbles"
 * pool, and Update hides it once its timeout runs out, a click or Space skips it, or fast briefing
 * is on.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Linq;
using PathologicalGames;

public class PrecinctActor : MonoBehaviour
{
	public Bubble.Placement placement;
	public Precinct precinct;
	
	private Transform bubbleHandle;
	private Transform bubbleAnchor;
	private Bubble bubble;
	private bool visible, justPressed;
	/// <summary>
	/// Seconds left before the bubble hides itself: text time plus 0.3.
	/// </summary>
	private float timeout;
	/// <summary>
	/// Seconds since Show; skipping is ignored until it reaches 0.3.
	/// </summary>
	private float deadZone;

	public GameObject highlight;
	public GameObject marker;

	public bool BubbleVisible { get { return visible; } }

	public bool actorEnabled;

	void Awake()
	{
		bubbleAnchor = transform;
	}

	void Start()
	{
		visible = false;
		name = name.ToLower();
	}

	void OnMouseEnter()
	{
		if (actorEnabled && !highlight.activeSelf && !Game.IsPaused)
		{
			highlight.SetActive(true);
		}
	}

	void OnMouseExit()
	{
		highlight.SetActive(false);
	}

	void OnMouseDown()
	{
		if (actorEnabled)
		{
			if (precinct != null)
			{
				precinct.Act(this);
				justPressed = true;
			}
			else
				Debug.LogErrorFormat("[Brief Actor] No Brief attached to '{0}'", name);
		}
	}

	public void Show(string message)
	{
		// Closes the current bubble first so only one stays open.
		if (visible) Hide();
		
		bubbleHandle = PoolManager.Pools["Bubbles"].Spawn("SpeechBubble");
		bubble = bubbleHandle.gameObject.GetComponent<Bubble>();
		bubble.AddText(message);
		bubble.Show(bubbleAnchor, placement);
		timeout = Game.TextVisibleTime(message.Length) + 0.3f;
		deadZone = 0.0f;
		visible = true;
	}
	
	public void Hide()
	{
		// Needs a prior Show, since bubble is null until then.
		bubble.CloseWindow();
		visible = false;
	}

	public void EnableButton(bool enable)
	{
		actorEnabled = enable;
		marker.SetActive(enable);
	}

	void Update()
	{
		if (visible)
		{
			// Timer to hide bubbles, and to prevent player from spamming click
			deadZone = deadZone + Time.deltaTime;
			timeout = Mathf.Max(0.0f, timeout - Time.deltaTime);

			// justPressed blocks skipping on the Update after a click that acted, so that click
			// does not also close the new bubble.
			if (!justPressed && deadZone >= 0.3f) // Wait after action, or it's too fast
			{
				if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || GlobalInput.GetKeyDown(KeyCode.Space))
				{
					timeout = 0.0f;
				}
			}
			if (timeout == 0.0f || GameSettings.FastBriefing)
			{ 
				Hide();
			}
			if (justPressed)
			{
				justPressed = false;
			}
		}
	}
}
