/*
 * Runs a staged boss fight: Update reads the string `state` and the number `stage` every frame,
 * keeps the timers, and starts one attack coroutine at a time, chosen by random rolls and the
 * player's distance. Most attack coroutines move `state` away from "Idle" while they run and set
 * it back when done, so the attack timer only runs between attacks. When Enemy health reaches
 * zero, NoHealth raises the stage, refills health and starts coroutines that move the arena walls,
 * platforms, clouds, camera and player. Dialogue callbacks open and close the fight, and once
 * quest slot 22 is marked, the object acts as an NPC that warps the player upward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tenshi : MonoBehaviour {
	
	/// <summary>
	/// Update branches on these string values. "Cutscene1" waits for the player to come near,
	/// "Idle" lets the attack timer run, "Dead" is the NPC mode after the fight, and the other
	/// values mark a running attack or transition.
	/// </summary>
	public string state = "Cutscene1";
	/// <summary>
	/// Sign of the player's x minus this object's x, recomputed every Update (+1 when the player is
	/// to the right). Attacks copy it when they start, so turning partway through does not change
	/// their direction.
	/// </summary>
	private float dir = 1;
	private Animator animator;
	private Enemy enemy;
	/// <summary>
	/// Spot the player is sent back to; the Idle branch writes it into the player's lastGroundedPos
	/// every frame. MovePlayer and the warp coroutines move it.
	/// </summary>
	private Vector2 respawnPt = new Vector2(-1670,420);
	/// <summary>
	/// Horizontal clamp for dash, combo and teleport goals. NoHealth narrows it in stage 2, and
	/// MoveStage1/MoveStage2 shift it by each wall move during stages 2 and 3.
	/// </summary>
	private float boundaryR = -1465;
	private float boundaryL = -1850;
	/// <summary>
	/// Pivot for the player's orbit in Rotate and anchor for the flying positions in stages 3 and
	/// 4.
	/// </summary>
	private Vector2 center = new Vector2(-1670,476);
	public Transform sprite;
	public Transform streak;
	public Transform dmghitbox;
	public Transform wephitbox;
	public Transform largesolid;
	public Sprite spellcardFace;
	/// <summary>
	/// Joined to clip suffixes and hashed with Animator.StringToHash, e.g. "Tenshi" + "Sweep".
	/// </summary>
	private string aniPre = "Tenshi";
	public Transform smallPlat;
	public Transform smallMidPlat;
	public Transform smallRightPlat;
	public Transform smallLeftPlat;
	
	public Transform TenshiPlatSmall;
	public Transform TenshiPlatLarge;
	public Transform TenshiPlatLargeHitbox;
	
	public Transform HiddenWall1;
	public Transform HiddenWall2;
	public Transform HiddenWall3;
	
	public Transform Wall1;
	public Transform Wall2;
	public Transform DarkClouds;
	public Transform SkyBg;
	
	public Transform RockLaser;
	/// <summary>
	/// Sampled with a progress fraction, distance covered divided by total distance, so the sampled
	/// value (a speed) changes along each move.
	/// </summary>
	public AnimationCurve DistanceVersusSpeed;
	public AudioClip bossbg;
	public Transform indicator;
	
	/// <summary>
	/// Attack cadence: grows only while Idle, and a decision is made once it passes 0.75. NoHealth
	/// sets it to -1 to give one extra second.
	/// </summary>
	private float counter;
	/// <summary>
	/// Stages 0 to 2: time spent within 35 units of the player, which triggers Sweep or Dodge.
	/// Stage 3: timer for the rock dive.
	/// </summary>
	private float counter2;
	/// <summary>
	/// Stage 0: time spent more than 60 units from the player, which triggers Teleport. Stage 2:
	/// timer for the wall shifts.
	/// </summary>
	private float counter3;
	private float counterplat;
	/// <summary>
	/// Fight phase from 0 to 4, raised only in NoHealth. Each value selects a branch in Update.
	/// </summary>
	private float stage;
	private bool rotated;
	
	/// <summary>
	/// Runs before Start, so `enemy` and `animator` are ready when Start and Update first use them.
	/// </summary>
	void Awake(){
		animator = GetComponent<Enemy>().sprite.GetComponent<Animator>();
		enemy = GetComponent<Enemy>();
	}
	
	void MoveUp(){
		StartCoroutine(MoveUpC());
	}
	
	/// <summary>
	/// After the quest is done and MoveUpC has warped the player, replaces the NPC's lines with a
	/// single parting line.
	/// </summary>
	void NPCStart(){
		if(GameFlow.quests[22].one==1 && moved){
			GetComponent<NPC>().talkings = new List<string>();
			GetComponent<NPC>().talkings.Add("You remind me of a certain hot-headed miko.");
		}
	}
	
	/// <summary>
	/// Set once MoveUpC has warped the player. It blocks repeat warps and tells NPCStart which
	/// lines to use.
	/// </summary>
	bool moved;
	/// <summary>
	/// Shakes the camera, and after 0.3 s moves this object to local (-145, 1720). It then puts the
	/// respawn point 70 units left and 10 up from there, respawns the player on it and resets the
	/// camera. The steps match the start of Quest.
	/// </summary>
	IEnumerator MoveUpC(){
		if(!moved){
			CameraShake.Instance.Shake(10);
			yield return new WaitForSeconds(0.3f);
			transform.localPosition = new Vector3(-145,1720,0);
			respawnPt = transform.position + new Vector3(-70,10,0);
			GameFlow.Instance.player.GetComponent<Player>().lastGroundedPos = respawnPt;
			GameFlow.Instance.player.GetComponent<Player>().RespawnLastGround();
			GameFlow.Instance.ResetCamera();
			moved = true;
		}
	}
	
	/// <summary>
	/// Warps only after quest slot 22 has been marked.
	/// </summary>
	void NPCDone(){
		if(GameFlow.quests[22].one==1){
			MoveUp();
		}
	}
	
	/// <summary>
	/// If the fight was already won, goes straight to the NPC mode: no damage either way, weapon
	/// hitbox destroyed, gravity off, and hidden walls set so only the second one blocks.
	/// </summary>
	void Start(){
		if(GameFlow.quests[22].one==1){
			state = "Dead";
				
			GetComponent<NPC>().enabled = true;
			enemy.doesDamage = false;
			enemy.takeDamage = false;
			dmghitbox.gameObject.SetActive(false);
			Destroy(wephitbox.gameObject);
			GetComponent<Rigidbody2D>().gravityScale = 0;
			
			GetComponent<NPC>().talkings = new List<string>();
			GetComponent<NPC>().talkings.Add("You're back?");
			GetComponent<NPC>().talkings.Add("I'm not an elevator service, you know...");
			GameFlow.Instance.canTalk = true;
			
			HiddenWall1.gameObject.SetActive(false);
			HiddenWall2.gameObject.SetActive(true);
			HiddenWall3.gameObject.SetActive(false);
		}
		// Runs in both branches. These cached emission modules are what Rotate later gives a
		// burst.
		em1 = Wall1.Find("Blocks/RockChunks").GetComponent<ParticleSystem>().emission;
		em2 = Wall2.Find("Blocks/RockChunks").GetComponent<ParticleSystem>().emission;
	}
	
	void Update(){
		
		
		// Health bar fraction, e.g. 10 of 20 health gives 0.5. It is hidden during the opening
		// cutscene and after death.
		if(state != "Cutscene1" && state != "Dead"){
			GUIHelper.Instance.SetHealthbar((float)enemy.GetHealth()/enemy.startingHealth);
		}
		// Frames where gameplay time does not advance are skipped. Because NoHealth runs every
		// frame until health is refilled, a stage change in stages 1 to 3 waits until the boss is
		// back in Idle.
		if(enemy.GetHealth() <= 0 && GameFlow.Instance.gameplayDeltaTime() > 0 && state != "Dead"){
			NoHealth();
		}
		
		dir = Mathf.Sign(GameFlow.Instance.player.position.x-transform.position.x);
		// The opening cutscene uses scale `dir`, while Dead and Idle use `-dir`. The two opposite
		// signs are how the sprite faces the player in each mode.
		if(state == "Cutscene1"){
			transform.localScale = new Vector3(dir,1,1);
		}
		if(state == "Dead"){
			transform.localScale = new Vector3(-dir,1,1);
		}
		if(state == "Cutscene1"){
			// The player must be within 125 units on both axes. Setting "Nothing" at once stops
			// the dialogue from starting again on the next frame.
			if(Mathf.Abs(GameFlow.Instance.player.position.x-transform.position.x) < 125){
				if(Mathf.Abs(GameFlow.Instance.player.position.y-transform.position.y) < 125){
					state = "Nothing";
					
					Queue<DialogueBox> talk = new Queue<DialogueBox>();
					talk.Enqueue(new DialogueBox("Hey, hey, are you the one rampaging through the valley?"));
					talk.Enqueue(new DialogueBox("Cus that's my job.", Cutscene1Callback));
					GUIHelper.Instance.StartDialogueSmallStop(talk,new Vector3(transform.position.x,transform.position.y+40,transform.position.z));
				}
			}
		}
		if(state == "Idle"){
			// Rewritten every idle frame so that a player who falls comes back at respawnPt.
			GameFlow.Instance.player.GetComponent<Player>().lastGroundedPos = respawnPt;
			transform.localScale = new Vector3(-dir,1,1);
			
			TenshiPlatSmall.localScale = new Vector3(dir,1,1);
			// Keeps the size of the large platform's x scale but flips its sign to match the boss.
			TenshiPlatLarge.localScale = new Vector3(-dir*Mathf.Abs(TenshiPlatLarge.localScale.x),TenshiPlatLarge.localScale.y,1);
			
			counter+=GameFlow.Instance.gameplayDeltaTime();
		}
		
		// Stage 0: counter2 grows at full rate within 35 units and drains at a quarter rate
		// otherwise, never below 0; for example, one second away removes 0.25. counter3 does the
		// same for distances over 60.
		if(stage == 0){
			if(Mathf.Abs(GameFlow.Instance.player.position.x-transform.position.x) < 35){
				counter2+=GameFlow.Instance.gameplayDeltaTime();
			}else{
				counter2 = Mathf.Max(counter2-GameFlow.Instance.gameplayDeltaTime()/4f,0);
			}
			
			if(Mathf.Abs(GameFlow.Instance.player.position.x-transform.position.x) > 60){
				counter3+=GameFlow.Instance.gameplayDeltaTime();
			}else{
				counter3 = Mathf.Max(counter3-GameFlow.Instance.gameplayDeltaTime()/4f,0);
			}
			
			// One decision every 0.75 s of idle time. Closeness wins 70% of the time when counter2
			// is over 0.75, then splits evenly, so Sweep and Dodge get 35% each.
			if(counter > 0.75){
				counter = 0;
				if(counter2 > 0.75 && UnityEngine.Random.value<0.7f){
					if(UnityEngine.Random.value < 0.5f){
						counter2 = 0;
						StartCoroutine(SwordSweep());
						return;
					}else{
						counter2 = 0;
						StartCoroutine(Dodge());
						return;
					}
				}else if(counter3 > 4.25f && UnityEngine.Random.value<0.8f){
					counter3 = 0;
					StartCoroutine(Teleport(0.5f));
					return;
				}
				else{
					// Default choice: 60% full combo, 40% dash.
					if(UnityEngine.Random.value<0.6f){
						StartCoroutine(SwordComboFull(0.3f));
					}else{
						StartCoroutine(SwordDash(0.5f));
					}
					return;
				}
			}
		}else if(stage == 1){
			if(Mathf.Abs(GameFlow.Instance.player.position.x-transform.position.x) < 35){
				counter2+=GameFlow.Instance.gameplayDeltaTime();
			}else{
				counter2 = Mathf.Max(counter2-GameFlow.Instance.gameplayDeltaTime()/4f,0);
			}
			
			
			if(counter > 0.75){
				counter = 0;
				if(counter2 > 0.75 && UnityEngine.Random.value<0.7f){
					if(UnityEngine.Random.value < 0.5f){
						counter2 = 0;
						StartCoroutine(SwordSweep());
						return;
					}else{
						counter2 = 0;
						StartCoroutine(Dodge());
						return;
					}
				}
				else{
					float r = UnityEngine.Random.value;
					if(r < 0.4f){
						// Within 50 units the short combo is chosen 60% of the time. Farther away
						// the full combo is chosen 70% of the time.
						if(Mathf.Abs(GameFlow.Instance.player.position.x-transform.position.x) < 50){
							if(UnityEngine.Random.value<0.6f){
								StartCoroutine(SwordComboShort(0.25f));
							}else{
								StartCoroutine(SwordComboFull(0.3f));
							}
						}else{
							if(UnityEngine.Random.value<0.7f){
								StartCoroutine(SwordComboFull(0.3f));
							}else{
								StartCoroutine(SwordComboShort(0.25f));
							}
						}
					}else if(r >= 0.4f && r < 0.7f){
						StartCoroutine(SwordDash(0.5f));
					}else{
						StartCoroutine(Halberd());
					}
					
					return;
				}
			}
		}else if(stage == 2){
			
			// Stage 2 pulls the boss vertically toward the player by 1.5 × dt of the gap each
			// frame. For example, a gap of 40 at dt 0.016 moves it about 0.96 units.
			transform.position += new Vector3(0,(GameFlow.Instance.player.position.y - transform.position.y)*GameFlow.Instance.gameplayDeltaTime()*1.5f,0);
			
			if(Mathf.Abs(GameFlow.Instance.player.position.x-transform.position.x) < 35){
				counter2+=GameFlow.Instance.gameplayDeltaTime();
			}else{
				counter2 = Mathf.Max(counter2-GameFlow.Instance.gameplayDeltaTime()/4f,0);
			}
			
			// Runs regardless of distance, so the walls shift every 7 s of gameplay time.
			counter3 += GameFlow.Instance.gameplayDeltaTime();
			
			if(counter > 0.75){
				counter = 0;
				if(counter2 > 0.75 && UnityEngine.Random.value<0.7f){
					if(UnityEngine.Random.value < 0.5f){
						counter2 = 0;
						StartCoroutine(SwordSweep());
						return;
					}else{
						counter2 = 0;
						StartCoroutine(Dodge());
						return;
					}
				}else{
					if(UnityEngine.Random.value < 0.5){
						if(Mathf.Abs(GameFlow.Instance.player.position.x-transform.position.x) < 50){
							if(UnityEngine.Random.value<0.6f){
								StartCoroutine(SwordComboShort(0.25f));
							}else{
								StartCoroutine(SwordComboFull(0.3f));
							}
						}else{
							if(UnityEngine.Random.value<0.7f){
								StartCoroutine(SwordComboFull(0.3f));
							}else{
								StartCoroutine(SwordComboShort(0.25f));
							}
						}
					}else{
						StartCoroutine(SwordDash(0.5f));
					}
					
					return;
				}
			}
			
			if(counter3 > 7){
				counter3 = 0;
				// The two wall block stacks always move by opposite amounts. If Wall2's blocks are
				// at or below -25, they rise by a random 25 to 100; otherwise a coin flip picks
				// down or up.
				if(Wall2.Find("Blocks").localPosition.y <= -25){
					float diff = UnityEngine.Random.Range(100f,25f);
					StartCoroutine(MoveStage2(diff));
					StartCoroutine(MoveStage1(-diff));
				}else if(UnityEngine.Random.value < 0.5f){
					// Downward trace: y = 10 and a roll of 30 give diff = -20, so Wall2 moves to
					// -10. With y = 0 and a roll of 40, diff = -40 is below -25, so it becomes 25.
					float diff = Wall2.Find("Blocks").localPosition.y-UnityEngine.Random.Range(50f,25f);
					if(diff < -25){
						diff = -Wall2.Find("Blocks").localPosition.y + 25;
					}
					StartCoroutine(MoveStage2(diff));
					StartCoroutine(MoveStage1(-diff));
				}else{
					// Upward trace: y = 30 and a roll of 30 give diff = 60, which is over 50, so
					// it becomes 20 and Wall2 ends at 50.
					float diff = Wall2.Find("Blocks").localPosition.y+UnityEngine.Random.Range(50f,25f);
					if(diff > 50){
						diff = 50-Wall2.Find("Blocks").localPosition.y;
					}
					StartCoroutine(MoveStage2(diff));
					StartCoroutine(MoveStage1(-diff));
				}
			}
		}else if(stage == 3){
			// Stage 3: every 10 s the dive attack takes priority and also resets counter.
			// Otherwise a laser volley fires after each 2 s of idle time.
			counter2+=GameFlow.Instance.gameplayDeltaTime();
			
			if(counter2 > 10){
				counter2 = 0;
				counter = 0;
				StartCoroutine(RockExpurosion());
			}else if(counter > 2){
				counter = 0;
				StartCoroutine(Laser());
			}
			
			// Keeps the solid collider on top of the large flying platform, which the stage 3
			// coroutines move.
			largesolid.position = TenshiPlatLarge.position;
		}
	}
	
	void NoHealth(){
		// Gives 1.2 s without damage taken at each stage change.
		StartCoroutine(NoDamage());
		
		if(stage == 0){
			stage = 1;
			
			// Counter at -1 means the next attack needs 1.75 s of idle time instead of 0.75.
			counter = -1;
			
			GUIHelper.Instance.CastSpellcard("Mountain Sign \"Heaven and Earth\"",spellcardFace);
			enemy.SetHealth(15);
			enemy.startingHealth = 15;
			// Stage is already 1 here, so MoveStage2 leaves the boundaries alone. It lowers
			// Wall2's blocks by 120 without the particle burst.
			StartCoroutine(MoveStage2(-120, true));
		}else if(stage == 1 && state == "Idle"){
			stage = 2;
			counter = -1;
			enemy.SetHealth(20);
			enemy.startingHealth = 20;
			GUIHelper.Instance.CastSpellcard("Earthquake Sign \"The World will spin before me!\"",spellcardFace);
			// StartCoroutine runs MoveStage2 up to its first yield, so with stage now 2 it adds
			// 120 to boundaryR at once. The assignment two lines below then overwrites that value
			// with -1585.
			StartCoroutine(MoveStage2(120, false));
			
			boundaryL = -1730f;
			boundaryR = -1585f;
			StartCoroutine(Rotate());
			
		}else if(stage == 2 && state == "Idle"){
			GUIHelper.Instance.EndSpellcard();
			stage = 3;
			counter = -1;
			enemy.SetHealth(20);
			enemy.startingHealth = 20;
			
			// The teleport turns damage back on when it lands. The dark clouds rise to -42, and
			// after 1 s MoveBothStages moves Wall2's blocks to y = 150 and Wall1's blocks by the
			// opposite amount.
			StartCoroutine(TeleportFlying(2f));
			StartCoroutine(MovePlayer(1.5f));
			enemy.doesDamage = false;
			
			GUIHelper.Instance.CastSpellcard("Qian and Kun \"Land of clouds and valleys\"",spellcardFace);
			
			GameFlow.Instance.SetCamera(580,450,340,270);
			StartCoroutine(MoveDarkClouds(-42f));
			
			float dist1 = 150-Wall2.Find("Blocks").localPosition.y;
			float dist2 = 150-Wall1.Find("Blocks").localPosition.y;
			StartCoroutine(MoveBothStages(dist1,dist2));
		}else if(stage == 3 && state == "Idle"){
			GUIHelper.Instance.EndSpellcard();
			stage = 4;
			// Final stage: only Wall1 stays, set upright, and its blocks return to local y = 0.
			// TeleportFinal then ends the fight about 4.5 s later.
			Wall2.gameObject.SetActive(false);
			Wall1.eulerAngles = new Vector3(0,0,0);
			
			float dist = Wall1.Find("Blocks").localPosition.y;
			StartCoroutine(MoveStage1(-dist,false));
			
			StartCoroutine(MoveDarkClouds(-144f));
			
			StartCoroutine(TeleportFinal(5f));
		}
	}
	
	/// <summary>
	/// Flips the boss to face the other way for the second line; that line's callback starts the
	/// fight.
	/// </summary>
	void Cutscene1Callback(){
		transform.localScale = new Vector3(-transform.localScale.x,1,1);
		Queue<DialogueBox> talk = new Queue<DialogueBox>();
		talk.Enqueue(new DialogueBox("Well, how about killing some time with me?", Cutscene2Callback));
		GUIHelper.Instance.StartDialogueSmallStop(talk,new Vector3(transform.position.x,transform.position.y+40,transform.position.z));
	}
	
	public void playerFell(){
		// Skipped in stage 3, during the opening cutscene and once the player has no health.
		// Otherwise it stops the player and spawns a small platform 50 units under respawnPt with
		// a lifeTime of 4.
		if(stage != 3 && state != "Cutscene1" && GameFlow.Instance.player.GetComponent<Player>().getHealth() > 0){
			GameFlow.Instance.player.GetComponent<Rigidbody2D>().velocity = new Vector2(0,0);
			Transform plat = Instantiate(smallPlat,respawnPt + new Vector2(0,-50),Quaternion.identity);
			plat.GetComponent<FlyingPlatformSmall>().lifeTime = 4;
		}
	}
	
	/// <summary>
	/// Starts the fight: the first two hidden walls close the arena, damage is on both ways, boss
	/// music and the fight UI start, the camera is set, Wall2 appears and the sky darkens.
	/// </summary>
	void Cutscene2Callback(){
		HiddenWall1.gameObject.SetActive(true);
		HiddenWall2.gameObject.SetActive(true);
		HiddenWall3.gameObject.SetActive(false);
		enemy.doesDamage = true;
		enemy.takeDamage = true;
		GameFlow.Instance.player.GetComponent<Player>().lastGroundedPos = respawnPt;
		PersistentDataManager.Instance.SetClip(bossbg,1);
		GUIHelper.Instance.ShowMusicname("Paranoid Overdosed Celestial Causes Minor Incident in Gensokyo");
		
		GUIHelper.Instance.StartFight();
		
		GameFlow.Instance.SetCamera(435,435,340,270);
		
		Wall2.gameObject.SetActive(true);
		
		StartCoroutine(DarkenBg());
		
		state = "Idle";
	}
	
	/// <summary>
	/// Waits 1 s, so both moves read stage 3 and shift the boundaries. The moves then run side by
	/// side.
	/// </summary>
	IEnumerator MoveBothStages(float dist1, float dist2){
		yield return new WaitForSeconds(1f);
		StartCoroutine(MoveStage2(dist1,false));
		
		StartCoroutine(MoveStage1(-dist2,false));
		yield return new WaitForSeconds(1f);
	}
	
	/// <summary>
	/// Blends from the starting colour toward 70% grey over about one second of gameplay time.
	/// </summary>
	IEnumerator DarkenBg(){
		float colorcounter = 0;
		Color color = SkyBg.GetComponent<SpriteRenderer>().color;
		while(colorcounter < 1){
			SkyBg.GetComponent<SpriteRenderer>().color = Color.Lerp(color,new Color(0.7f,0.7f,0.7f,1f),colorcounter);
			colorcounter+=GameFlow.Instance.gameplayDeltaTime();
			yield return null;
		}
	}
	
	/// <summary>
	/// Picks a transition clip based on whether a katana or halberd clip is playing. The sweep
	/// lasts 0.3 s of lead-in plus 0.6 s of swing.
	/// </summary>
	IEnumerator SwordSweep(){
		SoundEffects.Instance.MakeSound("sword");
		SoundEffects.Instance.MakeSound("thunder");
		state = "Sweep";
		
		if(animator.GetCurrentAnimatorClipInfo(0)[0].clip.name.Contains("Katana")){
			animator.Play(Animator.StringToHash(aniPre+"ShiftKS"));
		}else if(animator.GetCurrentAnimatorClipInfo(0)[0].clip.name.Contains("Halberd")){
			animator.Play(Animator.StringToHash(aniPre+"ShiftSHBack"));
		}
		
		yield return new WaitForSeconds(0.3f);
		
		animator.Play(Animator.StringToHash(aniPre+"Sweep"));
		
		yield return new WaitForSeconds(0.6f);
		
		animator.Play(Animator.StringToHash(aniPre+"ShiftKSBack"));
		
		state = "Idle";
	}
	
	/// <summary>
	/// Winds up for `time` seconds, then rushes to a point 200 units ahead, clamped to the
	/// boundaries. The move ends on arrival or after 2 s of gameplay time.
	/// </summary>
	IEnumerator SwordDash(float time){
		SoundEffects.Instance.MakeSound("tackle");
		state = "Dash";
		float direction = dir;
		float localcounter = 0;
		animator.Play(Animator.StringToHash(aniPre+"KatanaDraw"));
		
		yield return new WaitForSeconds(time);
		
		// Clamp trace: from x = -1500 facing right, the goal -1300 becomes boundaryR -1465, a
		// 35-unit dash. Starting at the boundary gives a goal equal to the current position, so
		// the loop ends at once.
		Vector2 goal = GetComponent<Rigidbody2D>().position + direction * new Vector2(200,0);
		goal.x = Mathf.Max(Mathf.Min(goal.x,boundaryR),boundaryL);
		
		StartCoroutine(DrawStreaks(0.75f,goal));
		
		while(!Mathf.Approximately(GetComponent<Rigidbody2D>().position.x,goal.x)&&localcounter < 2){
			Vector2 deltaPosition = new Vector2(goal.x-GetComponent<Rigidbody2D>().position.x,0);
			float distanceToTarget = deltaPosition.magnitude;
			// Progress (200 - d) / 200 picks the curve speed. While the remaining distance is
			// larger than that speed, the step is speed² × dt; nearer the goal it is the remaining
			// gap × speed × dt.
			float speed = DistanceVersusSpeed.Evaluate((200-distanceToTarget)/200)*1.25f;
			if(distanceToTarget > speed){
				deltaPosition = deltaPosition.normalized * speed;
			}
			GetComponent<Rigidbody2D>().position += deltaPosition * speed *GameFlow.Instance.gameplayDeltaTime();
			localcounter+=GameFlow.Instance.gameplayDeltaTime();
			yield return null;
		}
		
		animator.Play(Animator.StringToHash(aniPre+"KatanaDrawBack"));
		
		yield return new WaitForSeconds(0.15f);
		
		state = "Idle";
	}
	
	/// <summary>
	/// Leaves ten afterimages of the current sprite, time / 20 apart (0.0375 s for 0.75). Within 25
	/// units of the goal it zeroes the rigidbody velocity and spawns the rest with zero waits.
	/// </summary>
	IEnumerator DrawStreaks(float time, Vector2 goal){
		for(int i = 0; i < 10; i++){
			Transform newstreak = Instantiate(streak,sprite.position +new Vector3(0,0,0.1f),Quaternion.identity);
			newstreak.GetComponent<SpriteRenderer>().sprite = sprite.GetComponent<SpriteRenderer>().sprite;
			newstreak.localScale = new Vector3(dir,1,1);
			
			if(Mathf.Abs(GetComponent<Rigidbody2D>().position.x-goal.x) < 25){
				GetComponent<Rigidbody2D>().velocity = new Vector2(0,0);
				yield return new WaitForSeconds(0f);
			}else{
				yield return new WaitForSeconds(time/20);
			}
		}
	}
	
	/// <summary>
	/// Lunges 40 units forward after `time` seconds. It uses the same stepping as SwordDash but
	/// stops after at most 1 s.
	/// </summary>
	IEnumerator SwordComboShort(float time){
		state = "SwordCombo";
		SoundEffects.Instance.MakeSound("sword");
		float direction = dir;
		float localcounter = 0;
		
		
		yield return new WaitForSeconds(time);
		
		Vector2 goal = GetComponent<Rigidbody2D>().position + direction * new Vector2(40,0);
		goal.x = Mathf.Max(Mathf.Min(goal.x,boundaryR),boundaryL);
		
		animator.Play(Animator.StringToHash(aniPre+"KatanaShort"));
		while(!Mathf.Approximately(GetComponent<Rigidbody2D>().position.x,goal.x)&&localcounter < 1){
			Vector2 deltaPosition = new Vector2(goal.x-GetComponent<Rigidbody2D>().position.x,0);
			float distanceToTarget = deltaPosition.magnitude;
			float speed = DistanceVersusSpeed.Evaluate((40-distanceToTarget)/40)*1.25f;
			if(distanceToTarget > speed){
				deltaPosition = deltaPosition.normalized * speed;
			}
			GetComponent<Rigidbody2D>().position += deltaPosition * speed *GameFlow.Instance.gameplayDeltaTime();
			localcounter+=GameFlow.Instance.gameplayDeltaTime();
			yield return null;
		}
		
		state = "Idle";
	}
	
	/// <summary>
	/// Two 30-unit lunges. The first starts 0.3 s into the long clip with a 1.4 speed factor, and
	/// the second follows at once with 1.25. Each is clamped to the boundaries and capped at 1 s.
	/// </summary>
	IEnumerator SwordComboFull(float time){
		SoundEffects.Instance.MakeSound("katanashort");
		state = "SwordCombo";
		float direction = dir;
		float localcounter = 0;
		
		yield return new WaitForSeconds(time);
		
		Vector2 goal = GetComponent<Rigidbody2D>().position + direction * new Vector2(30,0);
		goal.x = Mathf.Max(Mathf.Min(goal.x,boundaryR),boundaryL);
		
		animator.Play(Animator.StringToHash(aniPre+"KatanaLong"));
		
		yield return new WaitForSeconds(0.3f);
		
		while(!Mathf.Approximately(GetComponent<Rigidbody2D>().position.x,goal.x)&&localcounter < 1){
			Vector2 deltaPosition = new Vector2(goal.x-GetComponent<Rigidbody2D>().position.x,0);
			float distanceToTarget = deltaPosition.magnitude;
			float speed = DistanceVersusSpeed.Evaluate((30-distanceToTarget)/30)*1.4f;
			if(distanceToTarget > speed){
				deltaPosition = deltaPosition.normalized * speed;
			}
			GetComponent<Rigidbody2D>().position += deltaPosition * speed *GameFlow.Instance.gameplayDeltaTime();
			localcounter+=GameFlow.Instance.gameplayDeltaTime();
			yield return null;
		}
		
		localcounter = 0;
		
		goal = GetComponent<Rigidbody2D>().position + direction * new Vector2(30,0);
		goal.x = Mathf.Max(Mathf.Min(goal.x,boundaryR),boundaryL);
		while(!Mathf.Approximately(GetComponent<Rigidbody2D>().position.x,goal.x)&&localcounter < 1){
			Vector2 deltaPosition = new Vector2(goal.x-GetComponent<Rigidbody2D>().position.x,0);
			float distanceToTarget = deltaPosition.magnitude;
			float speed = DistanceVersusSpeed.Evaluate((30-distanceToTarget)/30)*1.25f;
			if(distanceToTarget > speed){
				deltaPosition = deltaPosition.normalized * speed;
			}
			GetComponent<Rigidbody2D>().position += deltaPosition * speed *GameFlow.Instance.gameplayDeltaTime();
			localcounter+=GameFlow.Instance.gameplayDeltaTime();
			yield return null;
		}
		
		yield return new WaitForSeconds(0.1f);
		
		state = "Idle";
	}
	
	/// <summary>
	/// Chooses its shift clip from the current clip. The whole attack takes 1.4 s, with the beam
	/// sound at 0.95 s.
	/// </summary>
	IEnumerator Halberd(){
		state = "Halberd";
		
		if(animator.GetCurrentAnimatorClipInfo(0)[0].clip.name.Contains("Katana")){
			animator.Play(Animator.StringToHash(aniPre+"ShiftKH"));
		}else if(animator.GetCurrentAnimatorClipInfo(0)[0].clip.name.Contains("Scimitar") || animator.GetCurrentAnimatorClipInfo(0)[0].clip.name.Contains("Sweep")){
			animator.Play(Animator.StringToHash(aniPre+"ShiftSH"));
		}
		
		yield return new WaitForSeconds(0.2f);
		
		animator.Play(Animator.StringToHash(aniPre+"Halberd"));
		
		yield return new WaitForSeconds(0.75f);
		
		
		SoundEffects.Instance.MakeSound("signalbeam");
		
		yield return new WaitForSeconds(0.45f);
		state = "Idle";
	}
	
	/// <summary>
	/// Hops 30 units away from the player and 10 up with gravity off, waits `time`, then snaps to
	/// 60 units past the player's side and drops with gravity 40.
	/// </summary>
	IEnumerator Teleport(float time){
		SoundEffects.Instance.MakeSound("gtgfast");
		state = "Teleport";
		float direction = -dir;
		float localcounter = 0;
		
		GetComponent<Rigidbody2D>().gravityScale = 0;
		
		animator.Play(Animator.StringToHash(aniPre+"JumpOut"));
		Vector2 goal = GetComponent<Rigidbody2D>().position + new Vector2(direction*30,10);
		goal.x = Mathf.Max(Mathf.Min(goal.x,boundaryR),boundaryL);
		
		// Uses the player's x from when the teleport began. Example: boss at -1650 and player at
		// -1600 (dir +1) gives -1540, then clamped.
		Vector3 goalf = new Vector3(GameFlow.Instance.player.position.x + (-direction)*60, GetComponent<Rigidbody2D>().position.y+15,0);
		goalf.x = Mathf.Max(Mathf.Min(goalf.x,boundaryR),boundaryL);
		
		while((goal-GetComponent<Rigidbody2D>().position).magnitude > 2 && localcounter < 1){
			Vector2 deltaPosition = goal-GetComponent<Rigidbody2D>().position;
			float distanceToTarget = deltaPosition.magnitude;
			float speed = DistanceVersusSpeed.Evaluate((40-distanceToTarget)/40);
			if(distanceToTarget > speed){
				deltaPosition = deltaPosition.normalized * speed;
			}
			GetComponent<Rigidbody2D>().position += deltaPosition * speed *GameFlow.Instance.gameplayDeltaTime();
			localcounter+=GameFlow.Instance.gameplayDeltaTime();
			yield return null;
		}
		
		yield return new WaitForSeconds(time);
		state = "Idle";
		transform.position = goalf;
		animator.Play(Animator.StringToHash(aniPre+"JumpIn"));
		GetComponent<Rigidbody2D>().gravityScale = 40;
	}
	
	/// <summary>
	/// Same hop as Teleport, but it lands on respawnPt and shows the boss's small platform. Rotate
	/// starts it with a 2 s wait.
	/// </summary>
	IEnumerator TeleportRotate(float time){
		state = "Teleport";
		float direction = -dir;
		float localcounter = 0;
		
		GetComponent<Rigidbody2D>().gravityScale = 0;
		
		animator.Play(Animator.StringToHash(aniPre+"JumpOut"));
		Vector2 goal = GetComponent<Rigidbody2D>().position + new Vector2(direction*30,10);
		goal.x = Mathf.Max(Mathf.Min(goal.x,boundaryR),boundaryL);
		
		while((goal-GetComponent<Rigidbody2D>().position).magnitude > 2 && localcounter < 1){
			Vector2 deltaPosition = goal-GetComponent<Rigidbody2D>().position;
			float distanceToTarget = deltaPosition.magnitude;
			float speed = DistanceVersusSpeed.Evaluate((40-distanceToTarget)/40);
			if(distanceToTarget > speed){
				deltaPosition = deltaPosition.normalized * speed;
			}
			GetComponent<Rigidbody2D>().position += deltaPosition * speed *GameFlow.Instance.gameplayDeltaTime();
			localcounter+=GameFlow.Instance.gameplayDeltaTime();
			yield return null;
		}
		
		yield return new WaitForSeconds(time);
		state = "Idle";
		transform.position = new Vector3(respawnPt.x,respawnPt.y,0);
		animator.Play(Animator.StringToHash(aniPre+"JumpIn"));
		TenshiPlatSmall.gameObject.SetActive(true);
	}
	
	float flyingSide;
	/// <summary>
	/// Stores the side it leaves toward in flyingSide. It reappears 160 units from center on that
	/// side and 50 up on the large platform, then shows the side platforms and turns damage back
	/// on.
	/// </summary>
	IEnumerator TeleportFlying(float time){
		state = "Teleport";
		float direction = -dir;
		flyingSide = direction;
		float localcounter = 0;
		
		GetComponent<Rigidbody2D>().gravityScale = 0;
		
		animator.Play(Animator.StringToHash(aniPre+"JumpOut"));
		Vector2 goal = GetComponent<Rigidbody2D>().position + new Vector2(direction*30,10);
		goal.x = Mathf.Max(Mathf.Min(goal.x,boundaryR),boundaryL);
		
		TenshiPlatSmall.Find("Sprite").GetComponent<Animator>().Play(Animator.StringToHash("FlyingPlatformOut"));
		
		while((goal-GetComponent<Rigidbody2D>().position).magnitude > 2 && localcounter < 1){
			Vector2 deltaPosition = goal-GetComponent<Rigidbody2D>().position;
			float distanceToTarget = deltaPosition.magnitude;
			float speed = DistanceVersusSpeed.Evaluate((40-distanceToTarget)/40);
			if(distanceToTarget > speed){
				deltaPosition = deltaPosition.normalized * speed;
			}
			GetComponent<Rigidbody2D>().position += deltaPosition * speed *GameFlow.Instance.gameplayDeltaTime();
			localcounter+=GameFlow.Instance.gameplayDeltaTime();
			yield return null;
		}
		
		yield return new WaitForSeconds(time);
		transform.position = new Vector3(center.x+direction*160,center.y+50,0);
		TenshiPlatLarge.gameObject.SetActive(true);
		largesolid.gameObject.SetActive(true);
		
		yield return new WaitForSeconds(0.5f);
		
		animator.Play(Animator.StringToHash(aniPre+"JumpIn"));
		smallRightPlat.gameObject.SetActive(true);
		smallLeftPlat.gameObject.SetActive(true);
		
		
		state = "Idle";
		enemy.doesDamage = true;
	}
	
	/// <summary>
	/// The platforms lose their permanent flag and the large one is hidden after 1 s. After 3 more
	/// seconds the boss drops at local (-160, 10), and 0.5 s later FightDone runs.
	/// </summary>
	IEnumerator TeleportFinal(float time){
		state = "Teleport";
		float direction = -dir;
		float localcounter = 0;
		
		GetComponent<Rigidbody2D>().gravityScale = 0;
		
		animator.Play(Animator.StringToHash(aniPre+"JumpOut"));
		
		TenshiPlatLarge.Find("Sprite").GetComponent<Animator>().Play(Animator.StringToHash("FlyingPlatformOut"));
		
		yield return new WaitForSeconds(1f);
		smallLeftPlat.GetComponent<FlyingPlatformSmall>().permanent = false;
		smallMidPlat.GetComponent<FlyingPlatformSmall>().permanent = false;
		smallRightPlat.GetComponent<FlyingPlatformSmall>().permanent = false;
		
		TenshiPlatLarge.gameObject.SetActive(false);
		
		yield return new WaitForSeconds(3f);
		
		Vector3 goalf = new Vector3(-160,10,0);
		transform.localPosition = goalf;
		animator.Play(Animator.StringToHash(aniPre+"JumpIn"));
		GetComponent<Rigidbody2D>().gravityScale = 40;
		
		state = "CutsceneF";
		
		
		yield return new WaitForSeconds(0.5f);
		animator.Play(Animator.StringToHash(aniPre+"Idle"));
		FightDone();
	}
	
	/// <summary>
	/// Dive attack. It marks five spots 80 units either side of the boss, rises toward y = 800 for
	/// 2 s, and jumps above the player with five new markers at y = 416. It then drops toward y =
	/// 200 for 2 s with the platform hitbox on, and comes back down on the other flying side.
	/// </summary>
	IEnumerator RockExpurosion(){
		for(int i = 0; i< 5; i++){
			Transform ind = Instantiate(indicator,new Vector3(transform.position.x+(i-2)*40, transform.position.y+40, -1),Quaternion.identity);
		}
		
		
		animator.Play(Animator.StringToHash(aniPre+"ShiftKH"));
		yield return new WaitForSeconds(0.5f);
		
		state = "explode";
		flyingSide*=-1;
		
		Vector2 goal = new Vector2(GetComponent<Rigidbody2D>().position.x, 800);
		// This local shadows the attack-cadence field, so that field is not changed here.
		float counter = 0;
		
		while(counter < 2){
			counter+=GameFlow.Instance.gameplayDeltaTime();
			Vector2 deltaPosition = new Vector2(0,goal.y-GetComponent<Rigidbody2D>().position.y);
			float speed = 4;
			// Each frame closes 4 × dt of the remaining gap, so the rise slows as it nears 800
			// rather than arriving at a fixed time.
			GetComponent<Rigidbody2D>().position += deltaPosition * speed *GameFlow.Instance.gameplayDeltaTime();
			yield return null;
		}
		
		transform.position = new Vector3(GameFlow.Instance.player.position.x, 800, 0);
		
		SoundEffects.Instance.MakeSound("warning");
		
		for(int i = 0; i< 5; i++){
			Transform ind = Instantiate(indicator,new Vector3(GameFlow.Instance.player.position.x+(i-2)*40, 40+376, -1),Quaternion.identity);
		}
		
		yield return new WaitForSeconds(0.5f);
		
		goal = new Vector2(GetComponent<Rigidbody2D>().position.x, 200);
		StartCoroutine(DrawStreaks(0.75f,goal));
		TenshiPlatLargeHitbox.gameObject.SetActive(true);
		counter = 0;
		SoundEffects.Instance.MakeSound("exuprosion");
		while(counter < 2){
			counter+=GameFlow.Instance.gameplayDeltaTime();
			Vector2 deltaPosition = new Vector2(0,goal.y-GetComponent<Rigidbody2D>().position.y);
			float speed = 2;
			GetComponent<Rigidbody2D>().position += deltaPosition * speed *GameFlow.Instance.gameplayDeltaTime();
			yield return null;
		}
		
		yield return new WaitForSeconds(0.5f);
		
		transform.position = new Vector3(center.x+flyingSide*150, 800, 0);
		goal = new Vector3(center.x+flyingSide*150,center.y+50,0);
		
		float distance = ((Vector3)goal-transform.position).magnitude;
		TenshiPlatLargeHitbox.gameObject.SetActive(false);
		
		counter = 0;
		while(counter < 2){
			counter+=GameFlow.Instance.gameplayDeltaTime();
			Vector2 deltaPosition = new Vector2(0,goal.y-GetComponent<Rigidbody2D>().position.y);
			float speed = 8;
			GetComponent<Rigidbody2D>().position += deltaPosition * speed *GameFlow.Instance.gameplayDeltaTime();
			yield return null;
		}
		
		state = "Idle";
		
		// Swaps the heights of the side platforms: the right one moves by the full height
		// difference toward the left one's height, and the left one moves the opposite way. The
		// catchers carry any riders until the gap is within 20.
		distance = Mathf.Abs(smallRightPlat.position.y-smallLeftPlat.position.y);
		float direction = Mathf.Sign(smallRightPlat.position.y-smallLeftPlat.position.y);
		Vector3 goalp = smallRightPlat.position+new Vector3(0,-direction*distance,0);
		while(Mathf.Abs(smallRightPlat.position.y-goalp.y) > 20){
			Vector3 deltaPosition = goalp-smallRightPlat.position;
			float distanceToTarget = deltaPosition.magnitude;
			float speed = DistanceVersusSpeed.Evaluate((distance-distanceToTarget)/distance)/3;
			if(distanceToTarget > speed){
				deltaPosition = deltaPosition.normalized * speed;
			}
			smallLeftPlat.position -= deltaPosition * speed *GameFlow.Instance.gameplayDeltaTime();
			smallRightPlat.position += deltaPosition * speed *GameFlow.Instance.gameplayDeltaTime();
			smallRightPlat.Find("Sprite").GetComponent<PlatformCatcher>().MoveCaughtObjects(deltaPosition * speed *GameFlow.Instance.gameplayDeltaTime());
			smallLeftPlat.Find("Sprite").GetComponent<PlatformCatcher>().MoveCaughtObjects(-deltaPosition * speed *GameFlow.Instance.gameplayDeltaTime());
			yield return null;
		}
	}
	
	
	
	IEnumerator MovePlayer(float time){
		
		// The goal is the mid platform's local position before it is moved under the player. Both
		// are then carried back to that spot by the same step each frame.
		Vector3 goal = smallMidPlat.localPosition; 
		smallMidPlat.position = GameFlow.Instance.player.position + new Vector3(0,-19,0.1f);
		smallMidPlat.gameObject.SetActive(true);
		
		float direction = dir;
		
		// Freezes the player, disables their controller and marks them grounded while they ride.
		// All three are undone at the end.
		GameFlow.Instance.player.GetComponent<Player>().stopped = true;
		GameFlow.Instance.player.GetComponent<CharacterController2D>().enabled = false;
		GameFlow.Instance.player.GetComponent<CharacterController2D>().IsGrounded = true;
		
		yield return new WaitForSeconds(time);
		
		float distance = (goal-GameFlow.Instance.player.position).magnitude;
		while((goal - smallMidPlat.localPosition).magnitude > 2){
			Vector3 deltaPosition = goal-smallMidPlat.localPosition;
			float distanceToTarget = deltaPosition.magnitude;
			float speed = DistanceVersusSpeed.Evaluate((Mathf.Abs(distance)-distanceToTarget)/Mathf.Abs(distance));
			if(distanceToTarget > speed){
				deltaPosition = deltaPosition.normalized * speed;
			}
			GameFlow.Instance.player.position += deltaPosition * speed *GameFlow.Instance.gameplayDeltaTime();
			smallMidPlat.localPosition += deltaPosition * speed *GameFlow.Instance.gameplayDeltaTime();
			yield return null;
		}
		
		// The player now respawns 20 units above the mid platform.
		respawnPt = smallMidPlat.position + new Vector3(0,20,0);
		GameFlow.Instance.player.GetComponent<CharacterController2D>().enabled = true;
		GameFlow.Instance.player.GetComponent<Player>().StopBeingStopped();
	}
	
	IEnumerator Laser(){
		state = "Laser";
		Vector3 center = GameFlow.Instance.player.position;
		// Integer Range excludes its upper bound, so the radius is 70 to 119. Each loop check
		// rolls a new 3 or 4 against the count.
		float radius = UnityEngine.Random.Range(70,120);
		
		for(int i = 0; i<UnityEngine.Random.Range(3,5); i++){
			SoundEffects.Instance.MakeSound("rock");
			Vector3 pos = RandomCircle(center,radius);
			// The rotation points each rock's up axis away from the player's position from when
			// the volley began.
			Quaternion rot = Quaternion.LookRotation (Vector3.forward, pos-center);
			Transform newBullet = Instantiate (RockLaser, pos, rot);
			StartCoroutine(DelayBullet(newBullet));
			yield return new WaitForSeconds(0.1f);
		}
		state = "Idle";
	}
	
	/// <summary>
	/// Half a second after spawning, the rock is given direction -90 and speed 200. A rock
	/// destroyed in the meantime is skipped by the Unity null check.
	/// </summary>
	IEnumerator DelayBullet(Transform r){
		yield return new WaitForSeconds(0.5f);
		if(r!=null){
			r.GetComponent<Bullet>().setDirection(-90);
			r.GetComponent<Bullet>().speed = 200;
		}
	}
	
	/// <summary>
	/// The angle is measured from +y toward +x. For example, 90 degrees gives (center.x + radius,
	/// center.y).
	/// </summary>
	Vector3 RandomCircle(Vector3 center, float radius){
        float ang = UnityEngine.Random.value * 360;
        Vector3 pos;
        pos.x = center.x + radius * Mathf.Sin (ang*Mathf.Deg2Rad);
        pos.y = center.y + radius * Mathf.Cos (ang*Mathf.Deg2Rad);
        pos.z = center.z;
        return pos;
    }
	
	/// <summary>
	/// Plays the jump clip and passes knockback (6 × dir, 5) to Enemy, then returns to Idle in the
	/// same frame.
	/// </summary>
	IEnumerator Dodge(){
		state = "Dodge";
		float direction = -dir;
		
		animator.Play(Animator.StringToHash(aniPre+"Jump"));
		GetComponent<Enemy>().Knockback(-1, new Vector2(direction*-6, 5));
		
		state = "Idle";
		yield return null;
	}
	
	/// <summary>
	/// Moves the clouds to local (-460, ypos) with curve progress over a 150-unit span, then snaps
	/// them to the exact goal.
	/// </summary>
	IEnumerator MoveDarkClouds(float ypos){
		Vector3 goal = new Vector3(-460,ypos,-2.56f);
		while (Mathf.Abs(DarkClouds.localPosition.y - goal.y) > 2) {
			Vector3 deltaPosition = goal - DarkClouds.localPosition;
			float distanceToTarget = deltaPosition.magnitude;
			float speed = DistanceVersusSpeed.Evaluate((150 - distanceToTarget) / 150) / 1.5f;
			if (distanceToTarget > speed) {
				deltaPosition = deltaPosition.normalized * speed;
			}
			DarkClouds.localPosition += deltaPosition * speed * GameFlow.Instance.gameplayDeltaTime();
			yield return null;
		}
		DarkClouds.localPosition = goal;
	}
	
	ParticleSystem.EmissionModule em1;
	ParticleSystem.EmissionModule em2;
	/// <summary>
	/// In stages 2 and 3 it shifts boundaryL by the same amount. A move of 2 or less skips the
	/// loop, so division by |distance| only happens for larger moves. It snaps at the end and can
	/// play a particle burst and a camera shake.
	/// </summary>
	IEnumerator MoveStage1(float distance, bool burst = true){
		if(stage == 2 || stage == 3){
			boundaryL+=distance;
		}
		Vector3 goal = Wall1.Find("Blocks").localPosition+new Vector3(0,distance,0);
		while (Mathf.Abs(Wall1.Find("Blocks").localPosition.y - goal.y) > 2) {
			Vector3 deltaPosition = goal - Wall1.Find("Blocks").localPosition;
			float distanceToTarget = deltaPosition.magnitude;
			float speed = DistanceVersusSpeed.Evaluate((Mathf.Abs(distance) - distanceToTarget) / Mathf.Abs(distance)) / 1.5f;
			if (distanceToTarget > speed) {
				deltaPosition = deltaPosition.normalized * speed;
			}
			Wall1.Find("Blocks").localPosition += deltaPosition * speed * GameFlow.Instance.gameplayDeltaTime();
			yield return null;
		}
		Wall1.Find("Blocks").localPosition = goal;
		
		if(burst){
			Wall1.Find("Blocks/RockChunks").GetComponent<ParticleSystem>().Play();
			CameraShake.Instance.Shake(3);
		}
	}
	
	IEnumerator RockSound(){
		SoundEffects.Instance.MakeSound("rockslide");
		for(int i = 0; i < 4; i++){
			SoundEffects.Instance.MakeSound("rock");
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	/// <summary>
	/// Like MoveStage1 for Wall2 and boundaryR, and it also starts the rock sound.
	/// </summary>
	IEnumerator MoveStage2(float distance, bool burst = true){
		StartCoroutine(RockSound());
		if(stage == 2 || stage == 3){
			boundaryR+=distance;
		}
		Vector3 goal = Wall2.Find("Blocks").localPosition+new Vector3(0,distance,0);
		while (Mathf.Abs(Wall2.Find("Blocks").localPosition.y - goal.y) > 2) {
			Vector3 deltaPosition = goal - Wall2.Find("Blocks").localPosition;
			float distanceToTarget = deltaPosition.magnitude;
			float speed = DistanceVersusSpeed.Evaluate((Mathf.Abs(distance) - distanceToTarget) / Mathf.Abs(distance)) / 1.5f;
			if (distanceToTarget > speed) {
				deltaPosition = deltaPosition.normalized * speed;
			}
			Wall2.Find("Blocks").localPosition += deltaPosition * speed * GameFlow.Instance.gameplayDeltaTime();
			yield return null;
		}
		Wall2.Find("Blocks").localPosition = goal;
		if(burst){
			Wall2.Find("Blocks/RockChunks").GetComponent<ParticleSystem>().Play();
			CameraShake.Instance.Shake(3);
		}
	}
	
	/// <summary>
	/// Starts TeleportRotate, and after 1 s turns both walls 90 degrees clockwise. During the turn
	/// the player is held and carried around `center`.
	/// </summary>
	IEnumerator Rotate(){
		state = "Rotate";
		StartCoroutine(TeleportRotate(2));
		yield return new WaitForSeconds(1f);
		StartCoroutine(RockSound());
		if(stage == 2){
			GameFlow.Instance.SetCamera(580,340,340,270);
		}
		CameraShake.Instance.Shake(15);
		
		float goal = Wall2.rotation.eulerAngles.z-90;
		float localcounter = 0;
		// Euler z comes back as 0 to 360, so values over 180 are mapped to negative ones before
		// comparing. From 0 the goal is -90, and a reading of 350 counts as -10.
		while(Mathf.Abs((Wall2.rotation.eulerAngles.z > 180 ? Wall2.rotation.eulerAngles.z-360 : Wall2.rotation.eulerAngles.z) - goal) > 2){
			float distanceToTarget = Mathf.Abs((Wall2.rotation.eulerAngles.z > 180 ? Wall2.rotation.eulerAngles.z-360 : Wall2.rotation.eulerAngles.z) - goal);
			float speed = DistanceVersusSpeed.Evaluate((90-distanceToTarget)/90)*3;
			
			Wall2.Rotate(0,0,-speed*GameFlow.Instance.gameplayDeltaTime());
			Wall1.Rotate(0,0,-speed*GameFlow.Instance.gameplayDeltaTime());
			GameFlow.Instance.player.GetComponent<CharacterController2D>().enabled = false;
			GameFlow.Instance.player.GetComponent<Player>().stopped = true;
			
			float tx = (GameFlow.Instance.player.position.x - center.x);
			float ty = (GameFlow.Instance.player.position.y - center.y);
			// The player turns -dt radians per frame (about 57 degrees per second) around center.
			// This turn does not depend on the walls' curve-driven speed.
			float theta = GameFlow.Instance.gameplayDeltaTime()*-1;
  
			GameFlow.Instance.player.position = new Vector3(
			tx * Mathf.Cos(theta) - ty * Mathf.Sin(theta) + center.x,
			tx * Mathf.Sin(theta) + ty * Mathf.Cos(theta) + center.y,
			GameFlow.Instance.player.position.z);
			
			
			yield return null;
		}
		
		// Burst at time 0 of 20 to 40 particles, repeated 3 times every 0.1 s, on Wall1's rock
		// chunks.
		em1.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst (0, 20, 40, 3, 0.1f) });
		ParticleSystem.VelocityOverLifetimeModule particles = Wall1.Find("Blocks/RockChunks").GetComponent<ParticleSystem>().velocityOverLifetime;
		Wall1.Find("Blocks/RockChunks").GetComponent<ParticleSystem>().Play();
		
		// Snaps both walls to the exact goal, clears the player's movement and releases them.
		Wall1.eulerAngles = new Vector3(0,0,goal);
		Wall2.eulerAngles = new Vector3(0,0,goal);
		GameFlow.Instance.player.GetComponent<Player>().movement = new Vector2(0,0);
		GameFlow.Instance.player.GetComponent<CharacterController2D>().enabled = true;
		GameFlow.Instance.player.GetComponent<Player>().StopBeingStopped();
		CameraShake.Instance.Shake(10);
	}
	
	/// <summary>
	/// Keeps `state` off "Idle" for `time` seconds, which pauses the attack timer.
	/// </summary>
	IEnumerator NotIdle(float time){
		state = "NotIdle";
		yield return new WaitForSeconds(time);
		state = "Idle";
	}
	
	/// <summary>
	/// Waits in scaled time. Damage stays off if the boss died during the wait.
	/// </summary>
	IEnumerator NoDamage(){
		GetComponent<Enemy>().takeDamage = false;
		yield return new WaitForSeconds(1.2f);
		GetComponent<Enemy>().takeDamage = state != "Dead";
	}
	
	
	
	void FightDone(){
		GUIHelper.Instance.EndSpellcard();
		GUIHelper.Instance.EndFight();
		PersistentDataManager.Instance.PlayMusic(GameFlow.level, true, true, 1f);
		state = "Dead";
		enemy.doesDamage = false;
		enemy.takeDamage = false;
		
		Queue<DialogueBox> talk = new Queue<DialogueBox>();
		talk.Enqueue(new DialogueBox("Ouch.."));
		talk.Enqueue(new DialogueBox("So there are strong people on the surface after all."));
		talk.Enqueue(new DialogueBox("You're a bit stronger than I thought."));
		talk.Enqueue(new DialogueBox("Now get out of here.",DoneCallback));
		// The dialogue anchor's x is clamped between -1780 and -1566.
		GUIHelper.Instance.StartDialogueSmallStop(talk,new Vector3( Mathf.Max(Mathf.Min(transform.position.x,-1566),-1780),transform.position.y+40,transform.position.z));
	}
	
	/// <summary>
	/// Opens the arena, removes both hitboxes and turns gravity off before the warp.
	/// </summary>
	void DoneCallback(){
		HiddenWall1.gameObject.SetActive(false);
		HiddenWall2.gameObject.SetActive(false);
		dmghitbox.gameObject.SetActive(false);
		Destroy(wephitbox.gameObject);
		GetComponent<Rigidbody2D>().gravityScale = 0;
		
		StartCoroutine(Quest());
	}
	
	/// <summary>
	/// Repeats MoveUpC's warp, then marks quest slot 22, which Start, NPCStart and NPCDone read.
	/// Two seconds later it turns on the NPC with its parting line.
	/// </summary>
	IEnumerator Quest(){
		CameraShake.Instance.Shake(10);
		yield return new WaitForSeconds(0.3f);
		transform.localPosition = new Vector3(-145,1720,0);
		respawnPt = transform.position + new Vector3(-70,10,0);
		GameFlow.Instance.player.GetComponent<Player>().lastGroundedPos = respawnPt;
		GameFlow.Instance.player.GetComponent<Player>().RespawnLastGround();
		GameFlow.Instance.ResetCamera();
		
		yield return new WaitForSeconds(0.5f);
		
		GameFlow.quests[22].one = 1;
		GUIHelper.Instance.QuestComplete();
		
		yield return new WaitForSeconds(2f);
		
		GetComponent<NPC>().enabled = true;
		GetComponent<NPC>().talkings = new List<string>();
		GetComponent<NPC>().talkings.Add("You remind me of a certain hot-headed miko.");
		GameFlow.Instance.canTalk = true;
	}
	
}
