/*
 * Loads the start scene whenever another scene wakes with no Game object in it; inside the start
 * scene it only logs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameRestarter : MonoBehaviour
{
    void Awake()
    {
        if (SceneManager.GetActiveScene().name == "start") {
            Debug.Log("Restarter in start?");
            return;
        }
        if (FindObjectOfType(typeof(Game)) == null) {
            Debug.LogFormat("Restarting game from the start scene (current scene: {0})", SceneManager.GetActiveScene().name);
            SceneManager.LoadScene("start");
        }
    }
}
