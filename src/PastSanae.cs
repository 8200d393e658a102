/*
 * Runs a multi-phase boss fight. Update starts an intro cutscene when the player comes near; once
 * the dialogue callback sets stage 0, it drives each phase from the string state, the integer
 * stage and timers that count up toward zero. Each phase alternates teleporting walks with attack
 * coroutines that spawn bullets, leaves, bombs and decoy clones. When health runs out, NoHealth
 * stops the running attack, moves to the next stage, refills health and announces the next
 * spellcard. After the last phase, End plays the exit, unlocks the arena and sets a quest flag,
 * which Start checks so the fight is skipped on later loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PastSanae : MonoBehaviour
{
	/// <summary>
	/// Angle in degrees whose sine becomes the sprite's alpha each frame. 90 is fully opaque and
	/// 180 is invisible, so fades move it by 90 in twenty steps of 4.5.
	/// </summary>
	private float visiblecounter = 90f;

	public Sprite spellcardFace;

	public Transform leafprefab;

	public Transform starbullet;

	public Transform starbulletspin;

	public Transform starbulletwind;

	public Transform greenbullet;

	public Transform blankbullet;

	public Transform floodprefab;

	public Transform indicator;

	public Transform indicatorSanae;

	public Transform sanaeClone1;

	public Transform sanaeClone2;

	public Transform linebullet;

	public Transform linebulletred;

	public Transform leafSmall;

	public Transform sanaebomb;

	public AudioClip bossbg;

	/// <summary>
	/// String phase gate checked by Update. "Cutscene" waits for the player, "Nothing" blocks
	/// everything during the intro, "Idle" runs the stage logic, "End" keeps damage off, and "Dead"
	/// (set by Start) matches no branch.
	/// </summary>
	private Transform lastblock;

	private Enemy enemy;

	private string state = "Cutscene";

	/// <summary>
	/// Stays -1 until Cutscene0Callback sets it to 0, which starts the timers and health bar;
	/// NoHealth raises it by one per phase up to 6.
	/// </summary>
	private int stage = -1;

	public Transform sprite;

	public Transform introCutscene;

	public Transform wall1;

	public Transform wall2;

	/// <summary>
	/// Facing and walk direction, +1 or -1. The sprite's x scale is set to -dir, so the art is
	/// mirrored relative to travel.
	/// </summary>
	private float dir = -1f;

	private Transform ind;

	/// <summary>
	/// Holds the last attack coroutine started, so NoHealth can stop it when a phase ends; walks
	/// are not stored here.
	/// </summary>
	private Coroutine attack;

	private float counter;

	/// <summary>
	/// Per-frame accumulator for the bullet patterns of stages 2, 4 and 5: set negative as a
	/// cooldown and fires when it climbs past zero.
	/// </summary>
	private float counter2;

	/// <summary>
	/// Main phase timer: set to a negative cooldown after each action, and Update acts again once
	/// it passes zero.
	/// </summary>
	private float counter3;

	/// <summary>
	/// Toggled after each stage action, so stages 0 and 1 alternate a walk with an attack.
	/// </summary>
	private bool walk;

	public List<GameObject> pooledBullets;

	public int amountToPool;

	private int lastid;

	/// <summary>
	/// While true, Update moves the boss a fraction of the way to target each frame; Flood sets and
	/// clears it, and NoHealth clears it if an attack is cut short.
	/// </summary>
	private bool followingtarget;

	private Vector2 target;

	/// <summary>
	/// Starts false and is only ever set to true, by stage 2's first timer expiry; the pattern
	/// branches in stages 2, 4 and 5 wait for it.
	/// </summary>
	private bool canStar;

	/// <summary>
	/// Added to by 10 degrees on each Waves call, so successive wave rings rotate.
	/// </summary>
	private float waverot;

	/// <summary>
	/// Set by the last box of the closing dialogue; End polls it before continuing.
	/// </summary>
	private bool done;

	/// <summary>
	/// Every wind star ever spawned. Stage 5's end and End destroy whatever is still alive,
	/// skipping entries Unity already reports as destroyed.
	/// </summary>
	public List<Transform> finalstars;

	/// <summary>
	/// Round-robin search of the pool. The scan starts at lastid, advances lastid before testing
	/// each slot so the next call begins after the slot returned, activates the first inactive
	/// object and returns it. Each slot is checked once, so a full or empty pool yields null.
	/// </summary>
	public GameObject GetPooledObject()
	{
		for (int n = 0, i = lastid; n < pooledBullets.Count; n++, i = lastid)
		{
			lastid = (lastid + 1) % pooledBullets.Count;
			if (!pooledBullets[i].activeInHierarchy)
			{
				pooledBullets[i].SetActive(value: true);
				return pooledBullets[i];
			}
		}
		if (lastid > amountToPool)
		{
			lastid -= amountToPool;
		}
		return null;
	}

	/// <summary>
	/// Callback passed to the final closing-dialogue box; End waits on done.
	/// </summary>
	private void DoneTalking()
	{
		done = true;
	}

	/// <summary>
	/// If quest 20's flag is already 1, the fight was won earlier, so the boss stays hidden and
	/// state "Dead" keeps Update idle.
	/// </summary>
	private void Start()
	{
		finalstars = new List<Transform>();
		enemy = GetComponent<Enemy>();
		sprite.GetComponent<SpriteRenderer>().enabled = false;
		sprite.localScale = new Vector3(0f - dir, 1f, 1f);
		if (GameFlow.quests[20].one == 1)
		{
			sprite.GetComponent<SpriteRenderer>().enabled = false;
			state = "Dead";
			UnityEngine.Object.Destroy(introCutscene.gameObject);
		}
	}

	/// <summary>
	/// Called from the last intro dialogue box. It restores the time scale that the cutscene
	/// trigger set to 0, starts stage 0 with 10 health, and enables both walls so the player stays
	/// in the arena.
	/// </summary>
	private void Cutscene0Callback()
	{
		stage = 0;
		state = "Idle";
		GameFlow.Instance.setTimeScale(1f);
		enemy.SetHealth(10);
		enemy.startingHealth = 10;
		PersistentDataManager.Instance.SetClip(bossbg);
		GUIHelper.Instance.ShowMusicname("Little Maiden of the Flowing Autumn Leaves");
		GUIHelper.Instance.StartFight();
		wall1.GetComponent<BoxCollider2D>().enabled = true;
		wall2.GetComponent<BoxCollider2D>().enabled = true;
	}

	private void Update()
	{
		// Sprite alpha comes from visiblecounter: sin(90°)=1, sin(135°)≈0.71, sin(180°)≈0.
		sprite.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, Mathf.Sin(visiblecounter * Mathf.Deg2Rad));
		// Runs every frame while health is at or below zero and gameplay time is moving. NoHealth
		// refills health at each stage change, so it advances only once per phase.
		if (enemy.GetHealth() <= 0 && GameFlow.Instance.gameplayDeltaTime() > 0f)
		{
			NoHealth();
		}
		// Timers and the health bar run only after the fight has begun.
		if (stage >= 0)
		{
			GUIHelper.Instance.SetHealthbar((float)enemy.GetHealth() / enemy.startingHealth);
			counter += GameFlow.Instance.gameplayDeltaTime();
			counter2 += GameFlow.Instance.gameplayDeltaTime();
			counter3 += GameFlow.Instance.gameplayDeltaTime();
			if (counter > 0f)
			{
				counter = -0.5f;
			}
		}
		if (followingtarget)
		{
			// Moves a fixed fraction of the remaining distance each frame: at 60 fps, 8 × 1/60
			// closes about 13% of the gap, easing in without overshoot.
			float speed = 8f;
			base.transform.position -= new Vector3((base.transform.position.x - target.x) * GameFlow.Instance.gameplayDeltaTime() * speed, (base.transform.position.y - target.y) * GameFlow.Instance.gameplayDeltaTime() * speed);
		}
		// Stage 0 alternates a 2 s walk with a FiveStar cast followed by a 5 s cooldown.
		if (state == "Idle" && stage == 0 && counter3 > 0f)
		{
			if (walk)
			{
				StartCoroutine(Walk());
				counter3 = -2f;
			}
			else
			{
				GetComponent<Velocity>().velocity = new Vector2(0f, 0f);
				attack = StartCoroutine(FiveStar());
				counter3 = -5f;
			}
			walk = !walk;
		}
		// Stage 1 alternates a walk with Flood; the 13 s cooldown covers Flood's roughly 11 s run.
		if (state == "Idle" && stage == 1 && counter3 > 0f)
		{
			if (walk)
			{
				StartCoroutine(Walk());
				counter3 = -2f;
			}
			else
			{
				GetComponent<Velocity>().velocity = new Vector2(0f, 0f);
				attack = StartCoroutine(Flood());
				counter3 = -13f;
			}
			walk = !walk;
		}
		// Stage 2 keeps a 2 s walk/pause rhythm on counter3, while counter2 fires FallingStar
		// every 3 s once canStar is set.
		if (state == "Idle" && stage == 2)
		{
			if (counter3 > 0f)
			{
				if (walk)
				{
					StartCoroutine(Walk());
					counter3 = -2f;
				}
				else
				{
					counter3 = -2f;
				}
				walk = !walk;
				canStar = true;
			}
			if (counter2 > 0f && canStar)
			{
				counter2 = -3f;
				StartCoroutine(FallingStar());
			}
			// Before canStar is first set, the boss holds the casting pose through the -3 s
			// cooldown that NoHealth gave at the stage change.
			if (counter3 < 2f && !canStar)
			{
				sprite.GetComponent<Animator>().Play(Animator.StringToHash("PastSanaeCasting"));
				if (!sprite.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("PastSanaeCasting"))
				{
					SoundEffects.Instance.MakeSound("fivepoint");
				}
				GetComponent<Velocity>().velocity = new Vector2(0f, 0f);
			}
		}
		// Stage 3 runs WalkClone every 6 s, long enough for its fade, clone spread, reappearance
		// and fade-in (about 4.8 s).
		if (state == "Idle" && stage == 3 && counter3 > 0f)
		{
			attack = StartCoroutine(WalkClone());
			counter3 = -6f;
		}
		// Intro trigger: the player must be within 100 units horizontally and 200 vertically.
		// Switching state to "Nothing" first keeps the trigger from firing twice.
		if (state == "Cutscene" && Mathf.Abs(GameFlow.Instance.player.position.x - base.transform.position.x) < 100f && Mathf.Abs(GameFlow.Instance.player.position.y - base.transform.position.y) < 200f)
		{
			state = "Nothing";
			GameFlow.Instance.setTimeScale(0f);
			UnityEngine.Object.Destroy(introCutscene.gameObject);
			StartCoroutine(LeaveFallInitial());
			GameFlow.Instance.SetCamera(717, 717, 1397, 1297);
		}
		// Stage 4 uses the same walk/pause rhythm and fires Waves each time counter2 passes zero,
		// every 1.5 s.
		if (state == "Idle" && stage == 4)
		{
			if (counter3 > 0f)
			{
				if (walk)
				{
					StartCoroutine(Walk());
					counter3 = -2f;
				}
				else
				{
					counter3 = -2f;
				}
				walk = !walk;
				canStar = true;
			}
			if (counter2 > 0f && canStar)
			{
				counter2 = -1.5f;
				StartCoroutine(Waves());
			}
			if (counter3 < 2f && !canStar)
			{
				sprite.GetComponent<Animator>().Play(Animator.StringToHash("PastSanaeCasting"));
				SoundEffects.Instance.MakeSound("fivepoint");
				GetComponent<Velocity>().velocity = new Vector2(0f, 0f);
			}
		}
		// Stage 5 casts Wind every 10 s; NoHealth sets counter2 to -5 on entry, so the first cast
		// comes 5 s in.
		if (state == "Idle" && stage == 5)
		{
			if (counter3 > 0f)
			{
				if (walk)
				{
					StartCoroutine(Walk());
					counter3 = -2f;
				}
				else
				{
					counter3 = -2f;
				}
				walk = !walk;
				canStar = true;
			}
			if (counter2 > 0f && canStar)
			{
				counter2 = -10f;
				attack = StartCoroutine(Wind());
				sprite.GetComponent<Animator>().Play(Animator.StringToHash("PastSanaeCasting"));
				SoundEffects.Instance.MakeSound("fivepoint");
				GetComponent<Velocity>().velocity = new Vector2(0f, 0f);
			}
			if (counter3 < 2f && !canStar)
			{
				sprite.GetComponent<Animator>().Play(Animator.StringToHash("PastSanaeCasting"));
				SoundEffects.Instance.MakeSound("fivepoint");
				GetComponent<Velocity>().velocity = new Vector2(0f, 0f);
			}
		}
		// Stage 6 waits out the 3 s cooldown set by NoHealth, then starts the exit; the "End"
		// state stops this from starting twice.
		if (state == "Idle" && stage == 6 && counter3 > 0f)
		{
			StartCoroutine(End());
			state = "End";
			Debug.Log("End");
		}
		if (state == "End")
		{
			// Reasserted each frame so that no coroutine can make the boss damageable again during
			// the exit.
			enemy.takeDamage = false;
		}
	}

	/// <summary>
	/// Phase transition. It gives 5 s of invulnerability, cancels the current attack, starts a
	/// teleporting walk, clears Flood's tracking and indicator, then gives 3 s before the next
	/// action. Stages 0–3 refill 10 health, stage 4 moves to a 25-health final card, and stage 5
	/// ends the fight without refilling. NoHealth then keeps being called every frame but does
	/// nothing once stage is 6.
	/// </summary>
	private void NoHealth()
	{
		if (stage != 6)
		{
			StartCoroutine(NoDamage());
			if (attack != null)
			{
				StopCoroutine(attack);
				StartCoroutine(Walk());
				followingtarget = false;
				if (ind != null)
				{
					UnityEngine.Object.Destroy(ind.gameObject);
				}
			}
			counter3 = -3f;
			if (stage == 0)
			{
				stage = 1;
				enemy.SetHealth(10);
				enemy.startingHealth = 10;
				GUIHelper.Instance.CastSpellcard("Miracle ~Parting of the Sea~", spellcardFace);
			}
			else if (stage == 1)
			{
				stage = 2;
				enemy.SetHealth(10);
				enemy.startingHealth = 10;
				GUIHelper.Instance.CastSpellcard("Preparation ~Falling Guest Stars~", spellcardFace);
			}
			else if (stage == 2)
			{
				stage = 3;
				enemy.SetHealth(10);
				enemy.startingHealth = 10;
				GUIHelper.Instance.CastSpellcard("Miracle ~40,000 Memories of Sanae Kochiya~", spellcardFace);
			}
			else if (stage == 3)
			{
				stage = 4;
				enemy.SetHealth(10);
				enemy.startingHealth = 10;
				GUIHelper.Instance.CastSpellcard("Preparation ~Inherited Moriya Tradition~", spellcardFace);
			}
			else if (stage == 4)
			{
				stage = 5;
				enemy.SetHealth(25);
				enemy.startingHealth = 25;
				counter2 = -5f;
				GUIHelper.Instance.CastSpellcard("Divine Miracle ~Wind between the Earth and Sky~", spellcardFace);
			}
			else if (stage == 5)
			{
				// Ending the last card restores the level music, closes the fight UI and clears
				// the surviving wind stars.
				Debug.Log("Stage 6");
				PersistentDataManager.Instance.PlayMusic(GameFlow.level);
				GUIHelper.Instance.EndSpellcard();
				GUIHelper.Instance.EndFight();
				stage = 6;
				enemy.takeDamage = false;
				for (int i = 0; i < finalstars.Count; i++)
				{
					Transform star = finalstars[i];
					if (star != null)
					{
						UnityEngine.Object.Destroy(star.gameObject);
					}
				}
			}
		}
	}

	/// <summary>
	/// Exit sequence. It clears the stars again, fades out while walking, reappears at a fixed spot
	/// facing the player, and shows a short dialogue. After done is set, leaves fall, the sprite
	/// hides, the arena walls and camera are released, and the quest flag is set.
	/// </summary>
	private IEnumerator End()
	{
		for (int i = 0; i < finalstars.Count; i++)
		{
			Transform star = finalstars[i];
			if (star != null)
			{
				UnityEngine.Object.Destroy(star.gameObject);
			}
		}
		GetComponent<Velocity>().velocity = new Vector2(40f * dir, 0f);
		sprite.GetComponent<Animator>().Play(Animator.StringToHash("PastSanaeWalk"));
		// Fade out: 20 steps of 0.03 s raise visiblecounter from 90 to 180; it is then snapped to
		// exactly 180 to remove float drift.
		for (int i = 0; i < 20; i++)
		{
			yield return new WaitForSeconds(0.03f);
			visiblecounter += 4.5f;
		}
		visiblecounter = 180f;
		enemy.takeDamage = false;
		yield return new WaitForSeconds(0.1f);
		sprite.GetComponent<Animator>().Play(Animator.StringToHash("PastSanaeIdle"));
		base.transform.position = new Vector3(-485f, 644f, -2f);
		yield return new WaitForSeconds(0.5f);
		// Mathf.Sign turns the player's relative x into ±1 so she faces the player.
		dir = Mathf.Sign(GameFlow.Instance.player.position.x - base.transform.position.x);
		sprite.localScale = new Vector3(0f - dir, 1f, 1f);
		GetComponent<Velocity>().velocity = new Vector2(0f, 0f);
		for (int i = 0; i < 20; i++)
		{
			yield return new WaitForSeconds(0.03f);
			visiblecounter -= 4.5f;
		}
		visiblecounter = 90f;
		Queue<DialogueBox> q = new Queue<DialogueBox>();
		q.Enqueue(new DialogueBox("*...."));
		q.Enqueue(new DialogueBox("*..."));
		q.Enqueue(new DialogueBox("*", DoneTalking));
		GUIHelper.Instance.StartDialogueSmallStop(q, base.transform.position + new Vector3(0f, 40f));
		// Polls every 0.1 s until the last dialogue box calls DoneTalking.
		while (!done)
		{
			yield return new WaitForSeconds(0.1f);
		}
		for (int i = 0; i < 10; i++)
		{
			yield return new WaitForSeconds(0.1f);
			Transform leaf = UnityEngine.Object.Instantiate(leafprefab);
			leaf.position = base.transform.position + new Vector3((UnityEngine.Random.value - 0.5f) * 100f + 250f, 300f);
			leaf.Find("LeavesSprites").eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.value * 360f);
			leaf.GetComponent<Velocity>().velocity = new Vector2((2f + UnityEngine.Random.value) * -80f, (2f + UnityEngine.Random.value) * -80f);
		}
		yield return new WaitForSeconds(1f);
		sprite.GetComponent<SpriteRenderer>().enabled = false;
		yield return new WaitForSeconds(2f);
		wall1.GetComponent<BoxCollider2D>().enabled = false;
		wall2.GetComponent<BoxCollider2D>().enabled = false;
		GameFlow.Instance.ResetCamera();
		GameFlow.quests[20].one = 1;
		GUIHelper.Instance.QuestComplete();
	}

	/// <summary>
	/// Intro cutscene. Ten leaves spawn 0.1 s apart, 200–300 units right of and 300 above the boss,
	/// each moving down-left at 160–240 units per axis. Then the sprite appears and a dialogue
	/// plays whose last box calls Cutscene0Callback.
	/// </summary>
	private IEnumerator LeaveFallInitial()
	{
		SoundEffects.Instance.MakeSound("razor");
		for (int i = 0; i < 10; i++)
		{
			yield return new WaitForSeconds(0.1f);
			Transform leaf = UnityEngine.Object.Instantiate(leafprefab);
			leaf.position = base.transform.position + new Vector3((UnityEngine.Random.value - 0.5f) * 100f + 250f, 300f);
			leaf.Find("LeavesSprites").eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.value * 360f);
			leaf.GetComponent<Velocity>().velocity = new Vector2((2f + UnityEngine.Random.value) * -80f, (2f + UnityEngine.Random.value) * -80f);
		}
		yield return new WaitForSeconds(1f);
		sprite.GetComponent<SpriteRenderer>().enabled = true;
		yield return new WaitForSeconds(0.1f);
		Queue<DialogueBox> q = new Queue<DialogueBox>();
		q.Enqueue(new DialogueBox("*......"));
		q.Enqueue(new DialogueBox("*..."));
		q.Enqueue(new DialogueBox("*.......!!", Cutscene0Callback));
		GUIHelper.Instance.StartDialogueSmallStop(q, base.transform.position + new Vector3(0f, 40f));
	}

	/// <summary>
	/// Uniform random value between x1 and x2, e.g. Between(-792, -379) with 0.5 gives -585.5.
	/// </summary>
	private float Between(float x1, float x2)
	{
		return x1 + UnityEngine.Random.value * (x2 - x1);
	}

	/// <summary>
	/// Picks a random spot on the arena's platforms. value lies in [0, 0.8], so the bands give the
	/// y 644 row 25%, y 805 25%, and y 685, 765, 759 and 709 12.5% each; the y 685 band chooses one
	/// of two ledges with a coin flip. Example: 0.35 falls in the y 685 band.
	/// </summary>
	private Vector3 SanaePosition()
	{
		float value = UnityEngine.Random.value * 0.8f;
		if (value > 0.6f)
		{
			return new Vector3(Between(-792f, -379f), 644f, -2f);
		}
		if (value > 0.4f)
		{
			return new Vector3(Between(-675f, -496f), 805f, -2f);
		}
		if (value > 0.3f)
		{
			if (UnityEngine.Random.value < 0.5)
			{
				return new Vector3(Between(-445f, -423f), 685f, -2f);
			}
			return new Vector3(Between(-745f, -713f), 685f, -2f);
		}
		if (value > 0.2f)
		{
			return new Vector3(Between(-829f, -728f), 765f, -2f);
		}
		if (value > 0.1f)
		{
			return new Vector3(Between(-429f, -358f), 759f, -2f);
		}
		return new Vector3(Between(-630f, -530f), 709f, -2f);
	}

	/// <summary>
	/// Decoy attack. It fades out as in Walk, parks the real boss at (-900, 648), spawns 40 clones
	/// on random platforms walking left or right at 20 units with mirrored scale, then after 3 s
	/// brings the real boss back at a random spot, damageable again, and fades her in.
	/// </summary>
	private IEnumerator WalkClone()
	{
		GetComponent<Velocity>().velocity = new Vector2(40f * dir, 0f);
		sprite.GetComponent<Animator>().Play(Animator.StringToHash("PastSanaeWalk"));
		float newx = -800f + 400f * UnityEngine.Random.value;
		for (int i = 0; i < 20; i++)
		{
			yield return new WaitForSeconds(0.03f);
			visiblecounter += 4.5f;
		}
		visiblecounter = 180f;
		enemy.takeDamage = false;
		base.transform.position = new Vector3(-900f, 648f, 0f);
		yield return new WaitForSeconds(0.1f);
		SoundEffects.Instance.MakeSound("Chime");
		for (int j = 0; j < 40; j++)
		{
			Transform clone = UnityEngine.Object.Instantiate(sanaeClone1);
			clone.position = SanaePosition();
			if (UnityEngine.Random.value < 0.5)
			{
				clone.GetComponent<Velocity>().velocity = new Vector2(20f, 0f);
				clone.localScale = new Vector3(1f, 1f, 1f);
			}
			else
			{
				clone.GetComponent<Velocity>().velocity = new Vector2(-20f, 0f);
				clone.localScale = new Vector3(-1f, 1f, 1f);
			}
		}
		yield return new WaitForSeconds(3f);
		base.transform.position = SanaePosition();
		yield return new WaitForSeconds(0.5f);
		// Spots left of x -600 walk right, the rest walk left, so the boss heads toward the
		// middle.
		dir = ((!(base.transform.position.x < -600f)) ? (-1) : 1);
		sprite.localScale = new Vector3(0f - dir, 1f, 1f);
		GetComponent<Velocity>().velocity = new Vector2(40f * dir, 0f);
		enemy.takeDamage = true;
		for (int j = 0; j < 20; j++)
		{
			yield return new WaitForSeconds(0.03f);
			visiblecounter -= 4.5f;
		}
		visiblecounter = 90f;
	}

	/// <summary>
	/// After a 0.7 s wind-up, fires five stars at 72° spacing (360/5) at speed 60 from the boss's
	/// position.
	/// </summary>
	private IEnumerator FiveStar()
	{
		sprite.GetComponent<Animator>().Play(Animator.StringToHash("PastSanaeCasting"));
		SoundEffects.Instance.MakeSound("fivepoint");
		GetComponent<Velocity>().velocity = new Vector2(0f, 0f);
		yield return new WaitForSeconds(0.7f);
		SoundEffects.Instance.MakeSound("magic1");
		for (int i = 0; i < 5; i++)
		{
			Transform star = UnityEngine.Object.Instantiate(starbullet);
			star.position = base.transform.position;
			star.GetComponent<Bullet>().direction = i * 72;
			star.GetComponent<Bullet>().speed = 60f;
			star.eulerAngles = new Vector3(0f, 0f, i * 72);
		}
		sprite.GetComponent<Animator>().Play(Animator.StringToHash("PastSanaeIdle"));
		SoundEffects.Instance.MakeSound("star");
	}

	/// <summary>
	/// Three stars drop from y 850 at x -800, -600 and -400 with direction 270. After 1.5 s, three
	/// more rise from y 550 with direction 90 at x -700, -500 and -300, filling the gaps of the
	/// first row.
	/// </summary>
	private IEnumerator FallingStar()
	{
		yield return new WaitForSeconds(0.1f);
		for (int i = 0; i < 3; i++)
		{
			SoundEffects.Instance.MakeSound("magic2");
			Transform star = UnityEngine.Object.Instantiate(starbulletspin);
			star.position = new Vector3(-800 + 200 * i, 850f, -1f);
			star.GetComponent<Bullet>().direction = 270f;
			star.GetComponent<Bullet>().speed = 100f;
		}
		yield return new WaitForSeconds(1.5f);
		for (int j = 0; j < 3; j++)
		{
			SoundEffects.Instance.MakeSound("magic2");
			Transform star = UnityEngine.Object.Instantiate(starbulletspin);
			star.position = new Vector3(-700 + 200 * j, 550f, -1f);
			star.GetComponent<Bullet>().direction = 90f;
			star.GetComponent<Bullet>().speed = 100f;
		}
	}

	/// <summary>
	/// Four bombs appear within ±40 x and ±15 y of (-589, 800). Then a ring of eight line bullets
	/// at 45° spacing leaves from (-589, 849), followed 0.3 s later by a red ring offset 22.5° from
	/// it. Example: the first call has waverot 10, so directions begin 212.5 and 190.
	/// </summary>
	private IEnumerator Waves()
	{
		yield return new WaitForSeconds(0.1f);
		waverot += 10f;
		for (int i = 0; i < 4; i++)
		{
			UnityEngine.Object.Instantiate(sanaebomb, new Vector3(-589f + (UnityEngine.Random.value - 0.5f) * 80f, 800f + (UnityEngine.Random.value - 0.5f) * 30f, 0f), Quaternion.identity);
		}
		for (int i = 0; i < 8; i++)
		{
			SoundEffects.Instance.MakeSound("star");
			Transform bullet = UnityEngine.Object.Instantiate(linebullet);
			bullet.position = new Vector3(-589f, 849f, -1f);
			bullet.GetComponent<Bullet>().direction = 202.5f + 45 * i + waverot;
			bullet.GetComponent<Bullet>().speed = 100f;
			bullet.Find("Linebullet").eulerAngles = new Vector3(0f, 0f, 45 * i) + new Vector3(0f, 0f, waverot);
		}
		yield return new WaitForSeconds(0.3f);
		for (int i = 0; i < 8; i++)
		{
			Transform bullet = UnityEngine.Object.Instantiate(linebulletred);
			bullet.position = new Vector3(-589f, 849f, -1f);
			bullet.GetComponent<Bullet>().direction = 180 + 45 * i + waverot;
			bullet.GetComponent<Bullet>().speed = 100f;
			bullet.Find("LinebulletRed").eulerAngles = new Vector3(0f, 0f, 45 * i) + new Vector3(0f, 0f, waverot);
		}
	}

	/// <summary>
	/// Three rings of five stars with offsets 0, 24 and 48 and speeds 40, 60 and 80, i.e. fifteen
	/// stars spaced 24° apart. After 1.5 s, leaves sweep in from the side away from the player, and
	/// all the stars are turned to travel horizontally toward the player's side at random speeds of
	/// 40–80.
	/// </summary>
	private IEnumerator Wind()
	{
		yield return new WaitForSeconds(0.6f);
		float centerx = base.transform.position.x;
		List<Transform> stars = new List<Transform>();
		for (int i = 0; i < 5; i++)
		{
			SoundEffects.Instance.MakeSound("magic1");
			UnityEngine.Object.Instantiate(sanaebomb, new Vector3(base.transform.position.x + (UnityEngine.Random.value - 0.5f) * 30f, base.transform.position.y + (UnityEngine.Random.value - 0.5f) * 30f, 0f), Quaternion.identity);
			Transform star = UnityEngine.Object.Instantiate(starbulletwind);
			star.position = base.transform.position;
			star.GetComponent<Bullet>().direction = i * 72;
			star.GetComponent<Bullet>().speed = 40f;
			star.Find("StarbulletSpin").eulerAngles = new Vector3(0f, 0f, i * 72);
			stars.Add(star);
			finalstars.Add(star);
		}
		yield return new WaitForSeconds(0.3f);
		for (int i = 0; i < 5; i++)
		{
			UnityEngine.Object.Instantiate(sanaebomb, new Vector3(base.transform.position.x + (UnityEngine.Random.value - 0.5f) * 30f, base.transform.position.y + (UnityEngine.Random.value - 0.5f) * 30f, 0f), Quaternion.identity);
			Transform star = UnityEngine.Object.Instantiate(starbulletwind);
			star.position = base.transform.position;
			star.GetComponent<Bullet>().direction = i * 72 + 24;
			star.GetComponent<Bullet>().speed = 60f;
			star.Find("StarbulletSpin").eulerAngles = new Vector3(0f, 0f, i * 72);
			stars.Add(star);
			finalstars.Add(star);
		}
		yield return new WaitForSeconds(0.3f);
		for (int i = 0; i < 5; i++)
		{
			UnityEngine.Object.Instantiate(sanaebomb, new Vector3(base.transform.position.x + (UnityEngine.Random.value - 0.5f) * 30f, base.transform.position.y + (UnityEngine.Random.value - 0.5f) * 30f, 0f), Quaternion.identity);
			Transform star = UnityEngine.Object.Instantiate(starbulletwind);
			star.position = base.transform.position;
			star.GetComponent<Bullet>().direction = i * 72 + 48;
			star.GetComponent<Bullet>().speed = 80f;
			star.Find("StarbulletSpin").eulerAngles = new Vector3(0f, 0f, i * 72);
			stars.Add(star);
			finalstars.Add(star);
		}
		yield return new WaitForSeconds(1.5f);
		// Compares the boss's position at cast time with the player's position now; true means the
		// player is to the right.
		bool leftx = centerx < GameFlow.Instance.player.position.x;
		SoundEffects.Instance.MakeSound("razor");
		for (int j = 0; j < 3; j++)
		{
			Transform leaf = UnityEngine.Object.Instantiate(leafSmall);
			// Default is entry from x -300 moving left at 320–640; when the player is to the
			// right, the leaf is moved to x -900 and sent right instead.
			leaf.position = new Vector3(-300f, UnityEngine.Random.value * 150f + 650f);
			leaf.Find("LeavesSprites").eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.value * 360f);
			leaf.GetComponent<Velocity>().velocity = new Vector2((1f + UnityEngine.Random.value) * -320f, (UnityEngine.Random.value - 0.5f) * 40f);
			if (leftx)
			{
				leaf.position = new Vector3(-900f, UnityEngine.Random.value * 150f + 650f);
				leaf.Find("LeavesSprites").eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.value * 360f);
				leaf.GetComponent<Velocity>().velocity = new Vector2((1f + UnityEngine.Random.value) * 320f, (UnityEngine.Random.value - 0.5f) * 40f);
			}
			yield return new WaitForSeconds(0.3f);
		}
		for (int i = 0; i < stars.Count; i++)
		{
			stars[i].GetComponent<Bullet>().setDirection(180f);
			if (leftx)
			{
				stars[i].GetComponent<Bullet>().setDirection(0f);
			}
			stars[i].GetComponent<Bullet>().speed = 40f + 40f * UnityEngine.Random.value;
		}
		SoundEffects.Instance.MakeSound("razor");
		for (int j = 0; j < 5; j++)
		{
			Transform leaf = UnityEngine.Object.Instantiate(leafSmall);
			leaf.position = new Vector3(-300f, UnityEngine.Random.value * 150f + 650f);
			leaf.Find("LeavesSprites").eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.value * 360f);
			leaf.GetComponent<Velocity>().velocity = new Vector2((1f + UnityEngine.Random.value) * -320f, (UnityEngine.Random.value - 0.5f) * 40f);
			if (leftx)
			{
				leaf.position = new Vector3(-900f, UnityEngine.Random.value * 150f + 650f);
				leaf.Find("LeavesSprites").eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.value * 360f);
				leaf.GetComponent<Velocity>().velocity = new Vector2((1f + UnityEngine.Random.value) * 320f, (UnityEngine.Random.value - 0.5f) * 40f);
			}
			yield return new WaitForSeconds(0.3f);
		}
	}

	/// <summary>
	/// Teleport walk. The boss walks while fading out over 0.6 s, is invulnerable while hidden,
	/// reappears at a random platform spot 0.1 s later, and after 0.5 s turns toward the middle,
	/// becomes damageable and fades back in.
	/// </summary>
	private IEnumerator Walk()
	{
		GetComponent<Velocity>().velocity = new Vector2(40f * dir, 0f);
		sprite.GetComponent<Animator>().Play(Animator.StringToHash("PastSanaeWalk"));
		float newx = -800f + 400f * UnityEngine.Random.value;
		for (int i = 0; i < 20; i++)
		{
			yield return new WaitForSeconds(0.03f);
			visiblecounter += 4.5f;
		}
		visiblecounter = 180f;
		enemy.takeDamage = false;
		yield return new WaitForSeconds(0.1f);
		base.transform.position = SanaePosition();
		yield return new WaitForSeconds(0.5f);
		dir = ((!(base.transform.position.x < -600f)) ? (-1) : 1);
		sprite.localScale = new Vector3(0f - dir, 1f, 1f);
		GetComponent<Velocity>().velocity = new Vector2(40f * dir, 0f);
		enemy.takeDamage = true;
		for (int i = 0; i < 20; i++)
		{
			yield return new WaitForSeconds(0.03f);
			visiblecounter -= 4.5f;
		}
		visiblecounter = 90f;
	}

	/// <summary>
	/// Glides the boss to (-586, 671) via followingtarget, shows the indicator after 0.7 s, then
	/// fires 24 bursts (k 3–26) 0.4 s apart. Each burst has eight shots 36° apart (a 252° fan) at
	/// speed 150, and the fan turns 10° per burst. Example: k = 3, j = 0 goes at 30°.
	/// </summary>
	private IEnumerator Flood()
	{
		GetComponent<Velocity>().velocity = new Vector2(0f, 0f);
		sprite.GetComponent<Animator>().Play(Animator.StringToHash("PastSanaeCasting"));
		followingtarget = true;
		target = new Vector2(-586f, 671f);
		yield return new WaitForSeconds(0.7f);
		ind = UnityEngine.Object.Instantiate(indicatorSanae);
		ind.position = base.transform.position;
		yield return new WaitForSeconds(0.5f);
		List<Transform> floods = new List<Transform>();
		for (int k = 3; k < 27; k++)
		{
			SoundEffects.Instance.MakeSound("flood");
			SoundEffects.Instance.MakeSound("star");
			for (int j = 0; j < 8; j++)
			{
				Transform flood = UnityEngine.Object.Instantiate(floodprefab);
				flood.position = new Vector3(base.transform.position.x, base.transform.position.y, 0.1f);
				flood.Find("LeavesSprites").eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.value * 360f);
				flood.GetComponent<Velocity>().velocity = new Vector2(Mathf.Cos((j * 36 + k * 10) * Mathf.Deg2Rad) * 150f, Mathf.Sin((j * 36 + k * 10) * Mathf.Deg2Rad) * 150f);
				floods.Add(flood);
				CameraShake.Instance.Shake(2f);
			}
			yield return new WaitForSeconds(0.4f);
		}
		sprite.GetComponent<Animator>().Play(Animator.StringToHash("PastSanaeIdle"));
		yield return new WaitForSeconds(0.5f);
		// Tracking is released only after the last burst; if the coroutine is stopped early,
		// NoHealth clears it instead.
		followingtarget = false;
	}

	/// <summary>
	/// Keeps the boss invulnerable for 5 s after each phase change.
	/// </summary>
	private IEnumerator NoDamage()
	{
		GetComponent<Enemy>().takeDamage = false;
		yield return new WaitForSeconds(5f);
		GetComponent<Enemy>().takeDamage = true;
	}
}
