/*
 * Represents a door the player can click when an interior event is attached, together with the
 * interior scene behind it. Start gathers the child objects tagged Level, sorted by name behind
 * the object itself, then finds the player, middle and actor nodes and orders their speech bubble
 * placements from left to right. On entry, InitInteriorActors moves the player and the chosen
 * people onto those nodes and records their former parents; RemoveInteriorActors later puts them
 * back. The conversation callbacks set flags and grant rewards, and Update closes the door half a
 * second after OpenDoor.
 */
using Kino;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using PathologicalGames;

public class InteriorNPC : InterfaceBase, IClickable, ITalkable
{
    #region InteriorActor
    public class InteriorActor
    {
        public GameObject go;
        public Actor actor;
        public Transform lastParent;
        public string type;

        public InteriorActor(GameObject go, Actor actor, Transform lastParent, string type)
        {
            this.go = go;
            this.actor = actor;
            this.lastParent = lastParent;
            this.type = type;
        }
    }
    #endregion
    #region InteriorNode
    public class InteriorNode
    {
        public Transform transform;
        public Bubble.Placement placement;
    }
    #endregion
    #region Variables
    #region Public
    public bool isEmpty = false;
    public GameObject doorHighlight = null;
    public Animator doorAnimator = null;
    public Transform spawn = null;
    /// <summary>
    /// Maps each occupied node to the transform standing on it; InitInteriorActors writes the
    /// entries and nothing here removes them.
    /// </summary>
    public Dictionary<Transform, Transform> Actors = new Dictionary<Transform, Transform>();
    public SpriteRenderer phoneBoothRenderer = null;
    public Transform interiorObject = null;
    public Patrons patrons = null;
    public string doorSound;
    public bool isLockedForNewcomers = false;
    public bool isLockedForPatrons = false;
    #endregion
    private List<GameObject> currentActors = null;
    /// <summary>
    /// Stays null until InitInteriorActors runs, so GetInteriorActor needs that call first, and
    /// RemoveInteriorActors returns early while it is null.
    /// </summary>
    private List<InteriorActor> interiorActors = null;
    List<GameObject> levels = new List<GameObject>();
    /// <summary>
    /// Static, so the last picked conversation index is shared by every interior.
    /// </summary>
    static int lastRandom = 0;
    bool doorOpen = false;
    BoxCollider2D collider2d;
    [HideInInspector]
    public InteriorsManager.InteriorEvent attachedEvent;
    [HideInInspector]
    public bool interacting;
    /// <summary>
    /// Seconds left before Update closes the door that OpenDoor opened.
    /// </summary>
    float doorOpenCooldown = 0;
	#endregion
	#region Properties
	public InteriorNode playerNode { get; private set; }
    public InteriorNode middleNode { get; private set; }
    public InteriorNode actorNode { get; private set; }
    public bool IsClickable
    {
        get
        {
            return attachedEvent != null;
        }
    }
    #endregion

