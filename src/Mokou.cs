/*
 * Runs a boss fight with two controls: a string state (Cutscene1, Nothing, Idle, NotIdle, Dead)
 * and a numeric stage that picks the attack pattern. Each frame, Update ticks three timers:
 * counter paces decisions while Idle, counter2 paces afterimage streaks, and notidletime counts
 * down the lock set by NotIdle before state returns to Idle. Each time health reaches zero,
 * NoHealth moves stage from 0 to 1, 2, 4 and then 5, starting Revive, the spellcard coroutines or
 * the defeat sequence. The coroutines all write canturn, dir, counter and state, so the order in
 * which they set these decides when she faces the player and acts again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Mokou : MonoBehaviour {
	private Animator animator;
	private Enemy enemy;
	/// <summary>
	/// Facing sign, either 1 or -1. It sets localScale.x, the x direction of thrown forces and the
	/// streak scale.
	/// </summary>
	private float dir = 1;
	public Transform sprite;
	public Transform hitbox;
	public Transform wall1;
	public Transform wall2;
	public Transform wall3;
	public Transform bgmusic;
	public Transform lever;
	public AudioClip bossbg;
	/// <summary>
	/// Compared as literal strings. Cutscene1 waits for the player to come near, Nothing idles
	/// through dialogue, Idle picks attacks and NotIdle waits out notidletime.
	/// </summary>
	private string state = "Cutscene1";
	private string aniPre = "Mokou";
	/// <summary>
	/// Grows only while Idle with health above zero. A walk sets it to 0.4, so when she returns to
	/// Idle the next decision fires at once because 0.4 is above 0.3.
	/// </summary>
	private float counter;
	/// <summary>
	/// Grows whenever gameplay time advances. Only the streak spawner reads and resets it.
	/// </summary>
	private float counter2;
	private bool canturn = true;
	private bool isalive = true;
	public Transform yakitori;
	public Transform fireball;
	public Transform streak;
	public Sprite spellcardFace;
	public Transform light;
	/// <summary>
	/// Seconds left in the NotIdle lock. NotIdle keeps the larger of the current and the requested
	/// time, so a shorter request never cuts a longer lock short.
	/// </summary>
	private float notidletime;
	/// <summary>
	/// Set only to whole values by NoHealth and Cutscene1Callback, and compared for exact equality.
	/// </summary>
	private float stage;
	/// <summary>
	/// Turns on afterimage streaks every 0.05 s. C2 and FujiwaraVolcano switch it on and the final
	/// defeat switches it off.
	/// </summary>
	private bool steroid;
	
	// Use this for initialization
	void Awake () {
		// The Animator sits on the Enemy's sprite transform, not on this object, so Enemy must be
		// present by Awake.
		animator = GetComponent<Enemy>().sprite.GetComponent<Animator>();
		enemy = GetComponent<Enemy>();
	}
	
	void Start() {
		// A quest value of 1 means she was already beaten, so the fight is skipped and she becomes
		// a harmless NPC with two lines.
		if (GameFlow.quests[(int) Quest.MOKOU].one == 1) {
			state = "Dead";
			GetComponent<NPC>().enabled = true;
			enemy.doesDamage = false;
			enemy.takeDamage = false;
			GetComponent<NPC>().talkings = new List<string>();
			GetComponent<NPC>().talkings.Add("bamboo_mokou_12");
			GetComponent<NPC>().talkings.Add("bamboo_mokou_13");
		}
	}
	
	/// <summary>
	/// Runs from the last box of the opening dialogue. It starts the fight with gravity, camera
	/// bounds, damage on, all three arena walls closed, stage 0 and the boss music.
	/// </summary>
	private void Cutscene1Callback() {
		state = "Idle";
		GUIHelper.Instance.StartFight();
		GetComponent<Rigidbody2D>().gravityScale = 40f;
		GameFlow.Instance.SetCamera(1646, 1646, 1857, 1857);
		enemy.takeDamage = true;
		wall1.GetComponent<BoxCollider2D>().enabled = true;
		wall2.GetComponent<BoxCollider2D>().enabled = true;
		wall3.GetComponent<BoxCollider2D>().enabled = true;
		stage = 0f;
		PersistentDataManager.Instance.SetClip(bossbg, 0.8f);
		GUIHelper.Instance.ShowMusicname("Flames in a Takoyaki Flavored Forest");
	}
	
	// Update is called once per frame
	void Update () {
		
		if (state != "Cutscene1" && state != "Dead") {
			// Health shown as a fraction, so 6 of 12 gives 0.5.
			GUIHelper.Instance.SetHealthbar((float) enemy.GetHealth() / enemy.startingHealth);
		}
		
		// Fires on every frame where health is at or below zero and gameplay time advances, so
		// NoHealth guards its phase change with isalive.
		if (enemy.GetHealth() <= 0 && GameFlow.Instance.gameplayDeltaTime() > 0f) {
			NoHealth();
		}
		
		if (canturn) {
			// Mathf.Sign returns 1 for zero, so a player at exactly the same x counts as being to
			// the right.
			dir = Mathf.Sign(GameFlow.Instance.player.position.x - transform.position.x);
			transform.localScale = new Vector3(dir, 1f, 1f);
		}
		
		if (state == "Idle" && enemy.GetHealth() > 0) counter += GameFlow.Instance.gameplayDeltaTime();
		counter2 += GameFlow.Instance.gameplayDeltaTime();
		
		if (notidletime > 0f) {
			notidletime -= GameFlow.Instance.gameplayDeltaTime();
			if (notidletime < 0f) {
				notidletime = 0f;
				GetComponent<HorizMovement>().enabled = false;
				GetComponent<Velocity>().velocity = new Vector2(0, 0);
				state = "Idle";
			}
		}
		
		if (state == "Cutscene1") {
			// The intro starts when the player is within 50 units on both axes. Switching to
			// Nothing first stops the dialogue from being queued again on later frames.
			if (Mathf.Abs(GameFlow.Instance.player.position.x - transform.position.x) < 50) {
				if (Mathf.Abs(GameFlow.Instance.player.position.y - transform.position.y) < 50) {
					state = "Nothing";
					Queue<DialogueBox> dialogues = new Queue<DialogueBox>();
					dialogues.Enqueue(new DialogueBox("Yo."));
					dialogues.Enqueue(new DialogueBox("A new face around here, huh?"));
					dialogues.Enqueue(new DialogueBox("Listen, this bamboo forest isn't the place for playing around."));
					dialogues.Enqueue(new DialogueBox("It's dangerous!"));
					dialogues.Enqueue(new DialogueBox("I promised a friend to keep the young ones away from the summit."));
					dialogues.Enqueue(new DialogueBox("..."));
					dialogues.Enqueue(new DialogueBox("Alright."));
					dialogues.Enqueue(new DialogueBox("If you want to get past, you'll have to beat me first."));
					dialogues.Enqueue(new DialogueBox("And I don't go down easy!", Cutscene1Callback));
					GUIHelper.Instance.StartDialogueSmallStop(dialogues, transform.position + new Vector3(0, 40, 0));
				}
			}
		}
		
		if (state == "Idle") {
			// Stage 0 kicks when the player is within 100 units horizontally and otherwise walks
			// for one second.
			if (stage == 0f && counter > 0.3) {
				counter = 0f;
				if (Mathf.Abs(GameFlow.Instance.player.position.x - transform.position.x) < 100) {
					GetComponent<Velocity>().enabled = false;
					GetComponent<HorizMovement>().enabled = false;
					animator.Play(Animator.StringToHash(aniPre + "Kick"));
					SoundEffects.Instance.MakeSound("longfireball");
					NotIdle(1.2f);
					StartCoroutine(NoTurn(1.2f));
				} else {
					animator.Play(Animator.StringToHash(aniPre + "Walk"));
					GetComponent<Velocity>().enabled = true;
					GetComponent<HorizMovement>().enabled = true;
					NotIdle(1f);
					counter = 0.4f;
				}
			}
			
			if (stage == 1f && counter > 0.3f) {
				counter = 0f;
				if (Mathf.Abs(GameFlow.Instance.player.position.x - transform.position.x) < 100) {
					// Stage 1 throws (Throw spawns three yakitori) with a 70% chance, and kicks
					// otherwise.
					if (UnityEngine.Random.value < 0.7f) {
						animator.Play(Animator.StringToHash(aniPre + "Throw"));
						SoundEffects.Instance.MakeSound("smallfireball");
						GetComponent<Enemy>().Knockback(-1, new Vector2(dir * 9f, 5f));
						NotIdle(1f);
						GetComponent<Velocity>().enabled = false;
						GetComponent<HorizMovement>().enabled = false;
						StartCoroutine(NoTurn(1f));
						StartCoroutine(Throw());
					} else {
						GetComponent<Velocity>().enabled = false;
						GetComponent<HorizMovement>().enabled = false;
						animator.Play(Animator.StringToHash(aniPre + "Kick"));
						SoundEffects.Instance.MakeSound("longfireball");
						NotIdle(1.2f);
						StartCoroutine(NoTurn(1.2f));
					}
				} else {
					animator.Play(Animator.StringToHash(aniPre + "Walk"));
					GetComponent<Velocity>().enabled = true;
					GetComponent<HorizMovement>().enabled = true;
					NotIdle(1f);
					counter = 0.4f;
				}
			}
			
			// The coroutine handle is kept in fly so NoHealth can stop the flight. Fly takes about
			// 3 × 1.8 + 1.7 = 7.1 s, so the 10 s lock covers it.
			if (stage == 2f && counter > 0.3) {
				counter = 0f;
				fly = StartCoroutine(Fly());
				NotIdle(10f);
				counter = 0.4f;
			}
			
			// Rolls every 0.1 s. A first roll throws 30% of the time. Otherwise a second roll
			// kicks 30% of the time, which is 0.7 × 0.3 = 21% overall. The remaining 49% walks at
			// speed 100.
			if (stage == 3f && counter > 0.1f) {
				if (UnityEngine.Random.value < 0.3f) {
					animator.Play(Animator.StringToHash(aniPre + "Throw"));
					SoundEffects.Instance.MakeSound("smallfireball");
					GetComponent<Velocity>().enabled = false;
					GetComponent<Enemy>().Knockback(-1, new Vector2(dir * 9f, 5f));
					NotIdle(1f);
					StartCoroutine(NoTurn(1f));
					StartCoroutine(Throw());
				} else if (UnityEngine.Random.value < 0.3f) {
					animator.Play(Animator.StringToHash(aniPre + "Kick"));
					SoundEffects.Instance.MakeSound("longfireball");
					NotIdle(1f);
					StartCoroutine(NoTurn(1f));
				} else {
					animator.Play(Animator.StringToHash(aniPre + "Walk"));
					GetComponent<Velocity>().enabled = true;
					GetComponent<HorizMovement>().enabled = true;
					GetComponent<HorizMovement>().speed = 100f;
					NotIdle(1f);
				}
				counter = 0f;
			}
			
			if (stage == 4f && counter > 0.1f) {
				// Volcano calls NotIdle before its first yield, so state leaves Idle at once and
				// this branch fires only once per cycle.
				fly = StartCoroutine(Volcano());
				counter = 0f;
			}
		}
		
		// Each streak copies the current sprite frame, facing and rotation, and is placed at z -1
		// so it draws in front.
		if (steroid && counter2 > 0.05f) {
			counter2 = 0f;
			Transform s = Instantiate(streak, transform.position + new Vector3(0f, 0f, -1f), Quaternion.identity);
			s.GetComponent<SpriteRenderer>().sprite = sprite.GetComponent<SpriteRenderer>().sprite;
			s.localScale = new Vector3(dir * 1f, 1f, 1f);
			s.eulerAngles = transform.eulerAngles;
			s.GetComponent<Animator>().Play(Animator.StringToHash("StreakLight"));
		}
		
	}
	
	private Coroutine fly;
	/// <summary>
	/// Makes three dashes to alternating sides at a random height between 1631 and 1701, throwing
	/// yakitori and fireballs from each, then dives to the player's x at height 1576. The angle
	/// minus 90 turns the sprite's up axis toward the target.
	/// </summary>
	private IEnumerator Fly() {
		
		canturn = false;
		
		for (int i = 0; i < 3; i++) {
			GetComponent<Rigidbody2D>().gravityScale = 0f;
			animator.Play(Animator.StringToHash(aniPre + "Fly"));
			SoundEffects.Instance.MakeSound("wings");
			GetComponent<HorizMovement>().enabled = false;
			GetComponent<Velocity>().enabled = true;
			Vector2 target = new Vector2(65f, 1631f + UnityEngine.Random.value * 70f);
			dir = -1f;
			if (i % 2 == 0) {
				target = new Vector2(-267f, 1631f + UnityEngine.Random.value * 70f);
				dir = 1f;
			}
			transform.localScale = new Vector3(dir, 1f, 1f);
			float angle = Mathf.Atan2(target.y - transform.position.y, target.x - transform.position.x) * Mathf.Rad2Deg;
			transform.eulerAngles = new Vector3(0f, 0f, angle - 90f);
			yield return new WaitForSeconds(0.5f);
			GetComponent<Velocity>().velocity = new Vector2(target.x - transform.position.x, target.y - transform.position.y) * 3f;
			yield return new WaitForSeconds(0.5f);
			transform.eulerAngles = new Vector3(0f, 0f, 0f);
			GetComponent<Velocity>().velocity = new Vector2(0f, 0f);
			animator.Play(Animator.StringToHash(aniPre + "ThrowWall"));
			SoundEffects.Instance.MakeSound("smallfireball");
			// Snaps to the target after the dash, so where she ends up doesn't depend on how far
			// the velocity carried her.
			transform.position = target;
			yield return new WaitForSeconds(0.2f);
			for (int m = 0; m < 6; m++) {
				yield return new WaitForSeconds(0.1f);
				Transform b = Instantiate(yakitori);
				b.position = transform.position + new Vector3(0f, 3f, 0f);
				// The x force is dir × 3000 × (4000 to 8000), which runs from 1.2e7 to 2.4e7. The
				// y force runs from 1.5e7 to 2.1e7.
				Vector2 v = new Vector2(dir * 3000 * (4000f + UnityEngine.Random.value * 4000f), 3000f * (5000f + UnityEngine.Random.value * 2000f));
				b.GetComponent<Rigidbody2D>().AddForce(v);
				b = Instantiate(fireball);
				b.position = transform.position + new Vector3(0f, 3f, 0f);
				v = new Vector2(dir * 3000 * (4000f + UnityEngine.Random.value * 4000f), 3000f * (5000f + UnityEngine.Random.value * 2000f));
				b.GetComponent<Rigidbody2D>().AddForce(v);
			}
		}
		
		yield return new WaitForSeconds(0.3f);
		Vector2 target2 = new Vector2(GameFlow.Instance.player.position.x, 1576f);
		animator.Play(Animator.StringToHash(aniPre + "Fly"));
		SoundEffects.Instance.MakeSound("wings");
		GetComponent<HorizMovement>().enabled = false;
		float angle2 = Mathf.Atan2(target2.y - transform.position.y, target2.x - transform.position.x) * Mathf.Rad2Deg;
		transform.eulerAngles = new Vector3(0f, 0f, angle2 - 90f);
		yield return new WaitForSeconds(0.5f);
		GetComponent<Velocity>().enabled = true;
		GetComponent<Velocity>().velocity = new Vector2(target2.x - transform.position.x, target2.y - transform.position.y) * 4f;
		yield return new WaitForSeconds(0.4f);
		transform.position = target2;
		SoundEffects.Instance.MakeSound("exuprosion");
		animator.Play(Animator.StringToHash(aniPre + "Idle"));
		transform.eulerAngles = new Vector3(0f, 0f, 0f);
		GetComponent<Velocity>().velocity = new Vector2(0f, 0f);
		CameraShake.Instance.Shake(10f);
		
		for (int m = 0; m < 5; m++) {
			Transform b = Instantiate(fireball);
			b.position = transform.position + new Vector3(0f, 3f, 0f);
			// (value − 0.5) × 4000 spans −2000 to 2000, so the fireballs spread to both sides
			// whatever dir is.
			Vector2 v = new Vector2(3000 * ((UnityEngine.Random.value - 0.5f) * 4000f), 3000f * (5000f + UnityEngine.Random.value * 2000f));
			b.GetComponent<Rigidbody2D>().AddForce(v);
		}
		yield return new WaitForSeconds(0.5f);
		animator.Play(Animator.StringToHash(aniPre + "Kick"));
		SoundEffects.Instance.MakeSound("longfireball");
		StartCoroutine(NoTurn(1.2f));
		canturn = true;
	}
	
	/// <summary>
	/// Runs every frame while health is at or below zero. The part outside the isalive check keeps
	/// her still and holds counter at −0.5. The guarded part runs once per death: stage 0 goes to 1
	/// with a revive, 1 goes to 2 with a cutscene, 2 goes straight to 4 with the volcano spellcard,
	/// and 4 goes to 5 with defeat.
	/// </summary>
	private void NoHealth() {
		GetComponent<Velocity>().enabled = false;
		GetComponent<HorizMovement>().enabled = false;
		counter = -0.5f;
		if (isalive) {
			SoundEffects.Instance.MakeSound("hThunder");
			canturn = false;
			isalive = false;
			GetComponent<Enemy>().Knockback(-1, new Vector2(dir * 5f, 2f));
			if (stage == 0f) {
				stage = 1f;
				StartCoroutine(Revive(12, 0f));
			} else if (stage == 1f) {
				stage = 2f;
				StartCoroutine(HouraiSteroid());
			} else if (stage == 2f) {
				stage = 4f;
				transform.eulerAngles = new Vector3(0f, 0f, 0f);
				notidletime = 2f;
				GetComponent<Rigidbody2D>().gravityScale = 40f;
				StartCoroutine(Revive(12, 4f));
				StartCoroutine(FujiwaraVolcano());
				// Stops a dash that is still running so it can't keep moving her through the
				// revive.
				if (fly != null) StopCoroutine(fly);
				counter = 0f;
			} else if (stage == 4f) {
				GUIHelper.Instance.EndSpellcard();
				GameFlow.Instance.ResetCamera();
				GUIHelper.Instance.EndFight();
				
				enemy.doesDamage = false;
				enemy.takeDamage = false;
				animator.Play(Animator.StringToHash(aniPre + "Dead"));
				StartCoroutine(Done());
				if (fly != null) StopCoroutine(fly);
				GetComponent<BoxCollider2D>().enabled = true;
				GetComponent<Rigidbody2D>().gravityScale = 300f;
				// Keeps y at or below 1576.7, the height the dive also ends near, so she doesn't
				// stay up in the air after the Volcano drop.
				transform.position = new Vector3(transform.position.x, Mathf.Min(1576.7f, transform.position.y), 0f);
				stage = 5f;
				steroid = false;
				
				wall1.GetComponent<BoxCollider2D>().enabled = false;
				wall2.GetComponent<BoxCollider2D>().enabled = false;
				// Sets the switch before Refresh so the lever reads the new value.
				GameFlow.switches[2] = 1;
				lever.GetComponent<Lever>().Refresh();
			}
		}
	}
	
	private IEnumerator Done() {
		yield return new WaitForSeconds(1.5f);
		Queue<DialogueBox> dialogues = new Queue<DialogueBox>();
		dialogues.Enqueue(new DialogueBox("bamboo_mokou_14"));
		dialogues.Enqueue(new DialogueBox("bamboo_mokou_15"));
		dialogues.Enqueue(new DialogueBox("bamboo_mokou_16"));
		dialogues.Enqueue(new DialogueBox("bamboo_mokou_17"));
		dialogues.Enqueue(new DialogueBox("bamboo_mokou_18"));
		dialogues.Enqueue(new DialogueBox("*(You can now double jump!)", DoneCallback));
		// Clamps the dialogue x to between −220 and −6. An x of 30 gives −6, and an x of −300
		// gives −220.
		GUIHelper.Instance.StartDialogueSmallStop(dialogues, new Vector3(Mathf.Max(Mathf.Min(transform.position.x, -6f), -220f), transform.position.y + 40f, transform.position.z));
		wall1.GetComponent<BoxCollider2D>().enabled = false;
		wall2.GetComponent<BoxCollider2D>().enabled = false;
	}
	
	private void DoneCallback() {
		StartCoroutine(DC());
	}
	
	private IEnumerator DC() {
		// Sets the quest flag first, so a later Start goes straight to the NPC setup.
		GameFlow.quests[(int) Quest.MOKOU].one = 1;
		GUIHelper.Instance.QuestComplete();
		GameFlow.Instance.player.GetComponent<Player>().canDoubleJump = true;
		yield return new WaitForSeconds(2f);
		GetComponent<NPC>().enabled = true;
		GetComponent<NPC>().talkings = new List<string>();
		GetComponent<NPC>().talkings.Add("bamboo_mokou_12");
		GetComponent<NPC>().talkings.Add("bamboo_mokou_13");
		PersistentDataManager.Instance.PlayMusic(GameFlow.level, true, true, 1f);
	}
	
	/// <summary>
	/// Plays the Dead animation as a fake death, then shows a dialogue whose last line calls
	/// Cutscene2Callback.
	/// </summary>
	private IEnumerator HouraiSteroid() {
		animator.Play(Animator.StringToHash(aniPre + "Dead"));
		yield return new WaitForSeconds(0.1f);
		Queue<DialogueBox> dialogues = new Queue<DialogueBox>();
		dialogues.Enqueue(new DialogueBox("bamboo_mokou_10"));
		dialogues.Enqueue(new DialogueBox("bamboo_mokou_11", Cutscene2Callback));
		GUIHelper.Instance.StartDialogueSmallStop(dialogues, new Vector3(Mathf.Max(Mathf.Min(transform.position.x, -6f), -220f), transform.position.y + 40f, transform.position.z));
	}
	
	private void Cutscene2Callback() {
		StartCoroutine(C2());
		// Revive(12, 4) restores 12 health at 2.5 s and turns damage back on at 6.5 s. C2 runs
		// alongside it and casts the spellcard at 4 s.
		StartCoroutine(Revive(12, 4f));
	}
	
	private IEnumerator C2() {
		
		yield return new WaitForSeconds(4f);
		
		GUIHelper.Instance.CastSpellcard("bamboo_mokou_19", spellcardFace);
		steroid = true;
		// Writes health again at 4 s. Revive has already written 12 at 2.5 s.
		enemy.SetHealth(12);
		enemy.startingHealth = 12;
		isalive = true;
		NotIdle(2f);
	}
	
	private IEnumerator FujiwaraVolcano() {
		// Closes the previous spellcard, then casts the volcano card after 3.5 s and turns streaks
		// on 2 s after that.
		GUIHelper.Instance.EndSpellcard();
		yield return new WaitForSeconds(3.5f);
		NotIdle(2f);
		GUIHelper.Instance.CastSpellcard("bamboo_mokou_20", spellcardFace);
		yield return new WaitForSeconds(2f);
		steroid = true;
	}
	
	/// <summary>
	/// Sets health as both current and maximum so the healthbar reads full. readydelay stretches
	/// the time without damage: Revive(12, 4) keeps takeDamage off for 0.5 + 2 + 4 = 6.5 s. canturn
	/// and counter are released only at the end.
	/// </summary>
	private IEnumerator Revive(int health, float readydelay) {
		canturn = false;
		NotIdle(4f);
		// The hitbox stays inactive through the phoenix animation until health is restored.
		hitbox.gameObject.SetActive(false);
		GetComponent<Enemy>().takeDamage = false;
		GetComponent<HorizMovement>().enabled = false;
		GetComponent<Velocity>().velocity = new Vector2(0f, 0f);
		GetComponent<Velocity>().enabled = false;
		animator.Play(Animator.StringToHash(aniPre + "Phoenix"));
		yield return new WaitForSeconds(0.5f);
		SoundEffects.Instance.MakeSound("ab");
		yield return new WaitForSeconds(2f);
		hitbox.gameObject.SetActive(true);
		enemy.SetHealth(health);
		enemy.startingHealth = health;
		GetComponent<Enemy>().Knockback(-1, new Vector2(0f, 20f));
		SoundEffects.Instance.MakeSound("m8bit");
		yield return new WaitForSeconds(readydelay);
		GetComponent<Enemy>().takeDamage = true;
		isalive = true;
		canturn = true;
		counter = 0f;
	}
	
	/// <summary>
	/// Turns off the body collider while she launches up. After about a second it starts six Erupt
	/// coroutines 0.05 s apart. It then drops her from height 1850 at a random x, and turns the
	/// collider back on 0.6 s later.
	/// </summary>
	private IEnumerator Volcano() {
		NotIdle(5f);
		GetComponent<HorizMovement>().enabled = false;
		GetComponent<Velocity>().velocity = new Vector2(0f, 0f);
		GetComponent<Velocity>().enabled = false;
		GetComponent<Enemy>().Knockback(-1, new Vector2(dir * 5f, 2f));
		animator.Play(Animator.StringToHash(aniPre + "VolcanoFly"));
		SoundEffects.Instance.MakeSound("wings");
		yield return new WaitForSeconds(0.5f);
		GetComponent<BoxCollider2D>().enabled = false;
		GetComponent<Enemy>().Knockback(-1, new Vector2(0f, 80f));
		yield return new WaitForSeconds(0.5f);
		GetComponent<Rigidbody2D>().gravityScale = 0f;
		for (int i = 0; i < 6; i++) {
			yield return new WaitForSeconds(0.05f);
			StartCoroutine(Erupt());
		}
		yield return new WaitForSeconds(1.5f);
		// 50 − value × 326 spans x from 50 down to −276. Erupt uses the same range.
		transform.position = new Vector3(50f - UnityEngine.Random.value * 326f, 1850f, 0f);
		GetComponent<Rigidbody2D>().gravityScale = 80f;
		counter = 0f;
		yield return new WaitForSeconds(0.6f);
		GetComponent<BoxCollider2D>().enabled = true;
	}
		
	/// <summary>
	/// Places a light marker at height 1696 as a warning. One second later it drops ten fireballs
	/// from height 1850, 0.1 s apart, within 25 units either side of the marker's x.
	/// </summary>
	private IEnumerator Erupt() {
		Transform li = Instantiate(light);
		li.position = new Vector3(50f - UnityEngine.Random.value * 326f, 1696f, 0f);
		SoundEffects.Instance.MakeSound("ab");
		yield return new WaitForSeconds(1f);
		SoundEffects.Instance.MakeSound("exuprosion");
		for (int m = 0; m < 10; m++) {
			yield return new WaitForSeconds(0.1f);
			Transform b = Instantiate(fireball);
			b.position = new Vector3(li.position.x + (UnityEngine.Random.value - 0.5f) * 50f, 1850f, 0f);
			CameraShake.Instance.Shake(2f);
		}
	}
	
	private void NotIdle(float time) {
		state = "NotIdle";
		// Keeps the longer of the two locks, so NotIdle(1) during a 10 s lock changes nothing.
		notidletime = Mathf.Max(notidletime, time);
	}
	
	/// <summary>
	/// Another coroutine that writes canturn in the meantime can release the turn lock early.
	/// </summary>
	private IEnumerator NoTurn(float time) {
		canturn = false;
		yield return new WaitForSeconds(time);
		canturn = true;
	}
	
	/// <summary>
	/// Throws three yakitori 0.2 s apart, reading dir at each spawn. The x force is dir × 3000 ×
	/// (2000 to 6000), from 6e6 to 1.8e7.
	/// </summary>
	private IEnumerator Throw() {
		for (int m = 0; m < 3; m++) {
			yield return new WaitForSeconds(0.2f);
			Transform b = Instantiate(yakitori);
			b.position = transform.position + new Vector3(0f, 3f, 0f);
			Vector2 v = new Vector2(dir * 3000 * (2000f + UnityEngine.Random.value * 4000f), 3000f * (5000f + UnityEngine.Random.value * 2000f));
			b.GetComponent<Rigidbody2D>().AddForce(v);
		}
	}
}
