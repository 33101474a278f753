using UnityEngine;

/// <summary>
/// Paints a traffic car in one of its colours each time it comes out of the pool. color is the
/// 1-based index of the chosen entry of colors; 0 means none chosen yet. Colour 1 is the paint
/// the horn easter egg looks for.
/// </summary>
public class RandomCarPaint : MonoBehaviour
{
	public Color[] colors;
	[HideInInspector]
	public int color;

	void OnSpawned()
	{
		color = Random.Range(1, colors.Length + 1);
		// The body is the first sprite of the car, as the parked sorting assumes too.
		GetComponentInChildren<SpriteRenderer>().color = colors[color - 1];
	}
}
