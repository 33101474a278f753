/*
 * Sets the sorting layer name on the SpriteRenderer of an object and, recursively, on those of all
 * its descendants; objects without a SpriteRenderer are skipped, but their children are still
 * visited.
 */
using UnityEngine;

public static class SwitchLayer
{
    static SpriteRenderer ren;

    static void ChangeLayer(GameObject obj, string layerName)
    {
        ren = obj.GetComponent<SpriteRenderer>();

        if (ren)
        {
            ren.sortingLayerName = layerName;
        }
    }

    public static void Layer(GameObject obj, string layerName)
    {
        ChangeLayer(obj, layerName);

        foreach (Transform child in obj.transform)
        {
            Layer(child.gameObject, layerName);
        }
    }
}
