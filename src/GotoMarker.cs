/*
 * Sprite marker whose alpha pulses between 0.2 and 1.0, starting at full opacity each time it is
 * enabled.
 */
using UnityEngine;

public class GotoMarker : MonoBehaviour {
	
	SpriteRenderer ren;
	Color color;
	float stime;
	
	void Start () {
		ren = GetComponent<SpriteRenderer>();
		color = new Color(1f, 1f, 1f, 1f);
		ren.color = color;
}
	
	void OnEnable()
	{
		stime = Time.time;
	}
	
	// Update is called once per frame
	void Update () {
		// 6 radians per second gives a pulse period of about 1.05 seconds.
		color.a = (Mathf.Cos(6f * (Time.time - stime)) + 1f) * 0.5f * 0.8f + 0.2f;
		ren.color = color;
	}
}
