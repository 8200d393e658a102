/*
 * Runs a staged boss fight. Getting close to the character starts a chain of dialogue callbacks
 * and coroutines that opens the fight. From then on, Update fires timed attacks off a shared
 * counter according to the current stage. Each time health reaches zero, NoHealth moves to the
 * next stage, refills health to 20 and starts that phase's coroutine. The string state decides
 * whether the timers run, and attack coroutines change it so the timer pauses while they play.
 * After the last phase, a closing cutscene grants dash, marks quest 11 done and turns the
 * character into an NPC; Start does the same on later visits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Relies on Enemy, NPC, Rigidbody2D and Velocity components on the same object. Enemy holds health
/// and the takeDamage switch, and its sprite carries the Animator.
/// </summary>
public class Hina : MonoBehaviour {
    Animator animator;
    private Enemy enemy;
    /// <summary>
    /// Values used are "Cutscene", "Nothing", "Idle", "Curtsy", "Spin", "Channel", "Hinamatsuri",
    /// "NotIdle" and "Dead". Only Idle, Channel and Hinamatsuri let the attack timers advance.
    /// </summary>
    private string state = "Cutscene";
    /// <summary>
    /// Guards NoHealth so only one phase transition runs at a time. NoHealth clears it on entry and
    /// sets it again when it finishes.
    /// </summary>
    private bool isalive = true;
    /// <summary>
    /// Cleared by the DoneTalking callback to release the final phase's polling loop after its
    /// dialogue.
    /// </summary>
    private bool intalkloop = true;
    /// <summary>
    /// Sign of the player's x offset, so either 1 or -1. Mathf.Sign gives 1 when the offset is
    /// exactly zero.
    /// </summary>
    private float dir = 1;
    /// <summary>
    /// Prefix joined to clip names such as "Spin", "Idle" and "Curtsy" to form animator state
    /// names.
    /// </summary>
    private string aniPre = "Hina";
    public Transform sprite;
    public Transform hitbox;
    /// <summary>
    /// Live instance of typhoonPrefab. Typhoon creates it and the stage 1 to 2 transition destroys
    /// it.
    /// </summary>
    private Transform typhoon;
    /// <summary>
    /// Five orbiting dolls, created by Hinamatsuri and destroyed when stage 4 ends. Update indexes
    /// 0 to 4 directly, so it must be filled before state becomes "Hinamatsuri".
    /// </summary>
    private List<Transform> dolls;
    public Transform dark;
    public Transform wall1;
    public Transform wall2;
    public Transform wallstop;
    public Transform particles;
    public Transform absorb;
    public Transform desorb;
    public AudioClip bossbg;
    public Sprite spellcardFace;
    public Transform streak;
    public Transform lightBullet;
    public Transform darkBullet;
    public Transform darkBulletBig;
    public Transform darkBulletCombo;
    public Transform blackBullet;
    public Transform blackBulletCombo;
    public Transform typhoonPrefab;
    public Transform hinadoll;
    public Transform lightning;
    public Material inverted;
    public Material regularSprite;
    public Transform light;
    /// <summary>
    /// Gameplay-time attack timer. Setting it to a negative value delays the next attack: -1 with a
    /// 2 s threshold means 3 s.
    /// </summary>
    private float counter = 0;
    /// <summary>
    /// Second timer. It paces the slash bullet bursts in stage 3 and, during stage 4, sets the
    /// dolls' orbit angle at 60 degrees per second.
    /// </summary>
    private float counter2 = 0;
    /// <summary>
    /// Running firing angle, in degrees, for the doll bullets in stage 4.
    /// </summary>
    private float hinacount = 0;
    /// <summary>
    /// Fight phase from 0 to 4, with -1 once defeated. It is only ever advanced inside NoHealth.
    /// </summary>
    private float stage = 0;

    /// <summary>
    /// Set by the DoneTalking2 dialogue callback so C3 can stop polling.
    /// </summary>
    private bool done = false;
    void Awake() {
        // The Animator lives on the Enemy's sprite child rather than on this object.
        animator = GetComponent<Enemy>().sprite.GetComponent<Animator>();
        enemy = GetComponent<Enemy>();
    }

    void Start()
    {
        // Once the quest is complete, the fight is skipped. State "Dead" keeps Update from
        // triggering the cutscene, and the NPC gets a single line.
        if (GameFlow.quests[11].one == 1) {
            state = "Dead";
            GetComponent<NPC>().enabled = true;
            GetComponent<NPC>().talkings = new List<string>();
            GetComponent<NPC>().talkings.Add("farmland_hina_10");
        }
    }

    /// <summary>
    /// Runs when the opening dialogue's last box closes. It defers to a coroutine because dialogue
    /// callbacks are plain methods.
    /// </summary>
    void Cutscene0Callback() {
        StartCoroutine(CC0());
    }
    IEnumerator CC0() {
        SoundEffects.Instance.MakeSound("charge");
        var em = absorb.GetComponent<ParticleSystem>().emission;
        // Absorb particles burst for the 2 s charge-up, then CC02 turns them off.
        em.rateOverTime = 400;
        yield return new WaitForSeconds(2f);
        transform.localScale = new Vector3(1f, 1f, 1f);
        Queue<DialogueBox> q = new Queue<DialogueBox>();
        q.Enqueue(new DialogueBox("farmland_hina_11"));
        q.Enqueue(new DialogueBox("farmland_hina_12"));
        q.Enqueue(new DialogueBox("farmland_hina_13"));
        // The last box chains to Cutscene0Callback2. Each dialogue stage hands control to the next
        // through these callbacks rather than by waiting.
        q.Enqueue(new DialogueBox("farmland_hina_14", Cutscene0Callback2));
        GUIHelper.Instance.StartDialogueSmallStop(q, transform.position+new Vector3(0,40,0));
        // Runs right after the dialogue starts, not after it ends. It frees the third barrier that
        // the trigger in Update had enabled.
        wallstop.GetComponent<BoxCollider2D>().enabled = false;
    }
    void Cutscene0Callback2() {
        StartCoroutine(CC02());
    }
    IEnumerator CC02() {
        PersistentDataManager.Instance.SetClip(bossbg, 1);
        GUIHelper.Instance.ShowMusicname("Spin Across the Seas, Fortune-clad Doll");
        var li = Instantiate(lightning);
        li.position = transform.position + new Vector3(0,80,0.1f);
        SoundEffects.Instance.MakeSound("hThunder");
        var em = absorb.GetComponent<ParticleSystem>().emission;
        em.rateOverTime = 0;
        yield return new WaitForSeconds(0.2f);
        // The inverted material stays for the whole fight until the closing sequence puts
        // regularSprite back.
        sprite.GetComponent<SpriteRenderer>().material = inverted;
        var em2 = particles.GetComponent<ParticleSystem>().emission;
        em2.rateOverTime = 40;
        yield return new WaitForSeconds(0.8f);
        Queue<DialogueBox> q = new Queue<DialogueBox>();
        q.Enqueue(new DialogueBox("farmland_hina_15"));
        // The final box starts combat through Cutscene1Callback.
        q.Enqueue(new DialogueBox("farmland_hina_16",Cutscene1Callback));
        GUIHelper.Instance.StartDialogueSmallStop(q, transform.position+new Vector3(0,40,0));
    }
    /// <summary>
    /// Switches from cutscene to fight. Damage is enabled and state becomes "Idle" so Update's
    /// timers start. Starting counter at 1 against the 2 s threshold makes the first stage 0 attack
    /// come after about 1 s.
    /// </summary>
    void Cutscene1Callback() {
        GUIHelper.Instance.StartFight();
        enemy.takeDamage = true;
        state = "Idle";
        GameFlow.Instance.canTalk = false;
        counter = 1f;
        GetComponent<Rigidbody2D>().gravityScale = 300;
    }

    // Update is called once per frame
    void Update()
    {
        // The cutscene fires once. State moves to "Nothing", which stops both re-triggering and
        // the attack timers, and the dialogue callback chain later sets "Idle".
        if (state == "Cutscene") {
            // Trigger box: within 150 units horizontally and 50 vertically of the player.
            if (Mathf.Abs(GameFlow.Instance.player.position.x - transform.position.x) < 150) {
                if (Mathf.Abs(GameFlow.Instance.player.position.y - transform.position.y) < 50) {
                    state = "Nothing";
                    GameFlow.Instance.SetCamera(99,99,5890,5890);
                    wall1.GetComponent<BoxCollider2D>().enabled = true;
                    wall2.GetComponent<BoxCollider2D>().enabled = true;
                    wallstop.GetComponent<BoxCollider2D>().enabled = true;
                    Queue<DialogueBox> q = new Queue<DialogueBox>();
                    q.Enqueue(new DialogueBox("farmland_hina_1"));
                    q.Enqueue(new DialogueBox("farmland_hina_2"));
                    q.Enqueue(new DialogueBox("farmland_hina_3", Cutscene0Callback));
                    GUIHelper.Instance.StartDialogueSmallStop(q, transform.position+new Vector3(0,40,0));
                }
            }
        }
        // The health bar shows as a fraction of startingHealth. Each phase resets both values to
        // 20, so the bar refills to full at every transition.
        if (state != "Cutscene" && state != "Dead") {
            GUIHelper.Instance.SetHealthbar((float)(enemy.GetHealth())/enemy.startingHealth);
        }
        // Runs every frame while health is at or below zero and gameplay time is moving. Holding
        // counter at -10 blocks new timed attacks until NoHealth resets it, and isalive ensures
        // only one NoHealth coroutine runs.
        if (enemy.GetHealth() <= 0 && GameFlow.Instance.gameplayDeltaTime() > 0) {
            counter = -10f;
            if (isalive) {
                StartCoroutine(NoHealth());
            }
        }
        // Timers and facing only update in these states. Curtsy and Spin set other states, so
        // counter stays at 0 while they play and attacks never overlap.
        if (state == "Idle" || state == "Channel" || state == "Hinamatsuri") {
            dir = Mathf.Sign(GameFlow.Instance.player.position.x - transform.position.x);
            // Facing is fixed during stage 4 so the spin and orbit are not mirrored frame to
            // frame.
            if (stage != 4) {transform.localScale = new Vector3(-dir,1,1);}
            counter += GameFlow.Instance.gameplayDeltaTime();
            counter2 += GameFlow.Instance.gameplayDeltaTime();
        }
        // Stage 0 picks Curtsy or Spin with equal chance every 2 s of timer. The reset right after
        // works with the paused timer to space out attacks.
        if (stage == 0 && counter > 2f) {
            if (UnityEngine.Random.value < 0.5) {StartCoroutine(Curtsy(0.6f));}
            else {StartCoroutine(Spin(1.0f));}
            counter = 0;
        }
        // Scythe does not change state, so the timer keeps running during it. Its steps take about
        // 1.2 s (8×0.05 + 0.5 + 6×0.05), which fits inside the 2 s interval.
        if (stage == 2 && counter > 2f) {StartCoroutine(Scythe());counter = 0;}
        if (stage == 3) {
            // Slash spends 0.5 s dashing and then sets slashing. The burst below then takes about
            // 2.1 s, so the whole attack finishes inside the 3 s interval.
            if (counter > 3) {StartCoroutine(Slash());counter = 0;}
            // Each burst, at least 0.1 s of counter2 apart, fires two mirrored pairs of bullets.
            // One goes near the burst angle and one 180 degrees opposite, each with speed 200 to
            // 400.
            if (slashing && counter2 > 0.1f) {
                slashcount += 1;
                counter2 = 0;
                for (int i = 0; i < 2; i++) {
                    var go = Instantiate(blackBulletCombo,transform.position + new Vector3(0,0,0.01f), Quaternion.identity);
                    go.GetComponent<Bullet>().speed = UnityEngine.Random.value * 200 + 200;
                    // The base angle turns 5 degrees per burst with ±2.5 degrees of jitter: burst
                    // 1 near 5, burst 10 near 50. The twist flag, chosen per Slash, reverses the
                    // rotation direction.
                    go.eulerAngles = new Vector3(0,0,(UnityEngine.Random.value-0.5f)*5f + slashcount*5);
                    if (twist) {go.eulerAngles = new Vector3(0,0,(UnityEngine.Random.value-0.5f)*5f - slashcount*5);}
                    var go2 = Instantiate(blackBulletCombo,transform.position + new Vector3(0,0,0.01f), Quaternion.identity);
                    go2.GetComponent<Bullet>().speed = UnityEngine.Random.value * 200 + 200;
                    go2.eulerAngles = new Vector3(0,0,180+(UnityEngine.Random.value-0.5f)*5f + slashcount*5);
                    if (twist) {go2.eulerAngles = new Vector3(0,0,180+(UnityEngine.Random.value-0.5f)*5f - slashcount*5);}
                }
                // slashcount goes 1, 2 … 21 and stops once it exceeds 20. That makes 21 bursts of
                // 4 bullets, or 84 bullets per slash.
                if (slashcount > 20) {slashing = false;}
            }
        }
        // Only runs after Hinamatsuri has switched state. Before that, dolls does not exist yet.
        if (stage == 4 && state == "Hinamatsuri") {
            animator.Play(Animator.StringToHash(aniPre+"Spin"));
            GetComponent<Velocity>().enabled = true;
            GetComponent<Velocity>().velocity = new Vector2(dir*20,0);
            for (int i = 0; i < 5; i++) {
                // The five dolls sit 72 degrees apart on a radius-120 circle around her, rotating
                // with counter2.
                dolls[i].position = new Vector3(transform.position.x + Mathf.Cos(Mathf.Deg2Rad*(i*72+counter2*60))*120, transform.position.y + Mathf.Sin(Mathf.Deg2Rad*(i*72+counter2*60))*120, -5);
            }
            if (counter >= 0.05f) {
                counter = 0;
                // The firing angle normally advances 1 degree per 0.05 s tick, 20 degrees per
                // second. While hinacount mod 360 is above 230 it jumps 6 per tick, so 231 becomes
                // 237, sweeping that arc six times faster.
                if (hinacount % 360 > 230) {
                    hinacount += 5;
                }
                hinacount += 1;
                for (int i = 0; i < 5; i++) {
                    var angle = Mathf.Rad2Deg*Mathf.Atan2(GameFlow.Instance.player.position.y - dolls[i].position.y, GameFlow.Instance.player.position.x - dolls[i].position.x);
                    var go = Instantiate(lightBullet,dolls[i].position + new Vector3(0,0,-3),Quaternion.identity);
                    go.GetComponent<Bullet>().speed = 60;
                    // All five dolls fire at the same hinacount angle in each tick, so the pattern
                    // is five parallel streams from moving sources.
                    go.GetComponent<Bullet>().setDirection(hinacount);
                    go.GetComponent<ShrinkOut>().delay = 2;
                }
            }
            
        }
        
    }
    /// <summary>
    /// A 1 s burst of absorb particles, started at the end of Scythe and Slash.
    /// </summary>
    IEnumerator Channel() {
        var em = absorb.GetComponent<ParticleSystem>().emission;
        em.rateOverTime = 400;
        yield return new WaitForSeconds(1f);
        em.rateOverTime = 0;
    }
    /// <summary>
    /// Handles each defeat. It branches on stage, and every branch first moves stage on, turns
    /// damage off, plays Idle, waits, strikes lightning and then re-arms for the next phase. Once
    /// stage is -1, no branch matches and only isalive is toggled.
    /// </summary>
    IEnumerator NoHealth() {
        isalive = false;
        if (stage == 0) {
            stage = 1;
            GetComponent<Enemy>().takeDamage = false;
            var em = particles.GetComponent<ParticleSystem>().emission;
            em.rateOverTime = 0;
            animator.Play(Animator.StringToHash(aniPre+"Idle"));
            yield return new WaitForSeconds(1f);
            var li = Instantiate(lightning);
            SoundEffects.Instance.MakeSound("hThunder");
            li.position = transform.position + new Vector3(0,80,0.1f);
            // Every phase gets 20 health. startingHealth is updated too so the health bar fraction
            // returns to 1.
            enemy.SetHealth(20);
            enemy.startingHealth = 20;
            GUIHelper.Instance.CastSpellcard("farmland_hina_19",spellcardFace);
            animator.Play(Animator.StringToHash(aniPre+"Spin"));
            GetComponent<Rigidbody2D>().gravityScale = 0;
            counter = 0;
            
            // Typhoon loops for as long as stage is 1. The next transition ends it by changing
            // stage.
            StartCoroutine(Typhoon());
            yield return new WaitForSeconds(3f);
            // Damage stays off for the typhoon's 3 s rise.
            GetComponent<Enemy>().takeDamage = true;
        }
        else if (stage == 1) {
            stage = 2;
            GetComponent<Enemy>().takeDamage = false;
            GetComponent<Rigidbody2D>().gravityScale = 300;
            // Must run here: Typhoon's loop exits on the stage change but never destroys its
            // instance.
            Destroy(typhoon.gameObject);
            animator.Play(Animator.StringToHash(aniPre+"Idle"));
            yield return new WaitForSeconds(3f);
            var li = Instantiate(lightning);
            SoundEffects.Instance.MakeSound("hThunder");
            li.position = transform.position + new Vector3(0,80,0.1f);
            enemy.SetHealth(20);
            enemy.startingHealth = 20;
            GUIHelper.Instance.EndSpellcard();
            animator.Play(Animator.StringToHash(aniPre+"Spin"));
            var em = particles.GetComponent<ParticleSystem>().emission;
            em.rateOverTime = 80;
            var sm = particles.GetComponent<ParticleSystem>().shape;
            sm.radius = 50;
            yield return new WaitForSeconds(0.5f);
            GetComponent<Enemy>().takeDamage = true;
            // With counter at -1, the first Scythe comes after 3 s of timer instead of 2.
            counter = -1f;
        }
        else if (stage == 2) {
            stage = 3;
            GetComponent<Enemy>().takeDamage = false;
            animator.Play(Animator.StringToHash(aniPre+"Idle"));
            var em = particles.GetComponent<ParticleSystem>().emission;
            em.rateOverTime = 0;
            yield return new WaitForSeconds(1f);
            var li = Instantiate(lightning);
            SoundEffects.Instance.MakeSound("hThunder");
            li.position = transform.position + new Vector3(0,80,0.1f);
            enemy.SetHealth(20);
            enemy.startingHealth = 20;
            
            animator.Play(Animator.StringToHash(aniPre+"Spin"));
            GetComponent<Rigidbody2D>().gravityScale = 300;
            counter = 0;
            // Reuses the emission module from before the wait to turn particles back on at 80 per
            // second.
            em.rateOverTime = 80;
            yield return new WaitForSeconds(0.5f);
            GetComponent<Enemy>().takeDamage = true;
        }
        else if (stage == 3) {
            stage = 4;
            GetComponent<Enemy>().takeDamage = false;
            animator.Play(Animator.StringToHash(aniPre+"Idle"));
            var em = particles.GetComponent<ParticleSystem>().emission;
            em.rateOverTime = 0;
            GetComponent<Rigidbody2D>().gravityScale = 0;
            // She hovers 2 s with gravity off, falls for 0.8 s, then floats again with gravity 0
            // for the doll phase.
            yield return new WaitForSeconds(2f);
            GetComponent<Rigidbody2D>().gravityScale = 300;
            yield return new WaitForSeconds(0.8f);
            var li = Instantiate(lightning);
            li.position = transform.position + new Vector3(0,80,0.1f);
            SoundEffects.Instance.MakeSound("hThunder");
            enemy.SetHealth(20);
            enemy.startingHealth = 20;
            GUIHelper.Instance.CastSpellcard("farmland_hina_20",spellcardFace);
            animator.Play(Animator.StringToHash(aniPre+"Spin"));
            GetComponent<Rigidbody2D>().gravityScale = 0;
            counter = 0;
            // Hinamatsuri darkens the screen, spawns the dolls and then sets state "Hinamatsuri",
            // which starts Update's firing block.
            StartCoroutine(Hinamatsuri());
            em.rateOverTime = 150;
            var sm = particles.GetComponent<ParticleSystem>().shape;
            sm.radius = 80;
            yield return new WaitForSeconds(3f);
            GetComponent<Enemy>().takeDamage = true;
        }
        else if (stage == 4) {
            stage = -1;
            GetComponent<Enemy>().takeDamage = false;
            animator.Play(Animator.StringToHash(aniPre+"Idle"));
            var em = particles.GetComponent<ParticleSystem>().emission;
            em.rateOverTime = 0;
            GetComponent<Rigidbody2D>().gravityScale = 300;
            GUIHelper.Instance.EndSpellcard();
            // Destroying the dolls here makes the dolls list invalid. Nothing reads it once stage
            // is -1.
            for (int i = 0; i < 5; i++) {
                Destroy(dolls[i].gameObject);
            }
            yield return new WaitForSeconds(0.5f);
            // Clears the darkness overlay that Hinamatsuri faded in.
            dark.GetComponent<SpriteRenderer>().color = new Color(0,0,0,0);
            var li = Instantiate(lightning);
            li.position = transform.position + new Vector3(0,80,0.1f);
            SoundEffects.Instance.MakeSound("hThunder");
            var em2 = desorb.GetComponent<ParticleSystem>().emission;
            GetComponent<Rigidbody2D>().gravityScale = 0;
            GetComponent<Velocity>().velocity = new Vector2(0,0);
            yield return new WaitForSeconds(0.5f);
            Queue<DialogueBox> q = new Queue<DialogueBox>();
            q.Enqueue(new DialogueBox("farmland_hina_17"));
            q.Enqueue(new DialogueBox("farmland_hina_18",DoneTalking));
            GUIHelper.Instance.StartDialogueSmallStop(q, transform.position+new Vector3(0,40,0));
            // Waits for the DoneTalking callback on the second dialogue box before the ascent
            // starts.
            while (intalkloop) {
                yield return new WaitForSeconds(0.01f);
            }
            animator.Play(Animator.StringToHash(aniPre+"Spin"));
            GetComponent<Velocity>().velocity = new Vector2(0,20);
            GetComponent<Velocity>().enabled = true;
            var sm2 = desorb.GetComponent<ParticleSystem>().shape;
            // Seven 0.6 s steps, 4.2 s in total, of rising at 20 with desorb particles and a
            // camera shake each step.
            for (int i = 0; i < 7; i++) {
                em2.rateOverTime = 200;
                sm2.radius = 150;
                yield return new WaitForSeconds(0.6f);
                CameraShake.Instance.Shake(2f);
            }
            GUIHelper.Instance.Screenflash(new Color(1,1,1,1));
            SoundEffects.Instance.MakeSound("hThunder");
            GetComponent<Velocity>().enabled = false;
            em2.rateOverTime = 0;
            GetComponent<Velocity>().velocity = new Vector2(0,0);
            GetComponent<Rigidbody2D>().gravityScale = 100;
            sprite.GetComponent<SpriteRenderer>().material = regularSprite;
            animator.Play(Animator.StringToHash(aniPre+"Idle"));
            yield return new WaitForSeconds(1f);
            // Switches back from the boss track to the level's music.
            PersistentDataManager.Instance.PlayMusic(GameFlow.level,true,true,1);
            Queue<DialogueBox> q2 = new Queue<DialogueBox>();
            q2.Enqueue(new DialogueBox("Ha.. Ha..."));
            q2.Enqueue(new DialogueBox("To dispell the misfortune with such speed..."));
            q2.Enqueue(new DialogueBox("Shrine maidens are a scary thing."));
            q2.Enqueue(new DialogueBox("Sanae, right?"));
            q2.Enqueue(new DialogueBox("Do me a favor, please."));
            q2.Enqueue(new DialogueBox("When you reach the god of the mountain,\nput an end to this awful storm.", Cutscene3Callback));
            // The dialogue anchor follows her x but is clamped between 3800 and 4011, with y 40
            // above her.
            GUIHelper.Instance.StartDialogueSmallStop(q2, new Vector3(Mathf.Max(Mathf.Min(transform.position.x,4011),3800),transform.position.y+40,transform.position.z));
        }
        // Re-arms the guard after any branch, including the final one.
        isalive = true;
    }
    /// <summary>
    /// Ends the fight UI, frees the arena walls and sets state "Dead" so Update stops the health
    /// bar and timers. C3 then grants the reward.
    /// </summary>
    void Cutscene3Callback() {
        GUIHelper.Instance.EndFight();
        wall1.GetComponent<BoxCollider2D>().enabled = false;
        wall2.GetComponent<BoxCollider2D>().enabled = false;
        state = "Dead";
        StartCoroutine(C3());
    }
    void DoneTalking2() {
        done = true;
    }
    IEnumerator C3() {
        // Spawns the light prefab 100 units above the player.
        var li = Instantiate(light, GameFlow.Instance.player.position + new Vector3(0,100,0), Quaternion.identity);
        yield return new WaitForSeconds(1f);
        Queue<DialogueBox> q2 = new Queue<DialogueBox>();
        q2.Enqueue(new DialogueBox("(Sanae gained the $power of faith%!)"));
        q2.Enqueue(new DialogueBox("(You can now dash with $right click%!)",DoneTalking2));
        GUIHelper.Instance.StartDialogueSmallStop(q2, GameFlow.Instance.player.position + new Vector3(0,40,0));
        // Polls until the DoneTalking2 callback fires on the last reward box.
        while (!done) {
            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(1f);
        // Marks the quest complete. Start reads this flag to skip the fight on later loads.
        GameFlow.quests[11].one = 1;
        GUIHelper.Instance.QuestComplete();
        GameFlow.Instance.player.GetComponent<Player>().canDash = true;
        GameFlow.Instance.ResetCamera();
        GameFlow.Instance.cameraHandler.GetComponent<CameraHandler>().SetFocusPosX(80);
        GetComponent<NPC>().enabled = true;
        GetComponent<NPC>().talkings = new List<string>();
        GetComponent<NPC>().talkings.Add("farmland_hina_10");
        GameFlow.Instance.canTalk = true;
    }
    /// <summary>
    /// Dialogue callback that releases the loop in NoHealth's final branch.
    /// </summary>
    void DoneTalking() {
        intalkloop = false;
    }
    /// <summary>
    /// Stage 2 attack: eight 0.05 s dash steps toward the player, each leaving an afterimage
    /// streak. A curtsy then fires six pairs of opposed bullets, each within ±15 degrees of 0 or
    /// 180.
    /// </summary>
    IEnumerator Scythe() {
        GetComponent<Rigidbody2D>().gravityScale = 0;
        GetComponent<Velocity>().enabled = true;
        animator.Play(Animator.StringToHash(aniPre+"Spin"));
        for (int i = 0; i < 8; i++) {
            // Velocity is eight times the offset to the player, recomputed each step, so she slows
            // as she closes in.
            GetComponent<Velocity>().velocity = 8*(new Vector2(GameFlow.Instance.player.position.x - transform.position.x, GameFlow.Instance.player.position.y - transform.position.y));
            yield return new WaitForSeconds(0.05f);
            var go = Instantiate(streak,transform.position+new Vector3(0,0,0.1f), Quaternion.identity);
            go.GetComponent<SpriteRenderer>().sprite = sprite.GetComponent<SpriteRenderer>().sprite;
            go.localScale = new Vector3(dir,1,1);
        }
        StartCoroutine(Channel());
        GetComponent<Velocity>().enabled = false;
        animator.Play(Animator.StringToHash(aniPre+"Curtsy"));
        yield return new WaitForSeconds(0.5f);
        SoundEffects.Instance.MakeSound("spiral");
        for (int i = 0; i < 6; i ++) {
            yield return new WaitForSeconds(0.05f);
            var go = Instantiate(blackBulletCombo,transform.position + new Vector3(0,0,0.01f), Quaternion.identity);
            go.GetComponent<Bullet>().speed = UnityEngine.Random.value * 200 + 200;
            go.eulerAngles = new Vector3(0,0,(UnityEngine.Random.value-0.5f)*30f);
            var go2 = Instantiate(blackBulletCombo,transform.position + new Vector3(0,0,0.01f), Quaternion.identity);
            go2.GetComponent<Bullet>().speed = UnityEngine.Random.value * 200 + 200;
            go2.eulerAngles = new Vector3(0,0,180+(UnityEngine.Random.value-0.5f)*30f);
            
        }
    }
    /// <summary>
    /// Stage 3 attack: ten 0.05 s dash steps toward a point 40 to 80 units above the player. Then
    /// it sets the flags that make Update fire the rotating slash bursts.
    /// </summary>
    IEnumerator Slash() {
        GetComponent<Rigidbody2D>().gravityScale = 0;
        GetComponent<Velocity>().enabled = true;
        animator.Play(Animator.StringToHash(aniPre+"Spin"));
        // One random height offset from 0 to 40 is picked per slash and kept for all ten steps.
        var adjustment = UnityEngine.Random.value*40;
        for (int i = 0; i < 10; i++) {
            GetComponent<Velocity>().velocity = 8*(new Vector2(GameFlow.Instance.player.position.x - transform.position.x, GameFlow.Instance.player.position.y + 40 + adjustment - transform.position.y));
            yield return new WaitForSeconds(0.05f);
            var go = Instantiate(streak,transform.position+new Vector3(0,0,0.1f), Quaternion.identity);
            go.GetComponent<SpriteRenderer>().sprite = sprite.GetComponent<SpriteRenderer>().sprite;
            go.localScale = new Vector3(dir,1,1);
        }
        SoundEffects.Instance.MakeSound("slash");
        StartCoroutine(Channel());
        GetComponent<Velocity>().enabled = false;
        twist = UnityEngine.Random.value < 0.5f;
        slashing = true;
        // Resetting slashcount here lets Update's burst limit of 21 apply to each slash.
        slashcount = 0;
    }
    /// <summary>
    /// Slash state shared with Update. twist picks the rotation direction, slashing turns on the
    /// bursts, and slashcount counts bursts.
    /// </summary>
    bool twist = false;
    bool slashing = false;
    float slashcount = 0;
    /// <summary>
    /// Stage 1 spellcard. She rises for 3 s while the typhoon fades in 80 units above. After that,
    /// every 0.2 s she drifts toward the player and drops three pairs of bullets, until stage
    /// changes.
    /// </summary>
    IEnumerator Typhoon() {
        GetComponent<Velocity>().enabled = true;
        transform.localPosition = new Vector3(transform.localPosition.x,-8.6f,transform.localPosition.z);
        var typhoonY = transform.position.y+80;
        var ty = SoundEffects.Instance.MakeSound("typhoon");
        typhoon = Instantiate(typhoonPrefab, new Vector3(transform.position.x, typhoonY, -2f), Quaternion.identity);
        // Alpha is i/40, so the typhoon sprite ends at 29/40, about 0.73 opacity, not fully
        // opaque.
        for (int i = 0; i < 30; i++) {
            animator.Play(Animator.StringToHash(aniPre+"Spin"));
            GetComponent<Velocity>().velocity = new Vector2(0,15);
            yield return new WaitForSeconds(0.1f);
            GetComponent<Velocity>().enabled = true;
            typhoon.Find("Sprite").GetComponent<SpriteRenderer>().color = new Color(1,1,1,i/40f);
        }
        while (stage == 1) {
            GetComponent<Velocity>().velocity = new Vector2(dir*20,0);
            // The typhoon keeps the y height fixed at spawn and only follows her x position.
            typhoon.position = new Vector3(transform.position.x, typhoonY, -2f);
            yield return new WaitForSeconds(0.2f);
            for (int i = 0; i < 3; i++) {
                var go2 = Instantiate(darkBullet,transform.position + new Vector3(0,-100,0), Quaternion.identity);
                go2.GetComponent<ShrinkOut>().delay = 1;
                // One bullet per pair launches from 100 units below her with an x velocity from
                // -50 to 50 and a y velocity of 200. It shrinks after 1 s.
                go2.GetComponent<Velocity>().velocity = new Vector2(UnityEngine.Random.value*100-50,200);
                var rand = UnityEngine.Random.value;
                // The other spawns 200 units above her, anywhere from -200 to 200 in x. The same
                // random value sets its angle, so the left edge aims at 230 and the right edge at
                // 310.
                var go = Instantiate(darkBullet, transform.position+new Vector3(rand*400-200,200,-0.1f), Quaternion.identity);
                go.GetComponent<Bullet>().speed = UnityEngine.Random.value*40+20;
                go.GetComponent<Bullet>().direction = rand*80-40+270;
                go.GetComponent<ShrinkOut>().delay = 10;
                SoundEffects.Instance.MakeSound("spiral");
            }
        }
        SoundEffects.Instance.FadeOut(ty,1);
    }
    /// <summary>
    /// Stage 4 spellcard. It darkens the screen over about 1.8 s (60×0.03 s), spawns five dolls and
    /// holds until stage leaves 4, then fades the curse sound.
    /// </summary>
    IEnumerator Hinamatsuri() {
        // "Channel" lets the timers run and facing update while the overlay darkens, without
        // triggering any stage's attack.
        state = "Channel";
        GetComponent<Rigidbody2D>().gravityScale = 300;
        var cu = SoundEffects.Instance.MakeSound("curse");
        for (int i = 0; i < 60; i ++) {
            GetComponent<Velocity>().enabled = true;
            yield return new WaitForSeconds(0.03f);
            // Alpha follows 1 - 7/i: 0 at i = 7, 0.5 at i = 14, about 0.88 at i = 59.
            dark.GetComponent<SpriteRenderer>().color = new Color(0,0,0,1-7f/i);
        }
        GetComponent<Rigidbody2D>().gravityScale = 0;
        state = "Hinamatsuri";
        dolls = new List<Transform>();
        for (int i = 0; i < 5; i++) {
            dolls.Add(Instantiate(hinadoll,new Vector3(transform.position.x + Mathf.Cos(Mathf.Deg2Rad*i*72)*120,transform.position.y + Mathf.Sin(Mathf.Deg2Rad*i*72)*120,0),Quaternion.identity));
            // Parented to her, but Update sets their world positions every frame anyway.
            dolls[i].parent = transform;
        }
        while (stage == 4) {
            yield return new WaitForSeconds(0.01f);
        }
        SoundEffects.Instance.FadeOut(cu,2);
    }
    /// <summary>
    /// Stage 0 attack. After a 1 s windup, she fires six bullets spaced time/6 apart, each from
    /// behind a point 200 units up and 100 units away from the player.
    /// </summary>
    IEnumerator Curtsy(float time) {
        state = "Curtsy";
        animator.Play(Animator.StringToHash(aniPre+"Curtsy"));
        yield return new WaitForSeconds(1);
        SoundEffects.Instance.MakeSound("missile");
        for (int i = 0; i < 6; i ++) {
            // The angle is taken before the wait, so each bullet aims where the player was one
            // interval earlier.
            var angle = Mathf.Rad2Deg*Mathf.Atan2(GameFlow.Instance.player.position.y - transform.position.y - 200, GameFlow.Instance.player.position.x - transform.position.x - dir*-100);
            yield return new WaitForSeconds(time/6);
            // The bullet starts 200 units back along its line from the offset point, with ±50 x
            // jitter. It travels through that point toward the player's earlier position.
            var go = Instantiate(darkBulletCombo,transform.position + new Vector3(dir*-100+ UnityEngine.Random.value*100-50,200,0) + new Vector3(-200*Mathf.Cos(angle*Mathf.Deg2Rad),-200*Mathf.Sin(angle*Mathf.Deg2Rad),0), Quaternion.identity);
            go.GetComponent<Bullet>().speed = UnityEngine.Random.value*200+200;
            go.eulerAngles = new Vector3(0,0,angle);
        }
        GetComponent<Velocity>().velocity = new Vector2(0,0);
        animator.Play(Animator.StringToHash(aniPre+"Idle"));
        GetComponent<Rigidbody2D>().velocity = new Vector2(0,0);
        state = "Idle";
    }
    /// <summary>
    /// Stage 0 attack. In 30 steps of time/30 she moves in a half-ellipse while spraying five slow
    /// bullets per step at angles from -45 to 225.
    /// </summary>
    IEnumerator Spin(float time) {
        state = "Spin";
        animator.Play(Animator.StringToHash(aniPre+"Spin"));
        SoundEffects.Instance.MakeSound("missile");
        for (int i = 0; i < 30; i ++) {
            var go = Instantiate(streak,transform.position+new Vector3(0,0,0.1f), Quaternion.identity);
            go.GetComponent<SpriteRenderer>().sprite = sprite.GetComponent<SpriteRenderer>().sprite;
            go.localScale = new Vector3(dir,1,1);
            yield return new WaitForSeconds(time/30);
            
            // The phase runs from π/2 to almost 3π/2. At step 0 the velocity is (0, 300), upward.
            // At step 15 it is (dir×400, 0), toward the player. At step 29 it is about (dir×42,
            // -298).
            GetComponent<Velocity>().velocity = new Vector2(-dir*400*Mathf.Cos(1.5708f+3.1416f*(i/30f)),300*Mathf.Sin(1.5708f+3.1416f*(i/30f)));
            for (int j = 0; j < 5; j++) {
                var otherGo = Instantiate(darkBullet,transform.position, Quaternion.identity);
                otherGo.GetComponent<Bullet>().speed = UnityEngine.Random.value*40+20;
                otherGo.GetComponent<Bullet>().direction = UnityEngine.Random.value*270-45;
            }
        }
        GetComponent<Velocity>().velocity = new Vector2(0,0);
        animator.Play(Animator.StringToHash(aniPre+"Idle"));
        GetComponent<Rigidbody2D>().velocity = new Vector2(0,0);
        state = "Idle";
    }
    /// <summary>
    /// Holds state away from the timer-advancing states for time seconds, then returns it to
    /// "Idle".
    /// </summary>
    IEnumerator NotIdle(float time) {
        state = "NotIdle";
        yield return new WaitForSeconds(time);
        state = "Idle";
    }
}
