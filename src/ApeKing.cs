/*
 * Marks quest questid as done and shows the quest-complete banner the first time NPCDone runs;
 * once that quest is marked, NPCStart replaces the NPC's lines with one short remark.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


public class ApeKing : MonoBehaviour
{

	public int questid;

	void NPCDone(){
		if (GameFlow.quests [questid].one == 0) {
			GameFlow.quests [questid].one = 1;
			GUIHelper.Instance.QuestComplete ();
		}

	}

	void NPCStart(){
		if (GameFlow.quests [questid].one == 1) {
			GetComponent<NPC> ().talkings = new List<string> ();
			GetComponent<NPC> ().talkings.Add ("Wee ha.");
		}
	}

}
