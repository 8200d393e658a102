/*
 * Each NPCStart, whatever the quest state, replaces the NPC's lines with one text key and spawns a
 * new bombprefab instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


public class Bombchan2 : MonoBehaviour
{

	public Transform bombprefab;

	private void Callback(){
		GameFlow.Instance.canTalk = true;
	}

	void Update(){

	}

	void NPCStart(){
		GetComponent<NPC> ().talkings = new List<string> ();
		GetComponent<NPC> ().talkings.Add ("kappa_npc_5_2");
		Instantiate (bombprefab);
	}
}
