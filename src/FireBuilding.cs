using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A building that can catch fire. The fire starts in the first window and spreads in the order of
/// the windows list: each window that heats up lights the next, up to the number asked for. The
/// window whose burn-out ends the fire is marked isLast.
/// </summary>
public class FireBuilding : MonoBehaviour {

	public List<FireWindow> windows;

	[HideInInspector]
	public Fire fireManager;

	int windowsToBurn;
	int windowsLit;
	bool isPutOut;

	/// <summary>
	/// Sets the first window alight; the fire spreads to windowsToBurn windows in all.
	/// </summary>
	public void StartFire(int windowsToBurn) {
		this.windowsToBurn = windowsToBurn;
		windowsLit = 0;
		isPutOut = false;

		for (int i = 0; i < windows.Count; i++) {
			windows[i].isLast = false;
		}

		LightNextWindow();
	}

	/// <summary>
	/// Stops the spreading and cuts every burning window down to the put-out time; the window lit
	/// last is then the one that ends the fire.
	/// </summary>
	public void PutOutFire() {
		isPutOut = true;
		windows[windowsLit - 1].isLast = true;

		for (int i = 0; i < windowsLit; i++) {
			if (windows[i].IsBurning()) windows[i].PutOutFire();
		}
	}

	void LightNextWindow() {
		FireWindow window = windows[windowsLit];
		windowsLit++;
		window.isLast = windowsLit == windowsToBurn;
		window.StartFire(OnWindowHeatUp, OnWindowBurnt);
	}

	void OnWindowHeatUp() {
		if (!isPutOut && windowsLit < windowsToBurn) LightNextWindow();
	}

	void OnWindowBurnt(bool isLast) {
		if (isLast) fireManager.FireOver();
	}
}
