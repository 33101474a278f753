/*
 * Holds an inspector-assigned list of behaviours in toDisable; Awake runs no code.
 */
using UnityEngine;

public class MobileDisabler : MonoBehaviour
{
    public MonoBehaviour[] toDisable;


    private void Awake()
    {
    }
}
