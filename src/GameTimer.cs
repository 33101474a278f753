/*
 * Draws the in-game clock from Game.CurrentGameTime, which is read as an HHMM integer. While the
 * time scale is below 0.9, the digits are hidden and a pulsing sleep image is shown. Holding the
 * button switches the display to the hours and minutes left until 1800. Otherwise it shows 12-hour
 * time rounded down to five minutes, in red from 1750 on, with a colon that blinks once per
 * second.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameTimer : MonoBehaviour {
  public Text   hoursL;
  public Text   hoursR;
  public Text   colon;
  public Text   minutesL;
  public Text   minutesR;
  public Text   am;
  public Text   pm;
  public GameObject display;
  public Image zzzImage;

  bool        down = false;
  Color       opa  = new Color(1f, 1f, 1f, 0.9f);
  Color       tra  = new Color(1f, 1f, 1f, 0.2f);
  
  public void ButtonDown()
  {
    down = true;
  }
  
  public void ButtonUp()
  {
    down = false;
  }

  // Use this for initialization
  void Start () {
    down = false;
  }
  
  // Update is called once per frame
  void Update () {
    if (Game.Instance == null)
      return;

    if (Game.Instance.TimeScale < 0.9f)
    { 
      if (!zzzImage.gameObject.activeInHierarchy)
        zzzImage.gameObject.SetActive(true);

      if (display.activeInHierarchy)
        display.SetActive(false);

      // Alpha swings between 0.9 and 0.2 as cos(3t) moves, repeating about every 2.1 seconds.
      zzzImage.color = Color.Lerp(opa, tra, (Mathf.Cos(3 * Time.time % 6.2831855f) + 1f) * 0.5f);
    }
    else
    {
      if (zzzImage.gameObject.activeInHierarchy)
        zzzImage.gameObject.SetActive(false);

      if (!display.activeInHierarchy)
        display.SetActive(true);
    }

    int time = Game.CurrentGameTime();
    int hours = time / 100;
    int mins = time % 100;
    if (down)
    {
      // Time left until 1800, e.g. 1345 gives hours 5 and minutes 15; because minutes are not
      // zero, hours drop to 4, showing 4:15.
      hours = 18 - hours;
      mins = (60 - mins) % 60;
      if (mins != 0) hours -= 1;
      
      time = hours * 100 + mins;
      am.text = string.Empty;
      pm.text = string.Empty;
      hours = time / 100;
      mins = time % 100;
    }
    else {
      if (time >= 1750)
      {
        hoursL.color = Color.red;
        hoursR.color = Color.red;
        colon.color = Color.red;
        minutesL.color = Color.red;
        minutesR.color = Color.red;
      }
      else {
        hoursL.color = Color.black;
        hoursR.color = Color.black;
        colon.color = Color.black;
        minutesL.color = Color.black;
        minutesR.color = Color.black;
      }
      if (time >= 1200)
      {
        am.text = string.Empty;
        pm.text = "PM";
      }
      else {
        am.text = "AM";
        pm.text = string.Empty;
      }
      // 1300 and later lose 12 hours, e.g. 1345 becomes 145, while 1200 to 1259 still show 12.
      if (time >= 1300) time -= 1200;
      hours = time / 100;
      // Minutes are floored to a multiple of five, e.g. 47 becomes 45; the countdown view is not
      // rounded.
      mins  = time % 100 / 5 * 5;
    }
    // The tens digit of the hour is left blank below 10.
    hoursL.text = (hours >= 10 ? string.Empty + (hours / 10) : string.Empty);
    hoursR.text = string.Empty + (hours % 10);
    minutesL.text = string.Empty + (mins / 10);
    minutesR.text = string.Empty + (mins % 10);
    if (((int)Time.time) % 2 == 0) {
      colon.text = ":";
    }
    else {
      colon.text = string.Empty;
    }
  }
}
