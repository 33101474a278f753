/*
 * Places a speech bubble beside a speaking Transform and offers a two-option choice. Show stores
 * the speaker, the requested placement and an anchor offset taken from its Actor. While a speaker
 * is set, Update recomputes the screen position every frame in UpdateWindowPlacement, which picks
 * a tail and shifts the bubble to stay inside the camera's left, right and top bounds. Choice
 * stores the picked option for GetChoice, and CloseWindow returns the bubble to the Bubbles pool.
 */
using UnityEngine;
using UnityEngine.UI;
using PathologicalGames;
using TMPro;

public class Bubble : MonoBehaviour
{
	public enum Placement
	{
		Bottom,
		BottomLeft,
		BottomRight,
		Left,
		Right
	}

	public GameObject tailBottom;
	public GameObject tailBottomLeft;
	public GameObject tailBottomRight;
	public GameObject tailLeft;
	public GameObject tailRight;
	public TextMeshProUGUI option1Text;
	public TextMeshProUGUI option2Text;
	public TextMeshProUGUI text;
	public Slider slider;
	public Color textNormal = Color.black;
	public Color textSelected = new Color(0.5f, 0.0f, 0.0f);
	public bool showDebug = false;

	// Runtime members
	private RectTransform bubble;
	private bool tails = false;
	private Placement _placement = Placement.Bottom;
	private Transform actor = null;
	private Vector3 anchorVector;

	// Tail sizes
	private Vector2 bSize, blSize, brSize, lSize, rSize;

	// Placement
	private int bubbleSize, bubbleHeight;
	private int leftBoundary, rightBoundary, topBoundary, leftEdge, rightEdge;
	private Vector2 sPosition, fPosition;
	private Vector3 wposition;
	private Placement attempted;

	private int _option = 0;

	public bool Open {
		get;
		set;
	}

	// Show a cloud tail
	void ShowTail (GameObject tail)
	{
		if (tail != null) tail.SetActive(true);
	}

	// Hide a cloud tail
	void HideTail (GameObject tail)
	{
		if (tail != null) tail.SetActive(false);
	}
	
	// Cache some sizes from the rect transforms
	void Awake ()
	{
		bubble = gameObject.GetComponent<RectTransform>();
		// A missing tail yields a zero size, so the placement math adds no offset for it.
		bSize = tailBottom ? tailBottom.GetComponent<RectTransform>().sizeDelta : Vector2.zero;
		blSize = tailBottomLeft ? tailBottomLeft.GetComponent<RectTransform>().sizeDelta : Vector2.zero;
		brSize = tailBottomRight ? tailBottomRight.GetComponent<RectTransform>().sizeDelta : Vector2.zero;
		lSize = tailRight ? tailRight.GetComponent<RectTransform>().sizeDelta : Vector2.zero;
		rSize = tailLeft ? tailLeft.GetComponent<RectTransform>().sizeDelta : Vector2.zero;
	}

	void OnGUI ()
	{
		if (showDebug)
		{
			GUILayout.BeginArea(new Rect(10, 30, 250, 250), GUI.skin.box);
			GUILayout.Label("Start position: " + sPosition);
			GUILayout.Label("Bubble size: " + bubbleSize);
			GUILayout.Label("Left boundary: " + leftBoundary);
			GUILayout.Label("Right boundary: " + rightBoundary);
			GUILayout.Label("Top boundary: " + topBoundary);
			GUILayout.Label("Final position: " + fPosition);
			GUILayout.Label("Left edge: " + leftEdge);
			GUILayout.Label("Right edge: " + rightEdge);
			GUILayout.EndArea();
		}
	}

