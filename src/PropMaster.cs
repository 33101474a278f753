/*
 * Loads prop rows from a JSON resource and groups them by lowercased name into ordered lists of
 * show and hide rules. Each list goes to the StoryProp child whose name matches without regard to
 * case. Props with the same name receive the same list object, so they share its used flags.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class PropMaster : MonoBehaviour
{
	public class PropsDBRow
	{
		public string ID {get; set;}
		public string NAME {get; set;}
		public List<string> CONDITIONS_SHOW {get; set;}
		public List<string> CONDITIONS_HIDE {get; set;}
		public string EVENT_SHOW {get; set;}
		public string EVENT_HIDE {get; set;}
	}
	public class PropData
	{
		public List<string> showConditions {get; set;}
		public List<string> hideConditions {get; set;}

		public string showSoundEvent {get; set;}
		public string hideSoundEvent {get; set;}

		/// <summary>
		/// Set once an entry has shown and then hidden its prop; StoryProp skips the entry
		/// afterwards.
		/// </summary>
		public bool used;
	}
	private Dictionary<string, List<PropData>> data = new Dictionary<string, List<PropData>>();

	void Start ()
	{
		TextAsset txt = Resources.Load("Beat Cop Data/PropsDB") as TextAsset;
		if(txt == null)
		{
			Debug.LogError("[Cars] Error loading PropsDB JSON data");
			return;
		}
		List<PropsDBRow> rowData = JsonConvert.DeserializeObject<List<PropsDBRow>>(txt.text);
		foreach(PropsDBRow row in rowData)
		{
			PropData entry = new PropData();
			entry.showConditions = row.CONDITIONS_SHOW;
			entry.hideConditions = row.CONDITIONS_HIDE;
			entry.showSoundEvent = row.EVENT_SHOW;
			entry.hideSoundEvent = row.EVENT_HIDE;
			entry.used = false;

			// The key is created before validation, so a name whose rows are all rejected still
			// maps to an empty list, and its prop is activated with no entries.
			string name = row.NAME.ToLower();
			if(!data.ContainsKey(name))
				data[name] = new List<PropData>();

			// A row with a missing or empty show or hide list is skipped.
			if((entry.showConditions?.Count ?? 0) == 0 || (entry.hideConditions?.Count ?? 0) == 0)
			{
				Debug.LogError("[Prop Master] Both show and hide conditions need to set for:" + name);
				continue;
			}
			data[name].Add(entry);
		}

		// Only direct children are scanned.
		foreach(Transform t in transform)
		{
			StoryProp prop = t.GetComponent<StoryProp>();
			if(prop != null)
			{
				if(data.ContainsKey(prop.name.ToLower()))
				{
					prop.Activate(data[prop.name.ToLower()]);
				}
				else
				{
					Debug.LogWarning("[Prop Master] Prop without spreadsheet entry: " + prop.name);
				}
			}
		}
	}
}
