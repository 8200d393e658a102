/*
 * Advances quest 5 through quests[5].one. NPCDone moves it from 0 to 1. NPCStart moves it from 1
 * to 2 only when quests[6].one is set. NPCDone then sees 2, spawns a bomb, plays a small dialogue,
 * moves the quest to 3 and shows the completion banner.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;


public class Bombchan : MonoBehaviour
{

	public Transform bombprefab;

	void NPCDone(){

		if (GameFlow.quests [5].one == 0) {
			GameFlow.quests [5].one = 1;
		}

		// A separate if is safe here: the branch above only turns 0 into 1, so this one runs only
		// after NPCStart has set state 2.
		if (GameFlow.quests [5].one == 2) {
			Instantiate (bombprefab);

			Queue<DialogueBox> dbox = new Queue<DialogueBox> ();
			dbox.Enqueue (new DialogueBox ("kappa_npc_4_5", new System.Action(Callback)));

			GUIHelper.Instance.StartDialogueSmall (dbox, transform.position + new Vector3 (0, 40, 0));
			GameFlow.quests [5].one = 3;

			GUIHelper.Instance.QuestComplete ();
		}
	}

	private void Callback(){
		GameFlow.Instance.canTalk = true;
	}

	void Update(){

	}

	void NPCStart(){
		if (GameFlow.quests [5].one == 1) {
			if (GameFlow.quests [6].one == 1) {
				GetComponent<NPC> ().talkings = new List<string> ();
				GetComponent<NPC> ().talkings.Add ("kappa_npc_4_6");
				GetComponent<NPC> ().talkings.Add ("kappa_npc_4_7");
				// Talking stays locked until Callback runs from the small dialogue queued in
				// NPCDone.
				GameFlow.Instance.canTalk = false;
				GameFlow.quests [5].one = 2;
			} else {
				GetComponent<NPC> ().talkings = new List<string> ();
				GetComponent<NPC> ().talkings.Add ("kappa_npc_4_8");
			}
		} else if (GameFlow.quests [5].one == 2 || GameFlow.quests [5].one == 3) {
			GetComponent<NPC> ().talkings = new List<string> ();
			GetComponent<NPC> ().talkings.Add ("kappa_npc_4_9");
			Instantiate (bombprefab);
		}
	}
}
