/*
 * Turns UI button clicks into calls to handlers assigned by other code, passing the button's index
 * in buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

public class IntercomGUI : MonoBehaviour {
  public Button[] buttons;
  public TextMeshProUGUI[] names;
  public Action<int> buttonHandler;
  public Action closeHandler;
  public GameObject blocker;

  public RectTransform speaker, player;
  
  public void Clicked(Button button)
  {
    // Array.IndexOf gives -1 for a button not in the array.
    buttonHandler(Array.IndexOf(buttons, button));
  }
  
  public void Closed()
  {
    closeHandler();
  }
}
