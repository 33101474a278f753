/*
 * Posts Wwise events with optional logging, and drops empty event names before they reach
 * AkSoundEngine.
 */
using UnityEngine;

// Для отправки пользовательских событий wwise
public static class Sounds {

	public static bool logEvents = true;
	
	public static void PostEvent(string wwiseEvent, GameObject gameObject) {
		if(string.IsNullOrEmpty(wwiseEvent)) return;
		// A null object is logged as a global event but is still passed on to the sound engine.
		if(logEvents)
			if(gameObject == null) {
				Debug.LogFormat("[Sounds] Posting global event: {0}", wwiseEvent);
			} else {
				Debug.LogFormat("[Sounds] Posting event: {0} for object: {1}", wwiseEvent, gameObject.name);
			}
		AkSoundEngine.PostEvent(wwiseEvent, gameObject);
	}
}
