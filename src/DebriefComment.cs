/*
 * A debrief text paired with integer stat changes keyed by stat category.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class DebriefComment
{
	[TextArea]
	public string text;

	public Dictionary<StatsChange.StatChangeType, int> statChanges = new Dictionary<StatsChange.StatChangeType, int>();
}
