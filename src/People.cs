/*
 * Loads actor and actor-group definitions from two JSON text resources in Awake, then spawns
 * pooled person objects from them. Actors are keyed by lowercased name and carry a spawn weight.
 * GetRandomPerson picks an actor by weight, while drivers, spectators and other groups pick
 * uniformly among their members. GetPerson turns a definition into a "People" pool object with its
 * material, attachments and speed, and DisposePerson returns it to that pool. Awake must run
 * before any lookup, since both dictionaries start empty.
 */
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;
using System;
using Newtonsoft.Json;

public class People : MonoBehaviour
{
	public class ActorDefinition
	{
		public string name;
		public string model;
		public string material;
		public string attachment;
		public bool spectator;
		public bool driver;
		/// <summary>
		/// Spawn weight for GetRandomPerson; 0 keeps the actor out of random picks while it stays
		/// reachable by name or group.
		/// </summary>
		public int random;
		public float speed;
	}

	private class ActorsRow
	{
		public string NAME { get; set; }
		public string MODEL { get; set; }
		public string MATERIAL { get; set; }
		public string ATTACHMENT { get; set; }
		public float SPEED { get; set; }
		public int RANDOM { get; set; }
	}

	public class ActorGroupsRow
	{
		public string NAME { get; set; }
		public List<string> ACTORS{ get; set; }
	}

	/// <summary>
	/// Keys are lowercased in Awake, so lookups must pass lowercase names.
	/// </summary>
	private Dictionary<string, ActorDefinition> actors = new Dictionary<string, ActorDefinition>();
	private Dictionary<string, List<string>> groups = new Dictionary<string, List<string>>();

	private List<ActorsRow> loadedActors;
	private List<ActorGroupsRow> loadedGroups;
	/// <summary>
	/// Sum of all weights; GetRandomPerson draws an index below it.
	/// </summary>
	private int totalRandom;
	/// <summary>
	/// Shared across spawns: each Attachment child of an actor with no attachment setting takes
	/// this value and flips it, so such children alternate between shown and hidden.
	/// </summary>
	private bool briefcase = true;

	/// <summary>
	/// Gets the material specified by name. If name ends with "0", 
	/// it will be replaced with a random number.
	/// </summary>
	/// <returns>The material.</returns>
	/// <param name="name">Name.</param>
	private Material GetMaterial(string name)
	{
		if (string.IsNullOrEmpty (name)) {
			return null;
		}

		// A trailing "0" picks one of six variants: Range(1, 7) excludes 7, so "coat0" becomes one
		// of "coat1" to "coat6".
		if (name.EndsWith ("0")) {
			int n = UnityEngine.Random.Range (1, 7);
			name = name.Substring (0, name.Length - 1) + n;
		}

		Material material = Resources.Load (name) as Material;

		if (material == null) {
			Debug.LogError ("[People] Material not loaded: " + name);
		}

		return material;
	}

	public GameObject GetRandomPerson()
	{
		ActorDefinition actorDefinition = null;
		int randomIndex = UnityEngine.Random.Range (0, totalRandom);

		// Subtracts weights until the draw falls inside one. With weights 2, 0, 3 and a draw of 3,
		// the first leaves 1, the zero one is skipped, and the third is taken since 1 < 3. With
		// totalRandom 0 nothing matches, and GetPerson logs and returns null.
		foreach (KeyValuePair<string, ActorDefinition> kvp in actors) {
			if (kvp.Value.random != 0 && randomIndex < kvp.Value.random) {
				actorDefinition = kvp.Value;
				break;
			} else {
				randomIndex -= kvp.Value.random;
			}
		}

		return GetPerson (actorDefinition);
	}

	public GameObject GetRandomDriver()
	{
		return GetRandomGroupActor ("drivers");
	}

	public GameObject GetRandomSpectator()
	{
		return GetRandomGroupActor ("spectators");
	}

	public ActorDefinition GetActor(string name)
	{
		// A group name resolves to a random member, so callers may pass either.
		if (IsGroup (name)) {
			name = Globals.RandomElement (groups [name]);
		}

		if (actors.ContainsKey (name)) {
			return actors [name];
		} else {
			Debug.LogError ("[People] Actor not found: " + name);
			return null;
		}
	}

	public GameObject GetRandomGroupActor(string group)
	{
		if (groups.ContainsKey (group)) {
			string name = Globals.RandomElement (groups [group]);
			return GetPerson (GetActor (name));
		} else {
			Debug.LogError ("[People] Invalid group name: " + group);
			return null;
		}
	}

	public bool InGroup(string group, string name)
	{
		// The group must exist, or the dictionary indexer throws.
		return groups [group].Contains (name);
	}

	public bool IsGroup(string group)
	{
		return groups.ContainsKey (group);

	}

