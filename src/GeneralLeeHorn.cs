/*
 * Plays a one-off horn on some passing traffic cars. OnSpawned rolls against chance, and Update
 * checks the paint and car state once. It then sounds the horn when the car is within 150 units of
 * the player on x.
 */
using System;
using UnityEngine;
using Promises;
using PathologicalGames;
using DG.Tweening;

public class GeneralLeeHorn : MonoBehaviour {
	/// <summary>
	/// Every instance shares this value, so the 30-second gap applies across all cars, and each
	/// Start also resets it.
	/// </summary>
	private static float lastTime = 0;

	Transform t;
	RandomCarPaint paint;
	TrafficCar car;
	int color;
	public int chance;
	
	void Start() {
		t = transform;
		paint = GetComponent<RandomCarPaint>();
		car = GetComponent<TrafficCar> ();
		chance = Mathf.Clamp(chance, 0, 100);
		lastTime = Time.time;
	}

	void OnSpawned() {
		color = 0;
		enabled = true;
		if (Globals.Random() > chance) {
			enabled = false;
		}
	}

	void Update() {
		if(color == 0) {
			color = paint.color;
			if(color != 1 || car.CurrentState != TrafficCarState.Pass) {
				enabled = false;
				return;
			}
		}

		if(Mathf.Abs(t.position.x - Game.Instance.PC.AvatarTransform.position.x) < 150 && Time.time - lastTime > 30f) {
			Sounds.PostEvent("Play_General_Lee_Horn", gameObject);
			enabled = false;
			lastTime = Time.time;
		}
	}
}
