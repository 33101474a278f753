using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class ConfirmationWindow : MonoBehaviour
{
	public Button acceptBtn;
	public Button cancelBtn;
	public TextMeshProUGUI textfield;

	//--------------------
	// UI functions
	//--------------------

	/// <summary>
	/// Show confirmation window
	/// </summary>
	public void Show(string stringId = "M_CONFIRMATION_WINDOW")
	{
		// Listeners added with AddListener stay attached until Hide, so calling Show again without
		// Hide keeps the earlier callbacks.
		gameObject.SetActive(true);
		textfield.text = Strings.GetCodeString(stringId);
	}

	/// <summary>
	/// Hide confirmation window
	/// </summary>
	public void Hide()
	{
		// Clears all callbacks so the next use of the window does not fire the old ones.
		RemoveListeners();
		textfield.text = string.Empty;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Add a method to call for the chosen button
	/// </summary>
	public void AddListener(ButtonType type, UnityAction callback)
	{
		if (type == ButtonType.Accept)
		{
			acceptBtn.onClick.AddListener(callback);
		} else {
			cancelBtn.onClick.AddListener(callback);
		}
	}

	private void RemoveListeners()
	{
		acceptBtn.onClick.RemoveAllListeners();
		cancelBtn.onClick.RemoveAllListeners();
	}

	public enum ButtonType
	{
		Accept,
		Cancel
	}
}
