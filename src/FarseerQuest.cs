/*
 * Gives the NPC a fixed intro and then one random hint, picked among side quests whose
 * quests[n].one is not yet at its target value. The targets are 3 for quests 0 and 5, 4 for quest
 * 1, and 1 for the rest. Both unstarted and half-done quests therefore count as open. With no
 * hints left, the NPC says all is well and sets a Steam achievement.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


public class FarseerQuest : MonoBehaviour
{

	void NPCStart(){
		GetComponent<NPC> ().talkings = new List<string> ();
		GetComponent<NPC> ().talkings.Add ("Destiny is great and all, but it's nice to take a break and enjoy the world.");
		GetComponent<NPC> ().talkings.Add ("Adventure is around every corner!");
		GetComponent<NPC> ().talkings.Add ("Your heart calls out...");
		GetComponent<NPC> ().talkings.Add ("...");

		List<string> quests = new List<string> ();

		if (GameFlow.quests [0].one != 3) {
			quests.Add ("A history lover in the $bamboo forest% holds the key to awaken an ancient shrine.");
		}

		if (GameFlow.quests[1].one != 4) {
			quests.Add ("Twin gods of harvest await in a festival at the $farmlands%.");
		}

		if (GameFlow.quests[5].one != 3) {
			quests.Add ("An inventive $kappa% is looking for her toolbox");
		}

		if (GameFlow.quests[13].one != 1) {
			quests.Add ("Some super cute frogs are in the $bamboo forest%!");
		}

		if (GameFlow.quests[14].one != 1) {
			quests.Add ("The king of apes has words of wisdom deep in the forests of the $farmlands%.");
		}

		if (GameFlow.quests[15].one != 1) {
			quests.Add ("Some super cute frogs are in the $kappa valley%!");
		}

		// Quests 13 and 24 share one text, and so do 15 and 16. Each open quest adds its own copy,
		// which raises the chance of picking that text.
		if (GameFlow.quests[16].one != 1) {
			quests.Add ("Some super cute frogs are in the $kappa valley%!");
		}
			
		if (GameFlow.quests[17].one != 1) {
			quests.Add ("A drunken oni is looking for playmates in the $tengu cave%.");
		}

		if (GameFlow.quests[18].one != 1) {
			quests.Add ("A tengu in the $caves% has a challenge of tradition.");
		}

		if (GameFlow.quests[24].one != 1) {
			quests.Add ("Some super cute frogs are in the $bamboo forest%!");
		}

		if (GameFlow.quests[27].one != 1) {
			quests.Add ("A mischevious rabbit in the $bamboo forest% has a new trick.");
		}

		if (quests.Count == 0) {
			GetComponent<NPC> ().talkings.Add ("...all is sound in the world!");
			GetComponent<NPC> ().talkings.Add ("Take some time and enjoy the scenery.");
			// SetAchievement only changes the local stats; StoreStats sends them to Steam. This
			// pair runs on every talk once all quests are done.
			Steamworks.SteamUserStats.SetAchievement ("QUESTS_DONE");
			Steamworks.SteamUserStats.StoreStats ();
		} else {
			// The integer Random.Range excludes its maximum, so with 3 hints the index is 0, 1 or
			// 2.
			GetComponent<NPC> ().talkings.Add (quests[UnityEngine.Random.Range(0, quests.Count)]);

		}
	}
}
