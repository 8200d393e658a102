using UnityEngine;

// Token: 0x02000147 RID: 327
public class IntroCutsceneFight : MonoBehaviour
{
	// Token: 0x06000997 RID: 2455 RVA: 0x00014050 File Offset: 0x00012250
	private void Start()
	{
	}

	// Token: 0x06000998 RID: 2456 RVA: 0x00035484 File Offset: 0x00033684
	private void Update()
	{
		foreach (object obj in base.transform)
		{
			Transform transform = (Transform)obj;
			float num = Mathf.Abs(transform.position.x - GameFlow.Instance.player.position.x - 8f);
			foreach (object obj2 in transform)
			{
				Transform transform2 = (Transform)obj2;
				transform2.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f - num / 50f);
				transform2.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, transform2.GetComponent<SpriteRenderer>().color.a * 0.5f);
			}
		}
	}
}
