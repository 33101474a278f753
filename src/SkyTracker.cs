/*
 * Moves this object by a quarter of the camera's horizontal offset and a tenth of the player's
 * vertical offset from its starting position.
 */
using UnityEngine;

public class SkyTracker : MonoBehaviour
{
    private Transform myTransform;
    private Transform avatarTransform;
    private Transform cameraTransform;
    private Vector3 start;

    private void Start()
    {
        myTransform = transform;
        start = myTransform.position;
        avatarTransform = null;
        cameraTransform = null;
    }

    private void Update()
    {
        // The player and camera are looked up each frame until both are found; movement starts on
        // the frame after that.
        if ((avatarTransform == null) || (cameraTransform == null))
        {
            if (Game.Instance.PC != null)
            {
                avatarTransform = Game.Instance.PC.transform;
            }
            if (Game.Instance.gameCamera != null)
            {
                cameraTransform = Game.Instance.gameCamera.transform;
            }
        }
        else
        {
            // For example, a start x of 0 and a camera x of 100 give x = 25.
            myTransform.position = new Vector3(
                start.x + (cameraTransform.position.x - start.x) / 4f,
                start.y + (avatarTransform.position.y - start.y) / 10f,
                start.z
                );
        }
    }
}
