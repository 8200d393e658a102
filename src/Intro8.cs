using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Token: 0x0200013E RID: 318
public class Intro8 : MonoBehaviour
{
	// Token: 0x06000945 RID: 2373 RVA: 0x00014050 File Offset: 0x00012250
	private void Start()
	{
	}

	// Token: 0x06000946 RID: 2374 RVA: 0x0002E260 File Offset: 0x0002C460
	private void DialogueEnd()
	{
		this.done = true;
	}

	// Token: 0x06000947 RID: 2375 RVA: 0x0002E26C File Offset: 0x0002C46C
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

	// Token: 0x06000948 RID: 2376 RVA: 0x0002E2BC File Offset: 0x0002C4BC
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

	// Token: 0x04000B70 RID: 2928
	private bool done;

	// Token: 0x04000B71 RID: 2929
	private bool over;
}
