/*
 * Handles the toolbox in quest 5. While quest 5 is in state 1, talking to it adds a line and sets
 * quests[6].one, and NPCDone then hides it. Start hides it on load if quest 6 is set or quest 5 is
 * at 2 or 3.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Toolbox : MonoBehaviour {
	
	void Start(){
		if (GameFlow.quests [5].one == 2 || GameFlow.quests [5].one == 3) {
			GetComponent<NPC> ().enabled = false;
			GetComponent<SpriteRenderer> ().enabled = false;
		}
		// A separate check covers a load while quest 5 is still at 1 but the toolbox was already
		// taken.
		if (GameFlow.quests [6].one == 1) {
			GetComponent<NPC> ().enabled = false;
			GetComponent<SpriteRenderer> ().enabled = false;
		}
	}

	void NPCDone (){
		if (GameFlow.quests [5].one == 1) {
			GetComponent<NPC> ().enabled = false;
			GetComponent<SpriteRenderer> ().enabled = false;
		}
	}

	void NPCStart (){
		if (GameFlow.quests [5].one == 1) {
			GetComponent<NPC> ().talkings.Add ("kappa_toolbox_2");
			GameFlow.quests [6].one = 1;
		}
	}
}
