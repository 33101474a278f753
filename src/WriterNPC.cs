/*
 * Polls story flags every frame after spawning and plays the writer's petrol-pouring and burning
 * animations with their sounds, each at most once per component.
 */
using UnityEngine;

public class WriterNPC : MonoBehaviour {
	bool dirty;
	Animator animator;
	bool isPoured, isBurning;

	void Start() {
		animator = GetComponent<Animator>();
	}

	void PlayAnimation(string anim) {
		animator.speed = 1f;
		// Layer -1 with time 0 restarts the named state from its beginning.
		animator.Play(anim, -1, 0f);
	}

	private void OnSpawned() {
		dirty = true;
	}

	void Update() {
		if(!dirty) return;
		if(Globals.CheckConditions(new System.Collections.Generic.List<string>() { "flag:f_10_writer_petrol" }) && !isPoured) {
			GetComponent<AutoAnimate>().enabled = false;
			PlayAnimation("writer_pour_gas");
			Sounds.PostEvent("Play_PourGas", gameObject);
			isPoured= true;
		}
		if(Globals.CheckConditions(new System.Collections.Generic.List<string>() { "flag:f_10_writer_burn" }) && !isBurning) {
			// Burning starts two seconds after the flag is first seen.
			Invoke("StartBurning", 2);
			isBurning = true;
		}
	}

	void StartBurning() {
		Sounds.PostEvent("Play_WriterFire", gameObject);
		PlayAnimation("writer_burn");
	}

}
