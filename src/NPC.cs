/*
 * Lets the player talk to a character by standing inside a box around it and holding the left
 * mouse button. Its lines become a queue of DialogueBox entries shown by GUIHelper, and GameFlow's
 * talking flag blocks a second conversation until shortly after the last box closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
public class NPC : MonoBehaviour {
	public List<string> talkings;
	public float yElevation = 40;
	public float xwidth = 50;
	public float ywidth = 50;
	public bool stop;
	private Transform dialogueIndicator;
	// Use this for initialization
	void Start () {
		dialogueIndicator = Instantiate (GameFlow.Instance.dialogueIndicator);
		dialogueIndicator.parent = transform;
		dialogueIndicator.localPosition = new Vector3 (0, yElevation, -.1f);
		dialogueIndicator.GetComponent<SpriteRenderer>().enabled = false;
	}
	void DialogueEnd(){
		StartCoroutine(DialogueReset());
		// SendMessage reaches every component on this object. The empty NPCDone and NPCStart here
		// make sure a receiver always exists.
		SendMessage ("NPCDone");
	}
	IEnumerator DialogueReset(){
		// talking stays true for a quarter second, so a button still held when the last box closes
		// does not restart the dialogue at once.
		yield return new WaitForSeconds (.25f);
		GameFlow.Instance.talking = false;
	}
	void NPCDone(){
	}
	void NPCStart(){
	}
	void Update () {
		if (Mathf.Abs (GameFlow.Instance.player.position.x - transform.position.x) < xwidth) {
			if (Mathf.Abs (GameFlow.Instance.player.position.y - transform.position.y) < ywidth) {
				if (!GameFlow.Instance.talking && GameFlow.Instance.canTalk) {
					dialogueIndicator.GetComponent<SpriteRenderer>().enabled = true;
				}
				if (!GameFlow.Instance.talking && Input.GetMouseButton (0) &&
				    GameFlow.Instance.canTalk && !GameFlow.Instance.paused && !ScreenFader.IsFading) {
					SendMessage("NPCStart");
					GameFlow.Instance.talking = true;
					Queue<DialogueBox> q = new Queue<DialogueBox> ();
					for (int i = 0; i < talkings.Count - 1; i++) {
						q.Enqueue (new DialogueBox (talkings [i]));
					}
					// talkings must hold at least one line, and only the last one carries the
					// DialogueEnd callback.
					q.Enqueue (new DialogueBox (talkings [talkings.Count - 1], DialogueEnd));
					
					if (stop) {
						GUIHelper.Instance.StartDialogueSmallStop (q, transform.position + new Vector3 (0, yElevation, -.1f));
					} else {
						GUIHelper.Instance.StartDialogueSmall (q, transform.position + new Vector3 (0, yElevation, -.1f));
					}
					dialogueIndicator.GetComponent<SpriteRenderer>().enabled = false;
				}
			} else {
				dialogueIndicator.GetComponent<SpriteRenderer>().enabled = false;
			}
		} else {
			dialogueIndicator.GetComponent<SpriteRenderer>().enabled = false;
		}
	}
}
