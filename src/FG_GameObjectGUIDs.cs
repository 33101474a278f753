/*
 * Holds a hidden string array and a hidden object array, and sets one static dirty flag, shared by
 * every instance, on construction, Awake, OnDisable and OnDestroy.
 */
using UnityEngine;

public class FG_GameObjectGUIDs : MonoBehaviour
{
	[HideInInspector]
	public string[] guids = new string[0];
	
	[HideInInspector]
	public UnityEngine.Object[] objects = new UnityEngine.Object[0];
	
	private FG_GameObjectGUIDs()
	{
		_dirty = true;
	}
	
	void Awake()
	{
		_dirty = true;
	}

	void OnDisable()
	{
		_dirty = true;
	}
	
	void OnDestroy()
	{
		_dirty = true;
	}
	
    [System.NonSerialized]
    public static bool _dirty = true;
}
