/*
 * Shows a pooled text label at a screen position for a limited time: Show spawns it and sets its
 * text and color, OnSpawned restarts the countdown, and Update fades the alpha over the last
 * fadeTime seconds, then despawns it.
 */
using UnityEngine;
using PathologicalGames;
using TMPro;

public class BigText : MonoBehaviour
{
	public float showTime = 3.0f;
	public float fadeTime = 1.0f;

	private TextMeshProUGUI text;
	private float timeout;
	private Color startingColor;
	private Color blackColor;

	private void Awake ()
	{
		text = gameObject.GetComponent<TextMeshProUGUI>();
	}

	public static void Show (Vector2 position, string text)
	{
		Show(position, text, Color.white);
	}

	public static void Show (Vector2 position, string text, Color color)
	{
		// Spawn into the pool
		Transform t = PoolManager.Pools["BigText"].Spawn("BigText");

		if (t != null) {
			BigText bigtext = t.gameObject.GetComponent<BigText>();
			bigtext.text.text = text;
			bigtext.text.color = color;
			t.position = position;
		}
	}

	private void OnSpawned ()
	{
		// Set timeout value
		timeout = showTime;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Handle timeout
		if (timeout == 0)
		{
			PoolManager.Pools["BigText"].Despawn(transform);
		} else {
			if (timeout > fadeTime) {
				startingColor = text.color;
			} else {
				// Alpha falls linearly with the remaining time: a fadeTime of 1 with 0.25 s left
				// gives alpha 0.25.
				startingColor.a = Mathf.Lerp(0, 1, timeout/fadeTime);
				blackColor.a = startingColor.a;
				text.color = startingColor;
			}
			
			// Clamping at zero lets the exact timeout == 0 check fire on the next frame.
			timeout = Mathf.Max(0, timeout - Time.deltaTime);
		}
	}
}
