/*
 * Runs a one-time cutscene when the player comes within 10 units horizontally of this object.
 * Update starts the Cutscene coroutine, which pauses the game's time scale and shows two dialogue
 * queues in turn. It waits for each queue by polling done every 0.1 s.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Intro8 : MonoBehaviour
{
	private void Start()
	{
	}

	private void DialogueEnd()
	{
		// The last box of each queue calls this. The coroutine sets done back to false after each
		// wait, or the next wait would end at once.
		this.done = true;
	}

	private void Update()
	{
		if (this.over)
		{
			return;
		}
		if (Mathf.Abs(GameFlow.Instance.player.position.x - base.transform.position.x) < 10f)
		{
			// Set before starting the coroutine so later frames cannot start a second copy.
			this.over = true;
			base.StartCoroutine(this.Cutscene());
		}
	}

	private IEnumerator Cutscene()
	{
		GameFlow.Instance.setTimeScale(0f);
		Queue<DialogueBox> queue = new Queue<DialogueBox>();
		queue.Enqueue(new DialogueBox("Sanae~~"));
		queue.Enqueue(new DialogueBox("You've been helping out so much."));
		queue.Enqueue(new DialogueBox("Here, this is for you.", new Action(this.DialogueEnd)));
		GUIHelper.Instance.StartDialogueSmallStop(queue, base.transform.position + new Vector3(-30f, 50f, -0.1f));
		while (!this.done)
		{
			yield return new WaitForSeconds(0.1f);
		}
		this.done = false;
		// Switches the player's animation prefix between the two dialogues.
		GameFlow.Instance.player.GetComponent<Player>().aniPre = "player";
		GameFlow.Instance.player.GetComponent<Player>().ResetAnimation();
		Queue<DialogueBox> queue2 = new Queue<DialogueBox>();
		queue2.Enqueue(new DialogueBox("It's an umbrella!"));
		queue2.Enqueue(new DialogueBox("Don't lose it, OK?"));
		queue2.Enqueue(new DialogueBox("I'm not making you another one.", new Action(this.DialogueEnd)));
		GUIHelper.Instance.StartDialogueSmallStop(queue2, base.transform.position + new Vector3(32f, 50f, -0.1f));
		while (!this.done)
		{
			yield return new WaitForSeconds(0.1f);
		}
		this.done = false;
		yield break;
	}

	private bool done;

	private bool over;
}
