/*
 * Puddle fades a sprite in over showDuration, keeps it for duration seconds, fades it out over
 * hideDuration, then destroys itself. Go tweens the AlphaValue property, and Update copies it to
 * the sprite while dirty.
 */
using UnityEngine;

public class Puddle : MonoBehaviour {
  public SpriteRenderer sRenderer;

  bool dirty;
  float duration;
  float hideDuration;

  public float AlphaValue { get; set; }

  public void Init(float showDuration = 10, float duration = 60, float hideDuration = 30){
    this.duration = duration;
    this.hideDuration = hideDuration;
    AlphaValue = 0;
    Go.to(this, showDuration, new GoTweenConfig().floatProp("AlphaValue", 1, false).onComplete(c => ShowComplete()));
    dirty = true;
  }

  void ShowComplete(){
    Invoke("BeginHide", duration);
  }

  void BeginHide(){
    Go.to(this, hideDuration, new GoTweenConfig().floatProp("AlphaValue", 0, false).onComplete(c => Destroy()));
  }

  void Destroy(){
    dirty = false;
    Destroy(gameObject);
  }

  /// <summary>
  /// Cancels the pending BeginHide so the fade-out cannot run after destruction.
  /// </summary>
  void OnDestroy(){
    CancelInvoke("BeginHide");
    dirty = false;
    Destroy(gameObject);
  }

  void Update(){
    if (!dirty) return;
    sRenderer.color = new Color(1, 1, 1, AlphaValue);
  }
}
