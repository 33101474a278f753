/*
 * Holds the parking slot action menu. A static buttons dictionary records which of five actions
 * are allowed, and each time the menu is enabled the buttons' interactable flags are copied from
 * it. Only plates starts allowed; EnableButtons unlocks all five, which takes effect the next time
 * OnEnable runs. It also fills a search cooldown bar image.
 */
using UnityEngine;
using UnityEngine.UI;
using PathologicalGames;
using System.Collections.Generic;

public class ParkingSlotMenu : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so it refers to the last instance that woke.
	/// </summary>
	public static ParkingSlotMenu Instance = null;

	public GameObject meterButton;
	public Button platesButton;
	public Button tiresButton;
	public Button lightsButton;
	public Button searchButton;
	public Button ticketButton;

	public Image searchBtnCooldownBar;

	public const string PLATES = "plates";
	public const string TIRES = "tires";
	public const string LIGHTS = "lights";
	public const string SEARCH = "search";
	public const string TICKET = "ticket";

	public static bool IsPSlotSearchBtnActive { get; set; }
	

	private void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		UpdateSearchBtnBar(0, 1); // This sets the mask to invisible

	}

	public static void EnableButtons()
	{
		buttons[PLATES] = true;
		buttons[TIRES] = true;
		buttons[LIGHTS] = true;
		buttons[SEARCH] = true;
		buttons[TICKET] = true;
	}

	void OnEnable()
	{
		// 1. Turn them on / off depending on Dictionary
		platesButton.interactable = buttons[PLATES];
		tiresButton.interactable = buttons[TIRES];
		lightsButton.interactable = buttons[LIGHTS];
		searchButton.interactable = buttons[SEARCH];
		ticketButton.interactable = buttons[TICKET];
	}

	

	// Take two floats as input, and return the fill between the two floats
	public void UpdateSearchBtnBar(float currentVal, float maxVal)
	{
		// The fill is currentVal / maxVal with a floor of zero, so the call in Start with 0 and 1
		// gives an empty bar.
		searchBtnCooldownBar.fillAmount = Mathf.Max(0, currentVal / maxVal);
	}

	public void ShowSearchBtnBar()
	{
		searchBtnCooldownBar.enabled = true;


	}

	public void HideSearchBtnBar()
	{
		searchBtnCooldownBar.enabled = false;
	}

	/// <summary>
	/// Static, so changes made by EnableButtons are shared by every instance of the menu.
	/// </summary>
	public static Dictionary<string, bool> buttons = new Dictionary<string, bool>
	{
		{ PLATES, true },
		{ TIRES, false },
		{ LIGHTS, false },
		{ SEARCH, false },
		{ TICKET, false }
	};
}
