/*
 * Handles quest 0. The first NPCDone accepts it. When quests[0].two is at least 3, NPCStart moves
 * it to state 2 and sets justdone. justdone carries that moment over to NPCDone, so the banner
 * appears only after these lines finish.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Keine : MonoBehaviour
{

	private bool justdone;

	void NPCDone(){
		if (GameFlow.quests [0].one == 0) {
			Debug.Log ("quest accepted");
			GameFlow.quests [0].one = 1;
		}

		// The flag is cleared at once, so the banner shows a single time even if NPCDone runs
		// again.
		if (justdone) {
			justdone = false;
			GUIHelper.Instance.QuestComplete ();
		}
	}

	void NPCStart(){
		if (GameFlow.quests [0].one == 1) {
			if (GameFlow.quests [0].two >= 3) {
				GetComponent<NPC> ().talkings = new List<string> ();
				GetComponent<NPC> ().talkings.Add ("bamboo_keine_5");
				GetComponent<NPC> ().talkings.Add ("bamboo_keine_6");
				GetComponent<NPC> ().talkings.Add ("bamboo_keine_7");
				GameFlow.quests [0].one = 2;
				justdone = true;
			} else {
				GetComponent<NPC> ().talkings = new List<string> ();
				GetComponent<NPC> ().talkings.Add ("bamboo_keine_8");
			}
		} else if (GameFlow.quests [0].one >= 2) {
			GetComponent<NPC> ().talkings = new List<string> ();
			GetComponent<NPC> ().talkings.Add ("bamboo_keine_9");	
		}


	}
}
