/*
 * Unlocks the Steam achievement START_GAME when this object starts, then calls StoreStats so the
 * unlock is sent to Steam.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Steamworks;

public class BambooAchievement : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
       SteamUserStats.SetAchievement("START_GAME");
       SteamUserStats.StoreStats();
    }

    // Update is called once per frame
    void Update()
    {
       
    }
}
