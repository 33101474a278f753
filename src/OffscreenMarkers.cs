/*
 * Shows pooled edge markers that point to the nearest tracked target beyond each side of the
 * camera view. Start spawns both markers hidden and starts a CheckMarkers poll once per second.
 * That poll disables the component when the target list is empty and enables it otherwise, so
 * LateUpdate only does work while there are targets. Each LateUpdate picks the target nearest to
 * each edge, places that side's marker on the edge at the target's height, and pulses the alpha of
 * both markers.
 */
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;

public class OffscreenMarkers : MonoBehaviour
{
	private Transform leftMarker;
	private Transform rightMarker;
	private SpriteRenderer leftRenderer;
	private SpriteRenderer rightRenderer;
	private Color color;
	private float stime;
	bool areMarkersActive;
	private List<GameObject> targets = new List<GameObject>();

	void Start()
	{
		leftMarker = PoolManager.Pools["Markers"].Spawn("offscreen_left");
		leftRenderer = leftMarker.GetComponent<SpriteRenderer>();

		rightMarker = PoolManager.Pools["Markers"].Spawn("offscreen_right");
		rightRenderer = rightMarker.GetComponent<SpriteRenderer>();

		color = new Color(1, 1, 1, 1);
		stime = Time.time;
		// Holds whatever list activeArrestableList returns; the null and count checks below read
		// this reference.
		targets = Game.Instance.storyManager.activeArrestableList;
		leftMarker.gameObject.SetActive(false);
		rightMarker.gameObject.SetActive(false);

		// Invoked calls keep running while the component is disabled, and that lets CheckMarkers
		// turn LateUpdate back on.
		InvokeRepeating("CheckMarkers", 0f, 1f);
	}

	void OnDestroy()
	{
		CancelInvoke("CheckMarkers");
	}

	void CheckMarkers()
	{
		if(targets.Count == 0)
		{
			if(areMarkersActive == true)
			{
				rightMarker.gameObject.SetActive(false);
				leftMarker.gameObject.SetActive(false);
				areMarkersActive = false;
			}
			// Disabling stops LateUpdate, so any marker left hidden stays hidden until targets
			// return.
			this.enabled = false;
		}
		else
		{
			this.enabled = true;
			areMarkersActive = true;
		}
	}

	void LateUpdate()
	{
		float left = -2000f;
		float right = 2000f;
		Transform leftTarget = null;
		Transform rightTarget = null;
		int count = targets.Count;


		for (int i = 0; i < count; i++)
		{
			if(targets[i] == null)
			{
				Debug.LogError("[Offscreen Markers] Arrestable doesn't exist.");
				continue;
			}
			if(targets[i].transform.position.x < Game.Instance.gameCamera.viewportLeft)
			{
				// Keeps the largest x among targets left of the view, which is the one nearest the
				// edge. With viewportLeft -10, targets at -30 and -15 pick -15. Targets at or
				// below -2000 are never picked.
				if (targets[i].transform.position.x > left)
				{
					left = targets[i].transform.position.x;
					leftTarget = targets[i].transform;
				}
			}
			if (targets[i].transform.position.x > Game.Instance.gameCamera.viewportRight)
			{
				// Mirror of the left case: keeps the smallest x beyond the right edge, ignoring
				// targets at or above 2000.
				if (targets[i].transform.position.x < right)
				{
					right = targets[i].transform.position.x;
					rightTarget = targets[i].transform;
				}
			}
		}

		if (leftTarget != null)
		{
			if(!leftMarker.gameObject.activeSelf)
			{
				leftMarker.gameObject.SetActive(true);
			}
			leftMarker.position = new Vector3(Game.Instance.gameCamera.viewportLeft, leftTarget.position.y, 0f);

		}
		else
		{
			if(leftMarker.gameObject.activeSelf)
			{
				leftMarker.gameObject.SetActive(false);
			}
		}

		if (rightTarget != null)
		{
			if (!rightMarker.gameObject.activeSelf)
			{
				rightMarker.gameObject.SetActive(true);
			}
			// The right marker sits 10 units above its target's y, while the left marker uses the
			// y unchanged.
			rightMarker.position = new Vector3(Game.Instance.gameCamera.viewportRight, rightTarget.position.y + 10f, 0f);
		}
		else
		{
			if (rightMarker.gameObject.activeSelf)
			{
				rightMarker.gameObject.SetActive(false);
			}
		}

		// Alpha runs from 1 at start to 0 after about 0.52 s and back to 1 after about 1.05 s,
		// then repeats.
		color.a = (Mathf.Cos((Time.time - stime) * 6) + 1) * 0.5f;
		leftRenderer.color = color;
		rightRenderer.color = color;

	}
}
