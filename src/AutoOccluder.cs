/*
 * Registers this object as a shadow occluder with the game camera and removes it again. When
 * OnActivation is false this happens once, at Start and OnDestroy; when true it happens on each
 * enable and disable. Each call is skipped while Game or its camera is absent.
 */
using UnityEngine;

public class AutoOccluder : MonoBehaviour
{
	public bool OnActivation;
	void Start ()
	{
		if(!OnActivation && Game.Instance != null && Game.Instance.gameCamera != null)
			Game.Instance.gameCamera.AddShadowOccluder(gameObject);
	}
	void OnEnable()
	{
		if(OnActivation && Game.Instance != null && Game.Instance.gameCamera != null)
			Game.Instance.gameCamera.AddShadowOccluder(gameObject);
	}
	void OnDestroy ()
	{
		if(!OnActivation && Game.Instance != null && Game.Instance.gameCamera != null)
			Game.Instance.gameCamera.RemoveShadowOccluder(gameObject);
	}
	void OnDisable()
	{
		if(OnActivation && Game.Instance != null && Game.Instance.gameCamera != null)
			Game.Instance.gameCamera.RemoveShadowOccluder(gameObject);
	}
}
