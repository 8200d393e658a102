/*
 * Tracks an enemy's health and reacts to hits. Each Damage call flashes the sprite white, knocks
 * the body toward a side chosen by the player's position and lowers health by one. At zero health
 * it can replace the enemy with a burst of single-pixel sprites. Knockback only stores a force and
 * a flag; FixedUpdate applies that force once on the next physics step. Damage also sends IsHit
 * and Dead messages so other components on the object can react.
 */
using System;
using System.Collections;
using UnityEngine;
public class Enemy : MonoBehaviour
{
	// Token: 0x060007C6 RID: 1990 RVA: 0x0003C368 File Offset: 0x0003A568
	private void Start()
	{
		// sprite must be set and carry a SpriteRenderer; its material receives the flash
		// parameters.
		this.sr = this.sprite.GetComponent<SpriteRenderer>();
		if (base.GetComponent<Rigidbody2D>() != null)
		{
			this.rb = base.GetComponent<Rigidbody2D>();
		}
		this.health = this.startingHealth;
		this.pixeldeath = GameFlow.Instance.pixeldeath;
	}

	private void Update()
	{
	}

	// Token: 0x060007C8 RID: 1992 RVA: 0x0003C44C File Offset: 0x0003A64C
	public void Damage(int dir)
	{
		if (this.takeDamage)
		{
			// A dir of -10 skips the white flash; any other value is replaced below by the
			// player's side.
			if (dir != -10)
			{
				base.StartCoroutine(this.FlashWhite());
			}
			// The empty IsHit and Dead methods below give these messages a receiver on this
			// object.
			base.gameObject.SendMessage("IsHit");
			// Example: enemy at x=100 and player at x=40 gives -1 * Sign(60), so dir is -1.
			dir = (int)(-1f * Mathf.Sign(base.transform.position.x - GameFlow.Instance.player.transform.position.x));
			this.Knockback(dir, this.knockback);
			this.health--;
			if (this.health <= 0)
			{
				base.gameObject.SendMessage("Dead");
				if (this.destroyOnDeath)
				{
					// Pixel bounds of the sprite inside its texture, used to cut one-pixel
					// sprites.
					float num = (float)this.sprite.GetComponent<SpriteRenderer>().sprite.rect.width;
					float num2 = (float)this.sprite.GetComponent<SpriteRenderer>().sprite.rect.height;
					float num3 = this.sprite.GetComponent<SpriteRenderer>().sprite.rect.xMin;
					float num4 = this.sprite.GetComponent<SpriteRenderer>().sprite.rect.yMin;
					Vector2 vector = base.transform.position - GameFlow.Instance.player.position;
					float magnitude = vector.magnitude;
					Vector2 vector2 = vector / magnitude;
					float num5 = 0.2f;
					// Each pixel spawns a particle with chance 0.2; sprites of 16384 pixels or
					// more, such as 128x128, drop to 0.05 to limit object count.
					if (num * num2 >= 16384f)
					{
						num5 = 0.05f;
					}
					// Invisible parent for the pixels; it is placed at the enemy, copies its
					// rotation and optionally its scale.
					Transform transform = UnityEngine.Object.Instantiate<Transform>(this.pixeldeath);
					transform.GetComponent<SpriteRenderer>().enabled = false;
					int num6 = 0;
					while ((float)num6 < num)
					{
						for (int i = 0; (float)i < num2; i++)
						{
							if (UnityEngine.Random.value < num5)
							{
								Transform transform2 = UnityEngine.Object.Instantiate<Transform>(this.pixeldeath);
								transform2.GetComponent<SpriteRenderer>().sprite = Sprite.Create(this.sprite.GetComponent<SpriteRenderer>().sprite.texture, new Rect((float)num6 + num3, (float)i + num4, 1f, 1f), new Vector2(0.5f, 0.5f), 1f);
								transform2.parent = transform;
								// At one pixel per unit this centers the pixels on the parent: in
								// a 32x32 sprite, pixel (0,0) sits at (-16,-16) plus
								// pixelAdjustment.
								transform2.localPosition = new Vector3((float)num6 - num / 2f, (float)i - num2 / 2f, 0f) + this.pixelAdjustment;
								transform2.eulerAngles = new Vector3(0f, 0f, 0f);
								// A random value in [0,1] is passed to DestroyDeep, so the pixels
								// disappear at staggered times.
								transform2.GetComponent<Destroyer>().DestroyDeep(UnityEngine.Random.value * 1f);
							}
						}
						num6++;
					}
					transform.transform.position = base.transform.position;
					transform.transform.eulerAngles = base.transform.eulerAngles;
					transform.GetComponent<Destroyer>().Destroy(1.1f);
					if (this.pixeldeathscale)
					{
						transform.transform.localScale = base.transform.localScale;
					}
					// Without destroyOnDeath the object stays, and each later hit sends Dead
					// again.
					UnityEngine.Object.Destroy(base.gameObject);
				}
			}
			SoundEffects.Instance.MakeSound("Hit");
		}
	}