	// Update window placement
	void UpdateWindowPlacement ()
	{
		// Hide all tails first
		HideTail(tailLeft);
		HideTail(tailRight);
		HideTail(tailBottom);
		HideTail(tailBottomLeft);
		HideTail(tailBottomRight);
		
		// The speaker's current position plus its anchor offset is re-read each frame, so the
		// bubble follows a moving speaker.
		wposition = actor.position + anchorVector;
		
		// Find screen coords of object
		int displayScale = Game.DisplayScale;
		sPosition = Camera.main.WorldToScreenPoint(wposition);
		// Screen pixels are divided by the display scale and rounded, so all later coordinates are
		// in scaled units.
		sPosition.x = Mathf.RoundToInt(sPosition.x / displayScale);
		sPosition.y = Mathf.RoundToInt(sPosition.y / displayScale);
		fPosition = new Vector2(sPosition.x, sPosition.y);
		
		// Cache width of text
		bubbleSize = (int)(bubble.sizeDelta.x);
		// This is the height above the pivot: a bubble 100 tall with a pivot y of 0.25 gives 75.
		bubbleHeight = (int)(bubble.sizeDelta.y - bubble.sizeDelta.y * bubble.pivot.y);
		leftBoundary = (int) Camera.main.WorldToScreenPoint(new Vector2(Game.Instance.gameCamera.viewportLeft, 0.0f)).x / displayScale;
		rightBoundary = (int) Camera.main.WorldToScreenPoint(new Vector2(Game.Instance.gameCamera.viewportRight, 0.0f)).x / displayScale;
		// The top bound sits 180 world units above the camera's y position.
		topBoundary = (int) Camera.main.WorldToScreenPoint(new Vector2(0.0f, Game.Instance.gameCamera.cameraTransform.position.y + 180)).y / displayScale;

		attempted = _placement;
		
		// Check which side of screen object is on
		if (fPosition.x >= rightBoundary) {
			attempted = Placement.Right;
		} else if (fPosition.x <= leftBoundary) {
			attempted = Placement.Left;
		}

		int attempts = 0;
		
		// Checking left/right placement
		if (attempted == Placement.Left)
		{
			fPosition.x = leftBoundary + bubbleSize/2 + lSize.y;
		} else if (attempted == Placement.Right) {
			fPosition.x = rightBoundary - bubbleSize/2 - rSize.y;
		} else {
			HideTail(tailBottom);
			HideTail(tailBottomLeft);
			HideTail(tailBottomRight);
			
			// The loop tries at most three placements, switching tails to move the bubble away
			// from the edge it crosses, then falls back to Bottom. For example, with bubbleSize
			// 200, bounds 0 to 640 and speaker x 600, Bottom spans 500 to 700 and crosses the
			// right bound. BottomRight then centres at 500, spans 400 minus the tail width to 600,
			// and fits.
			while (true)
			{
				attempts++;
				
				if (attempts > 3)
				{
					// Parse finally
					ShowTail(tailBottom);
					attempted = Placement.Bottom;
					break;
				}
				
				switch (attempted)
				{
					case Placement.Bottom:
						fPosition.x = sPosition.x;
						break;
					case Placement.BottomLeft:
						// bubbleSize is an int, so /2 truncates: a bubble 201 wide shifts by 100.
						fPosition.x = sPosition.x + bubbleSize/2;
						break;
					case Placement.BottomRight:
						fPosition.x = sPosition.x - bubbleSize/2;
						break;
				}
				
				// Do checks
				if (attempted == Placement.BottomLeft)
				{
					leftEdge = (int)(fPosition.x - bubbleSize/2);
					rightEdge = (int) (fPosition.x + bubbleSize/2 + blSize.x);
					
					if (rightEdge > rightBoundary)
						attempted = Placement.Bottom;
					else
						break;
					
				} else if (attempted == Placement.BottomRight) {
					leftEdge = (int)(fPosition.x - bubbleSize/2 - brSize.x);
					rightEdge = (int)(fPosition.x + bubbleSize/2);
					
					if (leftEdge < leftBoundary)
						attempted = Placement.Bottom;
					else
						break;
				} else {
					leftEdge = (int)(fPosition.x - bubbleSize/2);
					rightEdge = (int)(fPosition.x + bubbleSize/2);
					
					if (rightEdge > rightBoundary)
						attempted = Placement.BottomRight;
					else if (leftEdge < leftBoundary)
						attempted = Placement.BottomLeft;
					else
						break;
				}
			}
		}
		
		// Show correct tail
		switch (attempted)
		{
			case Placement.Bottom:
				ShowTail(tailBottom);
				fPosition.y = fPosition.y + bSize.y;
				break;
			case Placement.BottomLeft:
				ShowTail(tailBottomLeft);
				fPosition.y = fPosition.y + blSize.y;
				break;
			case Placement.BottomRight:
				ShowTail(tailBottomRight);
				fPosition.y = fPosition.y + brSize.y;
				break;
			case Placement.Left:
				ShowTail(tailLeft);
				break;
			case Placement.Right:
				ShowTail(tailRight);
				break;
		}
		
		// Place it
		fPosition.x = Mathf.RoundToInt(fPosition.x);
		fPosition.y = Mathf.RoundToInt(fPosition.y);

		// The bubble shifts down so its top ends one unit under the bound: y 300, height 75 and
		// bound 360 give y 284 and a top of 359.
		if (fPosition.y + bubbleHeight > topBoundary)
			fPosition.y = fPosition.y - ((fPosition.y + bubbleHeight) - topBoundary) - 1f;
		
		bubble.anchoredPosition = fPosition;
	}
	
