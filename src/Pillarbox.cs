/*
 * Every frame, sets this bar's height to the canvas height and, when resize is set, its width to
 * half the canvas width minus the absolute anchored x.
 */
using UnityEngine;

public class Pillarbox : MonoBehaviour
{
    public RectTransform canvasRectTransform;
    public bool resize;

    private RectTransform rt;

    private void Start()
    {
        rt = GetComponent<RectTransform>();
    }

    private void Update()
    {
        Vector2 newSize = rt.sizeDelta;
        if (resize)
        {
            // For example, a 1920-wide canvas with an anchored x of -800 gives 960 - 800 = 160.
            newSize.x = canvasRectTransform.sizeDelta.x / 2 - Mathf.Abs(rt.anchoredPosition.x);
        }
        newSize.y = canvasRectTransform.sizeDelta.y;
        rt.sizeDelta = newSize;
    }
}
