/*
 * One stat category paired with an integer amount of change.
 */
using UnityEngine;

[System.Serializable]
public class StatsChange
{
	public enum StatChangeType
	{
		None,
		Money,
		Police,
		Mafia,
		Gang,
		People,
	}

	public StatChangeType statsType;
	public int statsChangeValue;
}
