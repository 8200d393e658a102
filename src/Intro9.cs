using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Token: 0x0200013F RID: 319
public class Intro9 : MonoBehaviour
{
	// Token: 0x0600094B RID: 2379 RVA: 0x00014050 File Offset: 0x00012250
	private void Start()
	{
	}

	// Token: 0x0600094C RID: 2380 RVA: 0x0002E3BF File Offset: 0x0002C5BF
	private void DialogueEnd()
	{
		this.done = true;
	}

	// Token: 0x0600094D RID: 2381 RVA: 0x0002E3C8 File Offset: 0x0002C5C8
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

	// Token: 0x0600094E RID: 2382 RVA: 0x0002E418 File Offset: 0x0002C618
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
		Transform transform = UnityEngine.Object.Instantiate<Transform>(this.light, new Vector3(-108f, 767f, -1f), Quaternion.identity);
		transform.localScale = new Vector3(0f, 1f, 1f);
		yield return new WaitForSeconds(0.5f);
		transform.GetComponent<Animator>().enabled = false;
		transform.localScale = new Vector3(1f, 1f, 1f);
		this.Death(this.suwa);
		this.Death(this.kanako);
		for (;;)
		{
			yield return new WaitForSeconds(0.1f);
			CameraShake.Instance.Shake(2f);
		}
	}

	// Token: 0x0600094F RID: 2383 RVA: 0x0002E434 File Offset: 0x0002C634
	private void Death(Transform sprite)
	{
		float width = sprite.GetComponent<SpriteRenderer>().sprite.rect.width;
		float height = sprite.GetComponent<SpriteRenderer>().sprite.rect.height;
		float num = sprite.GetComponent<SpriteRenderer>().sprite.rect.xMin;
		float num2 = sprite.GetComponent<SpriteRenderer>().sprite.rect.yMin;
		float num3 = 0.8f;
		Transform transform = UnityEngine.Object.Instantiate<Transform>(this.pixeldeath);
		transform.GetComponent<SpriteRenderer>().enabled = false;
		sprite.GetComponent<SpriteRenderer>().enabled = false;
		for (int i = 0; i < width; i++)
		{
			for (int j = 0; j < height; j++)
			{
				if (UnityEngine.Random.value < num3)
				{
					Transform transform2 = UnityEngine.Object.Instantiate<Transform>(this.pixeldeath);
					transform2.GetComponent<SpriteRenderer>().sprite = Sprite.Create(sprite.GetComponent<SpriteRenderer>().sprite.texture, new Rect((float)i + num, (float)j + num2, 1f, 1f), new Vector2(0.5f, 0.5f), 1f);
					transform2.parent = transform;
					transform2.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.5f);
					transform2.localPosition = new Vector3((float)i - width / 2f, (float)j - height / 2f, -5f);
					transform2.eulerAngles = new Vector3(0f, 0f, 0f);
					transform2.GetComponent<Destroyer>().DestroyDeep(UnityEngine.Random.value * 5f);
					transform2.GetComponent<Bullet>().speed = UnityEngine.Random.value * 30f;
				}
			}
		}
		transform.transform.position = sprite.position;
		transform.transform.localScale = new Vector3(-1f, 1f, 1f);
		transform.GetComponent<Destroyer>().Destroy(5.1f);
	}

	// Token: 0x04000B72 RID: 2930
	private bool done;

	// Token: 0x04000B73 RID: 2931
	private bool over;

	// Token: 0x04000B74 RID: 2932
	public Transform light;

	// Token: 0x04000B75 RID: 2933
	public Transform pixeldeath;

	// Token: 0x04000B76 RID: 2934
	public Transform suwa;

	// Token: 0x04000B77 RID: 2935
	public Transform kanako;
}
