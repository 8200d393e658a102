/*
 * Runs quest 1 through quests[1].one. NPCDone moves it from 0 to 1. NPCStart moves it from 1 to 2
 * once crop quests 2 to 4 are all set, and NPCDone then moves it to 3. Update reacts to state 3 by
 * showing the campfire, setting up and revealing aki, and fading the dark sprite in. End clears
 * that overlay and hides the campfire.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Harvester : MonoBehaviour
{
	
	public Transform dark;
	public Transform campfire;
	public Transform aki;
	/// <summary>
	/// counter is both the fade alpha and the stop condition. It rises 0.3 per second, so the fade
	/// halts near alpha 0.5 after about 1.7 seconds.
	/// </summary>
	private float counter;
	/// <summary>
	/// Guards the one-time fight setup, since Update keeps entering this block on every frame of
	/// the fade.
	/// </summary>
	private bool startedfight;
	void NPCDone (){
		if (GameFlow.quests [1].one == 0) {
			GameFlow.quests [1].one = 1;
		}

		if (GameFlow.quests [1].one == 2) {
			GameFlow.quests [1].one = 3;
		}
	}

	public void End(){
		dark.GetComponent<SpriteRenderer> ().color = new Color (0, 0, 0, 0);
		campfire.gameObject.SetActive (false);
	}

	void Update(){
		if (GameFlow.quests [1].one == 3 && counter < .5f) {

			if (!startedfight) {
				startedfight = true;
				campfire.gameObject.SetActive (true);
				StartCoroutine (Aki ());
				// StartCoroutine plays the sound at once and then pauses. Setup therefore runs on
				// aki about one second before the coroutine activates it.
				aki.GetComponent<Aki> ().Setup ();
			}

			counter += Time.deltaTime * .3f;
			dark.GetComponent<SpriteRenderer> ().color = new Color (0, 0, 0, counter);
		}
	}


	private IEnumerator Aki(){
		SoundEffects.Instance.MakeSound ("longfireball");
		yield return new WaitForSeconds (1.0f);
		aki.gameObject.SetActive (true);
	}

	void NPCStart (){
		if (GameFlow.quests [1].one == 1) {
			bool wheat = GameFlow.quests [2].one == 1;
			bool rice = GameFlow.quests [3].one == 1;
			bool flowers = GameFlow.quests [4].one == 1;
			if (wheat && rice && flowers) {
				GetComponent<NPC> ().talkings = new List<string> ();
				GetComponent<NPC> ().talkings.Add ("farmland_npc4_5");	
				GetComponent<NPC> ().talkings.Add ("farmland_npc4_6");	
				GetComponent<NPC> ().talkings.Add ("farmland_npc4_7");	
				GameFlow.quests [1].one = 2;	

			} else {
				GetComponent<NPC> ().talkings = new List<string> ();
				string str = Locale.Instance.Translate ("farmland_npc4_8") ;
				if(!wheat){
					str += Locale.Instance.Translate ("farmland_npc4_9");
				}if(!rice){
					str += Locale.Instance.Translate ("farmland_npc4_10");
				}if(!flowers){
					str += Locale.Instance.Translate ("farmland_npc4_11");
				}

				// This branch runs only when at least one crop is missing, so at least one suffix
				// was appended. The last character of the built string is cut and replaced with a
				// period.
				str = str.Substring (0, str.Length - 1);
				str += ".";
				GetComponent<NPC> ().talkings.Add (str);	

			}
		} else if (GameFlow.quests [1].one == 2 || GameFlow.quests [1].one == 3) {
			GetComponent<NPC> ().talkings = new List<string> ();
			GetComponent<NPC> ().talkings.Add ("farmland_npc4_12");		
		} else if (GameFlow.quests [1].one == 4) {
			GetComponent<NPC> ().talkings = new List<string> ();
			GetComponent<NPC> ().talkings.Add ("farmland_npc4_13");		
		}

	}
}
