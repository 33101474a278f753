/*
 * Registers this object as a shadow occluder with the game camera 0.03 seconds after enable, and
 * unregisters it on disable.
 */
using UnityEngine;

public class ShadowsExcluder : MonoBehaviour
{
    void OnEnable()
    {
        Invoke("DoExclude", 0.03f);
    }

    private void DoExclude()
    {
        Game.Instance.gameCamera.AddShadowOccluder(gameObject);
    }

    void OnDisable()
    {
        CancelInvoke("DoExclude");
        Game.Instance.gameCamera.RemoveShadowOccluder(gameObject);
    }
}
