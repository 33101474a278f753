/*
 * Each frame rounds the object's x and y to the nearest whole world unit and keeps z, so it stays
 * on the unit grid.
 */
using UnityEngine;

public class AutoSnap : MonoBehaviour
{
	private Transform _transform;
	void Awake ()
	{
		_transform = transform;
	}
	void Update ()
	{
		_transform.position = new Vector3(Mathf.RoundToInt(_transform.position.x), Mathf.RoundToInt(_transform.position.y), _transform.position.z);
	}
}
