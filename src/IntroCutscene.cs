using System;
using System.Collections;
using UnityEngine;

// Token: 0x02000146 RID: 326
public class IntroCutscene : MonoBehaviour
{
	// Token: 0x0600098F RID: 2447 RVA: 0x00014050 File Offset: 0x00012250
	private void Start()
	{
	}

	// Token: 0x06000990 RID: 2448 RVA: 0x00034FF4 File Offset: 0x000331F4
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
					transform2.localPosition = new Vector3((float)i - width / 2f, (float)j - height / 2f, -5f);
					transform2.eulerAngles = new Vector3(0f, 0f, 0f);
					transform2.GetComponent<Destroyer>().DestroyDeep(UnityEngine.Random.value * 5f);
					transform2.GetComponent<Bullet>().speed = UnityEngine.Random.value * 30f;
				}
			}
		}
		transform.transform.position = sprite.position;
		transform.transform.localScale = new Vector3(1f, 1f, 1f);
		transform.GetComponent<Destroyer>().Destroy(5.1f);
	}

	// Token: 0x06000991 RID: 2449 RVA: 0x000351DC File Offset: 0x000333DC
	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.name == "Player" && !this.activated)
		{
			this.Death(GameFlow.Instance.player.GetComponent<Player>().sprite);
			GameFlow.Instance.player.GetComponent<Player>().Recover(10f);
			this.activated = true;
			base.StartCoroutine(this.NextLevel());
		}
	}

	// Token: 0x06000992 RID: 2450 RVA: 0x00035251 File Offset: 0x00033451
	private IEnumerator NextLevel()
	{
		yield return new WaitForSeconds(3f);
		GameFlow.Instance.LoadScene("BambooForestLevel", ScreenFader.FadeType.Loading);
		yield break;
	}

	// Token: 0x06000993 RID: 2451 RVA: 0x00035260 File Offset: 0x00033460
	private void Update()
	{
		if (GameFlow.Instance.player.localPosition.x > 1258f && this.stage == 0)
		{
			this.stage = 1;
			base.StartCoroutine(this.Leaves());
		}
		if (GameFlow.Instance.player.localPosition.x > 1550f)
		{
			this.fadeaway = true;
		}
		this.playerx = Mathf.Max(this.playerx, GameFlow.Instance.player.position.x);
		foreach (object obj in base.transform)
		{
			Transform transform = (Transform)obj;
			float num = Mathf.Abs(transform.position.x - this.playerx - 8f);
			foreach (object obj2 in transform)
			{
				Transform transform2 = (Transform)obj2;
				transform2.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f - num / 50f);
				if (this.fadeaway)
				{
					transform2.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, transform2.GetComponent<SpriteRenderer>().color.a * 0.5f);
				}
			}
		}
	}

	// Token: 0x06000994 RID: 2452 RVA: 0x00035448 File Offset: 0x00033648
	private IEnumerator Leaves()
	{
		for (int i = 0; i < 10; i++)
		{
			yield return new WaitForSeconds(0.1f);
			Transform transform = UnityEngine.Object.Instantiate<Transform>(this.leafprefab);
			transform.position = GameFlow.Instance.player.position + new Vector3((UnityEngine.Random.value - 0.5f) * 100f + 250f, 300f, 0f);
			transform.Find("LeavesSprites").eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.value * 360f);
			transform.GetComponent<Velocity>().velocity = new Vector2((2f + UnityEngine.Random.value) * -80f, (2f + UnityEngine.Random.value) * -80f);
		}
		yield return new WaitForSeconds(1f);
		GameFlow.Instance.player.GetComponent<Player>().aniPre = "playerMiddle";
		GameFlow.Instance.player.GetComponent<Player>().ResetAnimation();
		yield break;
	}

	// Token: 0x06000995 RID: 2453 RVA: 0x00035464 File Offset: 0x00033664
	private IEnumerator Leaves2()
	{
		for (int i = 0; i < 10; i++)
		{
			yield return new WaitForSeconds(0.1f);
			Transform transform = UnityEngine.Object.Instantiate<Transform>(this.leafprefab);
			transform.position = GameFlow.Instance.player.position + new Vector3((UnityEngine.Random.value - 0.5f) * 100f + 250f, 300f, 0f);
			transform.Find("LeavesSprites").eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.value * 360f);
			transform.GetComponent<Velocity>().velocity = new Vector2((2f + UnityEngine.Random.value) * -80f, (2f + UnityEngine.Random.value) * -80f);
		}
		yield return new WaitForSeconds(1f);
		GameFlow.Instance.player.GetComponent<Player>().aniPre = "player";
		GameFlow.Instance.player.GetComponent<Player>().ResetAnimation();
		yield break;
	}

	// Token: 0x04000BA7 RID: 2983
	public Transform leafprefab;

	// Token: 0x04000BA8 RID: 2984
	public Transform pixeldeath;

	// Token: 0x04000BA9 RID: 2985
	private int stage;

	// Token: 0x04000BAA RID: 2986
	private bool fadeaway;

	// Token: 0x04000BAB RID: 2987
	private bool activated;

	// Token: 0x04000BAC RID: 2988
	private float playerx = -2000f;
}
