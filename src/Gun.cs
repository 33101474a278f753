using System;
using UnityEngine;

/// <summary>
/// A revolver of the shootout: Init loads the drum, each Shoot spends a round and sends a bullet
/// from the muzzle to the target over the frames, calling back when it gets there; Reload fills
/// the drum again.
/// </summary>
public class Gun : MonoBehaviour
{
	public float	bulletSpeed		= 1200f;					// units per second
	public Vector2	muzzleOffset	= new Vector2(12f, 15f);	// from the shooter, x mirrored when shooting left

	private int				capacity;
	private int				ammo;
	private GameObject		bullet;
	private Vector3			bulletTargetPos;
	private Action<bool>	bulletCallback;

	public void Init(int capacity)
	{
		this.capacity	= capacity;
		ammo			= capacity;
	}

	/// <summary>
	/// One shot at a time: the callback comes once the bullet reaches the target, so the shooter
	/// waits for it before the next shot.
	/// </summary>
	public void Shoot(Vector3 target, bool isLeftDir, Action<bool> callback, string soundEvent = "Play_Revolver")
	{
		ammo--;
		Sounds.PostEvent(soundEvent, gameObject);

		bullet							= new GameObject("Bullet");
		bullet.transform.position		= transform.position + new Vector3(isLeftDir ? -muzzleOffset.x : muzzleOffset.x, muzzleOffset.y);
		bulletTargetPos					= target;
		bulletCallback					= callback;
	}

	public bool HasAmmo()
	{
		return ammo > 0;
	}

	public void Reload()
	{
		ammo = capacity;
	}

	/// <summary>
	/// Puts the gun away: the component goes, with a bullet still in flight and its callback.
	/// </summary>
	public void Destroy()
	{
		if (bullet != null)
		{
			Destroy(bullet);
		}
		Destroy(this);
	}

	void Update()
	{
		if (bullet == null)
		{
			return;
		}

		bullet.transform.position = Vector3.MoveTowards(bullet.transform.position, bulletTargetPos, bulletSpeed * Time.deltaTime);

		if (bullet.transform.position == bulletTargetPos)
		{
			Destroy(bullet);
			bullet = null;

			// Cleared before the call, since the shooter may shoot again from inside it.
			Action<bool> callback	= bulletCallback;
			bulletCallback			= null;
			callback(true);
		}
	}
}
