/*
 * Shows and hides a message box and a top-line text, and hides both at start and on every scene
 * load. It also offers a static helper that turns screen pixels into anchored canvas positions
 * using Game.DisplayScale.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

// Displays on-screen messages and the top text.
public class GUIHelpers : MonoBehaviour {
  public TextMeshProUGUI messageText, topText;

  // Use this for initialization
  void Awake() {
    // Bail if we are in the editor with no main object...
    if (Game.Instance == null)
      enabled = false;
  }
  
  void Start() {
    HideAll();
    // Scene loads call HideAll, so neither text carries over into a new scene.
    SceneManager.sceneLoaded += OnSceneLoaded;
  }
  
  void HideAll()
  {
    topText.gameObject.SetActive(false);
    // Messages are shown and hidden through the message text's parent object, not the text itself.
    messageText.transform.parent.gameObject.SetActive(false);
  }
  
  void OnSceneLoaded(Scene scene, LoadSceneMode mode)
  {
    HideAll();
  }
  
  public void ShowMessage(string message, float duration = 0f)
  {
    messageText.text = message;
    messageText.transform.parent.gameObject.SetActive(true);
    // A duration of 0 keeps the message up until HideMessage is called.
    if (duration != 0)
      Invoke("HideMessage", duration);
  }
  
  public void HideMessage()
  {
    messageText.transform.parent.gameObject.SetActive(false);
  }

  public void ShowTopText(string message)
  {
    topText.text = message;
    topText.gameObject.SetActive(true);
  }
  
  public void HideTopText()
  {
    topText.gameObject.SetActive(false);
  }
  
  public static void SetAnchoredPosition(RectTransform rect, Vector2 position)
  {
    // Divides by the display scale, e.g. at scale 2 the point (400, 300) becomes (200, 150).
    var scale    = Game.DisplayScale;

    var pos      = new Vector3(position.x / scale, position.y / scale, 0);
    rect.anchoredPosition = pos;
  }
}
