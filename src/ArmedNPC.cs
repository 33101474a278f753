/*
 * Drives a shooting NPC through states whose _Enter and _Tick methods are picked by state name.
 * Init stops the navigation agent and takes animation away from AutoAnimate. Prepare builds the
 * bullet container, the crosshair sight and a six-round gun, and DrawGun turns the NPC toward the
 * player. Aim and Shoot then loop, with Reload in between whenever the gun is empty. Each shot's
 * outcome is rolled in Aim before firing but acted on only in ShootCallback, which either kills
 * the player and removes this component or returns to Aim or Reload. Outside code stops the sight
 * through IsHit and kills the NPC through GetHit.
 */
using UnityEngine;
using Prime31.StateKitLite;

[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(Actor))]
[RequireComponent(typeof(AutoAnimate))]
[RequireComponent(typeof(PolyNavAgent))]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Gun))]
public class ArmedNPC : StateKitLite<ArmedNPCState>
{
	public CrossSight sight { get; private set; }

	private float baseHitChanceMod 		= 0.05f; 	// баф к вероятности попадания
	private float baseHitChanceCurrVal;     			// вероятность попадания
	private float baseHitChanceMax 		= 0.4f;
	private float hitDistMod 			= 0.25f; 	// штарф к вероятности попадания за расстояние
	private float distanceToPCMod;                		// стоимость попадания
	private float maxDistMod 			= 250f;  	// если на дистанции меньше чем 250, то распределение пуль будет линейным в результате

	private Animator				animator;
	private PolyNavAgent			agent;
	private AutoAnimate				autoAnimate;
	private float					aimCooldown;
	private float					reloadTime	= 0.5f;
	private Vector3					bulletTargetPos;
	private bool					isPCHit;

	private float					distanceToPC;
	private bool					isLeftDir;
	private GameObject				sightPrefabObj;
	private GameObject				bulletContainer;

	private Actor					actor;
	private BoxCollider2D			collider2d;

	private Gun						gun;
	private float					reloadTimeCurrVal;

	protected override void Awake()
	{
		base.Awake();

		initialState 	= ArmedNPCState.Initialize;
		animator		= gameObject.GetComponent<Animator>();
		agent         	= GetComponent<PolyNavAgent>();
		autoAnimate		= GetComponent<AutoAnimate>();

		actor			= GetComponent<Actor>();
		collider2d		= GetComponent<BoxCollider2D>();
	}

	public void ChangeState(ArmedNPCState state)
	{
		currentState = state;
	}

	public void Init()
	{
		// Stops pathing and switches off AutoAnimate, whose Update plays walk clips every frame
		// and would overwrite the draw and shoot clips played by hand.
		agent.Stop();
		autoAnimate.enabled = false;
		currentState = ArmedNPCState.Prepare;
	}

	void Prepare_Enter()
	{
		AddBulletContainer();
		AddCrossSight();
		AddGun();

		collider2d.enabled = true;
		currentState = ArmedNPCState.DrawGun;
	}

	private void AddGun()
	{
		// The gun is looked up and given Init(6) only the first time, so a later Prepare reuses it
		// without calling Init again.
		if (gun != null)
		{
			return;
		}

		gun = GetComponent<Gun>();
		gun.Init(6);
	}

	private void AddBulletContainer()
	{
		bulletContainer = new GameObject("BulletContainer");
		bulletContainer.transform.SetParent(transform);
	}

	private void AddCrossSight()
	{
		// The sight is instantiated once and reused on a later Prepare.
		if (sightPrefabObj != null)
		{
			return;	
		}

		sightPrefabObj 										= (GameObject) Instantiate(Resources.Load("CrossSight"));
		sightPrefabObj.transform.SetParent(transform);
		sightPrefabObj.transform.localPosition 				= new Vector2(0f, 15f);

		sight 												= sightPrefabObj.GetComponent<CrossSight>();
		sight.Init();
	}

	void DrawGun_Enter()
	{
		// Faces whichever side the player is on; isLeftDir later picks the shoot clip, the bullet
		// offset and the miss side. A player at exactly the same x counts as left.
		if (Game.Instance.PC.transform.position.x > transform.position.x)
		{
			SetAnimation(animator.runtimeAnimatorController.name + "_DrawRight", 3f);
			isLeftDir = false;
		}
		else
		{
			SetAnimation(animator.runtimeAnimatorController.name + "_DrawLeft", 3f);
			isLeftDir = true;
		}

		// The hit chance restarts at 0 on every draw, so the first shot after a draw gets only one
		// 0.05 step.
		baseHitChanceCurrVal = 0f;
		actor.Highlight();
		sight.Show();
		currentState = ArmedNPCState.Aim;
	}

	void Aim_Enter()
	{
		// One second of aiming precedes every shot, including after each miss and each reload.
		aimCooldown = 1f;

		// People are panicked around the point halfway between this NPC and the player.
		Game.Instance.people.Panic((transform.position + Game.Instance.PC.transform.position) * 0.5f, 500f);
	}

