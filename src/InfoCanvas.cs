using UnityEngine;

public class InfoCanvas : MonoBehaviour {
	public Canvas infoCanvas;

	// Use this for initialization
	void Start () {
		// The info canvas starts hidden.
		infoCanvas.enabled = false;
	}
}
