/*
 * Sorts this sprite against a parked car: EnableSort saves the old layer and order and adopts the
 * car's layer, Update then runs each frame, and DisableSort restores the saved values.
 */
using UnityEngine;

public class ParkedSort : MonoBehaviour
{
    Vector3 carPosition;
    int oldSortOrder;
    int oldSortLayer;
    SpriteRenderer carRen;
    SpriteRenderer ren;

    void Start()
    {
        // Kept disabled so Update only runs between EnableSort and DisableSort.
        enabled = false;
        ren = GetComponent<SpriteRenderer>();
    }

    public void EnableSort(GameObject car)
    {
        enabled = true;
        oldSortOrder = ren.sortingOrder;
        oldSortLayer = ren.sortingLayerID;

        carPosition = car.transform.position;
        carRen = car.GetComponentInChildren<SpriteRenderer>();
        ren.sortingLayerID = carRen.sortingLayerID;
    }

    public void DisableSort()
    {
        ren.sortingOrder = oldSortOrder;
        ren.sortingLayerID = oldSortLayer;
        enabled = false;
    }

    void Update()
    {
        // The car's position is captured once; being higher than it draws behind (-100), otherwise
        // in front (100).
        ren.sortingOrder = transform.position.y > carPosition.y ? -100 : 100;
    }
}
