/*
 * Each time the object is enabled, turns each direct child on or off independently with
 * probability chance; at 0.5, about half stay on.
 */
using UnityEngine;

public class Patrons : MonoBehaviour
{
	[Range(0.01f, 1.0f)]public float chance = 0.5f;
	void OnEnable ()
	{
		for(int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if(UnityEngine.Random.value <= chance)
				child.gameObject.SetActive(true);
			else
				child.gameObject.SetActive(false);
		}
	}
}