	void OnSpawned ()
	{
		// Move the bubble off to the right, sometimes you get a frame updating before hiding it
		GUIHelpers.SetAnchoredPosition(bubble, new Vector2(Screen.width + 1000, 0));
		actor = null;

		// Hide us for starters
		gameObject.SetActive(false);
	}
	
	public void AddText (string message)
	{
		// Set the text of the bubble
		if (text != null) {
			text.text = message;
		}
	}
	
	public void AddOptions (string option1, string option2)
	{
		// Set the text of each option
		if (option1Text != null) {
			option1Text.text = option1;
		}
		
		if (option2Text != null) {
			option2Text.text = option2;
		}

		// The choice resets to 0, so GetChoice returns 0 until Choice is called for the new
		// options.
		_option = 0;
		OptionExit(0);
	}
	
	public void Show (Transform speaker, Placement placement)
	{
		if (speaker != null) {
			actor = speaker;
			_placement = placement;

			Actor a = speaker.gameObject.GetComponent<Actor>();
			if (a)
				anchorVector = a.GetBubbleAnchor();
			else
				anchorVector = Vector3.zero;

			// In recording mode the object stays inactive, so Update and placement do not run, yet
			// Open is still set.
			if (!GameSettings.RecordingMode)
			{
				gameObject.SetActive(true);
			}

			Open = true;
		}
	}
	
	public void OptionEnter (int option)
	{
		// Any value other than 1 highlights the second option.
		if (option == 1) {
			option1Text.color = textSelected;
		} else {
			option2Text.color = textSelected;
		}
	}
	
	public void OptionExit (int option)
	{
		// The argument is ignored, and both options return to the normal color.
		option1Text.color = textNormal;
		option2Text.color = textNormal;
	}
	
	public void MouseEnter ()
	{
		CustomCursor.Instance.SetLocalCursor(CustomCursor.Cursors.Arrow);
	}
	
	public void MouseExit ()
	{
		CustomCursor.Instance.RestoreDefaultCursor();
	}
	
	public void Choice(int option)
	{
		_option = option;
	}
	
	public int GetChoice()
	{
		return _option;
	}
	
	public void CloseWindow ()
	{
		// OnSpawned resets the position, actor and active state when the pool hands this bubble
		// out again.
		PoolManager.Pools["Bubbles"].Despawn(transform);
		Open = false;
		actor = null;
	}
	
	void Update ()
	{
		// Unity's null check is also true once the speaker's Transform is destroyed, so a bubble
		// left Open with no live speaker closes itself.
		if (actor != null) {
			UpdateWindowPlacement();
		} else if (Open) {
			CloseWindow();
		}
	}
}
