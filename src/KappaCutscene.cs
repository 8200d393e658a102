using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Token: 0x0200014B RID: 331
public class KappaCutscene : MonoBehaviour
{
	// Token: 0x060009B5 RID: 2485 RVA: 0x000364EE File Offset: 0x000346EE
	private void Start()
	{
		if (GameFlow.quests[12].one == 0)
		{
			base.gameObject.SetActive(false);
			return;
		}
		base.GetComponent<NPC>().enabled = true;
	}

	// Token: 0x060009B6 RID: 2486 RVA: 0x00014050 File Offset: 0x00012250
	private void Update()
	{
	}

	// Token: 0x060009B7 RID: 2487 RVA: 0x0003651E File Offset: 0x0003471E
	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.name == "Player" && !this.activated && GameFlow.quests[23].one == 0)
		{
			base.StartCoroutine(this.Cutscene());
			this.activated = true;
		}
	}

	// Token: 0x060009B8 RID: 2488 RVA: 0x000023FD File Offset: 0x000005FD
	private void DialogueEnd()
	{
		this.done = true;
	}

	// Token: 0x060009B9 RID: 2489 RVA: 0x00036559 File Offset: 0x00034759
	private IEnumerator Cutscene()
	{
		GameFlow.Instance.setTimeScale(0f);
		yield return new WaitForSeconds(1f);
		this.done = false;
		Queue<DialogueBox> queue = new Queue<DialogueBox>();
		queue.Enqueue(new DialogueBox("Hey! So Nitori got taken down, huh."));
		queue.Enqueue(new DialogueBox("Anyway, the boss said to give these to anyone who could beat her."));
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
		GameFlow.quests[23].one = 1;
		GameFlow.Instance.player.GetComponent<Player>().canWallClimb = true;
		yield break;
	}

	// Token: 0x04000BBF RID: 3007
	private bool done;

	// Token: 0x04000BC0 RID: 3008
	private bool activated;
}
