/*
 * Kappa NPC scene that appears only once quest 12's flag is nonzero. On first contact, while quest
 * 23's flag is still 0, it plays a dialogue. Afterwards it sets that flag to 1 and gives the
 * player wall climbing, so the scene does not replay later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KappaCutscene : MonoBehaviour
{
	private void Start()
	{
		if (GameFlow.quests[12].one == 0)
		{
			// Before quest 12 advances, the whole object is turned off, including its trigger.
			base.gameObject.SetActive(false);
			return;
		}
		base.GetComponent<NPC>().enabled = true;
	}

	private void Update()
	{
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.name == "Player" && !this.activated && GameFlow.quests[23].one == 0)
		{
			base.StartCoroutine(this.Cutscene());
			// Blocks a second trigger during the same load; the quest flag blocks it across loads.
			this.activated = true;
		}
	}

	private void DialogueEnd()
	{
		this.done = true;
	}

	private IEnumerator Cutscene()
	{
		GameFlow.Instance.setTimeScale(0f);
		yield return new WaitForSeconds(1f);
		this.done = false;
		Queue<DialogueBox> queue = new Queue<DialogueBox>();
		queue.Enqueue(new DialogueBox("Hey! So Nitori got taken down, huh."));
		queue.Enqueue(new DialogueBox("Anyway, the boss said to give these to anyone who could beat her."));
		// The $ and % markers look like formatting marks read by the dialogue system.
		queue.Enqueue(new DialogueBox("It's a pair of $kappa climbing gloves%!!"));
		queue.Enqueue(new DialogueBox("No wall can stop anyone with these beauties."));
		queue.Enqueue(new DialogueBox("Also, the $rockslide at the hot springs% has been cleared out."));
		queue.Enqueue(new DialogueBox("New adventures await!", new Action(this.DialogueEnd)));
		GUIHelper.Instance.StartDialogueSmallStop(queue, base.transform.position + new Vector3(0f, 30f, -0.1f));
		while (!this.done)
		{
			yield return new WaitForSeconds(0.1f);
		}
		this.done = false;
		yield return new WaitForSeconds(1f);
		base.GetComponent<NPC>().enabled = true;
		// The flag and the ability are set only after the last box and a further 1 s wait.
		GameFlow.quests[23].one = 1;
		GameFlow.Instance.player.GetComponent<Player>().canWallClimb = true;
		yield break;
	}

	private bool done;

	private bool activated;
}