    void Start()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            if (child.tag == "Level")
            {
                levels.Add(child.gameObject);
            }
        }
        // The object itself is inserted at index 0 after sorting, so children named "Level2" and
        // "Level1" give [self, Level1, Level2].
        levels.Sort((GameObject x, GameObject y) => { return x.name.CompareTo(y.name); });
        levels.Insert(0, gameObject);

        // The nodes must exist before SetNodesPlacement sorts them by position.
        FindInteriorsInChildren();
        SetNodesPlacement();

        collider2d = GetComponent<BoxCollider2D>();
        if (doorHighlight != null) { doorHighlight.SetActive(false); }
    }

    /// <summary>
    /// The leftmost node gets BottomRight, the middle one Bottom and the rightmost BottomLeft,
    /// whatever their names.
    /// </summary>
    void SetNodesPlacement()
    {
        if (interiorObject == null)  return ;
        List<InteriorNode> unordered = new List<InteriorNode>
        {
            playerNode,
            middleNode,
            actorNode
        };
        List<InteriorNode> order = unordered.OrderBy(p => p.transform.position.x).ToList();
        order[0].placement = Bubble.Placement.BottomRight;
        order[1].placement = Bubble.Placement.Bottom;
        order[2].placement = Bubble.Placement.BottomLeft;
    }
	#region Init

	/// <summary>
	/// Looks up the children named player, middle and actor inside the interior object, each
	/// starting with a Bottom placement.
	/// </summary>
	void FindInteriorsInChildren()
    {
        if (interiorObject == null)  return ;
        playerNode = new InteriorNode()
        {
            transform = interiorObject.Find("player"),
            placement = Bubble.Placement.Bottom
        };
        
        middleNode = new InteriorNode()
        {
            transform = interiorObject.Find("middle"),
            placement = Bubble.Placement.Bottom
        };

        actorNode = new InteriorNode()
        {
            transform = interiorObject.Find("actor"),
            placement = Bubble.Placement.Bottom

        };
    }

	#endregion
	#region Destination

	/// <summary>
	/// The walkmesh is ignored, and the door's own position is the destination.
	/// </summary>
	public Vector3 GetDestination(PolyNav2D walkmesh)
    {
        return transform.position;
    }

    #endregion

	/// <summary>
	/// Needs an attached event whose interior has an entry in interiorDefaults; an intercom
	/// interior gives the Intercom state instead of Interior.
	/// </summary>
	public PlayerState GetState()
    {
        if (InteriorsManager.interiorDefaults[attachedEvent.interior].intercom)
        {
            return PlayerState.Intercom;
        }

        return PlayerState.Interior;
    }

    /// <summary>
    /// Get actor's game object, depends on event layer
    /// </summary>
    /// <returns></returns>
    public GameObject GetActorObject()
    {
        if (attachedEvent != null)
        {
            // A level beyond the list is clamped to the last entry, e.g. level 5 with three
            // entries gives index 2.
            return levels[Mathf.Min(attachedEvent.level, levels.Count - 1)];
        }
        return gameObject;
    }

    public void SetOptionalInteriorScript(bool enabled)
    {
        var optionalInterior = GetComponent<IOptionalInterior>();
        if (optionalInterior != null)
        {
            optionalInterior.SetActive(enabled);
        }
    }

    public void ShowInterior(bool isVisible)
    {
        // should be inactive by default, to be shown when player enters interior
        if (interiorObject != null)
        {
            interiorObject.localScale = Vector3.one; // hack for pixel perfect bug

            if (patrons != null)
            {
                // Patrons appear with chance 0.5 unless the interior is locked for them.
                if (!isLockedForPatrons)
                {
                    patrons.chance = 0.5f;
                }
                else
                {
                    patrons.chance = 0;
                }
            }

            interiorObject.gameObject.SetActive(isVisible);

            if (isVisible)
            {
                if (!string.IsNullOrEmpty(doorSound))
                {
                    Sounds.PostEvent(doorSound, gameObject);
                }
                // The interior is added as a shadow occluder while visible and removed when
                // hidden.
                Game.Instance.gameCamera.AddShadowOccluder(interiorObject.gameObject);
            }
            else
            {
                Game.Instance.gameCamera.RemoveShadowOccluder(interiorObject.gameObject);
            }
        }
    }

    /// <summary>
    /// The player is always placed; the actor and middle slots are filled only when the actors list
    /// names them or the attached event does, so attachedEvent must be set.
    /// </summary>
    public void InitInteriorActors(List<string> actors)
    {
        if (interiorObject != null)
        {
            People people = Game.Instance.people;

            currentActors = new List<GameObject>();
            interiorActors = new List<InteriorActor>();

            // change game object parent
            GameObject chosen = null;
            // set up player
            Game.Instance.PC.transform.position = playerNode.transform.position;
            // The former parent is recorded before SetParent so that RemoveInteriorActors can
            // restore it.
            InteriorActor ia = new InteriorActor(Game.Instance.PC.gameObject, Game.Instance.PC.actor, Game.Instance.PC.transform.parent, "player");
            AddInteriorActor(ia);
            Game.Instance.PC.transform.SetParent(playerNode.transform);
            // show pc avatar or not
            if (!isEmpty)
            {
                // In an empty interior the avatar is not switched on here, and the people placed
                // below get their sprites hidden.
                Game.Instance.PC.avatar.SetActive(true);
            }
            SwitchLayer.Layer(Game.Instance.PC.avatar, "Top");
            // add node to actors
            Actors[playerNode.transform] = Game.Instance.PC.AvatarTransform;
            // set up actor
            if (actors.Contains("actor") || !string.IsNullOrEmpty(attachedEvent.actor))
            {
                chosen = null;

                // Without an actor on the event, the defaults entry under this object's name is
                // tried, and then a random person.
                if (string.IsNullOrEmpty(attachedEvent.actor))
                {
                    if (InteriorsManager.interiorDefaults.ContainsKey(name))
                        chosen = people.GetPerson(people.GetActor(InteriorsManager.interiorDefaults[name].actor));
                }
                else
                {
                    chosen = people.GetPerson(people.GetActor(attachedEvent.actor));
                }

                if (chosen == null)
                {
                    chosen = people.GetRandomPerson();
                }
                Debug.Log("[Interior NPC] Actor: " + chosen.name);
                ia = new InteriorActor(chosen,
                    chosen.GetComponent<Actor>(),
                    chosen.transform.parent,
                    "actor");
                AddInteriorActor(ia);
                chosen.transform.SetParent(actorNode.transform);
                chosen.transform.position = actorNode.transform.position;
                Actors[actorNode.transform] = chosen.transform;
                // show npc or not
                if (isEmpty)
                {
                    chosen.GetComponent<SpriteRenderer>().enabled = false;
                }
                currentActors.Add(chosen);
                SwitchLayer.Layer(chosen, "Top");
            }
			// set up middle npc
			if (actors.Contains("middle") || !string.IsNullOrEmpty(attachedEvent.middle))
			{
				chosen = null;
                
                // The middle slot has no defaults lookup; without a named person it falls back to
                // a random one.
                if (!string.IsNullOrEmpty(attachedEvent.middle))
					chosen = people.GetPerson(people.GetActor(attachedEvent.middle));
                
				if (chosen == null)
				{
					chosen = people.GetRandomPerson();
				}
				Debug.Log("[Interior NPC] Middle: " + chosen.name);
				ia = new InteriorActor(chosen,
					chosen.GetComponent<Actor>(),
					chosen.transform.parent,
					"middle");
				AddInteriorActor(ia);
				chosen.transform.SetParent(middleNode.transform);
				chosen.transform.position = middleNode.transform.position;
				Actors[middleNode.transform] = chosen.transform;
				// show npc or not
				if (isEmpty)
				{
					chosen.GetComponent<SpriteRenderer>().enabled = false;
				}
				currentActors.Add(chosen);
				SwitchLayer.Layer(chosen, "Top");
			}
			interiorObject.localScale = Vector3.one * 2f; // hack for pixel perfect bug
		}
    }

	#region Actor management
	/// <summary>
	/// Marks the actor as inside; RemoveInteriorActors clears the mark again.
	/// </summary>
	void AddInteriorActor(InteriorActor ia)
    {
        ia.actor.isInterior = true;
        interiorActors.Add(ia);
    }

    /// <summary>
    /// Returns the first entry of the given type ("player", "actor" or "middle"), or null when
    /// there is none.
    /// </summary>
    public InteriorActor GetInteriorActor(string type)
    {
        for (int i = 0; i < interiorActors.Count; i++)
        {
            if (interiorActors[i].type == type)
            {
                return interiorActors[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Each recorded object goes back to its former parent at unit scale and the Actors layer, and
    /// is despawned only if the People pool spawned it.
    /// </summary>
    public void RemoveInteriorActors()
    {
        if (interiorObject != null)
        {
            if (interiorActors == null) return ;
            
            for (int i = 0; i < interiorActors.Count; i++)
            {
                var ia = interiorActors[i];
                ia.actor.isInterior = false;
                ia.go.transform.SetParent(ia.lastParent);
                ia.go.transform.localScale = Vector3.one; // just in case

                if (PoolManager.Pools["People"].IsSpawned(ia.go.transform))
                {
                    PoolManager.Pools["People"].Despawn(ia.go.transform);
                }

                SwitchLayer.Layer(ia.go, "Actors");
            }
            interiorActors.Clear();
        }
    }
    #endregion
    #region Door highlight

    /// <summary>
    /// The highlight shows only when the door is clickable, the player is not busy and the game is
    /// not paused; leaving always hides it.
    /// </summary>
    void OnMouseEnter()
    {
        if (IsClickable && Game.Instance.PC.NotBusy && !Game.IsPaused)
        {
            if (doorHighlight != null)
            {
                doorHighlight.SetActive(true);
            }
        }
    }

    void OnMouseExit()
    {
        if (doorHighlight != null) { doorHighlight.SetActive(false); }
    }
    #endregion
    #region Talk
    /// <summary>
    /// Get a new random conversation from list
    /// </summary>
    /// <returns></returns>
    public string GetConversation()
    {
        // Expects at least one conversation; a roll equal to the last pick moves on by one, e.g.
        // with 3 entries and last 2, a roll of 2 becomes 0.
        int rand = Random.Range(0, attachedEvent.conversations.Count);
        if (rand == lastRandom)
        {
            rand = (rand + 1) % attachedEvent.conversations.Count;
        }
        lastRandom = rand;
        string key = attachedEvent.conversations[rand];
        Debug.Log("[Interior NPC] Selected conversation: " + key);
        return key;
    }
    #endregion
    #region Conversation events

    // CALLBACKS

    public void EnterConversation()
    {
        // Sleep grows by 100 per level, e.g. level 2 gives 500.
        Globals.Sleep = 300 + attachedEvent.level * 100;
        Globals.SetDailyFlag(attachedEvent.name);
        Globals.SetActive(attachedEvent.name);
        Globals.SetDailyFlag(attachedEvent.interior);

        interacting = true;
        // The collider stays off during the talk; ExitConversation turns it back on only for
        // events marked multiple.
        SetCollider(false);
    }

    public void ExitConversation()
    {
        SwitchLayer.Layer(Game.Instance.PC.avatar, "Actors");

        if (attachedEvent != null)
        {
            if (!attachedEvent.multiple)
            {
                // A single-use event ends by setting its end time equal to its start time.
                attachedEvent.endTime = attachedEvent.startTime;
            }
            else
            {
                collider2d.enabled = true;
            }
        }
        Globals.ClearActive(attachedEvent.name);
        Globals.Rewards(attachedEvent.rewards);

        interacting = false;
    }
    #endregion
    #region Door

    public void SetCollider(bool value)
    {
        collider2d.enabled = value;
    }

    public void OpenDoor()
    {
        // Without an animator nothing happens, and no close is scheduled.
        if (!doorAnimator) return ;

        doorOpenCooldown = 0.5f;
        doorOpen = true;
        // State names are built from the controller name, e.g. a controller "Door" plays
        // "Door_open" and later "Door_closed".
        doorAnimator.Play(doorAnimator.runtimeAnimatorController.name + "_open");
    }

    public void CloseDoor()
    {
        doorAnimator.Play(doorAnimator.runtimeAnimatorController.name + "_closed");
    }

    #endregion

    /// <summary>
    /// Counts the cooldown down each frame and closes the door once when it runs out.
    /// </summary>
    void Update()
    {
        if (doorOpen)
        {
            if (doorOpenCooldown > 0)
            {
                doorOpenCooldown -= Time.deltaTime;
                return;
            }

            CloseDoor();

            doorOpen = false;
        }
    }
}
