/*
 * Base for timed mini-games. Init stores difficulty and duration and adds its own Canvas and
 * raycaster. Update then counts time until the duration passes and calls the overridable GameOver
 * once with TimeIsUp.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniGame : MonoBehaviour
{
    public enum ResultType { TrunkNoMoreMoves, TrunkContrabandFound, TrunkLegalItemFound, TimeIsUp }
    public bool isStandalone;
    [HideInInspector]
    public bool success;
    [HideInInspector]
    public float duration;
    [HideInInspector]
    public float currentTime;
    [HideInInspector]
    public bool isInitialized;

    [HideInInspector]
    public int difficulty;
    [HideInInspector]
    public bool isBlocked;

    private Canvas canvas;
    private GraphicRaycaster raycaster;

    public virtual void Init(int difficulty = 0, float duration = 0)
    {
        currentTime = 0;
        this.duration = duration;
        this.difficulty = difficulty;
        isInitialized = true;

        // Override sorting at order 49 draws this UI above lower-ordered canvases, and the
        // raycaster lets it take clicks.
        canvas = gameObject.AddComponent<Canvas>();
        canvas.overrideSorting = true;
        canvas.sortingOrder = 49;

        raycaster = gameObject.AddComponent<GraphicRaycaster>();
    }

    public virtual void GameOver(ResultType type) { }
    public virtual void CheckEndGameConditions() { }

    public void Update()
    {
        if (!isInitialized)
            return;

        // A zero duration means untimed.
        if (duration == 0)
            return;

        if (currentTime <= duration)
        {
            this.currentTime = this.currentTime + Time.deltaTime;
        }
        else
        {
            // Clearing isInitialized right after stops further counting, so GameOver fires once
            // per Init.
            GameOver(ResultType.TimeIsUp);
            isInitialized = false;
        }
    }
}
