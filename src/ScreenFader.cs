/*
 * Fades a full-screen RawImage between black and clear. FadeIn and FadeOut set direction and reset
 * progress; Update then moves the alpha along a SmoothStep curve each frame until FadeDone snaps
 * it to the end state through Black or Clear. The fader starts black.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenFader : MonoBehaviour
{
    public RawImage faderTexture;

    Color color = new Color(0f, 0f, 0f, 0f);
    int direction = 0;  // 0 = stable, 1 = to bright, -1 = to dark
    float progress = 0f;

    /// <summary>
    /// Seconds for a full fade: progress grows by deltaTime / fadeSpeed each frame, so at 1 and 60
    /// fps it reaches the 0.98 cutoff after about 59 frames.
    /// </summary>
    public float fadeSpeed = 1f;

    void Start()
    {
        Black();
    }

    public void Black()
    {
        color.a = 1f;
        direction = 0;
        faderTexture.color = color;
        faderTexture.enabled = true;
    }

    public void Clear()
    {
        color.a = 0f;
        direction = 0;
        faderTexture.color = color;
        faderTexture.enabled = false;
    }

    public void FadeIn()
    {
        Black();
        direction = 1;
        progress = 0f;
    }

    public void FadeOut()
    {
        Clear();
        direction = -1;
        progress = 0f;
        // Clear disables the image, so it is enabled again to show the fade.
        faderTexture.enabled = true;
    }

    /// <summary>
    /// Both checks return false while a fade is running, even if the alpha already matches.
    /// </summary>
    public bool IsClear()
    {
        return (direction == 0) && (faderTexture.color.a == 0f);
    }

    public bool IsBlack()
    {
        return (direction == 0) && (faderTexture.color.a == 1f);
    }

    bool FadeDone()
    {
        if (progress >= 0.98)
        {
            direction = 0;
            progress = 1.0f;
            return true;
        }
        return false;
    }

    void UpdateAlpha(float alpha)
    {
        color.a = alpha;
        faderTexture.color = color;
        progress = Mathf.Min(1.0f, progress + Time.deltaTime / fadeSpeed);
    }

    void FadeToClear()
    {
        UpdateAlpha(1f - Mathf.SmoothStep(0f, 1f, progress));

        if (FadeDone())
        {
            Clear();
        }
    }

    void FadeToBlack()
    {
        UpdateAlpha(Mathf.SmoothStep(0f, 1f, progress));

        if (FadeDone())
        {
            Black();
        }
    }

    void Update()
    {
        if (direction > 0)
        {
            FadeToClear();
        }
        else if (direction < 0)
        {
            FadeToBlack();
        }
    }
}
