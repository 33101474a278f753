/*
 * Each frame snaps the camera's x to a whole unit and forces y to 0. It then stores the left and
 * right world edges of the view on GameCamera, where viewport tests read them.
 */
using UnityEngine;

public class GameCameraPost : MonoBehaviour
{
	private GameCamera gameCamera;

	void Start ()
	{
		gameCamera = GetComponent<GameCamera>();
	}

	void Update ()
	{
		// round camera position to whole pixels
		gameCamera.cameraTransform.position = new Vector3(Mathf.RoundToInt(gameCamera.cameraTransform.position.x), 0.0f, gameCamera.cameraTransform.position.z);
		
		// calculate camera borders
		float horizontalExtent = Camera.main.orthographicSize * Screen.width / Screen.height;
		// The half-width is the orthographic size times the aspect ratio: size 180 on a 1920×1080
		// screen gives 320, so the edges are x ± 320.
		gameCamera.viewportLeft = gameCamera.cameraTransform.position.x - horizontalExtent;
		gameCamera.viewportRight = gameCamera.cameraTransform.position.x + horizontalExtent;
	}
}
