/*
 * Rebuilds the NPC's lines on each NPCStart from the flags of quests 19 to 22. It gives a fixed
 * fortune and adds hints for quests 19 and 22 while they are unset. Only when both are set does it
 * add a hint for quest 20, or else for quest 21.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Farseer : MonoBehaviour
{

	void NPCStart(){
		GetComponent<NPC> ().talkings = new List<string> ();


		// Once quest 21 is done, a relief greeting comes first, but the fortune lines and any
		// remaining hints still follow it.
		if (GameFlow.quests [21].one == 1){
			GetComponent<NPC> ().talkings.Add ("Young one, the look of relief is written on your face.");
			GetComponent<NPC> ().talkings.Add ("Take some time and enjoy the land!");
		}
		GetComponent<NPC> ().talkings.Add ("Young one, you look lost.");
		GetComponent<NPC> ().talkings.Add ("This old lady has a knack for seeing destinies.");
		GetComponent<NPC> ().talkings.Add ("Let me see your hand.");
		GetComponent<NPC> ().talkings.Add ("...");
		if(GameFlow.quests[19].one == 0){
		GetComponent<NPC> ().talkings.Add ("A certain crow has taken interest at you $deep in the mountain caves%.");
		}
		if(GameFlow.quests[22].one == 0){
		GetComponent<NPC> ().talkings.Add ("A challenger awaits among the stones of the $southeastern valley%.");
		}
		// The quest 20 hint needs both 19 and 22 to be done. After 20 is set, the quest 21 hint
		// shows until 21 is set too.
		if(GameFlow.quests[19].one == 1 && GameFlow.quests[22].one == 1){
			if(GameFlow.quests[20].one == 0){
				GetComponent<NPC> ().talkings.Add ("A young girl in green stands among the autumn leaves of a $grand shrine%.");
			}
			else if(GameFlow.quests[21].one == 0){
				GetComponent<NPC> ().talkings.Add ("Hm.. your final moments are at hand. Will you $challenge the god of this mountain?%");
			}
		}

	}
}
