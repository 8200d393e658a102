/*
 * A pickup that hides itself and sets quests[questid].one to 1 when its dialogue ends, and stays
 * hidden on later loads. The save field decides whether the banner shows.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class MiniFrog : MonoBehaviour {

	public int questid;

	public bool save = true;

	void NPCDone(){

		GetComponent<NPC> ().enabled = false;
		GetComponent<SpriteRenderer> ().enabled = false;
		GameFlow.quests[questid].one = 1;
		if (save) {
			GUIHelper.Instance.QuestComplete ();
		}
	}

	void Start(){
		if (GameFlow.quests[questid].one == 1) {
			GetComponent<NPC> ().enabled = false;
			GetComponent<SpriteRenderer> ().enabled = false;
		}
	}

}
