using UnityEngine;

/// <summary>
/// The sight shown over a gunman in a shootout. Its pointer sways in a figure of eight through the
/// sight's centre; stopping it reads where the pointer is, and a stop near enough to the centre is
/// a hit.
/// </summary>
public class CrossSight : MonoBehaviour
{
	public Transform	pointer;				// child of the sight, moved in the sight's local space
	public float		swayRadius	= 16f;
	public float		swaySpeed	= 2f;		// radians per second
	public float		hitRadius	= 6f;

	/// <summary>
	/// The pointer's position in the sight's local space at the last stop.
	/// </summary>
	public Vector3 lastHitPos { get; private set; }

	private bool	isMoving;
	private float	swayPhase;

	public void Init()
	{
		lastHitPos = Vector3.zero;
		Hide();
	}

	/// <summary>
	/// Each showing starts the sway at a random point of its path.
	/// </summary>
	public void Show()
	{
		gameObject.SetActive(true);
		swayPhase	= Random.Range(0f, 2f * Mathf.PI);
		isMoving	= true;
		MovePointer();
	}

	public void Hide()
	{
		isMoving = false;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Stops the pointer where it is and keeps that point in lastHitPos; true when it is within
	/// hitRadius of the centre.
	/// </summary>
	public bool StopSightAndGetResult()
	{
		isMoving	= false;
		lastHitPos	= pointer.localPosition;

		return ((Vector2) lastHitPos).magnitude <= hitRadius;
	}

	void Update()
	{
		if (!isMoving)
		{
			return;
		}

		swayPhase += swaySpeed * Time.deltaTime;
		MovePointer();
	}

	void MovePointer()
	{
		// At phases 0 and PI both terms are zero, so the pointer crosses the centre twice a round.
		pointer.localPosition = new Vector3(swayRadius * Mathf.Sin(swayPhase), swayRadius * 0.5f * Mathf.Sin(2f * swayPhase), 0f);
	}
}
