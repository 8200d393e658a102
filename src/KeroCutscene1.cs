/*
 * Bamboo forest scene in which the character in kero defeats the monster. If quest 7's flag is
 * already 1, Start goes straight to the finished state. Otherwise, touching the trigger sets the
 * camera and plays three dialogue stages around an attack. The coroutine then restores the camera
 * and sets the flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KeroCutscene1 : MonoBehaviour
{
	private void Start()
	{
		if (GameFlow.quests[7].one == 1)
		{
			// Marks the scene as done, removes the monster and poses kero in its final animation,
			// so nothing replays.
			this.activated = true;
			UnityEngine.Object.Destroy(this.monster.gameObject);
			this.kero.GetComponent<Animator>().enabled = true;
			this.kero.GetComponent<Animator>().Play(Animator.StringToHash("SuwaScene4"));
		}
	}

	private void Update()
	{
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.name == "Player" && !this.activated)
		{
			// The camera is set before the coroutine starts, and ResetCamera at the end restores
			// it.
			GameFlow.Instance.SetCamera(1990, 1990, 4880, 4800);
			base.StartCoroutine(this.Cutscene());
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
		Queue<DialogueBox> queue = new Queue<DialogueBox>();
		// These strings are passed to DialogueBox as keys, not as displayed lines.
		queue.Enqueue(new DialogueBox("bamboo_cutscene_1"));
		queue.Enqueue(new DialogueBox("bamboo_cutscene_2"));
		queue.Enqueue(new DialogueBox("bamboo_cutscene_3", new Action(this.DialogueEnd)));
		// The first and third stages are anchored above child; the second is anchored to the right
		// of kero.
		GUIHelper.Instance.StartDialogueSmallStop(queue, this.child.position + new Vector3(0f, 30f, -0.1f));
		while (!this.done)
		{
			yield return new WaitForSeconds(0.1f);
		}
		this.done = false;
		GameFlow.Instance.setTimeScale(0f);
		// Enabling the Animator starts kero's attack animation. The flash and hit follow 0.6666666
		// s later, timed against that animation.
		this.kero.GetComponent<Animator>().enabled = true;
		yield return new WaitForSeconds(0.6666666f);
		GUIHelper.Instance.Screenflash(new Color(1f, 1f, 1f, 1f));
		// One point of damage to the monster.
		this.monster.GetComponent<Enemy>().Damage(1);
		yield return new WaitForSeconds(1.5f);
		Queue<DialogueBox> queue2 = new Queue<DialogueBox>();
		queue2.Enqueue(new DialogueBox("bamboo_cutscene_4"));
		queue2.Enqueue(new DialogueBox("bamboo_cutscene_5", new Action(this.DialogueEnd)));
		GUIHelper.Instance.StartDialogueSmallStop(queue2, this.kero.position + new Vector3(70f, 30f, -0.1f));
		while (!this.done)
		{
			yield return new WaitForSeconds(0.1f);
		}
		this.done = false;
		GameFlow.Instance.setTimeScale(0f);
		Queue<DialogueBox> queue3 = new Queue<DialogueBox>();
		queue3.Enqueue(new DialogueBox("bamboo_cutscene_6", new Action(this.DialogueEnd)));
		GUIHelper.Instance.StartDialogueSmallStop(queue3, this.child.position + new Vector3(0f, 30f, -0.1f));
		while (!this.done)
		{
			yield return new WaitForSeconds(0.1f);
		}
		this.done = false;
		// Switches kero to the SuwaScene3 state before the camera is released.
		this.kero.GetComponent<Animator>().Play(Animator.StringToHash("SuwaScene3"));
		yield return new WaitForSeconds(1f);
		GameFlow.Instance.ResetCamera();
		// With this flag set, Start takes the skip path on later loads.
		GameFlow.quests[7].one = 1;
		yield break;
	}

	public Transform child;

	public Transform monster;

	public Transform kero;

	private bool done;

	private bool activated;
}
