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
					float width = this.sprite.GetComponent<SpriteRenderer>().sprite.rect.width;
					float height = this.sprite.GetComponent<SpriteRenderer>().sprite.rect.height;
					float xMin = this.sprite.GetComponent<SpriteRenderer>().sprite.rect.xMin;
					float yMin = this.sprite.GetComponent<SpriteRenderer>().sprite.rect.yMin;
					Vector2 offset = base.transform.position - GameFlow.Instance.player.position;
					float magnitude = offset.magnitude;
					Vector2 awayDir = offset / magnitude;
					float chance = 0.2f;
					// Each pixel spawns a particle with chance 0.2; sprites of 16384 pixels or
					// more, such as 128x128, drop to 0.05 to limit object count.
					if (width * height >= 16384f)
					{
						chance = 0.05f;
					}
					// Invisible parent for the pixels; it is placed at the enemy, copies its
					// rotation and optionally its scale.
					Transform burst = UnityEngine.Object.Instantiate<Transform>(this.pixeldeath);
					burst.GetComponent<SpriteRenderer>().enabled = false;
					int x = 0;
					while (x < width)
					{
						for (int i = 0; i < height; i++)
						{
							if (UnityEngine.Random.value < chance)
							{
								Transform pixel = UnityEngine.Object.Instantiate<Transform>(this.pixeldeath);
								pixel.GetComponent<SpriteRenderer>().sprite = Sprite.Create(this.sprite.GetComponent<SpriteRenderer>().sprite.texture, new Rect(x + xMin, i + yMin, 1f, 1f), new Vector2(0.5f, 0.5f), 1f);
								pixel.parent = burst;
								// At one pixel per unit this centers the pixels on the parent: in
								// a 32x32 sprite, pixel (0,0) sits at (-16,-16) plus
								// pixelAdjustment.
								pixel.localPosition = new Vector3(x - width / 2f, i - height / 2f, 0f) + this.pixelAdjustment;
								pixel.eulerAngles = new Vector3(0f, 0f, 0f);
								// A random value in [0,1] is passed to DestroyDeep, so the pixels
								// disappear at staggered times.
								pixel.GetComponent<Destroyer>().DestroyDeep(UnityEngine.Random.value * 1f);
							}
						}
						x++;
					}
					burst.position = base.transform.position;
					burst.eulerAngles = base.transform.eulerAngles;
					burst.GetComponent<Destroyer>().Destroy(1.1f);
					if (this.pixeldeathscale)
					{
						burst.localScale = base.transform.localScale;
					}
					// Without destroyOnDeath the object stays, and each later hit sends Dead
					// again.
					UnityEngine.Object.Destroy(base.gameObject);
				}
			}
			SoundEffects.Instance.MakeSound("Hit");
		}
	}

	public void Knockback(int dir, Vector2 force)
	{
		// The 1,000,000 scale turns small inspector values into AddForce amounts: knockback (0.5,
		// 0.2) with dir -1 gives (-500000, 200000).
		this.kbforce = new Vector2(force.x * dir * 1000f * 1000f, force.y * 1000f * 1000f);
		if (this.kbforce.x != 0f || this.kbforce.y != 0f)
		{
			// A zero force leaves the flag unset, so FixedUpdate adds nothing.
			this.knocked_back = true;
		}
	}

	public void SetHealth(int health_in)
	{
		this.health = health_in;
	}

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

	private void Dead()
	{
	}

	private void IsHit()
	{
	}
	public bool doesDamage = true;

	public Transform sprite;

	private SpriteRenderer sr;

	private Rigidbody2D rb;

	public bool destroyOnDeath = true;

	public int startingHealth = 100;

	public Vector2 knockback;

	public bool takeDamage;

	public Vector3 pixelAdjustment = new Vector3(0f, 0f, 0f);

	public bool pixeldeathscale;

	public bool knocked_back;

	private Vector2 kbforce;

	private int health;

	private Transform pixeldeath;
}
