/*
 * Runs a multi-stage boss fight as a MonoBehaviour beside an Enemy component. A string state
 * tracks the cutscene and idle status, and a numeric stage (0, 1, 2, 2.5, 3, 4) selects the attack
 * pattern. Proximity checks in Update move the intro forward through chained dialogue callbacks,
 * and when the Enemy's health reaches zero, NoHealth moves to the next stage, refills the bar and
 * starts a transition. Attacks are coroutines picked by timers that only run in idle states, while
 * NotIdle and Dash pause those timers until the attack ends. Beating stage 3 sets a quest flag
 * that Start reads to load the boss already dead.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Needs an Enemy, a BoxCollider2D and a Rigidbody2D on the same object, and the Enemy's sprite
/// must carry the Animator used for every animation below.
/// </summary>
public class Nitori : MonoBehaviour{
    private Animator animator;
    private Enemy enemy;
    /// <summary>
    /// Main attack timer in gameplay seconds. It is reset to 0 after each attack, and
    /// transformations set it to -2 to add two seconds before the first attack.
    /// </summary>
    private float counter = 0;
    /// <summary>
    /// Secondary timer that runs alongside counter: it paces falling-robot spawns in stage 1 and
    /// gear spawns in stage 3.
    /// </summary>
    private float counter2 = 0;
    /// <summary>
    /// Count of gears spawned so far; its remainder mod 6 picks each gear's horizontal slot.
    /// </summary>
    private float counter3 = 0;
    /// <summary>
    /// Count of big-robot attack cycles; every fourth one is the hand attack.
    /// </summary>
    private int counter4 = 0;
    /// <summary>
    /// Facing sign, +1 or -1, taken from the player's side; it also mirrors spawned projectiles,
    /// shockwaves and knockback.
    /// </summary>
    private float dir = 1;
    /// <summary>
    /// Fight phase: 0 opening, 1 robot horde spell card, 2 first robot form, 2.5 phase spell card,
    /// 3 big robot, 4 defeated. It is a float so 2.5 can sit between 2 and 3, and it is only
    /// compared with exact literal values.
    /// </summary>
    private float stage = 0;
    /// <summary>
    /// True during transitions started by DoCutscene; attacks already in flight check it and skip
    /// their spawning or slam.
    /// </summary>
    private bool cutscene = false;

    /// <summary>
    /// Prefabs, scene objects and sprites assigned in the inspector.
    /// </summary>
    public Transform sprite;
    public Transform hitbox;
    public Transform wall1;
    public Transform wall2;
    public Transform wall3;
    public AudioClip bossbg;
    public Transform middleground;
    public Transform realitymarble;
    public Transform kappacutscene;
    public Sprite spellcardFace;
    public Sprite nitoriFace;
    public Sprite nitoriFace2;
    public Transform waterbeam;
    public Transform waterbeamDelay;
    public Transform lasergap;
    public Transform fallingRobot1;
    public Transform fallingRobot2;
    public Transform kappaVending;
    public Transform waterBulletSmall;
    public Transform waterBulletMedium;
    public Transform streak;
    public Sprite streakSprite;
    public Transform shockwave;
    public Transform bighands;
    public Transform gear;
    public Transform wrench;

    /// <summary>
    /// Holds falling robots and chest water bullets; NoHealth destroys every entry still alive when
    /// leaving stages 1 and 2. Destroyed entries stay in the list and compare equal to null in
    /// Unity, hence the null checks.
    /// </summary>
    private List<GameObject> robots;
    /// <summary>
    /// The three vending machines from Cutscene1Callback; the Cutscene2 check waits until all of
    /// them are destroyed.
    /// </summary>
    private List<Transform> vendings;

    /// <summary>
    /// Cutscene1, Cutscene1Done, Cutscene1Done2 and Cutscene2 run the intro. Idle, RobotIdle and
    /// BigRobotIdle let the attack timers run, while NotIdle, Dash and Dead stop them.
    /// </summary>
    private string state = "Cutscene1";

    private string aniPre = "Nitori";

    //Startup
    private void Awake(){
        // The Animator lives on the Enemy's sprite object, not on this one.
        animator = GetComponent<Enemy>().sprite.GetComponent<Animator>();
        enemy = GetComponent<Enemy>();
        robots = new List<GameObject>();
        vendings = new List<Transform>();
    }

    //Startup
    private void Start(){
        // quests[12].one is set to 1 by the stage-3 branch of NoHealth. When it is already set,
        // the boss loads dead, with no collision and wall3 open, and the Dead state keeps the
        // intro checks from firing and counter at 0, so no attack starts.
        if(GameFlow.quests[1 + 11].one == 1){
            animator.Play(Animator.StringToHash(aniPre + "Dead"));
            GetComponent<BoxCollider2D>().enabled = false;
            state = "Dead";
            wall3.GetComponent<BoxCollider2D>().enabled = false;
        }
        // Damage stays off through the intro; Cutscene2Callback turns it on when the fight begins.
        GetComponent<Enemy>().takeDamage = false;
    }

    //Part of cutscene
    private void Cutscene1Callback(){
        // Callback of the last intro dialogue box. It spawns three vending machines above the boss
        // at fixed offsets and records them so the Cutscene2 check can tell when all are gone.
        Transform vending = Instantiate(kappaVending);
        vending.position = transform.position + new Vector3(0, 270, -0.1f);
        Transform vending2 = Instantiate(kappaVending);
        vending2.position = transform.position + new Vector3(20, 200, -0.1f);
        Transform vending3 = Instantiate(kappaVending);
        vending3.position = transform.position + new Vector3(40, 300, -0.1f);
        vendings.Add(vending);
        vendings.Add(vending2);
        vendings.Add(vending3);

        // Knocks the boss along dir, closes wall1 and wall2, and raises gravity; the
        // Cutscene1Done2 state then waits for the player to step away.
        GetComponent<Enemy>().Knockback(1, new Vector2(dir * 30, 8));
        wall1.GetComponent<BoxCollider2D>().enabled = true;
        wall2.GetComponent<BoxCollider2D>().enabled = true;
        GetComponent<Rigidbody2D>().gravityScale = 40;
        state = "Cutscene1Done2";
        SoundEffects.Instance.MakeSound("vending");
    }

    //Part of cutscene
    private void Cutscene2Callback(){
        // Last step of the intro chain: starts the boss track at 0.7, shows its name and the fight
        // HUD, and makes the boss damageable.
        PersistentDataManager.Instance.SetClip(bossbg, 0.7f);
        GUIHelper.Instance.ShowMusicname("Kappa Mecha Revolution ~The Girl with the Moss-Colored Backpack~");
        GUIHelper.Instance.StartFight();
        GetComponent<Enemy>().takeDamage = true;
    }

    //Called after the vending machines are destroyed
    private void Cutscene2CallbackPre(){
        // Runs from the kappa_nitori_12 box and opens one more box whose callback is
        // Cutscene2Callback.
        Queue<DialogueBox> dialogue = new Queue<DialogueBox>();
        dialogue.Enqueue(new DialogueBox("kappa_nitori_1", Cutscene2Callback));
        // The box is anchored on the player, with x clamped to [1626, 1800]: a player at x = 1900
        // gives 1800, and one at 1500 gives 1626.
        GUIHelper.Instance.StartDialogueSmallStop(dialogue, new Vector3(Mathf.Max(Mathf.Min(GameFlow.Instance.player.position.x, 1626 + 174), 1626), GameFlow.Instance.player.position.y + 40, GameFlow.Instance.player.position.z));
    }

    /// <summary>
    /// Runs after the first-transformation dialogue. It gives the robot form a 15-health bar and
    /// sets counter to -2, so the first stage-2 attack waits 3 s to pass the 1 s threshold. It also
    /// turns off contact damage and starts both the entrance and 2 s of invulnerability.
    /// </summary>
    private void Cutscene3Callback(){
        counter = -2;
        state = "RobotIdle";
        enemy.SetHealth(15);
        enemy.startingHealth = 15;
        GetComponent<Rigidbody2D>().gravityScale = 200;
        GetComponent<Enemy>().doesDamage = false;

        StartCoroutine(Cutscene3Async());
        StartCoroutine(NoDamage());
    }

    // First transformation
    private IEnumerator Cutscene3Async(){
        // Robot entrance: the boss jumps, then after 0.5 s it teleports over the player's x and
        // downsmashes. 0.7 s later a shockwave spawns at a fixed ground height, dir*60 ahead,
        // mirrored by -dir.
        animator.Play(Animator.StringToHash(aniPre + "UpPoint"));
        yield return new WaitForSeconds(0.3f);
        CameraShake.Instance.Shake(1);
        GetComponent<Enemy>().Knockback(-1, new Vector2(0, 100));
        yield return new WaitForSeconds(0.5f);
        // The body collider and the hitbox child are resized together so both match the larger
        // robot form.
        GetComponent<BoxCollider2D>().size = new Vector2(64, 120);
        hitbox.GetComponent<BoxCollider2D>().size = new Vector2(64, 120);
        transform.position = new Vector2(GameFlow.Instance.player.position.x, transform.position.y);
        animator.Play(Animator.StringToHash(aniPre + "RobotDownsmash"));
        SoundEffects.Instance.MakeSound("impact");
        yield return new WaitForSeconds(0.7f);
        CameraShake.Instance.Shake(3);
        Transform shock = Instantiate(shockwave, new Vector3(transform.position.x + dir * 60, 1566.3f, 0), Quaternion.identity);
        shock.localScale = new Vector3(-1 * dir, 1, 1);
    }

    //Second transformation
    private void Cutscene4Callback(){
        // Second-transformation callback: zero gravity keeps the big robot where Cutscene4Async
        // places it, and 30 health becomes the final bar.
        GetComponent<Rigidbody2D>().gravityScale = 0;
        GetComponent<Enemy>().doesDamage = false;
        enemy.SetHealth(30);
        enemy.startingHealth = 30;

        StartCoroutine(Cutscene4Async());
        StartCoroutine(NoDamage());
    }

    // Second Transformation
    private IEnumerator Cutscene4Async(){
        // NotIdle holds the timers while the boss rises. Both timers are set to -2, and
        // BigRobotIdle only arrives after 3.8 s of waits, so the first gear comes 2.3 s and the
        // first big attack 3.5 s after that.
        animator.Play(Animator.StringToHash(aniPre + "UpPoint"));
        state = "NotIdle";
        yield return new WaitForSeconds(0.3f);
        CameraShake.Instance.Shake(1);
        GetComponent<Enemy>().Knockback(-1, new Vector2(0, 100));
        yield return new WaitForSeconds(1.5f);
        counter = -2;
        counter2 = -2;
        // The body collider is turned off while the big form is placed at local y -272 and z 0.1.
        GetComponent<BoxCollider2D>().enabled = false;
        transform.localPosition = new Vector3(transform.localPosition.x, -272, 0.1f);
        animator.Play(Animator.StringToHash(aniPre + "Big"));
        GetComponent<Enemy>().Knockback(-1, new Vector2(0, 30));
        yield return new WaitForSeconds(1f);
        animator.Play(Animator.StringToHash(aniPre + "BigShine"));
        yield return new WaitForSeconds(1f);
        state = "BigRobotIdle";
        SoundEffects.Instance.MakeSound("charge");
        // Starts the final spell card with a full white flash.
        GUIHelper.Instance.CastSpellcard("kappa_nitori_25", spellcardFace);
        GUIHelper.Instance.Screenflash(new Color(1, 1, 1, 1f));
    }

    // Final fight cutscene
    private IEnumerator Fightover(){
        // Detaching from the parent means the parent's movement no longer carries the defeated
        // boss, which moves 50 left to a fixed ground height.
        transform.parent = null;
        transform.position = new Vector3(transform.position.x - 50, 1543.6f, -0.1f);
        // Two flashes 0.1 s apart, then the spell card and fight HUD close; the closing dialogue
        // starts 3 s later and ends in FinalCallback.
        yield return new WaitForSeconds(0.1f);
        GUIHelper.Instance.Screenflash(new Color(1, 1, 1, 1));
        yield return new WaitForSeconds(0.1f);
        GUIHelper.Instance.Screenflash(new Color(1, 1, 1, 1));
        GUIHelper.Instance.EndSpellcard();
        GUIHelper.Instance.EndFight();
        yield return new WaitForSeconds(3f);
        Queue<DialogueBox> dialogue = new Queue<DialogueBox>();
        dialogue.Enqueue(new DialogueBox("kappa_nitori_2"));
        dialogue.Enqueue(new DialogueBox("kappa_nitori_3"));
        dialogue.Enqueue(new DialogueBox("kappa_nitori_4"));
        dialogue.Enqueue(new DialogueBox("kappa_nitori_5", FinalCallback));
        // Box x is the boss x clamped to [1700, 1800], placed 50 above the boss.
        GUIHelper.Instance.StartDialogueSmallStop(dialogue, new Vector3(Mathf.Max(Mathf.Min(transform.position.x, 1626 + 174), 1626 + 34 + 40), transform.position.y + 50 , GameFlow.Instance.player.position.z));
    }

    // Final fight cutscene
    private void FinalCallback(){
        // Reopens the arena walls, returns to the level's music, releases the camera lock set in
        // the intro and activates the closing cutscene object.
        wall1.GetComponent<BoxCollider2D>().enabled = false;
        wall2.GetComponent<BoxCollider2D>().enabled = false;
        PersistentDataManager.Instance.PlayMusic(GameFlow.level, true, true, 1f);
        GameFlow.Instance.ResetCamera();
        kappacutscene.gameObject.SetActive(true);
    }

    //Frame
    private void Update(){
        // Intro trigger: it fires when the player is within 150 units on both axes, and moving the
        // state to Cutscene1Done stops it from queuing the dialogue again on later frames.
        if(state == "Cutscene1"){
            if(Mathf.Abs(GameFlow.Instance.player.position.x - transform.position.x) < 150){
                if(Mathf.Abs(GameFlow.Instance.player.position.y - transform.position.y) < 150){
                    Queue<DialogueBox> dialogue = new Queue<DialogueBox>();
                    dialogue.Enqueue(new DialogueBox("kappa_nitori_6"));
                    dialogue.Enqueue(new DialogueBox("kappa_nitori_7"));
                    dialogue.Enqueue(new DialogueBox("kappa_nitori_8"));
                    dialogue.Enqueue(new DialogueBox("kappa_nitori_9", Cutscene1Callback));
                    // Dialogue x is the boss x clamped to [1626, 1840].
                    GUIHelper.Instance.StartDialogueSmallStop(dialogue, new Vector3(Mathf.Max(Mathf.Min(transform.position.x, 1626 + 214), 1626), transform.position.y + 40, transform.position.z));
                    // Locks the camera for the fight; FinalCallback resets it.
                    GameFlow.Instance.SetCamera(1590, 1590, 3718, 3718);
                    state = "Cutscene1Done";
                }
            }
        }

        if(state == "Cutscene1Done2"){
            // Once the player is more than 60 units from the boss in x, wall3 opens and the
            // vending-machine check takes over.
            if(Time.fixedDeltaTime < 10) {
                if(Mathf.Abs(GameFlow.Instance.player.position.x - transform.position.x) > 60){
                    state = "Cutscene2";
                    wall3.GetComponent<BoxCollider2D>().enabled = false;
                }
            }
        }
        if(state == "Cutscene2"){
            // Needs the player within 100 units in x. Destroyed Transforms compare equal to null
            // in Unity, so anyLeft stays false only when all three machines are gone.
            if(Mathf.Abs(GameFlow.Instance.player.position.x - transform.position.x) < 100){
                bool anyLeft = false;
                for(int i = 0; i < vendings.Count; i++)
                    if(vendings[i] != null)
                        anyLeft = true;
                if(!anyLeft){
                    Queue<DialogueBox> dialogue = new Queue<DialogueBox>();
                    dialogue.Enqueue(new DialogueBox("kappa_nitori_10"));
                    dialogue.Enqueue(new DialogueBox("kappa_nitori_11"));
                    dialogue.Enqueue(new DialogueBox("kappa_nitori_12", Cutscene2CallbackPre));
                    GUIHelper.Instance.StartDialogueSmallStop(dialogue, new Vector3(Mathf.Max(Mathf.Min(transform.position.x, 1626 + 214), 1626), transform.position.y + 40, transform.position.z));
                    // Idle lets the stage-0 attack timer start running.
                    state = "Idle";
                }
            }
        }

        //Update healthbar
        GUIHelper.Instance.SetHealthbar((float)enemy.GetHealth() / enemy.startingHealth);

        // Runs every frame while health is at or below zero and gameplay time is moving. NoHealth
        // branches on stage, and stage 4 has no branch, so calls after defeat only keep takeDamage
        // off.
        if(enemy.GetHealth() <= 0 && GameFlow.Instance.gameplayDeltaTime() > 0)
            NoHealth();

        //Face player
        if(state == "Idle" || state == "RobotIdle"){
            // Stages 1, 2.5 and 4 skip idle facing: stage 1 sets dir before each dash, and Phase
            // sets it after teleporting.
            if(stage != 2.5f && stage != 4f && stage != 1f){
                dir = Mathf.Sign(GameFlow.Instance.player.position.x - transform.position.x);
                transform.localScale = new Vector3(dir, 1, 1);
            }
        }

        // Only these idle states advance the timers. NotIdle and Dash freeze them, so an attack
        // cannot start again until the state returns to Idle.
        if(state == "Idle" || state == "RobotIdle" || state == "BigRobotIdle"){ 
            counter += GameFlow.Instance.gameplayDeltaTime(); // Main counter
            counter2 += GameFlow.Instance.gameplayDeltaTime(); // Secondary counter, acts independently
        }

        // Stage 0: every 2 s, the boss fires the water beam if its local x is within 50 of its
        // parent's origin, and otherwise dashes.
        if(stage == 0 && counter > 2){
            if(Mathf.Abs(transform.localPosition.x) < 50){
                animator.Play(Animator.StringToHash(aniPre + "Waterbeam"));
                StartCoroutine(Waterbeam(0.6f));
                StartCoroutine(NotIdle(0.6f));
            }else{
                StartCoroutine(Dash(0.1f));
                StartCoroutine(NotIdle(0.6f));
            }
            counter = 0;
        }
        // Stage 1: the boss re-reads dir and dashes each second, while counter2 drops a random
        // falling robot each second.
        if(stage == 1 && counter > 1){
            dir = Mathf.Sign(GameFlow.Instance.player.position.x - transform.position.x);
            transform.localScale = new Vector3(dir, 1, 1);
            StartCoroutine(Dash(0.1f));
            StartCoroutine(NotIdle(0.8f));
            counter = 0;
        }
        if(stage == 1 && counter2 > 1){
            Transform robot;
            if(UnityEngine.Random.value < 0.5)
                robot = Instantiate(fallingRobot1);
            else
                robot = Instantiate(fallingRobot2);
            // Robots spawn 300 above the boss, anywhere from 100 left to 300 right of it.
            robot.position = transform.position + new Vector3(UnityEngine.Random.value * 400 - 100, 300, 0.1f);
            robots.Add(robot.gameObject);
            counter2 = 0;
        }
        // Stage 2: each second, a coin flip picks the chest spray (busy 1.6 s) or the jump-smash
        // (busy 2 s).
        if(stage == 2 && counter > 1){
            if(UnityEngine.Random.value < 0.5){
                animator.Play(Animator.StringToHash(aniPre + "RobotAttackChest"));
                StartCoroutine(RobotAttackChest());
                StartCoroutine(NotIdle(1.6f));
            }else{
                StartCoroutine(RobotJump());
                StartCoroutine(NotIdle(2f));
            }
            counter = 0;
        }
        // Phase starts NotIdle(5.5), which freezes counter, so this 0.1 s threshold only sets the
        // gap after each Phase returns to Idle.
        if(stage == 2.5f && counter > 0.1f){
            StartCoroutine(Phase());
            counter = 0;
        }
        // Stage 3 runs two timers: gears every 0.3 s and a big attack every 1.5 s. The reality
        // marble is made opaque while the state is BigRobotIdle, and NoHealth hides it on defeat.
        if(stage == 3){
            if(state == "BigRobotIdle")
                realitymarble.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
            if(counter2 > 0.3f){
                counter3 += 1;
                Transform proj = Instantiate(gear);
                // counter3 % 6 cycles through 1 to 5 then 0, plus up to 0.3 of jitter, times 100,
                // minus 150. counter3 = 1 gives -50 to -20 from the boss and counter3 = 6 gives
                // -150 to -120, all 100 below the boss.
                proj.position = new Vector3(transform.position.x + (counter3 % 6 + UnityEngine.Random.value * 0.3f) * 100 - 150, transform.position.y - 100, 0.1f);
                counter2 = 0;
            }
            if(counter > 1.5){
                counter4 += 1;
                animator.Play(Animator.StringToHash(aniPre + "BigShine"));
                // counter4 is incremented first, so the hand comes on cycles 4, 8 and 12; other
                // cycles split evenly between wrenches and beam.
                if(counter4 % 4 == 0)
                    StartCoroutine(Hand());
                else if(UnityEngine.Random.value < 0.5f)
                    StartCoroutine(Wrenches());
                else
                    StartCoroutine(Beam());
                StartCoroutine(NotIdle(0.6f));
                counter = 0;
            }
        }
    }

    /// <summary>
    /// Gives 2 s of invulnerability after a transition by setting takeDamage back to true.
    /// </summary>
    private IEnumerator NoDamage(){
        yield return new WaitForSeconds(2);
        GetComponent<Enemy>().takeDamage = true;
    }

    //When a health bar is depleted
    private void NoHealth(){
        // Each branch moves stage one step forward, and the branches follow the fight's order.
        GetComponent<Enemy>().takeDamage = false;
        // First phase done ==> Robot horde spell card
        if(stage == 0){
            // Stage 0 to 1 gives a new 10-health bar. DoCutscene's 0.75 s outlasts Waterbeam's 0.6
            // s wind-up, so a beam pending at this moment is dropped, and counter restarts for the
            // dash timer.
            StartCoroutine(NoDamage());
            stage = 1;
            enemy.SetHealth(10);
            enemy.startingHealth = 10;
            SoundEffects.Instance.MakeSound("charge");
            GUIHelper.Instance.CastSpellcard("kappa_nitori_23", spellcardFace);
            StartCoroutine(NotIdle(0.75f));
            StartCoroutine(DoCutscene(0.75f));
            animator.Play(Animator.StringToHash(aniPre + "UpPoint"));
            counter = 0;
        }
        // Robot horde spell card done ==> First transformation
        else if(stage == 1){
            // Stage 1 to 2 does not refill health; Cutscene3Callback sets it to 15 when the last
            // dialogue box runs.
            GUIHelper.Instance.EndSpellcard();
            stage = 2;
            animator.Play(Animator.StringToHash(aniPre + "Dead"));
            StartCoroutine(DoCutscene(0.5f)); 
            // Removes falling robots still alive so none remain in the robot stage.
            for(int i = 0; i < robots.Count; i++)
                if(robots[i] != null)
                    Destroy(robots[i]);
            Queue<DialogueBox> dialogue = new Queue<DialogueBox>();
            dialogue.Enqueue(new DialogueBox("kappa_nitori_13"));
            dialogue.Enqueue(new DialogueBox("kappa_nitori_14"));
            dialogue.Enqueue(new DialogueBox("kappa_nitori_15", Cutscene3Callback));
            // Box x is the boss x clamped to [1626, 1860].
            GUIHelper.Instance.StartDialogueSmallStop(dialogue, new Vector3(Mathf.Max(Mathf.Min(transform.position.x, 1626 + 234), 1626), transform.position.y + 40, transform.position.z));
            SoundEffects.Instance.MakeSound("robotimpact");
        }
        // First transformation done ==> Phase Spell Card
        else if(stage == 2){
            // Stage 2 to 2.5 destroys chest water bullets still in flight, resets both timers, and
            // gives a 10-health bar with 2 s of invulnerability.
            for(int i = 0; i < robots.Count; i++)
                if(robots[i] != null)
                    Destroy(robots[i]);
            GUIHelper.Instance.Screenflash(new Color(1, 1, 1));
            StartCoroutine(DoCutscene(0.5f));
            stage = 2.5f;
            counter = 0;
            counter2 = 0;
            SoundEffects.Instance.MakeSound("charge");
            GUIHelper.Instance.CastSpellcard("kappa_nitori_24", spellcardFace);
            StartCoroutine(NoDamage());
            enemy.SetHealth(10);
            enemy.startingHealth = 10;
        }
        // Phase Spell Card Done ==> Second Transformation ==> Lifebar after second transformation
        else if(stage == 2.5f){
            // Stage 2.5 to 3 holds the cutscene flag for 7 s and shrinks the body collider. Health
            // is refilled to 30 later by Cutscene4Callback.
            GUIHelper.Instance.EndSpellcard();
            GUIHelper.Instance.Screenflash(new Color(1, 1, 1));
            animator.Play(Animator.StringToHash(aniPre + "Dead"));
            StartCoroutine(DoCutscene(7.0f));
            GetComponent<BoxCollider2D>().size = new Vector2(16, 32); // make weak point hitbox weaker
            stage = 3;
            counter = 0;
            counter2 = 0;
            Queue<DialogueBox> dialogue = new Queue<DialogueBox>();
            dialogue.Enqueue(new DialogueBox("kappa_nitori_16"));
            dialogue.Enqueue(new DialogueBox("kappa_nitori_17"));
            dialogue.Enqueue(new DialogueBox("kappa_nitori_18"));
            dialogue.Enqueue(new DialogueBox("kappa_nitori_19"));
            dialogue.Enqueue(new DialogueBox("kappa_nitori_20"));
            dialogue.Enqueue(new DialogueBox("kappa_nitori_21"));
            dialogue.Enqueue(new DialogueBox("kappa_nitori_22", Cutscene4Callback));
            // Box x is the boss x clamped to [1690, 1820], at the boss's own height.
            GUIHelper.Instance.StartDialogueSmallStop(dialogue, new Vector3(Mathf.Max(Mathf.Min(transform.position.x, 1626 + 194), 1626 + 64), transform.position.y, transform.position.z));
        }
        // Final Spell Card Done ==> The end
        else if(stage == 3){
            // Stage 3 to 4 hides the reality marble, sets the player's invincibleTimer to 10,
            // starts Fightover and saves the quest flag that Start checks on later loads.
            GUIHelper.Instance.Screenflash(new Color(1, 1, 1));
            realitymarble.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
            GameFlow.Instance.player.GetComponent<Player>().invincibleTimer = 10;
            animator.Play(Animator.StringToHash(aniPre + "Dead"));
            GetComponent<BoxCollider2D>().size = new Vector2(16, 32); // make weak point hitbox weaker
            stage = 4;
            counter = 0;
            counter2 = 0;
            StartCoroutine(Fightover());
            GameFlow.quests[1 + 11].one = 1;
            GUIHelper.Instance.QuestComplete();
        }
    }

    // Wrenches thrown around the player
    private IEnumerator Wrenches(){
        // Two arcs of wrenches around the player's position at each spawn: 3 at radius 80 stepping
        // π/5, then 4 at radius 120 stepping π/8, 0.1 s apart. Angles stay below π, so every
        // wrench appears level with or above the player; shift = 0.5 gives 18°, 54° and 90°.
        float shift = UnityEngine.Random.value * 2;
        SoundEffects.Instance.MakeSound("vending");
        for(float i = shift; i < shift + 3; i++){
            Transform spawnedProjectile = Instantiate(wrench, GameFlow.Instance.player.position + new Vector3(Mathf.Cos(i/5 * 3.1415f) * 80, Mathf.Sin(i/5 * 3.1415f) * 80, -1), Quaternion.identity);
            yield return new WaitForSeconds(0.1f);
        }
        SoundEffects.Instance.MakeSound("vending");
        // The second arc starts 1 to 3 steps in, so shift = 1 puts its wrenches at 22.5°, 45°,
        // 67.5° and 90°.
        shift = UnityEngine.Random.value * 2 + 1;
        for(float i = shift; i < shift + 4; i++){
            Transform spawnedProjectile = Instantiate(wrench, GameFlow.Instance.player.position + new Vector3(Mathf.Cos(i/8 * 3.1415f) * 120, Mathf.Sin(i/8 * 3.1415f) * 120, -1), Quaternion.identity);
            yield return new WaitForSeconds(0.1f);
        }
    }

    // Narrowing laser attack
    private IEnumerator Beam(){
        // A coin flip places the laser gap at x 1837 with y from 1602 to 1652, or at x 1641 with y
        // from 1550 to 1600. Only the z of the first spawn position survives the reassignment.
        SoundEffects.Instance.MakeSound("beam");
        yield return new WaitForSeconds(0.1f);
        Transform spawnedProjectile = Instantiate(lasergap, GameFlow.Instance.player.position + new Vector3(1626f - 38f, -1), Quaternion.identity);
        if(UnityEngine.Random.value < 0.5f)
            spawnedProjectile.position = new Vector3(1626 + 211, 1602 + UnityEngine.Random.value * 50, spawnedProjectile.position.z);
        else
            spawnedProjectile.position = new Vector3(1626 + 15, 1600 - UnityEngine.Random.value * 50, spawnedProjectile.position.z);
        // Atan2 gives the angle in radians from the spawn point to the player, and 180/π turns it
        // into the z rotation in degrees.
        float direc = 180 / Mathf.PI * Mathf.Atan2(GameFlow.Instance.player.position.y - spawnedProjectile.position.y, 
                                                    GameFlow.Instance.player.position.x - spawnedProjectile.position.x);
        spawnedProjectile.eulerAngles = new Vector3(0, 0, direc);
    }

    // Big robot hand attack
    private IEnumerator Hand(){
        // Drops the big hands 200 above the player and sets SurrogateEnemy.real to this transform,
        // linking them to the boss.
        yield return new WaitForSeconds(0.1f);
        Transform spawnedProjectile = Instantiate(bighands);
        spawnedProjectile.position = new Vector3(GameFlow.Instance.player.position.x, GameFlow.Instance.player.position.y + 200, 0);
        spawnedProjectile.GetComponent<SurrogateEnemy>().real = transform;
    }

    // Robot phase attack
    private IEnumerator Phase(){
        // NotIdle(5.5) covers the sequence's 4.1 s of waits, so stage 2.5's short timer cannot
        // start another Phase meanwhile.
        StartCoroutine(NotIdle(5.5f));
        animator.Play(Animator.StringToHash(aniPre + "RobotPhase"));
        yield return new WaitForSeconds(0.4f);
        SoundEffects.Instance.MakeSound("phase");
        // takeDamage is off from the vanish until 0.3 s after the boss lands beside the player.
        enemy.takeDamage = false;
        yield return new WaitForSeconds(0.45f);
        // Three lasers on the same radius-80 arc that Wrenches uses, each turned to point at the
        // player.
        if(!cutscene){
            float shift = UnityEngine.Random.value * 2;
            for(float i = shift; i < shift + 3; i++){
                SoundEffects.Instance.MakeSound("beam");
                Transform spawnedProjectile = Instantiate(lasergap, GameFlow.Instance.player.position + new Vector3(Mathf.Cos(i/5 * 3.1415f) * 80, Mathf.Sin(i/5 * 3.1415f) * 80, -1), Quaternion.identity);
                float direc = 180 / Mathf.PI * Mathf.Atan2(GameFlow.Instance.player.position.y - spawnedProjectile.position.y, 
                                                    GameFlow.Instance.player.position.x - spawnedProjectile.position.x);
                spawnedProjectile.eulerAngles = new Vector3(0, 0, direc);
                yield return new WaitForSeconds(0.1f);
            }
            yield return new WaitForSeconds(2.25f);
        }
        if(!cutscene){
            // The boss reappears within 25 units either side of the player's x and faces the
            // player before the smash.
            transform.position = new Vector3(GameFlow.Instance.player.position.x + (UnityEngine.Random.value - 0.5f) * 50, transform.position.y, transform.position.z);
            dir = Mathf.Sign(GameFlow.Instance.player.position.x - transform.position.x);
            transform.localScale = new Vector3(dir, 1, 1);
            animator.Play(Animator.StringToHash(aniPre + "RobotPhase2"));
            SoundEffects.Instance.MakeSound("impact");
            yield return new WaitForSeconds(0.3f);
            enemy.takeDamage = true;
            yield return new WaitForSeconds(0.4f);
            CameraShake.Instance.Shake(3);
            Transform shock = Instantiate(shockwave, new Vector3(transform.position.x + dir * 60, 1566.3f, 0), Quaternion.identity);
            shock.localScale = new Vector3(-1 * dir, 1, 1);
        }
    }

    // Dash attack
    private IEnumerator Dash(float time){
        // The Dash state stops the idle timers until the loop ends, and Dash sets Idle itself when
        // done.
        state = "Dash";
        GetComponent<Enemy>().Knockback(-1, new Vector2(dir * (-40), 4));

        // Ten steps, each leaving an afterimage streak. Within 50 of the player in x, the boss
        // stops and waits one frame per step; otherwise each step waits time/10, so Dash(0.1)
        // lasts about 0.1 s at most.
        for(int i = 0; i < 10; i++){
            Transform streaken = Instantiate(streak, transform.position + new Vector3(0,0,0.1f), Quaternion.identity);
            streaken.GetComponent<SpriteRenderer>().sprite = streakSprite;
            streaken.localScale = new Vector3(dir, 1, 1);

            if(Mathf.Abs(transform.position.x - GameFlow.Instance.player.position.x) < 50){
                GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
                yield return new WaitForSeconds(0);
            }else
                yield return new WaitForSeconds(time / 10);
        }

        // During a transition, the slam animation and sound are skipped, but velocity is still
        // cleared.
        if(!cutscene){
            animator.Play(Animator.StringToHash(aniPre + "Backpackslam"));
            SoundEffects.Instance.MakeSound("sword");
        }  

        GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
        state = "Idle";
    }

    // Waterbeam and knockback attack
    private IEnumerator Waterbeam(float time){
        // Both sounds play at once, and the beam comes out after the wind-up.
        SoundEffects.Instance.MakeSound("beam");
        SoundEffects.Instance.MakeSound("waterbeam");
        yield return new WaitForSeconds(time);
        // Any stage from 2 on drops the shot, and so does stage 1 while the cutscene flag is set.
        if(stage == 0 || (stage == 1 && !cutscene)){
            Transform spawnedProjectile = Instantiate(waterbeam, transform.position + new Vector3(dir * 32f, 17f, 0), Quaternion.identity);
            spawnedProjectile.localScale = new Vector3(dir, 1, 1);
            GetComponent<Enemy>().Knockback(-1, new Vector2(dir * 20, 8));
            animator.Play(Animator.StringToHash(aniPre + "Knockback"));
        }
    }

    // Jump and downsmash attack
    private IEnumerator RobotJump(){
        // Same jump, reposition and shockwave sequence as Cutscene3Async, without the collider
        // resize; its waits add up to 2.2 s.
        animator.Play(Animator.StringToHash(aniPre + "RobotJump"));
        SoundEffects.Instance.MakeSound("sword");
        yield return new WaitForSeconds(1f);
        CameraShake.Instance.Shake(1);
        GetComponent<Enemy>().Knockback(-1, new Vector2(0, 100));
        yield return new WaitForSeconds(0.5f);
        transform.position = new Vector2(GameFlow.Instance.player.position.x, transform.position.y);
        animator.Play(Animator.StringToHash(aniPre + "RobotDownsmash"));
        SoundEffects.Instance.MakeSound("impact");
        yield return new WaitForSeconds(0.7f);
        CameraShake.Instance.Shake(3);
        Transform shock = Instantiate(shockwave, new Vector3(transform.position.x + dir * 60, 1566.3f, 0), Quaternion.identity);
        shock.localScale = new Vector3(-1 * dir, 1, 1);
    }

    // Water spray that has a line of projectiles coming from the chest
    private IEnumerator RobotAttackChest(){
        // 25 ticks 0.03 s apart, each adding i/5 small bullets (integer division: none for ticks 0
        // to 4, four for ticks 20 to 24) and one medium bullet. Heading falls from 220 to 240
        // degrees at tick 0 to 172 to 192 at tick 24, and flipDirection mirrors it by -dir.
        SoundEffects.Instance.MakeSound("spider");
        for(int i = 0; i < 25; i++){
            yield return new WaitForSeconds(0.03f);
            if(!cutscene){
                for(int j = 0; j < i/5; j++){
                    Transform spawnedProjectile = Instantiate(waterBulletSmall, transform.position + new Vector3(dir * (25 - i/3f - UnityEngine.Random.value * (i/3f)), 7 + UnityEngine.Random.value * (5 + i / 1.3f), -0.01f), Quaternion.identity);
                    spawnedProjectile.GetComponent<Bullet>().speed = (UnityEngine.Random.value * 90) + 90;
                    spawnedProjectile.GetComponent<Bullet>().direction = 220 - i * 2 + UnityEngine.Random.value * 20;
                    spawnedProjectile.GetComponent<Bullet>().flipDirection(-1 * dir);
                    // Kept in robots so a stage change destroys bullets still in flight.
                    robots.Add(spawnedProjectile.gameObject);
                }
                
                Transform spawnedProjectile2 = Instantiate(waterBulletMedium, transform.position + new Vector3(dir * (25 - i/3f - UnityEngine.Random.value * (i/3f)), 7 + UnityEngine.Random.value * (5 + i / 1.3f), -0.02f), Quaternion.identity);
                spawnedProjectile2.GetComponent<Bullet>().speed = UnityEngine.Random.value * 90 + 90;
                spawnedProjectile2.GetComponent<Bullet>().direction = 220 - i * 2 + UnityEngine.Random.value * 20;
                spawnedProjectile2.GetComponent<Bullet>().flipDirection(-1 * dir);
                robots.Add(spawnedProjectile2.gameObject);
            }
        }
    }

    /// <summary>
    /// Marks the boss busy for time seconds, then sets Idle, also in the robot stages. Each call
    /// sets Idle when its own wait ends, whatever other calls are still waiting.
    /// </summary>
    private IEnumerator NotIdle(float time){
        state = "NotIdle";
        yield return new WaitForSeconds(time);
        state = "Idle";
    }

    /// <summary>
    /// Holds cutscene true for time seconds; as with NotIdle, each call clears the flag when its
    /// own wait ends.
    /// </summary>
    private IEnumerator DoCutscene(float time){
        cutscene = true;
        yield return new WaitForSeconds(time);
        cutscene = false;
    }

    /// <summary>
    /// Rains water from 300 above the player in two columns, 125 to 225 units left (k = 0) and
    /// right (k = 1) of the player's x, since 350/2 is the integer 175. Each tick uses the same i/5
    /// small-bullet ramp as RobotAttackChest, with speed 200 to 290 and heading 260 to 280 degrees.
    /// </summary>
    private IEnumerator Waterfall(){
        for(int i = 0; i < 25; i++){
            yield return new WaitForSeconds(0.03f);
            for(int k = 0; k < 2; k++){
                for(int j = 0; j < i/5; j++){
                    Transform spawnedProjectile = Instantiate(waterBulletSmall, GameFlow.Instance.player.position + new Vector3(UnityEngine.Random.value * 100 - 50 - 350/2 + 350 * k, 300, 0), Quaternion.identity);
                    spawnedProjectile.GetComponent<Bullet>().speed = UnityEngine.Random.value * 90 + 200;
                    spawnedProjectile.GetComponent<Bullet>().direction = 270 + UnityEngine.Random.value * 20 - 10;
                    spawnedProjectile.GetComponent<Bullet>().flipDirection(-1 * dir);
                }
                Transform spawnedProjectile2 = Instantiate(waterBulletMedium, GameFlow.Instance.player.position + new Vector3(UnityEngine.Random.value * 100 - 50 - 350/2 + 350 * k, 300, 0), Quaternion.identity);
                spawnedProjectile2.GetComponent<Bullet>().speed = UnityEngine.Random.value * 90 + 200;
                spawnedProjectile2.GetComponent<Bullet>().direction = 270 + UnityEngine.Random.value * 20 - 10;
                spawnedProjectile2.GetComponent<Bullet>().flipDirection(-1 * dir);
            }
        }
    }

    /// <summary>
    /// Eight delayed water beams from the boss, 0.1 s apart, each aimed from the boss's current
    /// position at the player's current position.
    /// </summary>
    private IEnumerator WaterbeamCircle(){
        for(int i = 0; i < 8; i++){
            float direc = 180 / Mathf.PI * Mathf.Atan2(GameFlow.Instance.player.position.y - transform.position.y, 
                                                    GameFlow.Instance.player.position.x - transform.position.x);
            Transform spawnedProjectile = Instantiate(waterbeamDelay, transform.position + new Vector3(0, 0, -1), Quaternion.identity);
            spawnedProjectile.eulerAngles = new Vector3(0, 0, direc);
            yield return new WaitForSeconds(0.1f);
        }
    }
}
