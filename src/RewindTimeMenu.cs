/*
 * Lets the player browse saved days and rewind to one. Init loads all saves and starts at the last
 * one. The next and previous buttons step currentIndex within the list, fill the day number, title
 * and stats from that save's game variables, and restart a fade-in of the day info. Play asks for
 * confirmation, and accepting closes the menu and rewinds to the selected save index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RewindTimeMenu : MonoBehaviour
{
	public TextMeshProUGUI DayCounterText;
	public TextMeshProUGUI DayTitle;
	public TextMeshProUGUI DayStats;
	public Button NextDayBtn;
	public Button PrevDayBtn;
	public Button PlayBtn;
	public Button ExitBtn;

	public GameObject DayInfo; // This goes invisible, but TextMeshPro doesnt, so hide the Day Info in its entirety

	public CanvasGroup dayInfoCGroup;

	List<Globals.SavedData> saves;
	int currentIndex;

	float cAlpha;

	public void Init()
	{
		saves = new List<Globals.SavedData>(Globals.LoadAllSaveGames());

		currentIndex = saves.Count - 1;

		UpdatePrefabData();
		ShowDayInfoCanvas();
	}

	public void NextDayBtnHandler()
	{
		if (currentIndex < saves.Count - 1)
		{
			currentIndex++;
			UpdatePrefabData();
			ShowDayInfoCanvas();
		}
	}

	public void PrevDayBtnHandler()
	{
		if (currentIndex > 0)
		{
			currentIndex--;
			UpdatePrefabData();
			ShowDayInfoCanvas();
		}
	}

	public void ExitBtnHandler()
	{
		Menus.Instance.ChangeState(InGameMenuState.Hidden);
		MainMenu.Instance.HideRewindTime();
	}

	public void PlayBtnHandler()
	{
		Menus.Instance.confirmationWindow.Show("M_CONFIRMATION_REWIND");
		Menus.Instance.confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Accept, ConfirmationAcceptHandler);
		Menus.Instance.confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Cancel, ConfirmationDenyHandler);
	}


	#region CONFIRMATION_FUNCTIONS

	void ConfirmationAcceptHandler()
	{
		Menus.Instance.confirmationWindow.Hide();
		Menus.Instance.ChangeState(InGameMenuState.Hidden);
		MainMenu.Instance.HideRewindTime();

		// currentIndex is a position in the loaded saves list.
		MainMenu.Instance.RewindTime(currentIndex);
	}

	void ConfirmationDenyHandler()
	{
		Menus.Instance.confirmationWindow.Hide();
	}

	#endregion


	#region UPDATE STATUS FUNCTIONS

	void ClearPrefabData()
	{
		DayCounterText.text = string.Empty;
	}

    void ShowDayInfoCanvas()
    {
		// Resets the fade; Update then raises the alpha back to 1 over about half a second.
		cAlpha = 0f;
		dayInfoCGroup.alpha = cAlpha;
	}

    void UpdatePrefabData()
	{
		// Day (number)
		int day;
		// A missing key leaves the out value at 0, so absent variables show as zero.
		saves[currentIndex].GameVariables.TryGetValue("day", out day);
		// Pads to three digits: 7 becomes 007, 42 becomes 042, and 100 or more is shown as is.
		if(day < 10)
        {
			DayCounterText.text = "00" + day;
		}
		else
        {
			DayCounterText.text = (day < 100 ? "0" : string.Empty) + day;
		}

		// Stats
		int mafia;
		saves[currentIndex].GameVariables.TryGetValue("mafia", out mafia);
		int police;
		saves[currentIndex].GameVariables.TryGetValue("police", out police);
		int gang;
		saves[currentIndex].GameVariables.TryGetValue("gang", out gang);

		int money;
		saves[currentIndex].GameVariables.TryGetValue("money", out money);


		DayTitle.text = DaysHandler.GetMOTD(day) + "\n" + DaysHandler.GetDescription(day);

		// Money fills the M_REWIND_MONEY format string, while the other counts follow their
		// localized labels.
		DayStats.text = string.Format(Strings.GetCodeString("M_REWIND_MONEY"), money) + " " + Strings.GetCodeString("M_DEBRIEF_POLICE_SHORT") + police + " " + Strings.GetCodeString("M_DEBRIEF_MAFIA_SHORT") + mafia + " " + Strings.GetCodeString("M_DEBRIEF_GANG_SHORT") + gang;
	}
	#endregion

	void Update()
    {
        if (cAlpha < 1f)
		{
			// Dividing by 0.5 takes alpha from 0 to 1 in half a second; once it reaches 1 the fade
			// stops.
			cAlpha += Time.deltaTime / 0.5f;

			
			dayInfoCGroup.alpha = cAlpha;
		}



	}

}
