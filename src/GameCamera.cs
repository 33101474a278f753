/*
 * Switches the main camera between two setups. One is a fixed view at the origin; the other is a
 * gameplay view that follows the player through ProCamera2D and its extensions. ChangeMode turns
 * the GUI, shadows, color correction and camera extensions on or off together, and both modes end
 * in ResetCamera, which derives an integer pixel scale and an orthographic size from the screen
 * height. LateUpdate repeats that reset whenever the resolution changes. Shadow occluders and
 * casters live in the ShadowEffect's lists, and the add methods keep each object there at most
 * once.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityStandardAssets.ImageEffects;

public class GameCamera : MonoBehaviour
{
	public Transform target;
	public float leftBorder, rightBorder;
	public float viewportLeft, viewportRight;

	public Image topMask, bottomMask;
	public Transform cameraTransform;
	public ProCamera2D proCamera;
	private ProCamera2DForwardFocus forwardFocus;
	private ProCamera2DCameraWindow cameraWindow;
	private ProCamera2DNumericBoundaries numericBoundaries;
	private ProCamera2DShake cameraShake;
	private ShadowEffect shadows;
	private ColorCorrectionController correctionController;
	private Camera _camera;
	public int width, height;

	public static GameCamera.Scenes activeOverride = Scenes.Normal;

	public enum Modes
	{
		Fixed, Game
	}

	private enum Devices
	{
		iPhone5, iPhone6, iPhone7Plus, iPad, iPadProSmall, iPadProLarge
	}
	private static Devices iOSDevice;

	public void ChangeMode (GameCamera.Modes mode, GameCamera.Scenes sceneOverride)
	{
		switch (mode)
		{
			case Modes.Fixed:
				Game.EnableGUI(false);

				shadows.enabled = false;
				correctionController.Deactivate();

				forwardFocus.enabled = false;
				cameraWindow.enabled = false;
				numericBoundaries.enabled = false;
				cameraShake.enabled = false;

				// The player and camera are moved to the origin before the reset. After the reset
				// the transform is pinned to x 0, y 0 and ProCamera2D is disabled, so it no longer
				// moves the camera.
				Game.PlayerTransform.position =  Vector3.zero;
				target = Game.PlayerTransform;
				ProCamera2D.Instance.MoveCameraInstantlyToPosition(new Vector3(0.0f, 0.0f, -1000.0f));
				ResetCamera(sceneOverride);
				cameraTransform.position = new Vector3(0.0f, 0.0f, cameraTransform.position.z);
				proCamera.enabled = false;
				Debug.Log("[Game Camera] Fixed mode");
			break;		
			case Modes.Game:
				Game.EnableGUI(true);
				target = Game.PlayerTransform;
				shadows.enabled = GameSettings.Shadows;
				correctionController.Activate();

				forwardFocus.enabled = true;
				cameraWindow.enabled = true;
				numericBoundaries.enabled = true;
				cameraShake.enabled = true;

				// ProCamera2D is re-enabled first, then jumped to the player's x at height 0 and
				// reset around its targets.
				proCamera.enabled = true;
				ProCamera2D.Instance.MoveCameraInstantlyToPosition(new Vector3(target.position.x, 0.0f, -1000.0f));
				ResetCamera(sceneOverride);
				Debug.Log("[Game Camera] Game mode");
			break;		
		}
	}

	public static class Constants
	{
		/// <summary>
		/// Reference vertical resolution in pixels; the display scale is how many whole times the
		/// screen height contains it.
		/// </summary>
		public static int height = 360;
	}
	void Awake ()
	{
		_camera = GetComponent<Camera>();
		shadows = GetComponent<ShadowEffect>();
		correctionController = GetComponent<ColorCorrectionController>();
		proCamera = GetComponent<ProCamera2D>();
		forwardFocus = GetComponent<ProCamera2DForwardFocus>();
		cameraWindow = GetComponent<ProCamera2DCameraWindow>();
		numericBoundaries = GetComponent<ProCamera2DNumericBoundaries>();
		cameraShake = GetComponent<ProCamera2DShake>();
		cameraTransform = transform;
	}
	void Start ()
	{
		target = Game.PlayerTransform;
		ChangeMode(Modes.Fixed, Scenes.Normal);
	}
	
	/// <summary>
	/// Example: a 1080-pixel-high screen gives DisplayScale 1080/360 = 3 and orthographic size
	/// 1080/2/3 = 180, so 360 world units fit vertically. Below 360 pixels the scale stays 1 and
	/// one unit is one pixel.
	/// </summary>
	public void ResetCamera (GameCamera.Scenes sceneOverride)
	{
		// These are stored so that LateUpdate can detect a resolution change.
		width = Screen.width;
		height = Screen.height;

		//get a normalized scale display
		Game.DisplayScale = Screen.height >= Constants.height ? Mathf.FloorToInt(Screen.height / Constants.height) : 1;

		//set orthographic size
		_camera.orthographicSize = Screen.height/2f/Game.DisplayScale;

		//calibrate the camera to the screen size
		ProCamera2D.Instance.CalculateScreenSize();

		//reset ProCamera
		ProCamera2D.Instance.Reset(true, false, true);	
		ProCamera2D.Instance.CenterOnTargets();
	}


	public void EnableShadows(bool enable)
	{
		if(shadows != null)
			shadows.enabled = enable;
	}
	/// <summary>
	/// Duplicates are ignored, so each occluder is listed once; removing an object that is not
	/// listed does nothing.
	/// </summary>
	public void AddShadowOccluder(GameObject gameObject)
	{
		if(shadows != null && !shadows.occluders.Contains(gameObject))
			shadows.occluders.Add(gameObject);
	}
	public void RemoveShadowOccluder(GameObject gameObject)
	{
		if(shadows != null)
			shadows.occluders.Remove(gameObject);
	}
	public void AddShadowCaster(Renderer renderer)
	{
		if(shadows != null && !shadows.casters.Contains(renderer))
			shadows.casters.Add(renderer);
	}
	public void RemoveShadowCaster(Renderer renderer)
	{
		if(shadows != null)
			shadows.casters.Remove(renderer);
	}

	/// <summary>
	/// Only x is tested, inclusively, against the bounds that GameCameraPost recomputes each
	/// Update.
	/// </summary>
	public bool IsVectorInsideViewport(Vector3 pos)
	{
		if(pos.x >= Game.Instance.gameCamera.viewportLeft && pos.x <= Game.Instance.gameCamera.viewportRight)
		{
			return true;
		}
		return false;
	}

    private int qty;
    private float currentAvgFPS;

    /// <summary>
    /// Cumulative moving average: readings of 60 and then 30 give 60, then 60 + (30 − 60)/2 = 45.
    /// </summary>
    private float UpdateCumulativeMovingAverageFPS(float newFPS)
    {
        qty++;
        currentAvgFPS += (newFPS - currentAvgFPS) / qty;
        return currentAvgFPS;
    }

	void LateUpdate ()
	{
		// ResetCamera refreshes width and height, so this branch fires once per resolution change.
		if(Screen.width != width || Screen.height != height)
		{
			ResetCamera(Scenes.Last);
			Debug.LogFormat("[Game Camera] New screen resolution {0}x{1}", width, height);
		}
	}
	public enum Scenes
	{
		Last, Normal, Menu, Game, Precinct, Debriefing, GameOver
	}
}
