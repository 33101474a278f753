/*
 * Binds a stat category to its text label and to separate positive and negative sliders.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[System.Serializable]
public class StatsUI
{
	public StatsChange.StatChangeType type;
	public TextMeshProUGUI statText;
	public Slider statPositiveSlider;
	public Slider statNegativeSlider;
}
