using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The ticket form the player fills out at a parked car: the plate number, a box for each offence
/// and a bar of the time left to write it. Player reads the boxes when the ticket is issued and
/// again when it is placed, after the form has closed.
/// </summary>
public class Ticket : MonoBehaviour
{
    public TextMeshProUGUI platesNo;
    public Toggle parking;
    public Toggle tires;
    public Toggle lights;
    public Image progressBar;

    /// <summary>
    /// Each ticket starts blank, so no box is left ticked from the previous car.
    /// </summary>
    void OnEnable()
    {
        parking.isOn = false;
        tires.isOn = false;
        lights.isOn = false;
    }

    /// <summary>
    /// Fills the bar with the share of time left; at 0 or below it is empty.
    /// </summary>
    public void UpdateProgressBar(float currentVal, float maxVal)
    {
        progressBar.fillAmount = Mathf.Max(0, currentVal / maxVal);
    }
}