	// Token: 0x060007C9 RID: 1993 RVA: 0x0003C780 File Offset: 0x0003A980
	public void Knockback(int dir, Vector2 force)
	{
		// The 1,000,000 scale turns small inspector values into AddForce amounts: knockback (0.5,
		// 0.2) with dir -1 gives (-500000, 200000).
		this.kbforce = new Vector2(force.x * (float)dir * 1000f * 1000f, force.y * 1000f * 1000f);
		if (this.kbforce.x != 0f || this.kbforce.y != 0f)
		{
			// A zero force leaves the flag unset, so FixedUpdate adds nothing.
			this.knocked_back = true;
		}
	}

	// Token: 0x060007CA RID: 1994 RVA: 0x0003C806 File Offset: 0x0003AA06
	public void SetHealth(int health_in)
	{
		this.health = health_in;
	}

	// Token: 0x060007CB RID: 1995 RVA: 0x0003C814 File Offset: 0x0003AA14
	public int GetHealth()
	{
		return this.health;
	}

	private void FixedUpdate()
	{
		if (this.knocked_back && Time.fixedDeltaTime < 10f)
		{
			// Cleared before applying, so each knockback is added in exactly one physics step.
			this.knocked_back = false;
			this.rb.AddForce(this.kbforce);
		}
	}

	private IEnumerator FlashWhite()
	{
		// Relies on the material's shader exposing _FlashColor and _FlashAmount; the flash lasts
		// 0.05 seconds.
		this.sr.material.SetColor("_FlashColor", new Color(1f, 1f, 1f));
		this.sr.material.SetFloat("_FlashAmount", 1f);
		yield return new WaitForSeconds(0.05f);
		this.sr.material.SetFloat("_FlashAmount", 0f);
		yield break;
	}

	// Token: 0x060007CE RID: 1998 RVA: 0x0000357C File Offset: 0x0000177C
	private void Dead()
	{
	}

	// Token: 0x060007CF RID: 1999 RVA: 0x0000357C File Offset: 0x0000177C
	private void IsHit()
	{
	}
	// Token: 0x04000E35 RID: 3637
	public bool doesDamage = true;

	// Token: 0x04000E36 RID: 3638
	public Transform sprite;

	// Token: 0x04000E37 RID: 3639
	private SpriteRenderer sr;

	// Token: 0x04000E38 RID: 3640
	private Rigidbody2D rb;

	// Token: 0x04000E39 RID: 3641
	public bool destroyOnDeath = true;

	// Token: 0x04000E3A RID: 3642
	public int startingHealth = 100;

	// Token: 0x04000E3B RID: 3643
	public Vector2 knockback;

	// Token: 0x04000E3C RID: 3644
	public bool takeDamage;

	// Token: 0x04000E3D RID: 3645
	public Vector3 pixelAdjustment = new Vector3(0f, 0f, 0f);

	// Token: 0x04000E3E RID: 3646
	public bool pixeldeathscale;

	// Token: 0x04000E3F RID: 3647
	public bool knocked_back;

	// Token: 0x04000E40 RID: 3648
	private Vector2 kbforce;

	// Token: 0x04000E41 RID: 3649
	private int health;

	// Token: 0x04000E42 RID: 3650
	private Transform pixeldeath;
}
