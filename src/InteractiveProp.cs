/*
 * A clickable prop that, once selected, checks each frame whether the player character is within
 * interactionDistance. When it is, the prop starts a conversation chosen by prefix, and optionally
 * by day, and blocks further clicks until the talk ends. Mouse hover shows or hides a child
 * outline object. GetDestination picks a walkable spot beside the prop for the approach.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class InteractiveProp : InterfaceBase, IClickable, ISelectable
{
	[Tooltip("Creates a table with all active conversations begining with this prefix. Chooses a random conversation unless the Daily Conversation checkbox is checked.")]public string conversationPrefix;
	[Tooltip("If checked, only conversations that end with '_DAY' will be chosen, where 'DAY' is the current day number " )]
	public bool dailyConversation;
	public float interactionDistance = 25.0f;
	/// <summary>
	/// Index orders into approachVectors. When the player is to the right, the order is right,
	/// lower right, lower left, left, then below. When the player is to the left, it is left, lower
	/// left, right, lower right, then below.
	/// </summary>
	private int[] approachRightSequence = {2,3,1,0,4};
	private int[] approachLeftSequence = {0,1,2,3,4};
	private Vector3[] approachVectors = {
		new Vector3(-14,0,0),
		new Vector3(-10,-6,0),
		new Vector3(14,0,0),
		new Vector3(10,-6,0),
		new Vector3(-3,-8,0)
	};

	private float distanceSqrt, findDistanceSqrt;
	private GameObject outline;

	[HideInInspector]
	public bool IsClickable { get; private set; }
	[HideInInspector]
	public bool IsSelected { get; set; }

	void Awake()
	{
		IsClickable = true;

		// The search includes inactive children and the object itself; the first name containing
		// "outline" becomes the hover highlight.
		Transform[] children = GetComponentsInChildren<Transform>(true);
		foreach(Transform child in children)
		{
			if(child.gameObject.name.Contains("outline"))
			{
				outline = child.gameObject;
				break;
			}
		}
	}

	void Start()
	{
	}

	#region IClickable

	public Vector3 GetDestination(PolyNav2D walkmesh)
	{
		Vector3 start = transform.position;
		Vector3 player = Game.PlayerTransform.position;
		Vector3 destination = start;
		// The side is picked from the player's position relative to the prop.
		int[] sequence = player.x >= start.x ? approachRightSequence : approachLeftSequence;
		// Returns the first candidate the walkmesh accepts and falls back to the prop's own
		// position if none is valid. For example, a prop at x 80 with the player at x 100 tries x
		// 94 first.
		for (int i = 0; i < sequence.Length; i++)
		{
			Vector3 vector = approachVectors[sequence[i]];
			destination = start + vector;
			if(walkmesh.PointIsValid(destination))
				return destination;
		}
		return start;
	}
	void CheckFindDistance()
	{
		string dayName = string.Empty;
		// If Globals.CurrentDay is 3 the suffix becomes "_3"; otherwise it stays empty.
		if(dailyConversation)
			dayName = "_" + Globals.CurrentDay;

		// Squared distances avoid a square root: the default distance of 25 gives a threshold of
		// 625.
		findDistanceSqrt = interactionDistance * interactionDistance;
		distanceSqrt = Vector3.SqrMagnitude(Game.Instance.PC.transform.position - transform.position);
		if (distanceSqrt <= findDistanceSqrt)
		{
			// Unselecting stops Update from calling this again, and IsClickable stays false until
			// MarkDone runs.
			IsClickable = false;
			UnSelect();

			string conversation = Conversations.Instance.GetRandomConversationID(conversationPrefix, dayName);
			if(!string.IsNullOrEmpty(conversation))
			{
				Debug.Log("Trying to start InteractiveProp conversations:" + conversation);
				Game.Instance.PC.ChangeState(PlayerState.Item);
				Game.Instance.conversations.Talk (Game.Instance.PC.AvatarTransform.gameObject, null, conversation, null, null);
				StartCoroutine(WaitForConversationEnd());
			}
			else
			{
				// When no conversation matches, the player is released immediately.
				MarkDone();
			}
		}
	}

	void MarkDone()
	{
		Game.Instance.PC.ChangeState(PlayerState.Idle);
		IsClickable = true;
	}
	IEnumerator WaitForConversationEnd()
	{
		// Polls every frame; MarkDone runs only after TalkInProgress turns false.
		while(Game.Instance.conversations.TalkInProgress)
		{
			yield return null;
		}
		MarkDone();
	}

	public PlayerState GetState()
	{
		return PlayerState.Item;
	}

	void OnMouseOver()
	{
		if(!enabled) return;
		// Hover is ignored while the player is in the Interior state, and only clickable props get
		// highlighted.
		if(Game.Instance.PC.CurrentState == PlayerState.Interior) return;

		if (IsClickable)
		{
			Highlight();
		}
	}
	
	void OnMouseExit()
	{
		if(!enabled) return;
		UnHighlight();
	}

	void Highlight()
	{
		if(Game.IsPaused) return;

		if(outline != null && outline.activeSelf == false)
			outline.SetActive(true);
	}

	void UnHighlight()
	{
		if(outline != null && outline.activeSelf)
			outline.SetActive(false);
	}

	/// <summary>
	/// Selection only sets the flag; Update acts on it.
	/// </summary>
	public void Select()
	{
		if (!IsSelected)
			IsSelected = true;
	}
	
	public void UnSelect()
	{
		if (IsSelected)
			IsSelected = false;
	}

	void Update()
	{
		if(IsSelected)
		{
			CheckFindDistance();
		}
	}

	#endregion
}
