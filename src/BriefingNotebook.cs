/*
 * Drives a single notebook page for the APB tab. Show resets the static flags, subscribes Refresh
 * to Notebook.OnAdd and opens the page, and Hide unsubscribes, despawns the pooled entries and
 * closes it. While subscribed, each OnAdd call lets Refresh add a one-time summary line for each
 * goal with a positive count, then append the added entry if it targets APB.
 */
using UnityEngine;
using PathologicalGames;
using System.Collections.Generic;
using TMPro;

public class BriefingNotebook : MonoBehaviour
{
	// Public members
	public TextMeshProUGUI title;   
	public GameObject page;
	public Transform contents;
	public UnityEngine.UI.Scrollbar scrollbar;

	// Private members
	private static BriefingNotebook _instance = null;
	
	/// <summary>
	/// Per-opening flags: first suppresses the separator before the first APB entry, and the rest
	/// mark goal summaries already added, so each summary appears once.
	/// </summary>
	private static bool first;
	private static bool any;
	private static bool parking;
	private static bool tires;
	private static bool lights;
	private static bool tow;
	
	public static BriefingNotebook Instance
	{
		get
		{
			return _instance;
		}
		
		private set
		{
			// A second instance only logs an error, and the newer one still replaces the first.
			if (_instance != null)
			{
				Debug.LogError("[BriefingNotebook] Singleton already set");
			}
			_instance = value;
		}
	}
	
	// Use this for initialization
	void Awake ()
	{
		Instance = this;
	}

	public static void Show ()
	{
		if (Instance == null) return;

		// Skipping when the page is already active keeps a repeat call from subscribing Refresh
		// twice and from resetting the flags mid-display.
		if (!Instance.page.activeInHierarchy)
		{
			// Move scrollbar to top
			Instance.scrollbar.value = 1;

			first = false;
			any = false;
			parking = false;
			tires = false;
			lights = false;
			tow = false;

			Notebook.OnAdd += Refresh;

			Instance.title.text = Strings.GetCodeString("M_TAB_APB");
			Instance.page.SetActive (true);

			first = true;
		}
	}

	public static void Hide ()
	{
		if (Instance == null) return;

		// Hide notepad
		if (Instance.page.activeInHierarchy)
		{
			// Remove reference to onAdd so we don't double up
			Notebook.OnAdd -= Refresh;

			// Remove all previous entries
			Transform groupt = PoolManager.Pools["Entries"].group;
			// Copying to a list means the loop walks a fixed snapshot while Despawn runs, and each
			// entry is reparented to the pool group before it is despawned.
			List<Transform> entries = new List<Transform>(PoolManager.Pools["Entries"]);
			for (int i = 0; i < entries.Count; i++)
			{
				Transform entry = entries[i];
				entry.SetParent(groupt, false);
				PoolManager.Pools["Entries"].Despawn(entry);
			}

			Instance.page.SetActive (false);
		}
	}

	void OnDestroy ()
	{
		// Hide notepad
		if (Instance.page.activeInHierarchy) Hide();
	}

	static void Refresh (Notebook.Entry entry)
	{
		// Add entry
		// Create a new entry and add it to the contents
		Transform t;
		TextMeshProUGUI tmp;

		// Add in any tickets added
		if (Globals.Goals["any"] > 0 && !any) {
			t = PoolManager.Pools["Entries"].Spawn("NotebookEntry", Instance.contents);
			tmp = t.gameObject.GetComponent<TextMeshProUGUI>();
			tmp.text = string.Format(Strings.GetCodeString("M_TICKETS_ANY"), Globals.Goals["any"]);
			tmp.fontStyle = FontStyles.Normal;
			PoolManager.Pools["Entries"].Spawn("NotebookSeparator", Instance.contents);
			any = true;
		}
		if (Globals.Goals["parking"] > 0 && !parking) {
			t = PoolManager.Pools["Entries"].Spawn("NotebookEntry", Instance.contents);
			tmp = t.gameObject.GetComponent<TextMeshProUGUI>();
			tmp.text = string.Format(Strings.GetCodeString("M_TICKETS_PARKING"), Globals.Goals["parking"]);
			tmp.fontStyle = FontStyles.Normal;
			PoolManager.Pools["Entries"].Spawn("NotebookSeparator", Instance.contents);
			parking = true;
		}
		if (Globals.Goals["tires"] > 0 && !tires) {
			t = PoolManager.Pools["Entries"].Spawn("NotebookEntry", Instance.contents);
			tmp = t.gameObject.GetComponent<TextMeshProUGUI>();
			tmp.text = string.Format(Strings.GetCodeString("M_TICKETS_TIRES"), Globals.Goals["tires"]);
			tmp.fontStyle = FontStyles.Normal;
			PoolManager.Pools["Entries"].Spawn("NotebookSeparator", Instance.contents);
			tires = true;
		}
		if (Globals.Goals["lights"] > 0 && !lights) {
			t = PoolManager.Pools["Entries"].Spawn("NotebookEntry", Instance.contents);
			tmp = t.gameObject.GetComponent<TextMeshProUGUI>();
			tmp.text = string.Format(Strings.GetCodeString("M_TICKETS_LIGHTS"), Globals.Goals["lights"]);
			tmp.fontStyle = FontStyles.Normal;
			PoolManager.Pools["Entries"].Spawn("NotebookSeparator", Instance.contents);
			lights = true;
		}
		if (Globals.Goals["tow"] > 0 && !tow) {
			t = PoolManager.Pools["Entries"].Spawn("NotebookEntry", Instance.contents);
			tmp = t.gameObject.GetComponent<TextMeshProUGUI>();
			tmp.text = string.Format(Strings.GetCodeString("M_TOWED_CARS"), Globals.Goals["tow"]);
			tmp.fontStyle = FontStyles.Normal;
			PoolManager.Pools["Entries"].Spawn("NotebookSeparator", Instance.contents);
			tow = true;
		}

		// Add in the entry
		if (entry == null) return;
		if (entry.target != Notebook.Tabs.APB) return;
		
		// first is true right after Show, so the opening APB entry gets no leading separator and
		// every later one does.
		if (!first) PoolManager.Pools["Entries"].Spawn("NotebookSeparator", Instance.contents);
		
		t = PoolManager.Pools["Entries"].Spawn("NotebookEntry", Instance.contents);
		tmp = t.gameObject.GetComponent<TextMeshProUGUI>();
		tmp.text = Strings.GetString(entry.stringID, entry.text);
		tmp.fontStyle = FontStyles.Normal;
		
		first = false;
	}
	
	void Update ()
	{
		// A size of 1 means the content fits, so the bar is hidden. Otherwise value 0 is forced
		// every frame, the end opposite the top that Show selects with 1.
		if (scrollbar.size == 1) scrollbar.gameObject.SetActive(false);
		else {
			scrollbar.gameObject.SetActive(true);
			scrollbar.value = 0;
		}
	}
}
