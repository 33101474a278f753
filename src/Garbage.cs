/*
 * Plays a garbage object through three worsening animation states and then destroys it, moving one
 * step on each timed call. Init must run first to fetch the Animator and start the timer.
 */
using System.Collections.Generic;
using UnityEngine;

public class Garbage : MonoBehaviour
{
    public enum Animations
    {
        garbage,
        garbage_smashed,
        garbage_smashed_more,
    }

    private int num;
    private Animator animator;
    private int updateInterval = 30;

    /// <summary>
    /// Animator state hashes keyed by enum value; each enum name must match an Animator state name,
    /// since the hash is taken from it.
    /// </summary>
    private Dictionary<Animations, int> animations = new Dictionary<Animations, int>();


    public void Init()
    {
        animator = GetComponent<Animator>();

        foreach (var anim in System.Enum.GetValues(typeof(Animations)))
        {
            animations[(Animations)anim] = Animator.StringToHash(anim.ToString());
        }

        // First call comes at once and then every 30 seconds: garbage at 0 s, smashed at 30 s,
        // smashed_more at 60 s, destroyed at 90 s.
        InvokeRepeating("UpdateState", 0f, updateInterval);
    }

    public void UpdateState()
    {
        switch (num)
        {
            case 0:
                animator.Play(animations[Animations.garbage]);
                break;

            case 1:
                animator.Play(animations[Animations.garbage_smashed]);
                break;

            case 2:
                animator.Play(animations[Animations.garbage_smashed_more]);
                break;

            case 3:
                Destroy(gameObject);
                break;
        }
        num++;
    }
}
