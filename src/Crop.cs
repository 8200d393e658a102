/*
 * Handles one crop of quest 1. cropid 0, 1 or 2 selects quests 2, 3 or 4, which Harvester reads as
 * wheat, rice and flowers. The crop sets its flag when talked to during state 1, then hides, and
 * stays hidden on later loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Crop : MonoBehaviour
{
	
	public int cropid;

	void NPCDone (){
		if (GameFlow.quests [1].one == 1) {
			GetComponent<NPC> ().enabled = false;
			GetComponent<SpriteRenderer> ().enabled = false;
		}
	}

	void NPCStart (){
		if (GameFlow.quests [1].one == 1) {
			GetComponent<NPC> ().talkings.Add ("farmland_crop");
			GameFlow.quests [2 + cropid].one = 1;
		}
	}

	void Start(){
		if (GameFlow.quests [2 + cropid].one == 1) {
			GetComponent<NPC> ().enabled = false;
			GetComponent<SpriteRenderer> ().enabled = false;
		}
	}
}
