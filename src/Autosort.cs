/*
 * Sets the sprite's sorting order from its height so that lower objects draw in front; for
 * example, y = 1.23 gives order -123.
 */
using UnityEngine;

[RequireComponent (typeof (SpriteRenderer))]
public class Autosort : MonoBehaviour
{
	public bool doNotUpdate;
	private SpriteRenderer _renderer;
	void Awake ()
	{
		_renderer = GetComponent<SpriteRenderer>();
		// With doNotUpdate set, the order is computed once here and the component is disabled, so
		// LateUpdate never recomputes it.
		if(doNotUpdate)
		{
			_renderer.sortingOrder = Mathf.RoundToInt(transform.position.y * 100.0f) * -1;
			enabled = false;
		}
	}

	void LateUpdate ()
	{
		_renderer.sortingOrder = Mathf.RoundToInt(transform.position.y * 100.0f) * -1;
	}
}
