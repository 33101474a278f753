/*
 * Fades a text popup out while sliding it by movePosition, then destroys it. Init sets the text
 * and color and starts the FadeOut coroutine, which advances t from 0 past 1 at fadeSpeed per
 * second.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class BubbleFX : MonoBehaviour
{
	public TextMeshProUGUI textComponent;
	public Vector3 movePosition;
	public float fadeTime = 2f;

	private Vector3 startPosition;
	private float fadeSpeed;
	private Color initialColor;
	private Color transparentColor;

	private float t;

	public void Init(Color newColor, string text)
	{
		// A zero fadeTime would make fadeSpeed divide by zero. Replacing it with 0.1 gives a speed
		// of 10, a fade of about 0.1 s, while a fadeTime of 2 gives 0.5 per second.
		if (fadeTime == 0) fadeTime = 0.1f;

		// Set text and color
		textComponent.color = newColor;
		textComponent.text = text;

		// Transparency values
		fadeSpeed = 1 / fadeTime;
		initialColor = newColor;
		transparentColor = initialColor;
		transparentColor.a = 0;

		startPosition = transform.localPosition;

		// Start oour fade cycle early
		StartCoroutine(FadeOut());
	}

	IEnumerator FadeOut()
	{
		while(t <= 1)
		{
			t += Time.deltaTime * fadeSpeed;
			textComponent.color = Color.Lerp(initialColor, transparentColor, t);
			transform.localPosition = Vector3.Lerp(startPosition, startPosition + movePosition, t);
			yield return null;
		}
		
		textComponent.color = transparentColor;

		// Wait a moment
		yield return new WaitForSeconds(0.1f);

		// Kill ourselves
		Destroy(this.gameObject);
	}
}
