/*
 * Ends the debrief scene through sceneLogic on a left or right mouse click.
 */
using UnityEngine;
using PathologicalGames;

public class EndDebrief : MonoBehaviour
{
  public Debrief sceneLogic;

  private void Update()
  {
    if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1))
    {
      sceneLogic.EndScene();
    }
  }
}
