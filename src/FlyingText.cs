/*
 * Floating label that follows its own transform on screen. OnEnable restarts the timer, restores
 * full alpha and parks the panel off-screen. Update then projects the transform through the main
 * camera onto the canvas, holds full opacity for sustainTime, fades over decayTime, and
 * deactivates itself.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FlyingText : MonoBehaviour {
  [HideInInspector] public TextMeshProUGUI text;
  [HideInInspector] public Image panel;
  [HideInInspector] public Canvas canvas;

  public float             sustainTime = 1.0f;
  public float             decayTime   = 1.0f;
  public float             transparency = 0.75f;
  
  RectTransform       rtransform;
  float               totalTime;
  float               startTime;
  
  void OnEnable()
  {
    totalTime  = sustainTime + decayTime;
    startTime  = Time.time;
    
    panel.gameObject.SetActive(true);
    rtransform = panel.GetComponent<RectTransform>();
    
    var color  = text.color;
    color.a    = 1f;
    text.color = color;
    
    color       = panel.color;
    color.a     = transparency;
    panel.color = color;

    // Move off to the side
    rtransform.anchoredPosition = new Vector2(Screen.width + 500, 0);
  }
  
  void Update()
  {
    var worldPosition = RectTransformUtility.WorldToScreenPoint(Camera.main, transform.position);
    var position      = RectTransformUtility.PixelAdjustPoint(worldPosition, transform, canvas);
    
    // Converts screen pixels to canvas units by dividing by the display scale.
    GUIHelpers.SetAnchoredPosition(rtransform, position);
    
    var elapsed = Time.time - startTime;
    // Deactivation takes effect after this frame, so the fade block below still runs once more.
    if (elapsed > totalTime)
    {
      panel.gameObject.SetActive(false);
      gameObject.SetActive(false);
    }
    if (elapsed > sustainTime)
    {
      // With sustain 1, decay 1 and transparency 0.75, at elapsed 1.5 the factor is (2 - 1.5) / 1
      // = 0.5, so the panel alpha is 0.375 and the text alpha 0.5.
      var alpha   = Mathf.Lerp(0f, transparency, (totalTime - elapsed) / decayTime);
      var color   = panel.color;
      color.a     = alpha;
      panel.color = color;
      
      color      = text.color;
      alpha      = Mathf.Lerp(0f, 1f, (totalTime - elapsed) / decayTime);
      color.a    = alpha;
      text.color = color;
    }
  }
}
