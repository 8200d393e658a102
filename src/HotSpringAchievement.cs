using UnityEngine;
using Steamworks;

public class HotSpringAchievement : MonoBehaviour {

	// Use this for initialization
	void Start () {
		SteamUserStats.SetAchievement("HOTSPRING");
		SteamUserStats.StoreStats();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
