/*
 * Runs the options screen for volume, windowed mode, resolution, language and conversation speed.
 * Init and OnEnable read stored values from PlayerPrefs and the current screen and fill the
 * labels. UpdateInitSettings then snapshots the volume, resolution index and windowed flag. The
 * step buttons move an index that the Update*Text methods clamp and show, and every control sets
 * AnyChanges. Apply saves changed values, resizes the screen if needed and leaves. Back with
 * changes asks for confirmation and, if accepted, restores the snapshot before leaving.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Analytics;
using System.Linq;

public class OptionsMenu : MonoBehaviour {

	public Menus menus;
	public Toggle windowedToggle;
	public Button applyBtn;
	public Button backBtn;
	public Slider slider;
	public Button resolutionUpBtn;
	public Button resolutionDownBtn;
	public TextMeshProUGUI resolutionText;
	public TextMeshProUGUI windowedText;
	public TextMeshProUGUI volumeText;

	public Button languageUpBtn;
	public Button languageDownBtn;
	public Button conversationUpBtn;
	public Button conversationDownBtn;
	public TextMeshProUGUI languageText;
	public TextMeshProUGUI conversationText;
	public CanvasGroup languageCanvasGroup;
	string currentLanguageValue = string.Empty;
	int currentLanguageIndex = 2;
	int initLanguageIndex;
	int currentResolutionIndex;
	int currentConversationIndex;
	int initConversationIndex;
	/// <summary>
	/// Speed as an integer percent, where 100 is shown as 1.00x.
	/// </summary>
	int currentConversationValue;


	private class ResolutionValue
    {
		public ResolutionValue(int width, int height)
        {
			this.width = width;
			this.height = height;
		}
		public int width;
		public int height;
	}

	List<Resolution> resolutions;

	bool anyChanges;
	/// <summary>
	/// Set by every control handler and cleared by Init and OnEnable. It decides whether Back asks
	/// for confirmation and whether Apply takes a new snapshot.
	/// </summary>
	public bool AnyChanges
    {
		get
        {
			return anyChanges;
        }
		set
        {
			anyChanges = value;
        }
    }


	/// <summary>
	/// Together with lastResolutionIndex and isWindowed, this is the snapshot that RestoreSettings
	/// puts back after a confirmed Back.
	/// </summary>
	float sliderValue;
	/// <summary>
	/// Volume as loaded from PlayerPrefs; Apply saves only when volumeVal differs from it.
	/// </summary>
	float initVolumeValue;

	int lastResolutionIndex;

	bool isWindowed;

	float volumeVal;

	void Start()
    {
		Init();
    }

	public void Init()
    {
		// Removing before adding keeps a repeated Init from registering each handler twice.
		RemoveListeners();
		AddListeners();

		resolutions = new List<Resolution>(Screen.resolutions);

		// Drops every mode narrower than 1280 pixels. Going backwards keeps RemoveAt from skipping
		// the entry after a removed one.
		for (int i = resolutions.Count - 1; i >= 0; i--)
        {
			if (resolutions[i].width < 1280)
			{
				resolutions.RemoveAt(i);
			}
        }

		// Assigns value to resolutionText with the wanted index
		for (int i = 0; i < resolutions.Count; i++)
		{
			if (resolutions[i].width == Screen.width)
			{
				if (resolutions[i].height == Screen.height)
				{
					// If no mode matches the current screen size, the index keeps its previous
					// value, which is 0 on the first run.
					currentResolutionIndex = i;
					break;

				}
			}
			
		}
		UpdateResolutionText(currentResolutionIndex);

		// The toggle means windowed, so it is the inverse of fullScreen.
		windowedToggle.isOn = !Screen.fullScreen;

		InitVolumeSlider();
		InitConversationSpeedText();

		UpdateInitSettings();
		// Cleared last because setting the slider and toggle above can fire their handlers, which
		// set AnyChanges.
		AnyChanges = false;
	}
	
	private void OnEnable()
    {
        AnyChanges = false;

		// Re-reads the stored volume, language and conversation speed each time the menu opens, so
		// these show the saved values again.
		InitVolumeSlider();
		InitLanguageText();
		InitConversationSpeedText();
		UpdateLanguageText(currentLanguageIndex);
		UpdateConversationText(currentConversationIndex);

		// Localize these strings:
		volumeText.text = Strings.GetCodeString("M_OPTIONS_AUDIO");
        windowedText.text = Strings.GetCodeString("M_OPTIONS_WINDOWED");

		UpdateInitSettings();
        UpdateResolutionText(currentResolutionIndex);

        // Language can only be changed from the main menu; elsewhere its buttons are disabled and
        // the group is dimmed to 30% alpha.
        if (Game.Instance.sceneManager.GetCurrentState() == GameState.MainMenu)
		{
			ShowLanguageOptions();
        }
		else
		{
			HideLanguageOptions();
        }
        Analytics.CustomEvent("Options Opened");
    }

	void ShowLanguageOptions()
    {
		languageUpBtn.enabled = true;
		languageDownBtn.enabled = true;
		languageCanvasGroup.alpha = 1f;
	}
	void HideLanguageOptions()
    {
		languageUpBtn.enabled = false;
		languageDownBtn.enabled = false;
		languageCanvasGroup.alpha = 0.3f;
    }

	#region UI_FUNCTIONS

	void AddListeners()
    {
		slider.onValueChanged.AddListener(SliderHandler);
		windowedToggle.onValueChanged.AddListener(WindowedToggleHandler);
		applyBtn.onClick.AddListener(ApplyBtnHandler);
		backBtn.onClick.AddListener(CancelBtnHandler);
		resolutionUpBtn.onClick.AddListener(ResolutionUpBtnHandler);
		resolutionDownBtn.onClick.AddListener(ResolutionDownBtnHandler);
		languageUpBtn.onClick.AddListener(LanguageUpBtnHandler);
		languageDownBtn.onClick.AddListener(LanguageDownBtnHandler);
		conversationUpBtn.onClick.AddListener(ConversationUpBtnHandler);
		conversationDownBtn.onClick.AddListener(ConversationDownBtnHandler);
	}

	void RemoveListeners()
    {
		slider.onValueChanged.RemoveListener(SliderHandler);
		windowedToggle.onValueChanged.RemoveListener(WindowedToggleHandler);
		applyBtn.onClick.RemoveListener(ApplyBtnHandler);
		backBtn.onClick.RemoveListener(CancelBtnHandler);
		resolutionUpBtn.onClick.RemoveListener(ResolutionUpBtnHandler);
		resolutionDownBtn.onClick.RemoveListener(ResolutionDownBtnHandler);
		languageUpBtn.onClick.RemoveListener(LanguageUpBtnHandler);
		languageDownBtn.onClick.RemoveListener(LanguageDownBtnHandler);
		conversationUpBtn.onClick.RemoveListener(ConversationUpBtnHandler);
		conversationDownBtn.onClick.RemoveListener(ConversationDownBtnHandler);
	}

	void ConversationDownBtnHandler()
	{
		// Indexes may step past either end here; the Update*Text methods clamp them back into
		// range.
		UpdateConversationText(--currentConversationIndex);
		AnyChanges = true;
	}

	void ConversationUpBtnHandler()
	{
		UpdateConversationText(++currentConversationIndex);
		AnyChanges = true;
	}

	void LanguageDownBtnHandler()
	{
		UpdateLanguageText(--currentLanguageIndex);
		AnyChanges = true;
	}

	void LanguageUpBtnHandler()
	{
		UpdateLanguageText(++currentLanguageIndex);
		AnyChanges = true;
	}

	void ResolutionUpBtnHandler()
    {
		// Translate the text i.e currentResltuion index to update the text
		UpdateResolutionText(++currentResolutionIndex);
		AnyChanges = true;

    }

	void ResolutionDownBtnHandler()
    {
		UpdateResolutionText(--currentResolutionIndex);
		AnyChanges = true;
	}

	#endregion




	#region INIT_OPTIONS_FUNCTIONS

	void InitVolumeSlider()
    {
		// Defaults to 100 when nothing is saved, and writes the value back so the key exists
		// afterwards.
		if (PlayerPrefs.HasKey("volume"))
			volumeVal = PlayerPrefs.GetFloat("volume");
		else
			volumeVal = 100f;
		slider.value = volumeVal;
		initVolumeValue = volumeVal;
		PlayerPrefs.SetFloat("volume", volumeVal);
		AkSoundEngine.SetRTPCValue("MasterVolume", volumeVal);
	}

	void InitLanguageText()
	{

		// Without a language table, both language indexes keep their previous values.
		if (GameSettings.Languages == null)
		{
			return;
		}

		string language = string.Empty;

		if (PlayerPrefs.HasKey("localeID"))
			language = PlayerPrefs.GetString("localeID");
		else
			language = GameSettings.LocaleID;

		// This is disgusting, but devs probably want to change settings anyway so this may help
		if (GameSettings.LocaleID == "dev")
		{
			language = "en-us";
		}

		// The values hold locale codes and the keys hold the labels UpdateLanguageText shows. The
		// loop finds the saved code's position in value order; if none matches, the indexes are
		// unchanged.
		for (int i = 0; i < GameSettings.Languages.Values.Count; i++)
		{

			if (GameSettings.Languages.Values.ElementAt(i) == language)
			{
				currentLanguageIndex = i;
				initLanguageIndex = i;
				PlayerPrefs.SetString("localeID", language);

				break;
			}		
		}
	}

	void InitConversationSpeedText()
    {
		if (PlayerPrefs.HasKey("conversationSpeed"))
		{
			currentConversationValue = PlayerPrefs.GetInt("conversationSpeed");
		}
			
		else
        {
			currentConversationValue = 100;
        }

		// The stored or default speed reaches Conversations before the table check, so it applies
		// even without a ConversationSpeed table.
		Conversations.conversationSpeedValue = currentConversationValue;


		if (GameSettings.ConversationSpeed == null)
		{
			return;
		}
		
		if (GameSettings.LocaleID == "dev")
		{
			currentConversationValue = 100;
		}

		// Only a value found in the table is written back; otherwise the indexes keep their old
		// values.
		for (int i = 0; i < GameSettings.ConversationSpeed.Count; i++)
		{
			if (GameSettings.ConversationSpeed[i] == currentConversationValue)
			{
				currentConversationIndex = i;
				initConversationIndex = i;
				PlayerPrefs.SetInt("conversationSpeed", currentConversationValue);
				Conversations.conversationSpeedValue = currentConversationValue;

				break;
			}
		}
	}

	void UpdateLanguageText(int index)
	{
		if (GameSettings.Languages == null || GameSettings.Languages.Count == 0)
		{
			return;
		}

		// Clamping holds repeated presses at the first or last entry; with 3 languages, index 3
		// becomes 2.
		currentLanguageIndex = Mathf.Clamp(index, 0, GameSettings.Languages.Count - 1);

		currentLanguageValue = GameSettings.Languages.Values.ElementAt(currentLanguageIndex);
		languageText.text = GameSettings.Languages.Keys.ElementAt(currentLanguageIndex);
	}

	void UpdateConversationText(int index)
    {
		if (GameSettings.ConversationSpeed == null || GameSettings.ConversationSpeed.Count == 0)
		{
			return;
		}

		currentConversationIndex = Mathf.Clamp(index, 0, GameSettings.ConversationSpeed.Count - 1);

		// Table values are percents, so 150 is shown as 1.50x.
		conversationText.text = string.Format("{0:0.00}x", (float)GameSettings.ConversationSpeed[currentConversationIndex] / 100);
	}

	void UpdateResolutionText(int index)
    {
		if (resolutions == null || resolutions.Count == 0)
		{
			return;
		}
		// Constrain max and min numbers
		currentResolutionIndex = Mathf.Clamp(index, 0, resolutions.Count - 1);

		Resolution tempRes = resolutions[currentResolutionIndex];
		resolutionText.text = tempRes.width + " x " + tempRes.height;
	
    }

	void UpdateInitSettings()
	{
		sliderValue = slider.value;
		lastResolutionIndex = currentResolutionIndex;
		isWindowed = windowedToggle.isOn;
	}

	void RestoreSettings()// Restore settings to the above after pressing back button on options menu
	{
		AkSoundEngine.SetRTPCValue("MasterVolume", sliderValue);
		slider.value = sliderValue;

		// Only the index is restored; the label follows the next time UpdateResolutionText runs,
		// for example in OnEnable.
		currentResolutionIndex = lastResolutionIndex;

		windowedToggle.isOn = isWindowed;
	}

	#endregion

	#region HANDLERS

	/// <summary>
	/// The sound engine gets the value at once as a preview; it reaches PlayerPrefs only on Apply.
	/// </summary>
	void SliderHandler(float value)
	{
		AkSoundEngine.SetRTPCValue("MasterVolume", value);
		volumeVal = value;
		AnyChanges = true;
	}

	void WindowedToggleHandler(bool value)
	{
		AnyChanges = true;
	}

    public void ApplyBtnHandler()
    {

		if (AnyChanges)
		{
			UpdateInitSettings();// To change anything after pressing exit button
		}

		if (volumeVal != initVolumeValue)
		{
			PlayerPrefs.SetFloat("volume", volumeVal);
		}

		if (currentConversationIndex != initConversationIndex)
		{
			// Saves the table value rather than the index and hands it to Conversations at once.
			int newSpeedValue = GameSettings.ConversationSpeed[currentConversationIndex];
			PlayerPrefs.SetInt("conversationSpeed", newSpeedValue);
			Conversations.conversationSpeedValue = newSpeedValue;
		}


		if (currentLanguageIndex != initLanguageIndex)
		{
			// Moving initLanguageIndex forward keeps a second Apply from switching the language
			// again.
			initLanguageIndex = currentLanguageIndex;
			var language = Strings.CodeToLanguage(currentLanguageValue);
			Strings.ChangeLanguage(language);

			PlayerPrefs.SetString("localeID", currentLanguageValue);
		}

		// Change resolution only if it is different from the previous one
		if (Screen.width != resolutions[currentResolutionIndex].width || Screen.height != resolutions[currentResolutionIndex].height || Screen.fullScreen == windowedToggle.isOn)
		{
			Screen.SetResolution(resolutions[currentResolutionIndex].width, resolutions[currentResolutionIndex].height, !windowedToggle.isOn);
			Game.Instance.gameCamera.ResetCamera(GameCamera.Scenes.Last);

			Debug.LogFormat("[Options Menu] Resolution changed to {0}x{1} ({2})", resolutions[currentResolutionIndex].width, resolutions[currentResolutionIndex].height, (windowedToggle.isOn ? "windowed" : "fullscreen"));
			Analytics.CustomEvent("App Started", new Dictionary<string, object>
			{
				{ "Width", resolutions[currentResolutionIndex].width },
				{ "Height", resolutions[currentResolutionIndex].height },
				{ "Windowed", windowedToggle.isOn }
			});
		}

		TryBackToTopMenu();
	}

	public void CancelBtnHandler()
	{
		if (AnyChanges)
		{
			menus.confirmationWindow.Show("M_CONFIRMATION_WINDOW");
			// Accept restores the snapshot and leaves; Cancel only closes the window and stays in
			// the options screen.
			menus.confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Accept, ConfirmationAcceptHandler);
			menus.confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Cancel, ConfirmationDenyHandler);
		}
		else
		{
			TryBackToTopMenu();
		}
		
	}

	void ConfirmationAcceptHandler()
	{
        RestoreSettings();
        menus.confirmationWindow.Hide();
		TryBackToTopMenu();
	}

	void TryBackToTopMenu()
    {
		Analytics.CustomEvent("Options Closed");
		Menus.Instance.ChangeState(InGameMenuState.TopMenu);
		// When opened from the main menu in the ShowMenu or None state, leaving also hides the
		// in-game menus and the main menu's options panel.
		if (MainMenu.Instance.GetCurrentState() == MainMenuStates.ShowMenu || MainMenu.Instance.GetCurrentState() == MainMenuStates.None) // to revert back to state when leaving this component
        {
			Menus.Instance.ChangeState(InGameMenuState.Hidden);
			MainMenu.Instance.HideOptions();
		}
		

	}

	void ConfirmationDenyHandler()
	{
		menus.confirmationWindow.Hide();
	}

	#endregion

	
}