	public void Panic(Vector3 panicPos, float panicRadius = 500f)
	{
		foreach (Collider2D col in Physics2D.OverlapCircleAll(panicPos, panicRadius))
		{
			if (col.transform.name == "Feet")
			{
				PassingNPC npc = col.transform.parent.GetComponent<PassingNPC>();

				if (npc)
				{
					if (npc.isSimplePasserby && !npc.isPanicked)
					{
						// Runs away from the panic point: to the right edge if the npc is right of
						// it, otherwise to the left.
						if (npc.transform.position.x > panicPos.x)
						{
							npc.ChangeDestination(Game.Instance.crowdGenerator.right.position, 3f, false);
						}
						else
						{
							npc.ChangeDestination(Game.Instance.crowdGenerator.left.position, 3f, false);
						}

						// Marks the npc so later Panic calls leave it alone.
						npc.isPanicked = true;
					}
				}
			}
		}
	}

	public GameObject GetPerson(ActorDefinition actorDefinition)
	{
		if (actorDefinition == null)
		{
			Debug.LogError("[People] Actor definition is null in GetPerson()");
			return null;
		}

		GameObject person = PoolManager.Pools ["People"].Spawn (actorDefinition.model).gameObject;
		Material material = GetMaterial(actorDefinition.material);

		SpriteRenderer renderer = person.GetComponent<SpriteRenderer>();

		// A material that failed to load leaves the prefab's own material in place.
		if (material != null)
		{
			renderer.material = material;
		}

		renderer.sortingLayerName = "Actors";
		person.name = actorDefinition.name;

		// Toggling all child elements with tag Attachment
		for (int i = 0; i < person.transform.childCount; i++)
		{
			Transform child = person.transform.GetChild(i);

			if (child.gameObject.tag == "Attachment")
			{
				if (string.IsNullOrEmpty(actorDefinition.attachment))
				{
					child.gameObject.SetActive(briefcase);
					briefcase = !briefcase;
				}
				else if (actorDefinition.attachment == "+")
				{
					child.gameObject.SetActive(true);
				}
				else
				{
					child.gameObject.SetActive(false);
				}
			}
		}

		if (person.GetComponent<SpriteRenderer>() != null)
			person.GetComponent<SpriteRenderer>().enabled = true;

		Actor component = person.GetComponent<Actor>();
		
		// The model prefab must carry an Actor component, or this line throws.
		component.speed = actorDefinition.speed;

		return person;
	}

	public static void DisposePerson(GameObject person)
	{
		// Objects not currently spawned from the pool are left as they are.
		if (PoolManager.Pools ["People"].IsSpawned(person.transform))
			PoolManager.Pools ["People"].Despawn (person.transform);
	}

	private void Awake()
	{
		totalRandom = 0;
		TextAsset actorsData = Resources.Load ("Beat Cop Data/ActorsDB") as TextAsset;
		
		if (actorsData == null) {
			Debug.LogError ("[People] Error loading ActorsDB JSON data");
			return;
		}
		loadedActors = JsonConvert.DeserializeObject<List<ActorsRow>> (actorsData.text);
		
		foreach(var row in loadedActors)
		{
			ActorDefinition actorDefinition = new ActorDefinition ();

			actorDefinition.name = row.NAME.ToLower ();
			actorDefinition.model = row.MODEL.ToLower ();
			actorDefinition.material = row.MATERIAL.ToLower ();
			actorDefinition.random = row.RANDOM;
			actorDefinition.speed = row.SPEED;
			actorDefinition.attachment = row.ATTACHMENT.ToLower ();

			totalRandom = totalRandom + actorDefinition.random;
			actors [actorDefinition.name] = actorDefinition;
		}

		// Loading goes on; GetRandomPerson will then return null.
		if (totalRandom == 0) {
			Debug.LogError ("[People] At least one person with random weight != 0 required");
		}

		Debug.LogFormat ("[People] {0} actors defined", actors.Count);

		TextAsset groupsData = Resources.Load ("Beat Cop Data/ActorGroupsDB") as TextAsset;

		if (groupsData == null) {
			Debug.LogError ("[People] Error loading ActorGroupsDB JSON data");
			// Returning here leaves groups empty, so every group lookup fails.
			return;
		}
		loadedGroups = JsonConvert.DeserializeObject<List<ActorGroupsRow>> (groupsData.text);
		
		foreach(var row in loadedGroups)
		{
			string groupName = row.NAME.ToLower ();
			// Stores the row's own list; the loop below lowercases its entries in place, which is
			// what the dictionary then holds.
			groups [groupName] = row.ACTORS;
			
			for (int i = 0; i < row.ACTORS.Count; i++) {
				string actorInGroup = row.ACTORS [i].ToLower ();
				row.ACTORS [i] = actorInGroup;
				
				if (!actors.ContainsKey(actorInGroup)) {
					// Unknown names are only warned about; GetActor later logs an error and
					// returns null for them.
					Debug.LogWarningFormat ("[People] Invalid actor name: {0} in group: {1}", actorInGroup, row.NAME);
				}
			}
		}

		Debug.LogFormat ("[People] {0} actor groups defined", groups.Count);
	}
}
