/*
 * Keeps this object centered on the game camera at z 0 and scaled to cover the screen; it disables
 * itself when no Game instance exists.
 */
using UnityEngine;

public class InteriorShadow : MonoBehaviour
{
    private Transform _transform;
    private Transform _cameraTransform;

    private void Start()
    {
        _transform = transform;
        if (Game.Instance != null)
        {
            _cameraTransform = Game.Instance.gameCamera.transform;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void LateUpdate()
    {
        _transform.position = new Vector3(_cameraTransform.position.x, _cameraTransform.position.y, 0f);
        // Scale is the screen size divided by Game.DisplayScale plus a margin; a 1920-wide screen
        // at scale 2 gives 960 + 32 = 992.
        _transform.localScale = new Vector3((
            32 +
            (Screen.width / Game.DisplayScale)),
            (8 +
            (Screen.height / Game.DisplayScale)), 1f);
    }
}
