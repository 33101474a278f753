using UnityEngine;

/// <summary>
/// Moves the object horizontally with the arrow keys.
/// </summary>
public class MoveTarget : MonoBehaviour
{
    public float speed = 10f;
    Vector2 force = new Vector2(0f, 0f);

    private void Update()
    {
        // Read the horizontal axis and set x part of the vector
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            force.x = -1.0f;
        }
        else if (Input.GetKey(KeyCode.RightArrow))
        {
            force.x = 1.0f;
        }
        else
        {
            force.x = 0f;
        }

        // Scaling by deltaTime makes speed units per second, independent of frame rate.
        transform.Translate(force.x * speed * Time.deltaTime, 0f, 0f);
    }
}
