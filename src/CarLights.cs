using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The close-up pictures of car lights shown while the player checks them. Each child is one set,
/// named after the car model it shows, holding the children frontBad, frontGood, rearBad and
/// rearGood; other children are not sets. The sets are read in Awake, so the children must exist
/// by then.
/// </summary>
public class CarLights : MonoBehaviour
{
	public class LightSet
	{
		public GameObject frontBad;
		public GameObject frontGood;
		public GameObject rearBad;
		public GameObject rearGood;
	}

	public Dictionary<string, LightSet> lightSets = new Dictionary<string, LightSet>();

	void Awake()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform set = transform.GetChild(i);
			if (set.Find("frontBad") == null) continue;
			lightSets[set.name] = new LightSet
			{
				frontBad = set.Find("frontBad").gameObject,
				frontGood = set.Find("frontGood").gameObject,
				rearBad = set.Find("rearBad").gameObject,
				rearGood = set.Find("rearGood").gameObject
			};
		}
	}
}