	void Aim_Tick()
	{
		if (aimCooldown > 0f)
		{
			aimCooldown -= Time.deltaTime;
			return;
		}

		isPCHit = CalculateHitChance();

		if (!isPCHit)
		{
			// A miss aims past the player by the camera's viewportLeft or viewportRight value on
			// x, with an integer y offset from -40 to 39.
			bulletTargetPos	= Game.Instance.PC.transform.position + new Vector3(isLeftDir ? Game.Instance.gameCamera.viewportLeft : Game.Instance.gameCamera.viewportRight, UnityEngine.Random.Range(-40, 40));
		}
		else
		{
			// A hit aims 50 units to the player's right when facing left and 50 to the left when
			// facing right, and 10 to 14 units up.
			bulletTargetPos = Game.Instance.PC.transform.position + new Vector3(isLeftDir ? 50 : -50, UnityEngine.Random.Range(10, 15));
		}

		currentState = ArmedNPCState.Shoot;
	}

	bool CalculateHitChance()
	{
		// Each roll grows the base chance by 0.05 and stops growing once it is no longer below
		// 0.4.
		if (baseHitChanceCurrVal < baseHitChanceMax)
		{
			baseHitChanceCurrVal += baseHitChanceMod;
		}

		distanceToPC 		= Game.Instance.PC.GetDistanceToPC(transform.position);
		// Distance is clamped to 10..250 and scaled to 0.04..1, so the distance penalty runs from
		// 0.01 to 0.25. Example: third shot, base 0.15, distance 125 gives 0.15 - 0.25 * 0.5 =
		// 0.025, about a 2.5% hit. At 250 or more, the first shot gives 0.05 - 0.25, which is
		// below zero and cannot hit.
		distanceToPCMod  	= Mathf.Clamp(distanceToPC, 10f, maxDistMod) / maxDistMod;

		float hitChance = baseHitChanceCurrVal - hitDistMod * distanceToPCMod;

		return UnityEngine.Random.Range(0f, 1f) < hitChance ? true : false;
	}

	void Shoot_Enter()
	{

		if (isLeftDir == false)
			SetAnimation(animator.runtimeAnimatorController.name + "_ShootRight", 1);
		else
			SetAnimation(animator.runtimeAnimatorController.name + "_ShootLeft", 1);
		
		// Fires at the point fixed in Aim; the outcome is handled when the gun calls
		// ShootCallback.
		gun.Shoot(bulletTargetPos, isLeftDir, ShootCallback, "Play_Revolver");
	}

	void ShootCallback(bool isReached)
	{
		// A destroyed component compares equal to null in Unity, so a callback that arrives after
		// Dead_Enter or an earlier kill has destroyed this component does nothing.
		if (this == null)
		{
			return;
		}

		if (isPCHit)
		{
			// A hit ends the duel: the player dies, AutoAnimate resumes, and a RobberNPC on the
			// same object is sent back. Only this component and its sight are destroyed, so the
			// NPC itself stays in the scene.
			Globals.GameOverReason = "go_killed";
			Game.Instance.PC.ChangeState(PlayerState.Dead);
			actor.UnHighlight();
			autoAnimate.enabled = true;
			RobberNPC robberNPC = GetComponent<RobberNPC>();
			if (robberNPC != null)
			{
				robberNPC.ChangeState(RobberNPCState.Return);
			}
			Destroy(sight.gameObject);
			Destroy(this);
		}
		else
		{
			if (gun.HasAmmo())
			{
				currentState = ArmedNPCState.Aim;
			}
			else
			{
				currentState = ArmedNPCState.Reload;
			}
		}
	}

	void SetAnimation(string anim, float speed = 1f)
	{
		// Restarts the clip from its beginning on the first layer that contains it.
		animator.Play(anim, -1, 0);
	}

	public bool IsHit(out Vector2 pos)
	{
		if (sight.StopSightAndGetResult())
		{
			// The point the sight stopped at is returned in world space from the sight's own
			// transform, hit or miss.
			pos = sight.transform.TransformPoint(sight.lastHitPos);
			return true;
		}

		pos = sight.transform.TransformPoint(sight.lastHitPos);
		return false;
	}

	public void GetHit()
	{
		// Entering Dead tears down the sight and this component.
		currentState = ArmedNPCState.Dead;
	}

	private void Reload_Enter()
	{
		// Reload waits 0.5 s, and Aim then adds its own 1 s before the next shot.
		reloadTimeCurrVal = reloadTime;
	}

	private void Reload_Tick ()
	{
		if (reloadTimeCurrVal > 0f)
		{
			reloadTimeCurrVal -= Time.deltaTime;
		}
		else
		{
			gun.Reload();
			currentState = ArmedNPCState.Aim;
		}
	}

	void Dead_Enter()
	{
		// Unlike the hit path, this leaves AutoAnimate disabled, so the Die clip is not replaced
		// by walk animations.
		RobberNPC robberNPC = GetComponent<RobberNPC>();
		if (robberNPC != null)
		{
			robberNPC.ChangeState(RobberNPCState.Dead);
		}
		actor.UnHighlight();
		Destroy(sight.gameObject);
		SetAnimation("Die");
		Destroy(this);
	}
}
