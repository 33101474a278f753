using UnityEngine;

/// <summary>
/// Runs a fire story event: sets one of the interiors' fire buildings alight and puts the fire out
/// once the event's leave conditions hold. When the fire is over the event's rewards are paid if it
/// was put out, its penalties if it burnt itself out, and its done list either way.
/// </summary>
public class Fire : MonoBehaviour {

	public Story.Event storyEvent;

	FireBuilding building;
	bool isPutOut;

	/// <summary>
	/// aux[0] is the index of the building in InteriorsManager.fireBuildings and aux[1] the number
	/// of its windows the fire spreads to; aux[2] to aux[4] are the windows' fire times.
	/// </summary>
	public void Init(Story.Event storyEvent) {
		this.storyEvent = storyEvent;

		building = InteriorsManager.Instance.fireBuildings[storyEvent.aux[0]];
		building.fireManager = this;
		building.StartFire(storyEvent.aux[1]);
	}

	void Update() {
		if (isPutOut) return;

		if (Globals.CheckConditions(storyEvent.conditionsLeave)) {
			isPutOut = true;
			building.PutOutFire();
		}
	}

	/// <summary>
	/// Called by the building when the window marked last has burnt out.
	/// </summary>
	public void FireOver() {
		Debug.LogFormat("[Fire] Fire {0} over, put out: {1}", storyEvent.name, isPutOut);

		if (isPutOut) {
			Globals.Rewards(storyEvent.rewards);
		}
		else {
			Globals.Penalties(storyEvent.penalties);
		}
		Globals.Rewards(storyEvent.done);

		Destroy(gameObject);
	}
}
