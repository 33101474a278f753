/*
 * Tracks garbage bags shown in a container. Awake gathers the bag children and hides them, and
 * ShowBag and HideBag turn randomly picked bags on or off, keeping shownBagsAmount in step.
 * bagsInContainerLimit caps how many may show, with 0 meaning no cap, and isBusy blocks new bags.
 */
using System.Collections.Generic;
using UnityEngine;

public class GarbageContainer : MonoBehaviour
{
    public GameObject pickupNode;

    [HideInInspector]
    public int shownBagsAmount = 0;

    [HideInInspector]
    public int bagsInContainerLimit;
 
    [HideInInspector]
    public bool isBusy = false;

    private List<GameObject> bags = new List<GameObject>();

    void Awake()
    {
        // Called without includeInactive, this finds only children active at Awake, so bags
        // already hidden in the scene are not collected.
        Transform[] allChildren = GetComponentsInChildren<Transform>();
        foreach (Transform child in allChildren)
        {
            if (child.name == "garbageBag")
            {

                bags.Add(child.gameObject);
                child.gameObject.SetActive(false);
            }
        }
    }

    void Start()
    {
        // 1 is default value.
        bagsInContainerLimit = 1;

        // Clamps the limit to the bags available, e.g. a limit of 1 with no bag children becomes
        // 0.
        if(bagsInContainerLimit > bags.Count)
        {
            bagsInContainerLimit = bags.Count;
        }
    }

    public void ShowBag(int value)
    {

        for (int i = 0; i < value; i++)
        {
            
            if (!CanBeIncreased())
            {
                return;
            }

            GameObject currentBag;
            do
            {
                // Draws random bags until it finds a hidden one; CanBeIncreased has just confirmed
                // at least one exists.
                currentBag = bags[Random.Range(0, bags.Count)];
            } while (currentBag.activeInHierarchy);

            currentBag.SetActive(true);
            shownBagsAmount++;
        }
    }

    public void HideBag(int value = 1)
    {
        for (int i = 0; i < value; i++)
        {
            // CanBeDecreased also passes when the counter is above zero with no bag visible, as in
            // an inactive bin, so the loop below looks for a bag shown by ShowBag, visible or not.
            if (!CanBeDecreased())
            {
                break;
            }

            GameObject currentBag;
            do
            {
                currentBag = bags[Random.Range(0, bags.Count)];
            } while (!currentBag.activeSelf);

            currentBag.SetActive(false);
            shownBagsAmount--;
        }

    }

    public bool IsFull()
    {
        // Full when not busy and the count has reached the limit, e.g. 1 bag shown with a limit of
        // 1.
        if (shownBagsAmount >= bagsInContainerLimit && isBusy == false)
        {
            return true;
        }

        return false;
    }

    public bool CanBeIncreased()
    {
        if (isBusy)
            return false;

        // '0' means that this is Special Asset and it has unlimited amount of bags
        if (bagsInContainerLimit != 0 && shownBagsAmount >= bagsInContainerLimit)
        {
            return false;
        }

        foreach (var bag in bags)
        {
            if (bag.activeInHierarchy == false)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when any bag is visible or the counter is still above zero.
    /// </summary>
    public bool CanBeDecreased()
    {
        foreach (var bag in bags)
        {
            if (bag.activeInHierarchy == true)
            {
                return true;
            }
        }

        if (shownBagsAmount > 0)
        {
            return true;
        }

        return false;
    }
}
