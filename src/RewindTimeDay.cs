/*
 * On click, asks Menus to load the day whose number is stored in index.
 */
using UnityEngine;
using UnityEngine.UI;
using EdgeDetection;
using UnityEngine.EventSystems;
using TMPro;

public class RewindTimeDay : MonoBehaviour {

	// INTEGRATION
	public Text title;
	public Text description;

	public int index;

	public void OnMouseDownHandler()
	{
		Menus.Instance.LoadDay(index);
	}
}
