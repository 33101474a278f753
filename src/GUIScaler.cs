/*
 * Keeps the canvas scale factor matching the display scale of the game
 */

using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(CanvasScaler))]
public class GUIScaler : MonoBehaviour
{

  CanvasScaler scaler;



  void Awake()
  {
    scaler = GetComponent<CanvasScaler>();
  }



  /// <summary>
  /// Applied every frame so that changes to the display scale take effect right away.
  /// </summary>
  void Update()
  {
    scaler.scaleFactor = Game.DisplayScale;
  }
}
