/*
 * Drives the intro level's scenery and exit. Update fades this object's grandchild sprites by how
 * far the player has progressed, and starts a falling-leaves sequence once. When the player
 * touches the trigger, it shatters the player's sprite into pixels, restores the player by 10 and
 * loads the next scene after 3 s.
 */
using System;
using System.Collections;
using UnityEngine;

public class IntroCutscene : MonoBehaviour
{
	private void Start()
	{
	}

	private void Death(Transform sprite)
	{
		float width = sprite.GetComponent<SpriteRenderer>().sprite.rect.width;
		float height = sprite.GetComponent<SpriteRenderer>().sprite.rect.height;
		float xMin = sprite.GetComponent<SpriteRenderer>().sprite.rect.xMin;
		float yMin = sprite.GetComponent<SpriteRenderer>().sprite.rect.yMin;
		float chance = 0.8f;
		Transform burst = UnityEngine.Object.Instantiate<Transform>(this.pixeldeath);
		burst.GetComponent<SpriteRenderer>().enabled = false;
		sprite.GetComponent<SpriteRenderer>().enabled = false;
		// Same pixel burst as in the other intro cutscene, but the pixels are not tinted and the
		// burst is not mirrored.
		for (int i = 0; i < width; i++)
		{
			for (int j = 0; j < height; j++)
			{
				if (UnityEngine.Random.value < chance)
				{
					Transform pixel = UnityEngine.Object.Instantiate<Transform>(this.pixeldeath);
					pixel.GetComponent<SpriteRenderer>().sprite = Sprite.Create(sprite.GetComponent<SpriteRenderer>().sprite.texture, new Rect(i + xMin, j + yMin, 1f, 1f), new Vector2(0.5f, 0.5f), 1f);
					pixel.parent = burst;
					pixel.localPosition = new Vector3(i - width / 2f, j - height / 2f, -5f);
					pixel.eulerAngles = new Vector3(0f, 0f, 0f);
					pixel.GetComponent<Destroyer>().DestroyDeep(UnityEngine.Random.value * 5f);
					pixel.GetComponent<Bullet>().speed = UnityEngine.Random.value * 30f;
				}
			}
		}
		burst.position = sprite.position;
		burst.localScale = new Vector3(1f, 1f, 1f);
		burst.GetComponent<Destroyer>().Destroy(5.1f);
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.gameObject.name == "Player" && !this.activated)
		{
			// This bursts the player's own sprite rather than this object's.
			this.Death(GameFlow.Instance.player.GetComponent<Player>().sprite);
			GameFlow.Instance.player.GetComponent<Player>().Recover(10f);
			this.activated = true;
			base.StartCoroutine(this.NextLevel());
		}
	}

	private IEnumerator NextLevel()
	{
		yield return new WaitForSeconds(3f);
		GameFlow.Instance.LoadScene("BambooForestLevel", ScreenFader.FadeType.Loading);
		yield break;
	}

	private void Update()
	{
		// The stage check makes the leaves start only once, the first time x passes 1258.
		if (GameFlow.Instance.player.localPosition.x > 1258f && this.stage == 0)
		{
			this.stage = 1;
			base.StartCoroutine(this.Leaves());
		}
		if (GameFlow.Instance.player.localPosition.x > 1550f)
		{
			this.fadeaway = true;
		}
		// Tracks the farthest x the player has reached, so walking back does not bring the fade
		// back.
		this.playerx = Mathf.Max(this.playerx, GameFlow.Instance.player.position.x);
		foreach (Transform group in base.transform)
		{
			// The fade depends on each group's distance from the player's best x plus 8. For
			// example, at a distance of 20 the alpha is 1 − 20/50 = 0.6; at 50 or more it drops to
			// zero or below.
			float dist = Mathf.Abs(group.position.x - this.playerx - 8f);
			foreach (Transform part in group)
			{
				part.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f - dist / 50f);
				if (this.fadeaway)
				{
					// Alpha is recomputed from distance first every frame, so this halves it once
					// rather than shrinking it frame after frame.
					part.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, part.GetComponent<SpriteRenderer>().color.a * 0.5f);
				}
			}
		}
	}

	private IEnumerator Leaves()
	{
		// Spawns 10 leaves 0.1 s apart, each 200–300 units right of the player and 300 units
		// above.
		for (int i = 0; i < 10; i++)
		{
			yield return new WaitForSeconds(0.1f);
			Transform leaf = UnityEngine.Object.Instantiate<Transform>(this.leafprefab);
			leaf.position = GameFlow.Instance.player.position + new Vector3((UnityEngine.Random.value - 0.5f) * 100f + 250f, 300f, 0f);
			leaf.Find("LeavesSprites").eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.value * 360f);
			// Each velocity component is between −240 and −160, so every leaf falls down and to
			// the left.
			leaf.GetComponent<Velocity>().velocity = new Vector2((2f + UnityEngine.Random.value) * -80f, (2f + UnityEngine.Random.value) * -80f);
		}
		yield return new WaitForSeconds(1f);
		// One second after the last leaf, the player's animation prefix becomes "playerMiddle".
		GameFlow.Instance.player.GetComponent<Player>().aniPre = "playerMiddle";
		GameFlow.Instance.player.GetComponent<Player>().ResetAnimation();
		yield break;
	}

	/// <summary>
	/// Same leaf sequence as Leaves, but it sets the prefix back to "player".
	/// </summary>
	private IEnumerator Leaves2()
	{
		for (int i = 0; i < 10; i++)
		{
			yield return new WaitForSeconds(0.1f);
			Transform leaf = UnityEngine.Object.Instantiate<Transform>(this.leafprefab);
			leaf.position = GameFlow.Instance.player.position + new Vector3((UnityEngine.Random.value - 0.5f) * 100f + 250f, 300f, 0f);
			leaf.Find("LeavesSprites").eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.value * 360f);
			leaf.GetComponent<Velocity>().velocity = new Vector2((2f + UnityEngine.Random.value) * -80f, (2f + UnityEngine.Random.value) * -80f);
		}
		yield return new WaitForSeconds(1f);
		GameFlow.Instance.player.GetComponent<Player>().aniPre = "player";
		GameFlow.Instance.player.GetComponent<Player>().ResetAnimation();
		yield break;
	}

	public Transform leafprefab;

	public Transform pixeldeath;

	private int stage;

	private bool fadeaway;

	private bool activated;

	private float playerx = -2000f;
}
