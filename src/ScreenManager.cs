/*
 * Keeps a shared set of unlocked screen numbers, reached through the instance that Awake stores.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScreenManager : MonoBehaviour {

	public static ScreenManager Instance;
	public HashSet<int> unlockedScreens = new HashSet<int>();

	void Awake () {
		Instance = this;
	}

	public void UnlockScreen(int screen){
		unlockedScreens.Add(screen);
	}
}
