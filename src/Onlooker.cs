/*
 * Shows and hides a sprite a set number of times at random intervals by switching its alpha
 * between full and zero. It can optionally make each change only while the sprite is well off
 * screen, and it posts sound events on each change. Optional override conditions, polled every
 * second, can force the sprite visible; while the override is in effect, the scheduled show and
 * hide steps do nothing.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Onlooker : MonoBehaviour
{
	[Range(0,10)]public int frequency;
	public string startConditions;
	public string overrideConditions;
	public string showEvent, hideEvent;
	public bool showHideOffScreen;
	private SpriteRenderer _renderer;
	private Transform _transform;
	private List<string> conditions;
	private int counter;
	private bool overrideInEffect;
	private float startTime;
	private float showTime;
	private Color color, invisible;

	void SetupTimes()
	{
		// Example with a day time of 600 and frequency 2: the start delay base is 600/3 = 200,
		// drawn from 20 to 200, and the show time base is 600/4 = 150, drawn from 75 to 150.
		startTime = DaysHandler.GetDayTime()/(frequency + 1);
		startTime = UnityEngine.Random.Range(startTime/10.0f, startTime);
		// This is reached only after Start's frequency > 0 check, so frequency * 2 is not zero.
		showTime = DaysHandler.GetDayTime()/(frequency * 2);
		showTime = UnityEngine.Random.Range(showTime/2.0f, showTime);
	}
	void Start ()
	{
		_transform = transform;
		_renderer = GetComponent<SpriteRenderer>();
		color = _renderer.color;
		invisible = new Color(color.r, color.g, color.b, 0);
		_renderer.color = invisible;
		overrideInEffect = false;
		// If the start conditions fail, the sprite stays invisible and nothing is scheduled.
		if(!string.IsNullOrEmpty(startConditions))
		{
			conditions = new List<string>(startConditions.Split('|'));
			if(!Globals.CheckConditions(conditions)) return;
		}

		if(!string.IsNullOrEmpty(overrideConditions))
		{
			conditions = new List<string>(overrideConditions.Split('|'));
			InvokeRepeating("CheckConditions", 0, 1);
		}
		else
		{
			conditions = new List<string>();
		}

		// counter holds the remaining appearances; frequency 2 means show, hide, show, hide, then
		// stop.
		if (frequency > 0)
		{
			counter = frequency;
			SetupTimes();
			if(showHideOffScreen)
				Invoke("AttemptToShow", startTime);
			else
				Invoke("Show", startTime);
		}
	}

	bool offScreen()
	{
		// Positions within 50 units beyond either viewport edge still count as on screen.
		if(_transform.position.x >= Game.Instance.gameCamera.viewportLeft - 50.0f && _transform.position.x <= Game.Instance.gameCamera.viewportRight + 50.0f)
			return false;
		return true;
	}

	void AttemptToShow()
	{
		StartCoroutine(ShowOffScreen());
	}
	/// <summary>
	/// Retries each frame until the onlooker is off screen, then shows it once and stops.
	/// </summary>
	IEnumerator ShowOffScreen()
	{
		while(true)
		{
			if(offScreen())
			{
				Show();
				yield break;
			}
			yield return null;
		}
	}

	void AttemptToHide()
	{
		StartCoroutine(HideOffScreen());
	}
	IEnumerator HideOffScreen()
	{
		while(true)
		{
			if(offScreen())
			{
				Hide();
				yield break;
			}
			yield return null;
		}
	}
	void Show()
	{
		// While an override is in effect nothing happens here, including scheduling the next Hide,
		// so the normal cycle ends.
		if(!overrideInEffect)
		{
			_renderer.color = color;
			if(!string.IsNullOrEmpty(showEvent))
				Sounds.PostEvent(showEvent, gameObject);
			if(showHideOffScreen)
				Invoke("AttemptToHide", showTime);
			else
				Invoke("Hide", showTime);
		}
	}
	void Hide()
	{
		if(!overrideInEffect)
		{
			_renderer.color = invisible;
			if(!string.IsNullOrEmpty(hideEvent))
				Sounds.PostEvent(hideEvent, gameObject);

			counter-=1;
			if (counter > 0)
			{
				SetupTimes();
				if(showHideOffScreen)
					Invoke("AttemptToShow", startTime);
				else
					Invoke("Show", startTime);
			}
		}
	}

	void CheckConditions()
	{
		if(Globals.CheckConditions(conditions))
		{
			// Only an invisible sprite is taken over; a sprite already shown by the normal cycle
			// keeps following that cycle.
			if(_renderer.color == invisible)
			{
				overrideInEffect = true;
				_renderer.color = color;
			}
		}
		else if(overrideInEffect)
		{
			_renderer.color = invisible;
			overrideInEffect = false;
		}
	}
}
