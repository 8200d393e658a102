using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Token: 0x0200014C RID: 332
public class KeroCutscene1 : MonoBehaviour
{
	// Token: 0x060009BB RID: 2491 RVA: 0x00036568 File Offset: 0x00034768
	private void Start()
	{
		if (GameFlow.quests[7].one == 1)
		{
			this.activated = true;
			UnityEngine.Object.Destroy(this.monster.gameObject);
			this.kero.GetComponent<Animator>().enabled = true;
			this.kero.GetComponent<Animator>().Play(Animator.StringToHash("SuwaScene4"));
		}
	}

	// Token: 0x060009BC RID: 2492 RVA: 0x00014050 File Offset: 0x00012250
	private void Update()
	{
	}

	// Token: 0x060009BD RID: 2493 RVA: 0x000365CE File Offset: 0x000347CE
	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.name == "Player" && !this.activated)
		{
			GameFlow.Instance.SetCamera(1990, 1990, 4880, 4800);
			base.StartCoroutine(this.Cutscene());
			this.activated = true;
		}
	}

	// Token: 0x060009BE RID: 2494 RVA: 0x000023FD File Offset: 0x000005FD
	private void DialogueEnd()
	{
		this.done = true;
	}

	// Token: 0x060009BF RID: 2495 RVA: 0x0003660E File Offset: 0x0003480E
	private IEnumerator Cutscene()
	{
		GameFlow.Instance.setTimeScale(0f);
		yield return new WaitForSeconds(1f);
		Queue<DialogueBox> queue = new Queue<DialogueBox>();
		queue.Enqueue(new DialogueBox("bamboo_cutscene_1"));
		queue.Enqueue(new DialogueBox("bamboo_cutscene_2"));
		queue.Enqueue(new DialogueBox("bamboo_cutscene_3", new Action(this.DialogueEnd)));
		GUIHelper.Instance.StartDialogueSmallStop(queue, this.child.position + new Vector3(0f, 30f, -0.1f));
		while (!this.done)
		{
			yield return new WaitForSeconds(0.1f);
		}
		this.done = false;
		GameFlow.Instance.setTimeScale(0f);
		this.kero.GetComponent<Animator>().enabled = true;
		yield return new WaitForSeconds(0.6666666f);
		GUIHelper.Instance.Screenflash(new Color(1f, 1f, 1f, 1f));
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
		this.kero.GetComponent<Animator>().Play(Animator.StringToHash("SuwaScene3"));
		yield return new WaitForSeconds(1f);
		GameFlow.Instance.ResetCamera();
		GameFlow.quests[7].one = 1;
		yield break;
	}

	// Token: 0x04000BC1 RID: 3009
	public Transform child;

	// Token: 0x04000BC2 RID: 3010
	public Transform monster;

	// Token: 0x04000BC3 RID: 3011
	public Transform kero;

	// Token: 0x04000BC4 RID: 3012
	private bool done;

	// Token: 0x04000BC5 RID: 3013
	private bool activated;
}
