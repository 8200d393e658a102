/*
 * Runs a one-time farewell cutscene when the player comes within 10 units horizontally. Cutscene
 * plays three dialogue queues, each waited on through done and DialogueEnd as in the other intro
 * scenes. It then spawns a glow and breaks the sprites in suwa and kanako into pixel bursts
 * through Death. After that it shakes the camera every 0.1 s without end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Intro9 : MonoBehaviour
{
	private void Start()
	{
	}

	private void DialogueEnd()
	{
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
			this.over = true;
			base.StartCoroutine(this.Cutscene());
		}
	}

	private IEnumerator Cutscene()
	{
		GameFlow.Instance.setTimeScale(0f);
		Queue<DialogueBox> queue = new Queue<DialogueBox>();
		queue.Enqueue(new DialogueBox("Sanae..."));
		queue.Enqueue(new DialogueBox("The age of gods is over."));
		queue.Enqueue(new DialogueBox("There's no faith left."));
		queue.Enqueue(new DialogueBox("Moriya Shrine is a relic of the past.", new Action(this.DialogueEnd)));
		GUIHelper.Instance.StartDialogueSmallStop(queue, base.transform.position + new Vector3(80f, 50f, -0.1f));
		while (!this.done)
		{
			yield return new WaitForSeconds(0.1f);
		}
		this.done = false;
		// The time scale is paused again before each later queue, not only at the start.
		GameFlow.Instance.setTimeScale(0f);
		yield return new WaitForSeconds(0.5f);
		Queue<DialogueBox> queue2 = new Queue<DialogueBox>();
		queue2.Enqueue(new DialogueBox("...Suwako and I are going to Gensokyo."));
		queue2.Enqueue(new DialogueBox("It's a land for forgotten things."));
		queue2.Enqueue(new DialogueBox("Fitting for two old gods like us, right?", new Action(this.DialogueEnd)));
		GUIHelper.Instance.StartDialogueSmallStop(queue2, base.transform.position + new Vector3(80f, 50f, -0.1f));
		while (!this.done)
		{
			yield return new WaitForSeconds(0.1f);
		}
		this.done = false;
		GameFlow.Instance.setTimeScale(0f);
		Queue<DialogueBox> queue3 = new Queue<DialogueBox>();
		queue3.Enqueue(new DialogueBox("..."));
		queue3.Enqueue(new DialogueBox("...Sanae."));
		queue3.Enqueue(new DialogueBox("Live a happy life, OK?"));
		queue3.Enqueue(new DialogueBox("It-"));
		queue3.Enqueue(new DialogueBox("It was fun!", new Action(this.DialogueEnd)));
		GUIHelper.Instance.StartDialogueSmallStop(queue3, base.transform.position + new Vector3(50f, 50f, -0.1f));
		while (!this.done)
		{
			yield return new WaitForSeconds(0.1f);
		}
		this.done = false;
		// Spawned at a fixed world position with zero x scale, so it starts invisible.
		Transform glow = UnityEngine.Object.Instantiate<Transform>(this.light, new Vector3(-108f, 767f, -1f), Quaternion.identity);
		glow.localScale = new Vector3(0f, 1f, 1f);
		yield return new WaitForSeconds(0.5f);
		// The Animator is turned off first so the full scale set below is not overwritten by the
		// animation.
		glow.GetComponent<Animator>().enabled = false;
		glow.localScale = new Vector3(1f, 1f, 1f);
		this.Death(this.suwa);
		this.Death(this.kanako);
		// This loop never ends on its own; the shaking lasts as long as the coroutine keeps
		// running.
		for (;;)
		{
			yield return new WaitForSeconds(0.1f);
			CameraShake.Instance.Shake(2f);
		}
	}

	/// <summary>
	/// Hides the given sprite and replaces it with one child object per source pixel, each kept
	/// with 80% chance. For example, a 32×48 sprite gives 1536 candidate pixels, and about 1229 of
	/// them are spawned.
	/// </summary>
	private void Death(Transform sprite)
	{
		float width = sprite.GetComponent<SpriteRenderer>().sprite.rect.width;
		float height = sprite.GetComponent<SpriteRenderer>().sprite.rect.height;
		float xMin = sprite.GetComponent<SpriteRenderer>().sprite.rect.xMin;
		float yMin = sprite.GetComponent<SpriteRenderer>().sprite.rect.yMin;
		float chance = 0.8f;
		Transform burst = UnityEngine.Object.Instantiate<Transform>(this.pixeldeath);
		// The parent copy only groups the pixels, so its own renderer is hidden.
		burst.GetComponent<SpriteRenderer>().enabled = false;
		sprite.GetComponent<SpriteRenderer>().enabled = false;
		for (int i = 0; i < width; i++)
		{
			for (int j = 0; j < height; j++)
			{
				if (UnityEngine.Random.value < chance)
				{
					Transform pixel = UnityEngine.Object.Instantiate<Transform>(this.pixeldeath);
					// Each piece is a 1×1 slice of the source texture, offset by the sprite's rect
					// origin inside the texture.
					pixel.GetComponent<SpriteRenderer>().sprite = Sprite.Create(sprite.GetComponent<SpriteRenderer>().sprite.texture, new Rect(i + xMin, j + yMin, 1f, 1f), new Vector2(0.5f, 0.5f), 1f);
					pixel.parent = burst;
					pixel.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.5f);
					// Subtracting half the width and height centres the pixels on the burst's
					// origin.
					pixel.localPosition = new Vector3(i - width / 2f, j - height / 2f, -5f);
					pixel.eulerAngles = new Vector3(0f, 0f, 0f);
					// Each pixel lives a random 0–5 s and moves at a random speed from 0 to 30.
					pixel.GetComponent<Destroyer>().DestroyDeep(UnityEngine.Random.value * 5f);
					pixel.GetComponent<Bullet>().speed = UnityEngine.Random.value * 30f;
				}
			}
		}
		burst.position = sprite.position;
		// The negative x scale mirrors the burst horizontally.
		burst.localScale = new Vector3(-1f, 1f, 1f);
		// 5.1 s is longer than the longest pixel lifetime of 5 s, so the parent outlives all its
		// pixels.
		burst.GetComponent<Destroyer>().Destroy(5.1f);
	}

	private bool done;

	private bool over;

	public Transform light;

	public Transform pixeldeath;

	public Transform suwa;

	public Transform kanako;
}
