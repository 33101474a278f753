/*
 * Toggles a prop's sprite renderers and optional navigation obstacle from its PropMaster entries,
 * polling them every Game.UPDATE_FREQ while enabled. Activate supplies the entries; a prop that is
 * inactive at that point is switched on with its renderers hidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoryProp : MonoBehaviour
{
	public PolyNavObstacle obstacle;
	private SpriteRenderer[] renderers;
	private List<PropMaster.PropData> data;
	private PropMaster.PropData activeEntry;
	private bool shown;

	public void Activate(List<PropMaster.PropData> data)
	{
		this.data = data;
		// Includes renderers on inactive children.
		renderers = GetComponentsInChildren<SpriteRenderer>(true);
		if(renderers.Length == 0)
		{
			gameObject.SetActive(false);
			Debug.LogWarning("[Story Prop] No sprite renderer(s) to control visibility");
			return;
		}

		// Activating the object triggers OnEnable, which starts the polling.
		if(!gameObject.activeInHierarchy)
		{
			for(int i = 0; i < renderers.Length; i++)
				renderers[i].enabled = false;
			gameObject.SetActive(true);
			shown = false;
		}
	}

	void CallUpdate()
	{
		// Entries are walked in order. While the prop is hidden, the first unused entry whose show
		// conditions pass shows it and becomes the active entry. While it is shown, only that
		// active entry can hide it; the entry is then marked used and never considered again, and
		// a later entry can show the prop again in the same pass.
		for(int i = 0; i < data.Count; i++)
		{
			PropMaster.PropData entry = data[i];			
			if(entry.used) continue;

			if(shown)
			{
				if(Globals.CheckConditions(entry.hideConditions) && activeEntry == entry)
				{
					Debug.LogFormat("[Story Prop] Hide: {0} @{1}", name, Time.frameCount);
					for(int r = 0; r < renderers.Length; r++)
						renderers[r].enabled = false;

					if(obstacle != null)
						obstacle.gameObject.SetActive(false);

					if(!string.IsNullOrEmpty(entry.hideSoundEvent))
						Sounds.PostEvent(entry.hideSoundEvent, gameObject);

					entry.used = true;
					shown = false;
				}
			}
			else if(Globals.CheckConditions(entry.showConditions))
			{
				Debug.LogFormat("[Story Prop] Show: {0} @{1}", name, Time.frameCount);
				for(int r = 0; r < renderers.Length; r++)
					renderers[r].enabled = true;
				
				if(obstacle != null)
					obstacle.gameObject.SetActive(true);

				if(!string.IsNullOrEmpty(entry.showSoundEvent))
					Sounds.PostEvent(entry.showSoundEvent, gameObject);

				activeEntry = entry;
				shown = true;
			}

		}
	}

	void OnEnable()
	{
		InvokeRepeating("CallUpdate", 0f, Game.UPDATE_FREQ);
	}
	void OnDisable()
	{
		CancelInvoke("CallUpdate");
	}
}
