/*
 * Every frame, sets this RectTransform's width to the canvas width and keeps its own height, so
 * the bar follows canvas resizes.
 */
using UnityEngine;
using UnityEngine.UI;

public class Letterbox : MonoBehaviour
{
    private RectTransform rt;
    public RectTransform canvasRectTransform;
    private Image image;

    private void Start()
    {
        rt = GetComponent<RectTransform>();
        image = GetComponent<Image>();
    }
    private void Update()
    {
        Vector2 newSize = rt.sizeDelta;
        newSize.x = canvasRectTransform.sizeDelta.x;
        rt.sizeDelta = newSize;
    }
}
