/*
 * Wraps its single condition in a list and checks it once at Start. If the condition fails, the
 * object is deactivated, and nothing here turns it back on.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConditionalProp : MonoBehaviour
{
	public string enableCondition;

	void Start ()
	{
		List<string> conditions = new List<string>() { enableCondition };
		Globals.PrecompileConditions(conditions);
		if(!Globals.CheckConditions(conditions))
			gameObject.SetActive(false);
	}
}
