/*
 * Runs a multi-phase boss fight on a climbing stage. Update spawns falling platforms above a
 * rising stageheight and advances shared timers. Whenever counter2 turns positive, it starts the
 * attack coroutine for the current stage. Attacks move the boss through the Rigidbody2D, a
 * Velocity component or the acceleration field (applied as a force every frame), and set rotation,
 * which Update uses to orient sprite and wings. The stage goes 0 to -1 (intro dialogue), then to 1
 * through Callback1 and C1, and to 2 once the player climbs. NoHealth then steps it 2 to 6, and
 * stage 6 plays the ending, whose last dialogue loads the next scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class Aya : MonoBehaviour {

	/// <summary>
	/// Prefab for large falling blocks. The rebuild loops find children of blocks named
	/// "FallingStone(Clone)" and replace them with fresh copies of this prefab.
	/// </summary>
	public Transform fallingblock;
	public Transform fallingoneway;

	public Sprite spellcardFace;

	public Transform streak;

	/// <summary>
	/// Warning marker spawned before each attack and parented to the camera handler, so it scrolls
	/// with the view.
	/// </summary>
	public Transform indicator;
	public Transform feather;
	public Transform crow;
	public Transform crowbig;
	public Transform crowIndicator;

	public Transform ayabullet;
	public Transform camerabullet;

	public AudioClip bossbg;

	/// <summary>
	/// Spawned 30 units under the player after a fall-out reset, but only if the player still has
	/// health, so they land on something.
	/// </summary>
	public Transform smallPlat;
	
	private Transform lastblock;
	Enemy enemy;
	public Transform wings;
	public Transform sprite;

	/// <summary>
	/// Parent for spawned platforms. FlyChase, NoHealth and CastPhoto walk its children to rebuild
	/// them with new motion.
	/// </summary>
	public Transform blocks;

	/// <summary>
	/// Starts at 2 and only counts up from stage 1, so the first large block appears about 2
	/// seconds into the fight (the threshold is 4).
	/// </summary>
	float blockcounter = 2f;
	/// <summary>
	/// Starts above the 1.5 threshold, so the first pair of one-way platforms spawns on the very
	/// first Update, before the fight begins.
	/// </summary>
	float blockcounter2 = 2f;

	/// <summary>
	/// World y of the play area's base. The camera is framed at stageheight+99 and the fall-out
	/// line is stageheight-100. It rises 15/s from stage 2, plus 30/s while fastmove is set, and
	/// freezes in stage 6.
	/// </summary>
	public float stageheight = 0f;

	/// <summary>
	/// counter2 is the attack cooldown: Update starts an attack once it is positive, then sets it
	/// to minus that attack's length.
	/// </summary>
	float counter = 0;
	float counter2 = 0;
	float counter3 = 0;

	string state = "Idle";

	float streakcounter = 0;

	/// <summary>
	/// Fight phase: 0 intro, -1 waiting on dialogue, 1 launched, 2 to 5 attack phases, 6 ending.
	/// </summary>
	int stage = 0;
	/// <summary>
	/// Sign of (player x - boss x), used to mirror sprite and wings toward the player while
	/// rotation is 0.
	/// </summary>
	float dir = 1;

	/// <summary>
	/// lastx is the previous large block's x within the 0..342 lane. blockdist is the random-walk
	/// step, clamped to 60..200 before use.
	/// </summary>
	float lastx = 300;
	float blockdist = 20;

	/// <summary>
	/// FlySmash arms this once its dive passes stageheight+160. OnCollisionEnter2D clears it on
	/// hitting a stone, which also makes FlySmash's wait loop exit.
	/// </summary>
	bool crashcollision = false;

	/// <summary>
	/// Degrees. 0 selects face-the-player mirroring in Update; any other value rotates sprite and
	/// wings instead.
	/// </summary>
	float rotation = 0;

	/// <summary>
	/// Force added to the Rigidbody2D every Update. Coroutines set it for short launches and then
	/// zero it.
	/// </summary>
	Vector2 acceleration = new Vector2(0,0f);

	/// <summary>
	/// Offset written into the second node of new moving platforms in stage 4. FlyChase
	/// re-randomizes it to x in ±300, y -300.
	/// </summary>
	Vector2 movingplat = new Vector2(0,-300f);
	Vector2 movingplatsmall = new Vector2(0,-300f);

	/// <summary>
	/// Caches the Enemy component, then starts the boss music and shows its title.
	/// </summary>
	void Start(){
		enemy = GetComponent<Enemy>();
		crowcircletarget = new Vector3(0,0,0);
		PersistentDataManager.Instance.SetClip(bossbg, 1f);
		GUIHelper.Instance.ShowMusicname("Schwarze Flügel und ein Schneller Tod");
	}

	/// <summary>
	/// Callback of the final ending dialogue box. It sets the player's spawn position, stores
	/// current health in the static field so it carries across the scene load, then loads the next
	/// scene.
	/// </summary>
	void EndCallback(){
		GameFlow.Instance.SetPlayerPos(new Vector2(1823, 2048));
		GameFlow.Instance.SetPlayerJump(false);
		GameFlow.playerhealth = GameFlow.Instance.player.GetComponent<Player>().getHealth();
		GameFlow.Instance.LoadScene("CaveLevel", ScreenFader.FadeType.Loading);
	}

	/// <summary>
	/// Called by the second intro dialogue box. It starts the launch in C1 and the fight UI.
	/// </summary>
	void Callback1(){
		CameraShake.Instance.Shake(2);
		StartCoroutine(C1());
		GUIHelper.Instance.StartFight();
	}

	/// <summary>
	/// Launch: with gravity and the body collider off, a 600000 upward force runs for 0.5 s. Then
	/// stage 1 starts the timers, health bar and platform spawning.
	/// </summary>
	IEnumerator C1(){
		GetComponent<Rigidbody2D>().gravityScale = 0f;
		wings.GetComponent<Animator>().Play(Animator.StringToHash("WingsLaunch"));
		yield return new WaitForSeconds(.5f);
		CameraShake.Instance.Shake(5);
		SoundEffects.Instance.MakeSound("flappybirb");
		acceleration = new Vector2(0f,600000f);
		GetComponent<BoxCollider2D>().enabled = false;
		yield return new WaitForSeconds(.5f);
		acceleration = new Vector2(0f,0);
		stage = 1;
	}

    // Update is called once per frame
    void Update(){

    	// Both bounds come from stageheight+99, so the framing follows stageheight as it rises.
    	GameFlow.Instance.SetCamera((int)stageheight+99, (int)stageheight+99, 181, 181);

    	GetComponent<Rigidbody2D>().AddForce(acceleration);

    	// Fall-out: the player takes a zero-damage hit, is moved 50 above the camera position with
    	// velocity cleared, and gets a small platform below if still alive.
    	if(GameFlow.Instance.player.position.y<stageheight-100){
    		GameFlow.Instance.player.GetComponent<Player>().Dmg(0);
    		GameFlow.Instance.player.position = new Vector3(GameFlow.Instance.camera.position.x, GameFlow.Instance.camera.position.y+50, 0);
    		GameFlow.Instance.player.GetComponent<Rigidbody2D>().velocity = new Vector2(0,0);
    		if(GameFlow.Instance.player.GetComponent<Player>().getHealth()>0){
    			var go2 = Instantiate(smallPlat, GameFlow.Instance.player.position+new Vector3(0,-30,0), Quaternion.identity);
    		}
    	}

    	// Player position relative to the camera handler, pushed to z -1; CrowCircle places its
    	// indicator from this.
    	crowcirclepos = GameFlow.Instance.player.position-GameFlow.Instance.cameraHandler.position;
    	crowcirclepos = new Vector3(crowcirclepos.x, crowcirclepos.y, -1);
    	// Orbit of radius 130 around the player, with the angle falling 270 per second from 0. It
    	// stops past -270, about one second and three quarters of a turn.
    	if(circleplayer){
    		circleprogress -= GameFlow.Instance.gameplayDeltaTime()*270;
    		transform.position = GameFlow.Instance.player.position + new Vector3(Mathf.Cos(circleprogress * Mathf.Deg2Rad) * 130, Mathf.Sin(circleprogress * Mathf.Deg2Rad) * 130, -1.1f);
    		rotation = circleprogress+180;
    		if(circleprogress<-270){
    			circleplayer = false;
    			circleprogress = 0;
    		}
    	}

    	if(!wings.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("WingIdle") && streakcounter>0.05f){
    		streakcounter = 0f;
    	}

		// Example: with the player to the right, dir is 1, so sprite and wings get x scale -1 and
		// the wings sit at local x -3.6.
		if(rotation==0){
			dir = Mathf.Sign(GameFlow.Instance.player.position.x - transform.position.x);
			sprite.transform.localScale = new Vector3(-dir,1,1);
			sprite.transform.eulerAngles = new Vector3(0,0,0);
			wings.transform.localScale = new Vector3(-dir,1,1);
			wings.transform.eulerAngles = new Vector3(0,0,0);
			wings.transform.localPosition = new Vector3(3.6f * dir*-1,-4.8f,1);
		}else{
			sprite.transform.localScale = new Vector3(1,1,1);
			sprite.transform.eulerAngles = new Vector3(0,0,rotation);
			wings.transform.localScale = new Vector3(1,1,1);
			wings.transform.eulerAngles = new Vector3(0,0,rotation);
			wings.transform.localPosition = new Vector3(3.6f,-4.8f,1);
		}

		// Timers and the health bar only run from stage 1 on. Example: 4 of 8 health shows as 0.5.
		if(stage>=1){
			GUIHelper.Instance.SetHealthbar((float)enemy.GetHealth()/enemy.startingHealth);
			blockcounter+=GameFlow.Instance.gameplayDeltaTime();
			blockcounter2+=GameFlow.Instance.gameplayDeltaTime();
			counter+=GameFlow.Instance.gameplayDeltaTime();
			counter2+=GameFlow.Instance.gameplayDeltaTime();
			counter3+=GameFlow.Instance.gameplayDeltaTime();
			streakcounter+=GameFlow.Instance.gameplayDeltaTime();
		}

		// Climb speed is 15/s in stages 2 to 5, or 45/s with fastmove. Stage 6 holds stageheight
		// where it is.
		if(stage!=6){
			if(stage>=2){
				stageheight+=GameFlow.Instance.gameplayDeltaTime()*15;
			}

			if(fastmove){
				stageheight+=GameFlow.Instance.gameplayDeltaTime()*30;
			}
		}

		// The delta check keeps a paused game from advancing the phase. After stage 4, health is
		// refilled only by CastPhoto 3 s later, and fastmove is still false until then. So calls
		// in between only restart NoDamage.
		if(enemy.GetHealth()<=0 && GameFlow.Instance.gameplayDeltaTime()>0){
			NoHealth();
		}

		if(state=="Idle"){
			// Large blocks stop spawning in stages 5 and 6; CastPhoto places a final block of its
			// own instead.
			if(blockcounter>4 && stage!=5 && stage!=6){

				// blockdist starts at 20, so the clamp lifts it to 60 on the first spawn. After
				// that it drifts up by at most 1 per block.
				blockdist+=Random.value;
				blockdist = Mathf.Min(200, Mathf.Max(60, blockdist));
				float nextx = lastx;
				// Random walk within 0..342. Example: lastx 300, blockdist 60, factor 3 gives
				// 300+180=480, which reflects to 342-138=204. Going left gives |300-180|=120, with
				// Abs reflecting any negative result.
				if(Random.value<0.5f){
					nextx = Mathf.Abs(nextx-(Random.value*4+1)*blockdist);
				}else{
					nextx+=(Random.value*4+1)*blockdist;
					if(nextx>342){
						nextx = 342-(nextx-342);
					}
				}
				nextx = Mathf.Max(Mathf.Min(nextx, 342),0);

				// The lane is shifted into world x by -1989, and the block spawns 250 above
				// stageheight, out of view.
				var go = Instantiate(fallingblock, new Vector3(nextx-1989, stageheight+250, -1), Quaternion.identity);
				go.GetComponent<MovingPlatform>().targetspeed = go.GetComponent<MovingPlatform>().speed;

				lastx = nextx;
				blockcounter = 0;
				lastblock = go;

				if(stage==4){
					go.GetComponent<MovingPlatform>().localNodes[1] = movingplat;
				}

				go.parent = blocks;

			}

			// Spawns two one-way platforms at random x across the same 342-wide span, 200 above
			// stageheight. In stage 5 they are sent 900 up at speed 20 instead of falling.
			if(blockcounter2>1.5f && stage!=6){
				for(int i=0;i<2;i++){

					Transform go2 = Instantiate(fallingoneway, new Vector3(Random.value*342-1980, stageheight+200, -1), Quaternion.identity);
					if(stage==4){
						go2.GetComponent<MovingPlatform>().localNodes[1] = movingplatsmall;
					}
					if(stage==5){
						go2.GetComponent<MovingPlatform>().localNodes[1] = new Vector3(0,900,0);
						go2.GetComponent<MovingPlatform>().speed = 20;
					}
					go2.GetComponent<MovingPlatform>().targetspeed = go2.GetComponent<MovingPlatform>().speed;

					blockcounter2 = 0;

					go2.parent = blocks;

				}
			}
		}

		// Queues the intro dialogue once; stage -1 stops it from being queued again. The second
		// box's callback is Callback1.
		if(stage==0){
			Queue<DialogueBox> queue = new Queue<DialogueBox>();
			queue.Enqueue(new DialogueBox("The mountain's mad..!"));
			queue.Enqueue(new DialogueBox("A perfect background for our showdown.", Callback1));
			GUIHelper.Instance.StartDialogueSmallStop(queue, transform.position + new Vector3(0,40f,0));
			stage = -1;
		}

		// Advances once the player climbs past local y 150. counter2 = -2 gives two seconds before
		// the first attack.
		if(stage==1){
			if(GameFlow.Instance.player.localPosition.y>150){
				stage = 2;
				crowcirclepos = new Vector3(0,0,0);
				counter2 = -2f;
			}
		}

		// Stage 2 picks smash or chase evenly, with 5 s or 5.5 s cooldowns.
		if(stage==2 && counter2>0){
			if(Random.value<0.5f){
				attack = StartCoroutine(FlySmash());
				counter2 = -5f;
			}else{
				attack = StartCoroutine(FlyChase());
				counter2 = -5.5f;
			}
		}

		if(stage==3 && counter2>0){
			attack = StartCoroutine(Feathers());
			counter2 = -7;
		}

		// Same as stage 2, but smash is only picked 30% of the time.
		if(stage==4 && counter2>0){
			if(Random.value<0.3f){
				attack = StartCoroutine(FlySmash());
				counter2 = -5f;
			}else{
				attack = StartCoroutine(FlyChase());
				counter2 = -5.5f;
			}
		}

		// Extremespeed every 3 s after an initial 6 s wait set by NoHealth. The first launch here
		// also turns on fastmove.
		if(stage==5){
			if(counter2>0){
				if(Random.value<1.0f){
					attack = StartCoroutine(Extremespeed());
					counter2 = -3;
				}
				fastmove = true;
			}
			if(counter>0){
				counter = -0.09f;
			}
		}

		// Runs the ending once; the huge negative counter2 keeps it from starting again.
		if(stage==6 && counter2>0){
			StartCoroutine(EndingCutscene());
			counter2 = -100000;
		}
    }

    /// <summary>
    /// Camera-relative anchor and target used by CrowCircle.
    /// </summary>
    Vector3 crowcirclepos;
    Vector3 crowcircletarget;
    bool circleplayer = false;
    float circleprogress = 0;

    /// <summary>
    /// Handle of the most recently started attack coroutine.
    /// </summary>
    Coroutine attack;
    /// <summary>
    /// Adds 30/s to the climb; set in stage 5 by Update or CastPhoto.
    /// </summary>
    bool fastmove = false;

    /// <summary>
    /// Dive attack. The indicator marks the player, and posx keeps the player's x from warning
    /// time. The boss then appears at a random x in a 320-wide span, 200 above the player's current
    /// y. It aims from there at posx and the current player y, using Velocity at speed 300 plus 6
    /// along the same angle. The angle minus 90 is stored as rotation, so a straight-down dive
    /// (-90°) gives -180.
    /// </summary>
    IEnumerator FlySmash(){
    	GetComponent<Rigidbody2D>().velocity = new Vector2(0,0);
    	float posx = GameFlow.Instance.player.position.x;
    	SoundEffects.Instance.MakeSound("warning");
    	Transform go = Instantiate(indicator, new Vector3(GameFlow.Instance.player.position.x,GameFlow.Instance.player.position.y,-2f), Quaternion.identity);
			go.parent = GameFlow.Instance.cameraHandler;
			go.localPosition = new Vector3(go.localPosition.x,go.localPosition.y,-4);
    	yield return new WaitForSeconds(.5f);

    	rotation = 0;
		wings.GetComponent<Animator>().Play(Animator.StringToHash("WingsSpread"));
    	GetComponent<BoxCollider2D>().enabled = false;
		GetComponent<Rigidbody2D>().gravityScale = 0f;
    	transform.position = new Vector3(Random.value*320-1957, GameFlow.Instance.player.position.y+200, -1.1f);
    	Vector3 target = GameFlow.Instance.player.position;

    	float angle = Mathf.Atan2(GameFlow.Instance.player.position.y-transform.position.y, posx - transform.position.x);
    	rotation = angle*Mathf.Rad2Deg-90;

    	GetComponent<Velocity>().velocity = new Vector2(300*Mathf.Cos(angle), 300*Mathf.Sin(angle));
    	GetComponent<Velocity>().acceleration = new Vector2(6*Mathf.Cos(angle), 6*Mathf.Sin(angle));
    	GetComponent<Velocity>().enabled = true;


    	// The body collider stays off until the dive is within 160 of the stage base, so the boss
    	// cannot hit blocks higher up.
    	while(transform.position.y>stageheight+160){
    		yield return new WaitForSeconds(.1f);
    	}

    	GetComponent<BoxCollider2D>().enabled = true;
    	crashcollision = true;

    	//ACCELERATING

    	for(int i = 0; i<20; i++){
    		yield return new WaitForSeconds(.1f);
    		if(!crashcollision){
    			yield break;
    		}
    	}

    	// Reached only if no stone was hit in 2 s; otherwise OnCollisionEnter2D has already
    	// stopped the motion and started Refly.
    	GetComponent<Velocity>().velocity = new Vector2(0,0);
    	GetComponent<Velocity>().acceleration = new Vector2(0,0);
    	GetComponent<Velocity>().enabled = false;
    }

    /// <summary>
    /// One rockslide sound, then four rock sounds 0.1 s apart.
    /// </summary>
    IEnumerator RockSound(){
    	SoundEffects.Instance.MakeSound("rockslide");
    	for(int i=0; i<4; i++){
    		SoundEffects.Instance.MakeSound("rock");
    		yield return new WaitForSeconds(.1f);
    	}
    }

    /// <summary>
    /// Drop-and-launch attack. An indicator marks a random x at camera-local y 76. The boss then
    /// falls from 200 above the player with gravity 40 and collider off. After 1 s it is knocked
    /// toward the player's side with upward 3.5.
    /// </summary>
    IEnumerator FlyChase(){
    	GetComponent<Rigidbody2D>().velocity = new Vector2(0,0);
    	float randx = Random.value*320-1957;
    	SoundEffects.Instance.MakeSound("warning");
    	Transform go = Instantiate(indicator, new Vector3(randx,stageheight,-2f), Quaternion.identity);
			go.parent = GameFlow.Instance.cameraHandler;
			go.localPosition = new Vector3(go.localPosition.x,76,-4);
    	yield return new WaitForSeconds(.5f);
    	rotation = 0;
		wings.GetComponent<Animator>().Play(Animator.StringToHash("WingsIdle"));
		sprite.GetComponent<Animator>().Play(Animator.StringToHash("AyaFall"));
    	GetComponent<BoxCollider2D>().enabled = false;
		GetComponent<Rigidbody2D>().gravityScale = 40f;
    	transform.position = new Vector3(randx, GameFlow.Instance.player.position.y+200, -1.1f);
    	GetComponent<Rigidbody2D>().velocity = new Vector2(0,0);
    	yield return new WaitForSeconds(.5f);
    	wings.GetComponent<Animator>().Play(Animator.StringToHash("WingsLaunch"));
    	yield return new WaitForSeconds(.5f);
    	SoundEffects.Instance.MakeSound("flappybirb");

    	// ydir is computed but only xdir feeds Knockback.
    	int ydir = (int)(Mathf.Sign(GameFlow.Instance.player.position.y-transform.position.y));
    	int xdir = (int)(Mathf.Sign(GameFlow.Instance.player.position.x-transform.position.x));

    	GetComponent<Rigidbody2D>().velocity = new Vector2(0,0);
    	GetComponent<Enemy>().Knockback(xdir, new Vector2(0f, 3.5f));
    	// Stage 4 re-randomizes the platform offsets and replaces every falling block and one-way
    	// child with a faster copy: speed is 5x targetspeed for stones, 2x for one-ways. Destroy
    	// takes effect at frame end, so the foreach still walks every original child. The
    	// replacements are not parented under blocks, so later rebuild loops do not see them.
    	if(stage==4){
    		StartCoroutine(RockSound());
    		movingplat = new Vector2((Random.value-0.5f)*600, -300f);
    		movingplatsmall = new Vector2((Random.value-0.5f)*600, -300f);
    		foreach(Transform platform in blocks){
    			if(platform.gameObject.name=="FallingStone(Clone)"){
    				var go2 = Instantiate(fallingblock, new Vector3(platform.transform.position.x, platform.transform.position.y, platform.transform.position.z), Quaternion.identity);
    				go2.GetComponent<MovingPlatform>().localNodes[1] = movingplat;
    				go2.GetComponent<MovingPlatform>().targetspeed = go2.GetComponent<MovingPlatform>().speed;
    				go2.GetComponent<MovingPlatform>().speed = go2.GetComponent<MovingPlatform>().targetspeed*5;
    				Destroy(platform.gameObject);
    			}
    			if(platform.gameObject.name=="FallingOneway(Clone)"){
    				var go2 = Instantiate(fallingoneway, new Vector3(platform.transform.position.x, platform.transform.position.y, platform.transform.position.z), Quaternion.identity);
    				go2.GetComponent<MovingPlatform>().targetspeed = go2.GetComponent<MovingPlatform>().speed;
    				go2.GetComponent<MovingPlatform>().speed = go2.GetComponent<MovingPlatform>().targetspeed*2;
    				Destroy(platform.gameObject);
    			}
    		}
    		CameraShake.Instance.Shake(10);
    	}else{
    		CameraShake.Instance.Shake(5);
    	}

    	yield return new WaitForSeconds(1f);
    	SoundEffects.Instance.MakeSound("flappybirb");

		wings.GetComponent<Animator>().Play(Animator.StringToHash("WingsLaunch"), -1, 0);
		sprite.GetComponent<Animator>().Play(Animator.StringToHash("AyaIdle"));

		GetComponent<Rigidbody2D>().gravityScale = 0f;
    	// The +100 aims at a point 100 units above the player. A 150000 force then runs along that
    	// angle for 2 s.
    	float angle = Mathf.Atan2(GameFlow.Instance.player.position.y-transform.position.y+100, GameFlow.Instance.player.position.x-transform.position.x);
    	rotation = angle*Mathf.Rad2Deg-90;

    	acceleration = new Vector2(150000*Mathf.Cos(angle),150000*Mathf.Sin(angle));

    	yield return new WaitForSeconds(2f);
    	acceleration = new Vector2(0,0);
    }

    /// <summary>
    /// Side sweep. One of two lane edges is chosen (-1957 moving right, or -1637 moving left) and
    /// marked at the player's height. The boss appears 100 further out and 150 higher, and drifts
    /// across at 150 horizontally via Velocity.onlyX.
    /// </summary>
    IEnumerator Feathers(){

    	SoundEffects.Instance.MakeSound("warning");

    	wings.GetComponent<Animator>().Play(Animator.StringToHash("WingsIdle"));

    	float randx = Random.value;

    	float fdir = 1;

    	Transform go;
    	if(randx>0.5f){
    		go = Instantiate(indicator, new Vector3(-1957,GameFlow.Instance.player.position.y,-2f), Quaternion.identity);
    		go.parent = GameFlow.Instance.cameraHandler;
    		go.localPosition = new Vector3(go.localPosition.x,go.localPosition.y,-4);
    	}else{
    		go = Instantiate(indicator, new Vector3(-1637,GameFlow.Instance.player.position.y,-2f), Quaternion.identity);
    		fdir = -1;
    		go.parent = GameFlow.Instance.cameraHandler;
    		go.localPosition = new Vector3(go.localPosition.x,go.localPosition.y,-4);
    	}

    	yield return new WaitForSeconds(.5f);

    	GetComponent<Rigidbody2D>().velocity = new Vector2(0,0);
    	rotation = 0;
    	wings.GetComponent<Animator>().Play(Animator.StringToHash("WingsLaunch"));
		sprite.GetComponent<Animator>().Play(Animator.StringToHash("AyaFall"));
    	GetComponent<BoxCollider2D>().enabled = false;
		GetComponent<Rigidbody2D>().gravityScale = 40f;
    	transform.position = new Vector3(-2057, go.position.y+150, -1.1f);
    	if(randx<0.5f){
    		transform.position = new Vector3(-1537, go.position.y+150, -1.1f);
    	}
    	GetComponent<Velocity>().enabled = true;
    	GetComponent<Velocity>().onlyX = true;
    	GetComponent<Velocity>().velocity = new Vector2(150f*fdir, 0);

    	yield return new WaitForSeconds(1f);

    	// The height at the first flap: after flapping up, the loop waits until gravity brings the
    	// boss back below this before flapping again.
    	float horizy = transform.position.y;

    	//Up
    	GetComponent<Rigidbody2D>().velocity = new Vector2(0,0);
    	wings.GetComponent<Animator>().Play(Animator.StringToHash("WingsLaunch"), -1, 0);
    	SoundEffects.Instance.MakeSound("flappybirb");
    	GetComponent<Enemy>().Knockback(1, new Vector2(0f, 3.5f));
    	yield return new WaitForSeconds(.5f);

    	//Peek
    	while(transform.position.y>horizy){
    		yield return null;
    	}

    	//Down
    	GetComponent<Rigidbody2D>().velocity = new Vector2(0,0);
    	wings.GetComponent<Animator>().Play(Animator.StringToHash("WingsLaunch"), -1, 0);
    	SoundEffects.Instance.MakeSound("flappybirb");
    	GetComponent<Enemy>().Knockback(1, new Vector2(0f, 3.5f));
    	yield return new WaitForSeconds(2f);
    	// Ends the sweep after the second flap plus 2 s and clears onlyX so later Velocity users
    	// move on both axes.
    	GetComponent<Velocity>().enabled = false;
    	GetComponent<Velocity>().onlyX = false;

    	// Stage 3 adds a crow volley. Nine markers are spaced 20 apart along a random angle
    	// through the player's position, from -80 to +80. Then four big crows start 200 back along
    	// that line and fly along it at 600.
    	if(stage==3){
    		//Shoot crows to player
    		float randangle = Random.value*360;
    		float rads = randangle*Mathf.Deg2Rad;
    		Vector3 targetpos = GameFlow.Instance.player.position;
    		SoundEffects.Instance.MakeSound("warning");
    		for(int i = 0; i<9; i++){
    			Transform go3 = Instantiate(indicator);
    			go3.position = targetpos+new Vector3(Mathf.Cos(rads)*(i-4)*20, Mathf.Sin(rads)*(i-4)*20);
    			go3.parent = GameFlow.Instance.cameraHandler;
    			yield return new WaitForSeconds(.05f);
    		}
    		SoundEffects.Instance.MakeSound("crow");
    		for(int i = 0; i<4;i++){
    			yield return new WaitForSeconds(.05f);
    			Transform go3 = Instantiate(crowbig, targetpos, Quaternion.identity);
    			go3.position = targetpos+new Vector3(-Mathf.Cos(rads)*200, -Mathf.Sin(rads)*200);
    			go3.GetComponent<Bullet>().speed = 600;
    			go3.GetComponent<Bullet>().setDirection(randangle);
    			go3.Find("Sprites").eulerAngles = new Vector3(0,0,randangle);
    			go3.parent = GameFlow.Instance.cameraHandler;
    		}



    	}
    }

    /// <summary>
    /// Spawns a crow indicator offset from the camera-relative player anchor, then 0.35 s later
    /// fires a big crow from that spot at speed 500 to 700.
    /// </summary>
    IEnumerator CrowCircle(){
    	float randangle = (Random.value-0.5f)*20-90;
    	if(Random.value<0.5f){
    		randangle+=180;
    	}
    	Transform go = Instantiate(crowIndicator, GameFlow.Instance.cameraHandler.position+crowcirclepos+new Vector3(Mathf.Cos(randangle)*130,Mathf.Sin(randangle)*130,-1) + new Vector3(-Mathf.Cos(randangle+1.57075f)*200,-Mathf.Sin(randangle+1.57075f)*200,-1), Quaternion.identity);
    	go.eulerAngles = new Vector3(0,0,(randangle+1.57075f)*Mathf.Rad2Deg);
    	go.parent = GameFlow.Instance.cameraHandler;
    	yield return new WaitForSeconds(.35f);
    	Transform go2 = Instantiate(crowbig, go.position, Quaternion.identity);
    	go2.GetComponent<Bullet>().speed = Random.value*200+500;
    	go2.GetComponent<Bullet>().setDirection((randangle+1.57075f)*Mathf.Rad2Deg);
    	go2.Find("Sprites").eulerAngles = new Vector3(0,0,go2.GetComponent<Bullet>().direction);
    	yield return new WaitForSeconds(.35f);
    }


    /// <summary>
    /// Brings the boss down from 250 above the stage base at 200/s until it reaches stageheight+99,
    /// curls the wings, and plays the closing dialogue. EndCallback runs on the last box. It also
    /// sets the one field of quest entry 19 to 1.
    /// </summary>
    IEnumerator EndingCutscene(){
    	GetComponent<BoxCollider2D>().enabled = false;
		GetComponent<Rigidbody2D>().gravityScale = 0f;
    	rotation = 0;
    	wings.GetComponent<Animator>().Play(Animator.StringToHash("WingsSpread"));
    	transform.position = new Vector3(-1797,stageheight+250,-1.1f);
    	GetComponent<Velocity>().velocity = new Vector2(0f, -200);
    	GetComponent<Velocity>().enabled = true;
    	while(transform.position.y>stageheight+99){
    		yield return new WaitForSeconds(.05f);
    	}
    	wings.GetComponent<Animator>().Play(Animator.StringToHash("WingsCurl"));
    	GetComponent<Velocity>().velocity = new Vector2(0, 0);
    	Queue<DialogueBox> queue = new Queue<DialogueBox>();
		queue.Enqueue(new DialogueBox("Ayayaya..."));
		queue.Enqueue(new DialogueBox("Not bad, little shrine maiden."));
		queue.Enqueue(new DialogueBox("Action shots always bring in the most attention."));
		queue.Enqueue(new DialogueBox("Now let's get out of here before this mountain caves in.", EndCallback));
		GUIHelper.Instance.StartDialogueSmallStop(queue, transform.position + new Vector3(0,40f,0));
    	GameFlow.quests[19].one = 1;
    }

    /// <summary>
    /// Like FlySmash, but it aims 130 to a random side of the player. It slows to 20 once within
    /// 100 above that height and fires a camera shot at the player, rotated toward the target.
    /// After 1.5 s it resumes at 300 along the original angle. The body collider stays off
    /// throughout.
    /// </summary>
    IEnumerator Extremespeed(){
    	GetComponent<BoxCollider2D>().enabled = false;
		GetComponent<Rigidbody2D>().gravityScale = 0f;
		rotation = 0;
		wings.GetComponent<Animator>().Play(Animator.StringToHash("WingsSpread"));
    	transform.position = new Vector3(Random.value*320-1957, GameFlow.Instance.player.position.y+200, -1.1f);
    	Vector3 target = GameFlow.Instance.player.position + new Vector3(130, 0, 0);
    	if(Random.value<0.5f){
    		target = GameFlow.Instance.player.position + new Vector3(-130, 0, 0);
    	}
    	float angle = Mathf.Atan2(target.y-transform.position.y, target.x - transform.position.x);
    	rotation = angle*Mathf.Rad2Deg-90;

    	GetComponent<Velocity>().velocity = new Vector2(300*Mathf.Cos(angle), 300*Mathf.Sin(angle));
    	GetComponent<Velocity>().acceleration = new Vector2(6*Mathf.Cos(angle), 6*Mathf.Sin(angle));
    	GetComponent<Velocity>().enabled = true;

    	while(transform.position.y>target.y+100){
    		yield return new WaitForSeconds(.05f);
    	}
    	wings.GetComponent<Animator>().Play(Animator.StringToHash("WingsCurl"));
    	yield return new WaitForSeconds(0.1f);
    	GetComponent<Velocity>().velocity = new Vector2(Mathf.Cos(angle)*20, Mathf.Sin(angle)*20);


    	SoundEffects.Instance.MakeSound("camera");
    	sprite.GetComponent<Animator>().Play(Animator.StringToHash("AyaPicture"));
    	rotation = 0;
    	GetComponent<Velocity>().acceleration = new Vector2(0, 0);
    	GetComponent<Velocity>().enabled = true;
    	float angle2 = Mathf.Atan2(target.y-transform.position.y, target.x - transform.position.x);
    	Transform go = Instantiate(camerabullet, GameFlow.Instance.player.position + new Vector3(0,0,-1), Quaternion.identity);
    	go.eulerAngles = new Vector3(0, 0, angle2 * Mathf.Rad2Deg);
    	yield return new WaitForSeconds(0.9f);
    	yield return new WaitForSeconds(.6f);
    	rotation = angle*Mathf.Rad2Deg-90;
    	wings.GetComponent<Animator>().Play(Animator.StringToHash("WingsLaunch"));
		sprite.GetComponent<Animator>().Play(Animator.StringToHash("AyaFall"));
    	GetComponent<Velocity>().velocity = new Vector2(300*Mathf.Cos(angle), 300*Mathf.Sin(angle));
    }

    /// <summary>
    /// Only a stone block hit while crashcollision is armed counts; both clone and scene-placed
    /// names match. Clearing the flag first stops repeat triggers and ends FlySmash's wait loop.
    /// </summary>
    void OnCollisionEnter2D(Collision2D coll)
    {
    	if (coll.gameObject.name == "FallingStone(Clone)" || coll.gameObject.name == "FallingStone"){
    		if(crashcollision){
    			crashcollision = false;

    			//Slam
    			SoundEffects.Instance.MakeSound("bodyslamaya");
    			GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
    			GetComponent<Velocity>().velocity = new Vector2(0, 0);
    			GetComponent<Velocity>().acceleration = new Vector2(0, 0);
    			GetComponent<Velocity>().enabled = false;
    			GetComponent<Rigidbody2D>().gravityScale = 40f;

    			SoundEffects.Instance.MakeSound("flappybirb");
    			CameraShake.Instance.Shake(10f);
    			attack = StartCoroutine(Refly());
    			wings.GetComponent<Animator>().Play(Animator.StringToHash("WingsCurl"));
    			rotation = 0;

    		}	
    	}
    }

    /// <summary>
    /// Recovery after a slam. After 2 s it launches upward with a 600000 force for 0.5 s, with
    /// contact damage and the sprite collider off during the rise. Damage and the sprite collider
    /// come back afterward, but the body collider stays off until the next attack enables it.
    /// </summary>
    IEnumerator Refly(){
    	yield return new WaitForSeconds(1.5f);

    	wings.GetComponent<Animator>().Play(Animator.StringToHash("WingsLaunch"));
    	SoundEffects.Instance.MakeSound("flappybirb");
    	yield return new WaitForSeconds(0.5f);

    	GetComponent<Enemy>().doesDamage = false;
    	sprite.GetComponent<BoxCollider2D>().enabled = false;
		GetComponent<Rigidbody2D>().gravityScale = 0f;
		GetComponent<BoxCollider2D>().enabled = false;
    	acceleration = new Vector2(0,600000f);
    	yield return new WaitForSeconds(.5f);
    	acceleration = new Vector2(0,0);
		GetComponent<Enemy>().doesDamage = true;
    	sprite.GetComponent<BoxCollider2D>().enabled = true;

    }

    /// <summary>
    /// Each call grants 3 s of invulnerability. Stages 2 and 3 refill health to 8 and 10 at once
    /// and cast a spellcard. Stage 4 ends the spellcard, sets the stage 5 timers and hands the
    /// refill to CastPhoto.
    /// </summary>
    void NoHealth(){
    	StartCoroutine(NoDamage());

    	if(stage==2){
    		stage = 3;
    		enemy.SetHealth(8);
    		enemy.startingHealth = 8;
    		GUIHelper.Instance.CastSpellcard("Crow Sign ~Feathers of the Wind Girl~", spellcardFace);
    	}else if(stage==3){
    		stage = 4;
    		enemy.SetHealth(10);
    		enemy.startingHealth = 10;
    		GUIHelper.Instance.CastSpellcard("Gust Sign ~Eastern Rock-bending Wind~", spellcardFace);
    	}else if(stage==4){
    		stage = 5;
    		counter2 = -6;
    		counter3 = -3;
    		blockcounter2 = 2f;
    		StartCoroutine(CastPhoto());
    		GUIHelper.Instance.EndSpellcard();
    	}else if(stage==5 && fastmove){
    		stage = 6;
    		GetComponent<Enemy>().doesDamage = false;
    		PersistentDataManager.Instance.PlayMusic(GameFlow.level, true, true, 1f);
    		(GameFlow.Instance.cameraHandler.parent).transform.GetComponent<GenerationAya>().enabled = false;
    		GUIHelper.Instance.EndSpellcard();
    		foreach(Transform platform in blocks){
    			if(platform.gameObject.name=="FallingStone(Clone)"){
    				var go2 = Instantiate(fallingblock, new Vector3(platform.transform.position.x, platform.transform.position.y, platform.transform.position.z), Quaternion.identity);
    				go2.GetComponent<MovingPlatform>().localNodes[1] = movingplat;
    				go2.GetComponent<MovingPlatform>().targetspeed = go2.GetComponent<MovingPlatform>().speed;
    				go2.GetComponent<MovingPlatform>().speed = go2.GetComponent<MovingPlatform>().targetspeed*5;
    				Destroy(platform.gameObject);
    			}
    			if(platform.gameObject.name=="FallingOneway(Clone)"){
    				var go2 = Instantiate(fallingoneway, new Vector3(platform.transform.position.x, platform.transform.position.y, platform.transform.position.z), Quaternion.identity);
    				go2.GetComponent<MovingPlatform>().targetspeed = 0;
    				go2.GetComponent<MovingPlatform>().speed = 0;
    				go2.GetComponent<DestroyAfter>().enabled = false;
    				Destroy(platform.gameObject);
    			}
    		}
    	}

    }

    /// <summary>
    /// After 3 s it places one last block with the same lane walk as Update. Renaming it keeps the
    /// rebuild loops and the slam check from matching it. It moves down 900 at speed 30. Then it
    /// refills health to 10, starts fastmove, ends generation at the current stageheight, and sends
    /// existing platforms 900 up at speed 20.
    /// </summary>
    IEnumerator CastPhoto(){
    	yield return new WaitForSeconds(3f);
    	blockdist+=Random.value;
				blockdist = Mathf.Min(200, Mathf.Max(60, blockdist));
				float nextx = lastx;
				if(Random.value<0.5f){
					nextx = Mathf.Abs(nextx-(Random.value*4+1)*blockdist);
				}else{
					nextx+=(Random.value*4+1)*blockdist;
					if(nextx>342){
						nextx = 342-(nextx-342);
					}
				}
				nextx = Mathf.Max(Mathf.Min(nextx, 342),0);

    	Transform go = Instantiate(fallingblock, new Vector3(nextx-1989, stageheight+250, -1), Quaternion.identity);
    	go.gameObject.name = "SpecialBlock";
    	go.GetComponent<MovingPlatform>().speed = 30;
		go.GetComponent<MovingPlatform>().targetspeed = go.GetComponent<MovingPlatform>().speed;
		go.GetComponent<MovingPlatform>().localNodes[1] = new Vector3(0,-900,0);
		lastx = nextx;
		blockcounter = 0;
		lastblock = go;
		go.parent = blocks;

		enemy.SetHealth(10);
    	enemy.startingHealth = 10;
    	fastmove = true;
    	(GameFlow.Instance.cameraHandler.parent).transform.GetComponent<GenerationAya>().EndGeneration(stageheight);
    	crowcirclepos = new Vector3(0,0,0);
    	GUIHelper.Instance.CastSpellcard("*Photo Sign ~The Daring Tengu Reporter~", spellcardFace);

    	foreach(Transform platform in blocks){
    			if(platform.gameObject.name=="FallingStone(Clone)"){
    				var go2 = Instantiate(fallingblock, new Vector3(platform.transform.position.x, platform.transform.position.y, platform.transform.position.z), Quaternion.identity);
    				go2.GetComponent<MovingPlatform>().localNodes[1] = new Vector3(0,900,0);
    				go2.GetComponent<MovingPlatform>().speed = 20;
    				go2.GetComponent<MovingPlatform>().targetspeed = go2.GetComponent<MovingPlatform>().speed;
    				Destroy(platform.gameObject);
    			}
    			if(platform.gameObject.name=="FallingOneway(Clone)"){
    				var go2 = Instantiate(fallingoneway, new Vector3(platform.transform.position.x, platform.transform.position.y, platform.transform.position.z), Quaternion.identity);
    				go2.GetComponent<MovingPlatform>().localNodes[1] = new Vector3(0,900,0);
    				go2.GetComponent<MovingPlatform>().speed = 20;
    				go2.GetComponent<MovingPlatform>().targetspeed = go2.GetComponent<MovingPlatform>().speed;
    				Destroy(platform.gameObject);
    			}
    		}
    }

    /// <summary>
    /// Each call turns damage back on 3 s after its own start, whether or not a later call is still
    /// running.
    /// </summary>
    IEnumerator NoDamage(){
    	GetComponent<Enemy>().takeDamage = false;
    	yield return new WaitForSeconds(3f);
    	GetComponent<Enemy>().takeDamage = true;
    }



}
