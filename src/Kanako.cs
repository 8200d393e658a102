/*
 * Runs a multi-phase boss fight as one MonoBehaviour: a distance-triggered dialogue starts it,
 * then Update steps through the phases by the integer stage, and NoHealth advances stage whenever
 * health runs out. Each phase moves the boss by setting a target that the shared follow code
 * chases, and launches attack coroutines when a countdown counter passes zero. Attacks draw
 * bullets from a round-robin pool built in Start and spawn other prefabs directly. Coroutines and
 * Update share state through flags such as followingtarget, pausemove, flying, nextfly and done.
 * After the last phase a closing dialogue runs, the win is saved to a quest flag, and Start reads
 * that flag to show a calm post-fight scene on later loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Steamworks;

public class Kanako : MonoBehaviour
{
    public Sprite spellcardFace;
    public Sprite sunrisebg;
    public Sprite daybg;
    public Transform kanakobullet;

    public Transform waterbeam;
    public Transform streak;
    public Transform bigpillar;
    public Transform pillarfront;
    public Transform pillarplatform;
    public Transform typhoon;
    public Transform cloud;
    public Transform lightning;
    public Transform indicator;
    public Transform kanakobomb;
    public Transform pillarhoriz;

    public Transform smallPlat;
    
    /// <summary>
    /// Phase mode read by Update: "Cutscene" before the first meeting and during scripted intros,
    /// "Nothing" while the opening dialogue runs, "Idle" when attacks may fire, "Dead" after a
    /// saved win. Only "Idle" lets the counters advance.
    /// </summary>
    string state = "Cutscene";
    /// <summary>
    /// -1 before the fight, 0 to 7 for the fight phases, 8 once beaten, -10 when loaded after a
    /// saved win. Negative values skip all fight logic but keep the fall-reload check.
    /// </summary>
    int stage = -1;
    Enemy enemy;
    /// <summary>
    /// Facing sign, 1 or -1, written into the sprite's x scale every frame so the art mirrors
    /// toward the player.
    /// </summary>
    float dir = -1;
    public Transform sprite;
    public Transform bg;

    public Transform hitbox;

    public Transform light;
    public Transform plightkanako;
    public Transform plightplayer;

    public Transform pillar1;
    public Transform pillar2;
    public Transform pillar3;
    public Transform pillar4;
    public Transform secondary;
    public Transform primary;

    public Transform finalplat;

    public Transform cloudparticles;

    public Transform mountain;
    public Transform raingen;
    public Transform faithgen;

    public Sprite faithsprite;

    public Transform ec;

    public AudioClip bossbg;
    public AudioClip endbg;

    /// <summary>
    /// Scroll position used in phase 3, and the x that the boss and the decoration pillars are
    /// placed relative to (boss at screenslide - 1935).
    /// </summary>
    float screenslide = 1232;
    /// <summary>
    /// Extra height for phase 7; Update clamps it at zero with Mathf.Max, so negative values add
    /// nothing.
    /// </summary>
    float screenslidey = -100;

    public Transform moriyaback;

    /// <summary>
    /// When true the vertical bob angle targetfloat stops advancing, and in phases 2, 4 and 5 the
    /// horizontal sway stops too, so the boss holds still at its target.
    /// </summary>
    bool pausemove = false;
    /// <summary>
    /// While true, phase 2 re-aims the four pillars and any live beams at the player every frame;
    /// Cannon clears it to freeze the aim just before firing.
    /// </summary>
    bool moveaims = true;

    /// <summary>
    /// Phase angle in degrees of the horizontal sway; x = centre + 192 * sin(targetfloatx),
    /// advancing 10 degrees per second, so one full sway takes 36 seconds.
    /// </summary>
    float targetfloatx = 180;

    /// <summary>
    /// Resting angles, in degrees, that the four pillars ease toward; Cannon restores these same
    /// values after each volley.
    /// </summary>
    float targetpillar1 = 51;
    float targetpillar2 = 39;
    float targetpillar3 = 333;
    float targetpillar4 = 313;

    /// <summary>
    /// Beam objects created by Cannon; Update keeps them on their pillars while moveaims is set.
    /// </summary>
    public Transform beamaim1;
    public Transform beamaim2;
    public Transform beamaim3;
    public Transform beamaim4;

    /// <summary>
    /// Set by DoneTalking from the last box of a dialogue; coroutines poll it to know the dialogue
    /// has closed and must clear it before starting the next one.
    /// </summary>
    bool done = false;
    /// <summary>
    /// Guards against starting a second respawn or scene reload while one is in progress.
    /// </summary>
    bool respawning = false;
    Coroutine attack;

    /// <summary>
    /// When true, Update eases the boss toward target each frame; coroutines clear it whenever
    /// physics or the Velocity component should move the body instead.
    /// </summary>
    bool followingtarget = false;
    Vector2 target;
    /// <summary>
    /// Vertical bob angle in degrees: the follow target gets +20 * sin(targetfloat), advancing 50
    /// degrees per second unless pausemove, one bob every 7.2 seconds. Setting it to 270 starts the
    /// bob at its lowest point.
    /// </summary>
    float targetfloat = 0;

    /// <summary>
    /// Countdown timers in seconds, advanced only while state is "Idle". An attack fires when a
    /// counter goes above zero and resets it to a negative value, so -2 means the next attack comes
    /// two seconds later.
    /// </summary>
    float spellcounter1 = 0;
    float spellcounter2 = 0;
    float decorcounter1 = 0;

    /// <summary>
    /// nextfly is set by a smash that ends out of bounds or times out, so the next grounded attack
    /// in phase 3 returns to flight.
    /// </summary>
    bool spinsecondary = false;
    bool originaltarget = true;
    bool flying = true;

    /// <summary>
    /// Builds the bullet pool before anything can fire, then, if the win was already saved, skips
    /// the fight entirely and places the boss as a talking NPC on the daytime backdrop.
    /// </summary>
    void Start()
    {
        enemy = GetComponent<Enemy>();
        sprite.localScale = new Vector3(dir, 1, 1);

        // Create pooled objects for Bullet Style
        pooledBullets = new List<GameObject>();
        // Pool size is amountToPool, and GetPooledObject assumes the list length equals it for its
        // wrap-around.
        for (int i = 0; i < amountToPool; i++)
        {
            GameObject bullet = Instantiate(kanakobullet.gameObject);
            bullet.SetActive(false);
            pooledBullets.Add(bullet);
        }

        // Fight already won: show the post-fight scene
        if (GameFlow.quests[21].one == 1)
        {
            dir = -1;
            sprite.localScale = new Vector3(dir, 1, 1);
            GameFlow.Instance.SetCamera(1320, 1020, 6777, 6677);
            sprite.eulerAngles = new Vector3(0, 0, 0);
            targetfloat = 0;
            pausemove = true;
            followingtarget = true;
            transform.position = new Vector3(4765, 1023, 0.001f);
            target = new Vector2(4765, 1023);
            GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
            GetComponent<Rigidbody2D>().gravityScale = 0;
            sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoIdle"));
            bg.GetComponent<SpriteRenderer>().sprite = daybg;
            light.GetComponent<Light>().color = new Color(1, 1, 1, 1);
            bg.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
            state = "Dead";
            hitbox.GetComponent<Bullet>().type = Bullet.bullet_type.NEUTRAL;
            moriyaback.gameObject.SetActive(true);
            GetComponent<NPC>().enabled = true;
            // With the collider off and the hitbox NEUTRAL the boss can neither block nor hurt the
            // player; stage -10 keeps all phase branches in Update inactive.
            GetComponent<BoxCollider2D>().enabled = false;
            stage = -10;
        }
    }

    // Object Pooling

    public List<GameObject> pooledBullets;
    /// <summary>
    /// Set in the inspector; it is also the wrap limit for lastid, so it must match the number of
    /// pooled objects.
    /// </summary>
    public int amountToPool;
    /// <summary>
    /// Index where the next pool scan starts, so consecutive requests hand out objects in rotation.
    /// </summary>
    int lastid = 0;

    /// <summary>
    /// Scans the pool once starting at lastid and returns the first inactive bullet, reactivated
    /// with its grow, shrink and Bullet components reset and enabled. Example with 3 objects and
    /// lastid 1: it checks index 1, then 2, then 0, advancing lastid each step. If all are active
    /// it returns null, and callers read .transform directly on the result.
    /// </summary>
    public GameObject GetPooledObject()
    {
        if(lastid >= amountToPool)
        {
            lastid -= amountToPool;
        }
        // The loop counter n bounds the scan to one full pass; i is recomputed from the advanced
        // lastid with a modulo, so it wraps to 0 even though lastid itself can exceed the count
        // until the next wrap check.
        for (int n = 0, i = lastid; n < pooledBullets.Count; n++, i = lastid % pooledBullets.Count)
        {
            lastid++;
            if (!pooledBullets[i].activeInHierarchy)
            {
                pooledBullets[i].SetActive(true);
                // Resets must happen here because a reused bullet still carries the scale and
                // timers of its previous life.
                pooledBullets[i].GetComponent<GrowIn>().Reset();
                pooledBullets[i].GetComponent<GrowIn>().enabled = true;
                pooledBullets[i].GetComponent<ShrinkOut>().Reset();
                pooledBullets[i].GetComponent<ShrinkOut>().enabled = true;
                pooledBullets[i].GetComponent<Bullet>().enabled = true;
                return pooledBullets[i];
            }
        }
        // After a failed full pass lastid has moved on by the pool count, so it is pulled back
        // into range here as well.
        if (lastid >= amountToPool)
        {
            lastid -= amountToPool;
        }
        return null;
    }
    
    // End Object Pooling

    void Cutscene0Callback()
    {
        PersistentDataManager.Instance.SetClip(bossbg, 1);
        GUIHelper.Instance.ShowMusicname("~~Look to the Future, Child of the Wandering God!~~");
        stage = 0;
        state = "Idle";
        GameFlow.Instance.setTimeScale(1);
        enemy.SetHealth(10);
        enemy.startingHealth = 10;
        GUIHelper.Instance.StartFight();
        followingtarget = true;
        target = new Vector2(-705,1061);

        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoFloat"));
        GetComponent<Rigidbody2D>().gravityScale = 0;
        GetComponent<BoxCollider2D>().isTrigger = true;

        // First Streaming Shot comes two seconds after the fight starts.
        spellcounter1 = -2;
    }

    /// <summary>
    /// Each frame: handles the player leaving the arena, updates the health bar and pillar angles,
    /// ticks counters, checks for phase breaks, moves the boss toward its target and then runs the
    /// branch for the current stage.
    /// </summary>
    void Update()
    {

        // During the fight, the player falling below y 780 or straying more than 210 units
        // sideways from the camera triggers a respawn onto a fresh platform.
        if(GameFlow.Instance.player.position.y < 780 || GameFlow.Instance.player.position.x < GameFlow.Instance.camera.position.x - 210 || GameFlow.Instance.player.position.x > GameFlow.Instance.camera.position.x + 210)
        {
            if (!respawning)
            {
                if (stage >= 0)
                {
                    // StartCoroutine runs Respawn up to its first yield at once, so respawning is
                    // already true on the next frame and this cannot start twice.
                    StartCoroutine(Respawn());
                }
            }
        }

        // Outside the fight a fall below 600 reloads the level instead, saving the player's health
        // first so the reload keeps it.
        if (stage < 0)
        {
            if (GameFlow.Instance.player.position.y < 600 && !respawning)
            {
                respawning = true;
                GameFlow.Instance.SetPlayerPos(new Vector2(1824, 714));
                GameFlow.Instance.SetPlayerJump(false);
                GameFlow.playerhealth = GameFlow.Instance.player.GetComponent<Player>().getHealth();
                GameFlow.Instance.LoadScene("MoriyaLevel", ScreenFader.FadeType.Loading);
            }
        }


        sprite.localScale = new Vector3(dir, 1, 1);

        if (stage >= 0)
        {
            // Phase 3 is survived rather than damaged, so its bar shows empty.
            if(stage == 3)
            {
                GUIHelper.Instance.SetHealthbar(0);
            }
            else
            {
                GUIHelper.Instance.SetHealthbar(enemy.GetHealth() / (enemy.startingHealth * 1f));
            }

            // Move Pillars
            float pilspeed = 8;
            pillar1.eulerAngles -= new Vector3(0, 0, (pillar1.eulerAngles.z - (targetpillar1)) * GameFlow.Instance.gameplayDeltaTime() * pilspeed);
            pillar2.eulerAngles -= new Vector3(0, 0, (pillar2.eulerAngles.z - (targetpillar2)) * GameFlow.Instance.gameplayDeltaTime() * pilspeed);
            pillar3.eulerAngles -= new Vector3(0, 0, (pillar3.eulerAngles.z - (targetpillar3)) * GameFlow.Instance.gameplayDeltaTime() * pilspeed);
            pillar4.eulerAngles -= new Vector3(0, 0, (pillar4.eulerAngles.z - (targetpillar4)) * GameFlow.Instance.gameplayDeltaTime() * pilspeed);

            if (state == "Idle")
            {
                spellcounter1 += GameFlow.Instance.gameplayDeltaTime();
                spellcounter2 += GameFlow.Instance.gameplayDeltaTime();
                decorcounter1 += GameFlow.Instance.gameplayDeltaTime();
            }
        }

        // The time check keeps a phase break from being handled while gameplay time is stopped,
        // such as during a dialogue.
        if(enemy.GetHealth() <= 0 && GameFlow.Instance.gameplayDeltaTime() > 0)
        {
            NoHealth();
        }
        
        // Same proportional easing as the pillars, with speed 8 per second, toward target plus the
        // vertical bob.
        if (followingtarget)
        {
            float speed = 8;
            transform.position -= new Vector3((transform.position.x - target.x) * GameFlow.Instance.gameplayDeltaTime() * speed,
                (transform.position.y - (target.y + 20 * Mathf.Sin(targetfloat * Mathf.PI / 180))) * GameFlow.Instance.gameplayDeltaTime() * speed, 0);
            if (!pausemove)
            {
                targetfloat += GameFlow.Instance.gameplayDeltaTime() * 50;
            }
        }

        // Fires once: switching state to "Nothing" stops this check from matching again while the
        // dialogue runs with time stopped.
        if(stage == -1 && state == "Cutscene")
        {
            if(Mathf.Abs(GameFlow.Instance.player.position.x - transform.position.x) < 100)
            {
                if(Mathf.Abs(GameFlow.Instance.player.position.y - transform.position.y) < 200)
                {
                    state = "Nothing";
                    GameFlow.Instance.setTimeScale(0);
                    GameFlow.Instance.SetCamera(994, 994, 1282, 1182);
                    Queue<DialogueBox> cutsceneScript = new Queue<DialogueBox>();
                    cutsceneScript.Enqueue(new DialogueBox("Sanae..."));
                    cutsceneScript.Enqueue(new DialogueBox("So finally you made it."));
                    cutsceneScript.Enqueue(new DialogueBox("To challenge a god..."));
                    cutsceneScript.Enqueue(new DialogueBox("...that's the determination I like to see in a Moriya maiden."));
                    cutsceneScript.Enqueue(new DialogueBox("But this ends here."));
                    cutsceneScript.Enqueue(new DialogueBox("Gensokyo is no place for ordinary humans."));
                    cutsceneScript.Enqueue(new DialogueBox("I'll send you back myself!", Cutscene0Callback));
                    GUIHelper.Instance.StartDialogueSmallStop(cutsceneScript, transform.position + new Vector3(0, 40, 0));
                }
            }
        }

        // Stage 0
        if(stage == 0 && state == "Idle")
        {
            // Phase 0: sways around x -738 and fires a Streaming Shot volley every two seconds of
            // idle time.
            dir = Mathf.Sign(GameFlow.Instance.player.position.x - transform.position.x);

            targetfloatx += GameFlow.Instance.gameplayDeltaTime() * 10;
            target = new Vector2(-738 + 192 * Mathf.Sin(targetfloatx * Mathf.PI / 180), 1041);

            if (spellcounter1 > 0)
            {
                StartCoroutine(StreamingShot());
                spellcounter1 = -2;
            }
        }

        // Stage 1
        if (stage == 1 && state == "Idle")
        {
            dir = Mathf.Sign(GameFlow.Instance.player.position.x - transform.position.x);

            // Phase 1: same sway; Teleport randomises the sway angle, which moves the target, and
            // the counter gives it three seconds before the next one.
            targetfloatx += GameFlow.Instance.gameplayDeltaTime() * 10;
            if (originaltarget)
            {
                target = new Vector2(-738 + 192 * Mathf.Sin(targetfloatx * Mathf.PI / 180), 1041);
            }

            if (spellcounter1 > 0)
            {
                StartCoroutine(Teleport());
                spellcounter1 = -3;
            }
        }

        // Stage 2
        if (stage == 2 && state == "Idle")
        {
            // Phase 2: the four pillars track the player and Cannon fires beams along their aim.
            dir = Mathf.Sign(GameFlow.Instance.player.position.x - transform.position.x);

            if (!pausemove)
            {
                targetfloatx += GameFlow.Instance.gameplayDeltaTime() * 10;
            }
            target = new Vector2(-738 + 192 * Mathf.Sin(targetfloatx * Mathf.PI / 180), 1041);

            if (moveaims)
            {
                // atan2 gives the direction to the player in degrees; subtracting 90 matches the
                // angle to the pillar art and In360 brings it into 0-360. Example: player straight
                // to the right gives 0 - 90 = -90, stored as 270.
                targetpillar1 = In360(-90 + Mathf.Rad2Deg * Mathf.Atan2(GameFlow.Instance.player.position.y - pillar1.position.y, GameFlow.Instance.player.position.x - pillar1.position.x));
                targetpillar2 = In360(-90 + Mathf.Rad2Deg * Mathf.Atan2(GameFlow.Instance.player.position.y - pillar2.position.y, GameFlow.Instance.player.position.x - pillar2.position.x));
                targetpillar3 = In360(-90 + Mathf.Rad2Deg * Mathf.Atan2(GameFlow.Instance.player.position.y - pillar3.position.y, GameFlow.Instance.player.position.x - pillar3.position.x));
                targetpillar4 = In360(-90 + Mathf.Rad2Deg * Mathf.Atan2(GameFlow.Instance.player.position.y - pillar4.position.y, GameFlow.Instance.player.position.x - pillar4.position.x));

                // The beam sits 20 units out along the pillar's aim direction and turns with the
                // pillar's current, still-easing angle. Unity's overloaded null check also treats
                // destroyed beams as null, so they are skipped.
                if (beamaim1 != null)
                {
                    beamaim1.position = pillar1.position + new Vector3(Mathf.Cos((targetpillar1 + 90) * Mathf.PI / 180) * 20f, Mathf.Sin((targetpillar1 + 90) * Mathf.PI / 180) * 20f, -1);
                    beamaim1.eulerAngles = new Vector3(0,0,pillar1.eulerAngles.z + 90);
                }
                if (beamaim2 != null)
                {
                    beamaim2.position = pillar2.position + new Vector3(Mathf.Cos((targetpillar2 + 90) * Mathf.PI / 180) * 20f, Mathf.Sin((targetpillar2 + 90) * Mathf.PI / 180) * 20f, -1);
                    beamaim2.eulerAngles = new Vector3(0, 0, pillar2.eulerAngles.z + 90);
                }
                if (beamaim3 != null)
                {
                    beamaim3.position = pillar3.position + new Vector3(Mathf.Cos((targetpillar3 + 90) * Mathf.PI / 180) * 20f, Mathf.Sin((targetpillar3 + 90) * Mathf.PI / 180) * 20f, -1);
                    beamaim3.eulerAngles = new Vector3(0, 0, pillar3.eulerAngles.z + 90);
                }
                if (beamaim4 != null)
                {
                    beamaim4.position = pillar4.position + new Vector3(Mathf.Cos((targetpillar4 + 90) * Mathf.PI / 180) * 20f, Mathf.Sin((targetpillar4 + 90) * Mathf.PI / 180) * 20f, -1);
                    beamaim4.eulerAngles = new Vector3(0, 0, pillar4.eulerAngles.z + 90);
                }
            }

            if (spellcounter1 > 0)
            {
                StartCoroutine(Cannon());
                spellcounter1 = -2;
            }
        }

        // Stage 3
        if (stage == 3 && state == "Idle")
        {
            GetComponent<Enemy>().takeDamage = false;

            // The camera follows screenslide, which grows 50 units per second and 100 per second
            // past 3508. From 1232 that reaches 3508 after about 45.5 s and 6222 after about 27 s
            // more, when NoHealth moves to phase 4.
            GameFlow.Instance.SetCamera(994, 994, (int)screenslide, (int)screenslide);
            screenslide += GameFlow.Instance.gameplayDeltaTime() * 50;

            if (screenslide > 3508)
            {
                screenslide += GameFlow.Instance.gameplayDeltaTime() * 50;
            }
            if (screenslide > 6222)
            {
                NoHealth();
            }

            if (flying)
            {
                // While flying, the boss stays a fixed 1935 units behind the scroll value at
                // height 1041.
                target = new Vector3(screenslide - 1935, 1041, 0) * 1;
            }

            if (spellcounter1 > 0)
            {
                // In the air: 80 percent Smashdown, which lands the boss, otherwise the Circle
                // pillar fan. On the ground: Smashright, unless nextfly asks to take off again.
                if (flying)
                {
                    if (Random.value < 0.8f)
                    {
                        StartCoroutine(Smashdown());
                        spellcounter1 = -2.5f;
                    }
                    else
                    {
                        StartCoroutine(Circle());
                        spellcounter1 = -3;
                    }
                }
                else
                {
                    // Random.value is never below 0, so the choice here depends on nextfly alone.
                    if (Random.value < 0 || nextfly)
                    {
                        nextfly = false;
                        StartCoroutine(ReturnFlying());
                        spellcounter1 = -1f;
                    }
                    else
                    {
                        StartCoroutine(Smashright());
                        spellcounter1 = -1.5f;
                    }
                }
            }

            // Within two camera x ranges, a foreground pillar is spawned 300 units ahead of the
            // boss about once per second, lowered to y 900 three times in ten.
            if(decorcounter1 > 0)
            {
                if((GameFlow.Instance.cameraHandler.localPosition.x > 3000 && GameFlow.Instance.cameraHandler.localPosition.x < 3500)
                    || (GameFlow.Instance.cameraHandler.localPosition.x > 4975 && GameFlow.Instance.cameraHandler.localPosition.x < 5800))
                {
                    Transform pp = Instantiate(pillarfront, new Vector3(screenslide - 1935f + 300, 975, -5), Quaternion.identity);
                    if(Random.value < 0.3)
                    {
                        pp.position = new Vector3(screenslide - 1935f + 300, 900, -5);
                    }
                    decorcounter1 = -1f;
                }
            }
        }

        // Stage 4
        if(stage == 4 && state == "Idle")
        {
            target = new Vector3(4265 + 192 * Mathf.Sin(targetfloatx * Mathf.PI / 180), 1041, 0) * 1;
            if (!pausemove)
            {
                targetfloatx += GameFlow.Instance.gameplayDeltaTime() * 10;
            }
            if (spellcounter1 > 0)
            {
                StartCoroutine(Typhoon());
                spellcounter1 = -8;
            }
        }

        // Stage 5
        if (stage == 5 && state == "Idle")
        {
            target = new Vector3(4265 + 192 * Mathf.Sin(targetfloatx * Mathf.PI / 180), 1041, 0) * 1;
            if (!pausemove)
            {
                targetfloatx += GameFlow.Instance.gameplayDeltaTime() * 10;
            }
            if (spellcounter1 > 0)
            {
                StartCoroutine(Heaven());
                spellcounter1 = -2;
            }
        }

        // Stage 6
        if (stage == 6 && state == "Idle")
        {
            target = new Vector3(4265, 1041, 0) * 1;

            pausemove = false;

            targetfloatx += GameFlow.Instance.gameplayDeltaTime() * 10;

            if (spellcounter1 > 0)
            {
                StartCoroutine(MountainCall());
                spellcounter1 = -0.2f;
            }

            if (spellcounter2 > 0)
            {
                StartCoroutine(MountainHoriz());
                spellcounter2 = -4;
            }
        }

        // Stage 7
        if (stage == 7 && state == "Idle")
        {
            // Phase 7: the target and camera rise with positive screenslidey only. RainSmash fires
            // every two seconds and RainBlast every five.
            target = new Vector3(4265 + 192 * Mathf.Sin(targetfloatx * Mathf.PI / 180), 1041 + Mathf.Max(0, screenslidey), 0);

            targetfloatx += GameFlow.Instance.gameplayDeltaTime() * 10;
            GameFlow.Instance.SetCamera(994 + (int)Mathf.Max(0, screenslidey),
                994 + (int)Mathf.Max(0, screenslidey), 6272, 6172);

            if (spellcounter1 > 0)
            {
                StartCoroutine(RainSmash());
                spellcounter1 = -2;
            }

            if (spellcounter2 > 0)
            {
                StartCoroutine(RainBlast());
                spellcounter2 = -5;
            }
        }

        // Ending
        if(stage == 8 && !ended)
        {
            if(GameFlow.Instance.player.position.x > 4700)
            {
                ended = true;
                StartCoroutine(Conclusion());
            }
        }
    }

    /// <summary>
    /// Returns an out-of-bounds player to the camera centre after 0.4 s, calls Dmg with 0 on the
    /// player, stops its motion and spawns a small platform 30 units below so it has footing.
    /// </summary>
    IEnumerator Respawn()
    {
        respawning = true;
        yield return new WaitForSeconds(0.4f);

        GameFlow.Instance.player.GetComponent<Player>().Dmg(0f);
        GameFlow.Instance.player.position = new Vector3(GameFlow.Instance.camera.position.x,
            GameFlow.Instance.camera.position.y, 0);
        GameFlow.Instance.player.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
        
        Transform Tplat = Instantiate(smallPlat, GameFlow.Instance.player.position
            + new Vector3(0, -30, 1), Quaternion.identity);
        respawning = false;
    }

    /// <summary>
    /// Charges for one second, then fires a ring of 36 bullets at 10 degree steps and three more
    /// rings shifted by 5 degrees, 0.1 s apart, 144 bullets in all. Bullets fade on hitting solid
    /// ground.
    /// </summary>
    IEnumerator RainBlast()
    {
        SoundEffects.Instance.MakeSound("chargefast");
        var em = faithgen.GetComponent<ParticleSystem>().emission;
        em.rateOverTime = 200;
        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoFloatCast"));
        yield return new WaitForSeconds(0.7f);
        em.rateOverTime = 0;
        yield return new WaitForSeconds(0.3f);
        for (int i = 0; i < 36; i++)
        {
            Transform bullet = GetPooledObject().transform;
            bullet.position = transform.position;
            bullet.GetComponent<Bullet>().speed = 200;
            bullet.GetComponent<ShrinkOut>().fade_on_solid = true;
            float _dir = i * 10;
            bullet.GetComponent<Bullet>().setDirection(_dir);
        }
        SoundEffects.Instance.MakeSound("circle");

        for(int k = 0; k < 3; k++)
        {
            yield return new WaitForSeconds(0.1f);
            for (int i = 0; i < 36; i++)
            {
                Transform bullet = GetPooledObject().transform;
                bullet.position = transform.position;
                bullet.GetComponent<Bullet>().speed = 200;
                bullet.GetComponent<ShrinkOut>().fade_on_solid = true;
                float _dir = i * 10 + 5;
                bullet.GetComponent<Bullet>().setDirection(_dir);
            }
        }
    }

    /// <summary>
    /// Aims a pillar strike through a point within 50 units of the player along a random angle.
    /// Five indicators at 250, 200, 150, 100 and 50 units back along the line show the path first.
    /// </summary>
    IEnumerator RainSmash()
    {
        Vector3 pos = GameFlow.Instance.player.position + new Vector3((Random.value - 0.5f) * 100, (Random.value - 0.5f) * 100);
        float randangle = Random.value * 360;
        for (int i = 5; i > 0; i--)
        {
            yield return new WaitForSeconds(0.05f);
            Instantiate(indicator, pos + new Vector3(Mathf.Cos(randangle * Mathf.PI/180) * -50 * i,
                Mathf.Sin(randangle * Mathf.PI / 180) * -50 * i,
                0), Quaternion.identity);
        }

        yield return new WaitForSeconds(0.3f);

        // The pillar starts 1200 units back from the point and slides toward it along randangle,
        // with velocity and acceleration along the same direction.
        Transform pp = Instantiate(pillarhoriz, new Vector3(pos.x, pos.y, -1), Quaternion.identity);
        pp.position += new Vector3(Mathf.Cos(randangle * Mathf.PI / 180) * -1200,
                Mathf.Sin(randangle * Mathf.PI / 180) * -1200);
        pp.eulerAngles = new Vector3(0, 0, randangle);

        pp.GetComponent<Velocity>().velocity = new Vector2(Mathf.Cos(randangle * Mathf.PI / 180) * 40, Mathf.Sin(randangle * Mathf.PI / 180) * 40);
        pp.GetComponent<Velocity>().acceleration = new Vector2(Mathf.Cos(randangle * Mathf.PI / 180) * 10, Mathf.Sin(randangle * Mathf.PI / 180) * 10);

        yield return new WaitForSeconds(1.2f);

        CameraShake.Instance.Shake(10f);
        SoundEffects.Instance.MakeSound("pillar");

        // After 1.2 s it is snapped to 800 units back and stopped, so the strike always ends at
        // the same reach whatever the slide covered; two seconds later it accelerates back out the
        // way it came.
        pp.position = new Vector3(pos.x, pos.y, -1) + new Vector3(Mathf.Cos(randangle * Mathf.PI / 180) * -800,
                Mathf.Sin(randangle * Mathf.PI / 180) * -800);
        pp.GetComponent<Velocity>().velocity = new Vector2(0, 0);
        pp.GetComponent<Velocity>().acceleration = new Vector2(0, 0);

        yield return new WaitForSeconds(2f);
        pp.GetComponent<Velocity>().acceleration = new Vector2(-Mathf.Cos(randangle * Mathf.PI / 180) * 10, -Mathf.Sin(randangle * Mathf.PI / 180) * 10);
    }

    /// <summary>
    /// Fires five bullets, 0.3 s apart, in a row at a random height 920 to 980: either from x 4641
    /// heading left or from x 3934 heading right. A ShrinkOut delay of 15 lets them cross the whole
    /// span.
    /// </summary>
    IEnumerator MountainHoriz()
    {
        float height = Random.value * 60;
        if(Random.value < 0.5f)
        {
            for(int i = 0; i < 5; i++)
            {
                yield return new WaitForSeconds(0.3f);
                Transform bi = GetPooledObject().transform;
                bi.position = new Vector3(4641, 920 + height);
                bi.GetComponent<Bullet>().setDirection(180);
                bi.GetComponent<Bullet>().speed = 90;
                bi.GetComponent<ShrinkOut>().delay = 15;
                bi.GetComponent<ShrinkOut>().Reset();
            }
        }
        else
        {
            for (int i = 0; i < 5; i++)
            {
                yield return new WaitForSeconds(0.3f);
                Transform bi = GetPooledObject().transform;
                bi.position = new Vector3(3934, 920 + height);
                bi.GetComponent<Bullet>().setDirection(0);
                bi.GetComponent<Bullet>().speed = 90;
                bi.GetComponent<ShrinkOut>().delay = 15;
                bi.GetComponent<ShrinkOut>().Reset();
            }
        }
    }

    /// <summary>
    /// Drops a bomb at a random spot 100 to 300 units to one side and 50 to 150 below the boss,
    /// shown by an indicator half a second before.
    /// </summary>
    IEnumerator MountainCall()
    {
        Vector3 adjust = new Vector3((Random.value - 0.5f) * 200 , (Random.value - 0.5f) * 100 - 100, 0);
        if (Random.value < 0.5f)
        {
            adjust += new Vector3(200, 0, 0);
        }
        else
        {
            adjust += new Vector3(-200, 0, 0);
        }
        Vector3 pos = transform.position + adjust;
        Instantiate(indicator, pos, Quaternion.identity);
        yield return new WaitForSeconds(0.5f);
        Transform kbomb = Instantiate(kanakobomb, pos, Quaternion.identity);
        SoundEffects.Instance.MakeSound("missile");
        yield return new WaitForSeconds(0.5f);
        // Half a second after the bomb, five bullets scatter within 20 units of it and fly at 90
        // units per second toward a point 40 above the boss. Their ShrinkOut delay is that
        // distance / 90 minus 0.2, so they vanish just before arriving: 180 units gives 1.8 s.
        for (int i = 0; i < 5; i++)
        {
            Transform bullet = GetPooledObject().transform;
            bullet.position = pos + new Vector3((Random.value-0.5f)*40 , (Random.value - 0.5f) * 40);
            bullet.GetComponent<Bullet>().setDirection(Mathf.Rad2Deg * Mathf.Atan2(transform.position.y - bullet.position.y + 40, transform.position.x - bullet.position.x));
            bullet.GetComponent<Bullet>().speed = 90;
            bullet.GetComponent<ShrinkOut>().delay = Mathf.Sqrt(Mathf.Pow(transform.position.y - bullet.position.y + 40, 2) + Mathf.Pow(transform.position.x - bullet.position.x, 2)) / 90f - 0.2f;
            bullet.GetComponent<ShrinkOut>().Reset();
        }
        mountainrotation += 1.5f;
    }

    public LayerMask lightningmask;

    float mountainrotation = 0;

    bool ended = false;

    /// <summary>
    /// Locks the player's position once, marks ten impact points at y 910 that close in from 150
    /// units to one side, random left or right, in 15 unit steps, then strikes them in the same
    /// order.
    /// </summary>
    IEnumerator Heaven()
    {
        List<Vector2> hits = new List<Vector2>();
        Vector3 ppos = GameFlow.Instance.player.position;
        bool left = (Random.value < 0.5f);

        SoundEffects.Instance.MakeSound("warning");

        for (int i = 0; i < 10; i++)
        {
            yield return new WaitForSeconds(0.1f);

            Vector3 pos = ppos + new Vector3((10 - i) * 15, 0, 0);
            if (left)
            {
                pos = ppos + new Vector3((10 - i) * -15, 0, 0);
            }
            Vector3 dir = Vector3.Normalize(pos - transform.position);

            hits.Add(new Vector3(pos.x, 910, 1));

            Instantiate(indicator, new Vector3(pos.x, 910, -1), Quaternion.identity);
        }

        yield return new WaitForSeconds(0.5f);

        // Each bolt runs from the boss to its stored point: the hitbox sits at the midpoint, is
        // turned along the line with atan2, and is as long as the distance and 20 units thick.
        for (int i = 0; i < 10; i++)
        {
            yield return new WaitForSeconds(0.1f);
            Transform li = Instantiate(lightning);
            li.Find("LightningStart").position = new Vector3(transform.position.x, transform.position.y, 1);
            li.Find("LightningEnd").position = hits[i];
            li.Find("Hitbox").position = new Vector3(0.5f * (transform.position.x + hits[i].x), 0.5f * (transform.position.y + hits[i].y), 1);
            li.Find("Hitbox").eulerAngles = new Vector3(0, 0, Mathf.Rad2Deg * Mathf.Atan2(transform.position.y - hits[i].y, transform.position.x - hits[i].x));
            li.Find("Hitbox").GetComponent<BoxCollider2D>().size = new Vector2(Mathf.Sqrt(Mathf.Pow(transform.position.y - hits[i].y, 2) + Mathf.Pow(transform.position.x - hits[i].x, 2)), 20);
            SoundEffects.Instance.MakeSound("hThunder");
        }
    }

    /// <summary>
    /// Sends a pillar platform in from the right at x 4646 or, mirrored, from the left at x 3884
    /// along fixed angles in radians, and waits until its x passes 4101 or 4358.
    /// </summary>
    IEnumerator Typhoon()
    {
        bool left = (Random.value < 0.5f);

        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoFloatCast"));
        Transform pp = Instantiate(pillarplatform, new Vector3(4646, 987, -1), Quaternion.identity);
        pp.GetComponent<Velocity>().velocity = new Vector2(Mathf.Cos(3.31612563f) * 40, Mathf.Sin(3.31612563f) * 40);
        pp.GetComponent<Velocity>().acceleration = new Vector2(Mathf.Cos(3.31612563f) * 10, Mathf.Sin(3.31612563f) * 10);
        if (left)
        {
            pp.position = new Vector3(3884, 987, -1);
            pp.GetComponent<Velocity>().velocity = new Vector2(Mathf.Cos(6.108652f) * 40, Mathf.Sin(6.108652f) * 40);
            pp.GetComponent<Velocity>().acceleration = new Vector2(Mathf.Cos(6.108652f) * 10, Mathf.Sin(6.108652f) * 10);

            pp.localScale = new Vector3(-1, 1, 1);

            while (pp.position.x < 4358)
            {
                yield return null;
            }
        }
        else
        {
            while (pp.position.x > 4101)
            {
                yield return null;
            }
        }

        // The platform is stopped, then the boss stops following and drops with gravity on and a
        // solid collider, so it lands rather than passing through.
        pp.GetComponent<Velocity>().velocity = new Vector2(0, 0);
        pp.GetComponent<Velocity>().acceleration = new Vector2(0, 0);

        CameraShake.Instance.Shake(10f);
        SoundEffects.Instance.MakeSound("pillar");

        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoIdle"));
        GetComponent<Rigidbody2D>().gravityScale = 60;
        GetComponent<BoxCollider2D>().isTrigger = false;
        followingtarget = false;
        yield return new WaitForSeconds(0.4f);
        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoCast"));
        yield return new WaitForSeconds(1f);
        // Two typhoons spawn 77 units above the boss heading in near-opposite directions, the pair
        // chosen to match the side the platform came from.
        Transform t1 = Instantiate(typhoon, transform.position + new Vector3(0, 77, 0), Quaternion.identity);
        t1.GetComponent<Bullet>().direction = 190;
        Transform t2 = Instantiate(typhoon, transform.position + new Vector3(0, 77, 0), Quaternion.identity);
        t2.GetComponent<Bullet>().direction = 10;
        SoundEffects.Instance.MakeSound("hurricane");
        if (left)
        {
            t2.GetComponent<Bullet>().direction = 170;
            t1.GetComponent<Bullet>().direction = 350;
        }

        // After three seconds the boss floats again and the platform is given its entry
        // acceleration once more, then destroyed three seconds later.
        yield return new WaitForSeconds(3);

        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoFloat"));
        GetComponent<Rigidbody2D>().gravityScale = 0;
        GetComponent<BoxCollider2D>().isTrigger = true;
        followingtarget = true;

        pp.GetComponent<Velocity>().acceleration = new Vector2(Mathf.Cos(3.31612563f) * 10, Mathf.Sin(3.31612563f) * 10);
        if (left)
        {
            pp.GetComponent<Velocity>().acceleration = new Vector2(Mathf.Cos(6.108652f) * 10, Mathf.Sin(6.108652f) * 10);
        }

        yield return new WaitForSeconds(3);
        Destroy(pp.gameObject);
    }
    /// <summary>
    /// Shows or hides the four pillar sprites together without touching their objects or their
    /// aiming.
    /// </summary>
    public void SetPillarVisible(bool vis)
    {
        pillar1.GetComponent<SpriteRenderer>().enabled = vis;
        pillar2.GetComponent<SpriteRenderer>().enabled = vis;
        pillar3.GetComponent<SpriteRenderer>().enabled = vis;
        pillar4.GetComponent<SpriteRenderer>().enabled = vis;
    }

    /// <summary>
    /// Turns the boss into a hazard, faces the player and aims the body along the line to them,
    /// then over 1.3 s spawns three big pillars fanned at -30, 0 and +30 degrees from that line.
    /// </summary>
    IEnumerator Circle()
    {
        hitbox.GetComponent<Bullet>().type = Bullet.bullet_type.ENEMY;
        GetComponent<BoxCollider2D>().isTrigger = true;
        secondary.gameObject.SetActive(true);
        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoCircle"), -1, 0);
        dir = Mathf.Sign(GameFlow.Instance.player.position.x - transform.position.x);
        sprite.localScale = new Vector3(dir, 1, 1);
        float angle = Mathf.Atan2(GameFlow.Instance.player.position.y - transform.position.y, GameFlow.Instance.player.position.x - transform.position.x);
        // When facing left the sprite is mirrored, so 180 is added to keep the mirrored art
        // pointing at the player.
        if (dir == 1)
        {
            transform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);
        }
        else
        {
            transform.eulerAngles = new Vector3(0, 0, 180 + angle * Mathf.Rad2Deg);
        }
        yield return new WaitForSeconds(0.7f);
        Transform bp = Instantiate(bigpillar, transform.position + new Vector3(0, 0, 0.1f), Quaternion.identity);
        transform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);
        bp.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg - 30);
        yield return new WaitForSeconds(0.5f);
        bp = Instantiate(bigpillar, transform.position + new Vector3(0, 0, 0.1f), Quaternion.identity);
        // The body is turned 30 degrees ahead of each pillar, so it leads the sweep.
        transform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg + 30);
        bp.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);
        yield return new WaitForSeconds(0.5f);
        bp = Instantiate(bigpillar, transform.position + new Vector3(0, 0, 0.1f), Quaternion.identity);
        transform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg + 60);
        bp.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg + 30);
        yield return new WaitForSeconds(0.3f);
        secondary.gameObject.SetActive(false);
        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoFloat"), -1, 0);
        transform.eulerAngles = new Vector3(0, 0, 0);
        dir = Mathf.Sign(GameFlow.Instance.player.position.x - transform.position.x);
        sprite.localScale = new Vector3(dir, 1, 1);
    }

    /// <summary>
    /// Lets Smashdown's wait loop stop when the body hits the Solid layer; Smashdown clears the
    /// flag before each dive.
    /// </summary>
    void OnCollisionEnter2D(Collision2D coll)
    {

        if (coll.collider.gameObject.layer == LayerMask.NameToLayer("Solid"))
        {
            collided = true;
        }

    }

    bool collided = false;

    /// <summary>
    /// Grounded dash: faces the player, calls Enemy.Knockback, then waits through five short steps,
    /// stopping early if within 50 units of the player.
    /// </summary>
    IEnumerator Smashright()
    {
        hitbox.GetComponent<Bullet>().type = Bullet.bullet_type.ENEMY;
        
        followingtarget = false;
        dir = Mathf.Sign(GameFlow.Instance.player.position.x - transform.position.x);
        sprite.localScale = new Vector3(dir, 1, 1);
        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoSmashright"));

        yield return new WaitForSeconds(0.4f);

        GetComponent<Enemy>().Knockback(-1, new Vector2(dir * -40, 0));

        // Each step waits 0.032 s, so the dash lasts at most about 0.16 s; near the player the
        // body stops and the step only waits a frame.
        for (int i = 0; i < 5; i++)
        {
            // Smash checker for player
            if(Mathf.Abs(transform.position.x - GameFlow.Instance.player.position.x) < 50)
            {
                GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
                yield return new WaitForSeconds(0f);
            }
            else
            {
                yield return new WaitForSeconds(0.032f);
            }
        }

        // Gravity and a solid collider for 0.7 s let the boss land after the dash; it then returns
        // to a weightless trigger.
        GetComponent<Rigidbody2D>().gravityScale = 60;
        GetComponent<BoxCollider2D>().isTrigger = false;
        CameraShake.Instance.Shake(10f);
        SoundEffects.Instance.MakeSound("pillar");
        GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
        yield return new WaitForSeconds(0.7f);
        GetComponent<Rigidbody2D>().gravityScale = 0;
        GetComponent<BoxCollider2D>().isTrigger = true;

        // Ending below 800, above 1200 or more than 300 units from its scroll position sets
        // nextfly, so the next grounded pick is ReturnFlying.
        if (transform.position.y < 800 || transform.position.x < screenslide - 1935 - 300 || 
            transform.position.x > screenslide - 1935 + 300 || transform.position.y > 1200)
        {
            nextfly = true;
        }
    }

    bool nextfly = false;

    /// <summary>
    /// Rises toward a point 40 units above normal flight height for 0.4 s, then dives at 300 units
    /// per second toward where the player was at that moment. flying is cleared so phase 3 picks
    /// grounded attacks next.
    /// </summary>
    IEnumerator Smashdown()
    {
        hitbox.GetComponent<Bullet>().type = Bullet.bullet_type.ENEMY;
        
        followingtarget = true;
        flying = false;
        dir = 1;
        sprite.localScale = new Vector3(dir, 1, 1);
        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoSmashdown"));
        target = new Vector3(screenslide - 1935, 1081, 0);
        targetfloat = 0;
        yield return new WaitForSeconds(0.4f);
        followingtarget = false;
        float angle = Mathf.Atan2(GameFlow.Instance.player.position.y - transform.position.y, GameFlow.Instance.player.position.x - transform.position.x);
        sprite.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);
        GetComponent<Velocity>().enabled = true;
        GetComponent<Velocity>().velocity = new Vector2(300 * Mathf.Cos(angle), 300 * Mathf.Sin(angle));
        collided = false;
        GetComponent<BoxCollider2D>().isTrigger = false;
        // The dive ends on touching Solid ground or after about one second: count rises 0.03 per
        // 0.03 s wait, so about 34 checks.
        float count = 0;
        while (!collided && count <= 1)
        {
            count += 0.03f;
            yield return new WaitForSeconds(0.03f);
        }
        GetComponent<BoxCollider2D>().isTrigger = true;
        CameraShake.Instance.Shake(10f);
        SoundEffects.Instance.MakeSound("pillar");
        SoundEffects.Instance.MakeSound("exuprosion");
        dir = Mathf.Sign(GameFlow.Instance.player.position.x - transform.position.x);
        sprite.localScale = new Vector3(dir, 1, 1);
        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoSmashdownRecover"));
        GetComponent<Velocity>().enabled = false;
        GetComponent<Rigidbody2D>().gravityScale = 0;
        GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
        sprite.eulerAngles = new Vector3(0, 0, 0);
        flying = false;
        // A dive that timed out or ended out of bounds sets nextfly so the boss takes off again
        // next.
        if (count > 1 || transform.position.y < 800 || transform.position.x < screenslide - 1935 - 300 ||
            transform.position.y > 1200)
        {
            nextfly = true;
        }
    }

    /// <summary>
    /// Takes off again: turns off the Velocity mover and gravity, makes the hitbox harmless, clamps
    /// height into 800 to 1200 and resumes following the phase 3 target.
    /// </summary>
    IEnumerator ReturnFlying()
    {
        GetComponent<Velocity>().enabled = false;
        GetComponent<Rigidbody2D>().gravityScale = 0;
        GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
        sprite.eulerAngles = new Vector3(0, 0, 0);
        hitbox.GetComponent<Bullet>().type = Bullet.bullet_type.NEUTRAL;
        if (transform.position.y < 800)
        {
            transform.position = new Vector3(transform.position.x, 800, transform.position.z);
            GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
        }
        if (transform.position.y > 1200)
        {
            transform.position = new Vector3(transform.position.x, 1200, transform.position.z);
            GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
        }
        flying = true;
        followingtarget = true;
        
        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoFloat"));
        yield return new WaitForSeconds(0.1f);
    }

    /// <summary>
    /// Pillars track the player for 0.3 s, beams appear on all four, tracking goes on for 0.4 s and
    /// then freezes. The boss holds still for 0.3 s before the pillars ease back to rest.
    /// </summary>
    IEnumerator Cannon()
    {
        SoundEffects.Instance.MakeSound("cannon");
        moveaims = true;

        yield return new WaitForSeconds(0.3f);
        // Each single-pass loop creates one beam at the same 20 unit offset that Update uses to
        // keep it in place while moveaims is set.
        for (int i = 0; i < 1; i++)
        {
            beamaim1 = Instantiate(waterbeam, pillar1.position + new Vector3(Mathf.Cos((targetpillar1 + 90) * Mathf.PI / 180) * 20f, Mathf.Sin((targetpillar1 + 90) * Mathf.PI / 180) * 20f, -1), Quaternion.identity);
            beamaim1.eulerAngles = new Vector3(0, 0, pillar1.eulerAngles.z + 90);
        }
        for (int i = 0; i < 1; i++)
        {
            beamaim2 = Instantiate(waterbeam, pillar2.position + new Vector3(Mathf.Cos((targetpillar2 + 90) * Mathf.PI / 180) * 20f, Mathf.Sin((targetpillar2 + 90) * Mathf.PI / 180) * 20f, -1), Quaternion.identity);
            beamaim2.eulerAngles = new Vector3(0, 0, pillar2.eulerAngles.z + 90);
        }
        for (int i = 0; i < 1; i++)
        {
            beamaim3 = Instantiate(waterbeam, pillar3.position + new Vector3(Mathf.Cos((targetpillar3 + 90) * Mathf.PI / 180) * 20f, Mathf.Sin((targetpillar3 + 90) * Mathf.PI / 180) * 20f, -1), Quaternion.identity);
            beamaim3.eulerAngles = new Vector3(0, 0, pillar3.eulerAngles.z + 90);
        }
        for (int i = 0; i < 1; i++)
        {
            beamaim4 = Instantiate(waterbeam, pillar4.position + new Vector3(Mathf.Cos((targetpillar4 + 90) * Mathf.PI / 180) * 20f, Mathf.Sin((targetpillar4 + 90) * Mathf.PI / 180) * 20f, -1), Quaternion.identity);
            beamaim4.eulerAngles = new Vector3(0, 0, pillar4.eulerAngles.z + 90);
        }

        yield return new WaitForSeconds(0.4f);
        moveaims = false;

        followingtarget = false;

        yield return new WaitForSeconds(0.3f);
        followingtarget = true;

        targetpillar1 = 51;
        targetpillar2 = 39;
        targetpillar3 = 333;
        targetpillar4 = 313;
    }

    /// <summary>
    /// Maps degrees into 0 to 360 by adding 360 before the remainder. C# % keeps the sign, so
    /// inputs must be at least -360; atan2 minus 90 gives -270 to 90, which fits.
    /// </summary>
    float In360(float inp)
    {
        return (inp + 360) % 360;
    }

    /// <summary>
    /// Fires 15 volleys 0.05 s apart; each volley sends one bullet from each of four points around
    /// the body, mirrored by dir, each aimed from its own point at the player, 60 bullets per call.
    /// </summary>
    IEnumerator StreamingShot()
    {
        SoundEffects.Instance.MakeSound("stream");

        for (int i = 0; i < 15; i++)
        {
            yield return new WaitForSeconds(0.05f);
            for (int j = 0; j < 1; j++)
            {
                Transform bullet = GetPooledObject().transform;
                bullet.position = transform.position + new Vector3(20 * dir, 20, 0);
                bullet.GetComponent<Bullet>().speed = 90;
                float _dir = Mathf.Rad2Deg * Mathf.Atan2(GameFlow.Instance.player.position.y - transform.position.y - 20, GameFlow.Instance.player.position.x - transform.position.x - 20 * dir);
                bullet.GetComponent<Bullet>().setDirection(_dir);
            }
            for (int j = 0; j < 1; j++)
            {
                Transform bullet = GetPooledObject().transform;
                bullet.position = transform.position + new Vector3(27 * dir, 2, 0);
                bullet.GetComponent<Bullet>().speed = 90;
                float _dir = Mathf.Rad2Deg * Mathf.Atan2(GameFlow.Instance.player.position.y - transform.position.y - 2, GameFlow.Instance.player.position.x - transform.position.x - 27 * dir);
                bullet.GetComponent<Bullet>().setDirection(_dir);
            }
            for (int j = 0; j < 1; j++)
            {
                Transform bullet = GetPooledObject().transform;
                bullet.position = transform.position + new Vector3(-20 * dir, 20, 0);
                bullet.GetComponent<Bullet>().speed = 90;
                float _dir = Mathf.Rad2Deg * Mathf.Atan2(GameFlow.Instance.player.position.y - transform.position.y - 20, GameFlow.Instance.player.position.x - transform.position.x + 20 * dir);
                bullet.GetComponent<Bullet>().setDirection(_dir);
            }
            for (int j = 0; j < 1; j++)
            {
                Transform bullet = GetPooledObject().transform;
                bullet.position = transform.position + new Vector3(-27 * dir, 2, 0);
                bullet.GetComponent<Bullet>().speed = 90;
                float _dir = Mathf.Rad2Deg * Mathf.Atan2(GameFlow.Instance.player.position.y - transform.position.y - 2, GameFlow.Instance.player.position.x - transform.position.x + 27 * dir);
                bullet.GetComponent<Bullet>().setDirection(_dir);
            }
        }
    }

    /// <summary>
    /// Casts for one second, then makes the hitbox harmless and randomises the sway angle so the
    /// follow code glides the boss to a new x. After another second it becomes harmful again.
    /// </summary>
    IEnumerator Teleport()
    {
        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoFloatCast"));

        yield return new WaitForSeconds(1f);
        SoundEffects.Instance.MakeSound("gtgfast");

        hitbox.GetComponent<Bullet>().type = Bullet.bullet_type.NEUTRAL;
        targetfloatx = Random.value * 360;

        yield return new WaitForSeconds(1f);
        hitbox.GetComponent<Bullet>().type = Bullet.bullet_type.ENEMY;

        // The stage can change during the two seconds of waiting, so the ring only fires if phase
        // 1 is still running.
        if(stage == 1)
        {
            BulletCircle();
        }
    }

    /// <summary>
    /// Four rings of ten bullets at 36 degree steps, one from each of the four points used by
    /// StreamingShot, at speed 150.
    /// </summary>
    void BulletCircle()
    {
        SoundEffects.Instance.MakeSound("circle");
        for (int i = 0; i < 10; i++)
        {
            Transform bullet = GetPooledObject().transform;
            bullet.position = base.transform.position + new Vector3(20 * dir, 20, 0);
            bullet.GetComponent<Bullet>().speed = 150;
            bullet.GetComponent<Bullet>().setDirection(36 * i);
        }
        for (int i = 0; i < 10; i++)
        {
            Transform bullet = GetPooledObject().transform;
            bullet.position = base.transform.position + new Vector3(27 * dir, 2, 0);
            bullet.GetComponent<Bullet>().speed = 150;
            bullet.GetComponent<Bullet>().setDirection(36 * i);
        }
        for (int i = 0; i < 10; i++)
        {
            Transform bullet = GetPooledObject().transform;
            bullet.position = base.transform.position + new Vector3(-20 * dir, 20, 0);
            bullet.GetComponent<Bullet>().speed = 150;
            bullet.GetComponent<Bullet>().setDirection(36 * i);
        }
        for (int i = 0; i < 10; i++)
        {
            Transform bullet = GetPooledObject().transform;
            bullet.position = base.transform.position + new Vector3(-27 * dir, 2, 0);
            bullet.GetComponent<Bullet>().speed = 150;
            bullet.GetComponent<Bullet>().setDirection(36 * i);
        }
    }

    /// <summary>
    /// Five seconds of invulnerability after a phase break.
    /// </summary>
    IEnumerator NoDamage()
    {
        GetComponent<Enemy>().takeDamage = false;
        yield return new WaitForSeconds(5);
        GetComponent<Enemy>().takeDamage = true;
    }

    /// <summary>
    /// Advances to the next phase with new health and counters. Health by phase: 10, 8, 10, 10
    /// (timed), 30, 10, 10, 20. Phases 3, 4 and 7 hand their intros to Sunrise, Daytime and
    /// Rainstart, and phase 7's break runs End instead of invulnerability.
    /// </summary>
    void NoHealth()
    {
        if(stage != 7)
        {
            StartCoroutine(NoDamage());
        }

        if (stage == 0)
        {
            stage = 1;
            enemy.SetHealth(8);
            enemy.startingHealth = 8;
            spellcounter1 = -3;
            GUIHelper.Instance.CastSpellcard("Ritual ~Wind God's Domain~", spellcardFace);
        }
        else if (stage == 1)
        {
            stage = 2;
            enemy.SetHealth(10);
            enemy.startingHealth = 10;
            spellcounter1 = -3;
            GUIHelper.Instance.CastSpellcard("Innovation ~Onbashira Cannon~", spellcardFace);
        }
        else if (stage == 2)
        {
            stage = 3;
            enemy.SetHealth(10);
            enemy.startingHealth = 10;
            spellcounter1 = -3;
            GUIHelper.Instance.EndSpellcard();
            StartCoroutine(Sunrise());
        }
        else if (stage == 3)
        {
            stage = 4;
            enemy.SetHealth(30);
            enemy.startingHealth = 30;
            StartCoroutine(Daytime());
            // Daytime keeps state at "Cutscene" while it runs, and this ten second countdown only
            // starts ticking after it.
            spellcounter1 = -10;
        }
        else if (stage == 4)
        {
            stage = 5;
            enemy.SetHealth(10);
            enemy.startingHealth = 10;
            GUIHelper.Instance.CastSpellcard("Judgement ~Heaven Overlooking the World~", spellcardFace);
            cloudparticles.gameObject.SetActive(true);
        }
        else if (stage == 5)
        {
            stage = 6;
            spellcounter2 = 0;
            enemy.SetHealth(10);
            enemy.startingHealth = 10;
            GUIHelper.Instance.CastSpellcard("Master Plan ~Mountain of Faith~", spellcardFace);
            // Half-transparent mountain backdrop marks phase 6; End makes it invisible again.
            mountain.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, .5f);
        }
        else if (stage == 6)
        {
            stage = 7;
            spellcounter2 = 0;
            enemy.SetHealth(20);
            enemy.startingHealth = 20;
            // The first RainBlast comes eight seconds into phase 7.
            spellcounter2 = -8;
            GUIHelper.Instance.CastSpellcard("Ending `Shelter from the Rain`", spellcardFace);
            StartCoroutine(Rainstart());
        }
        else if (stage == 7)
        {
            stage = 8;
            StartCoroutine(End());
        }
    }

    /// <summary>
    /// Defeat sequence: stops music, rain, clouds and the fight UI, makes the hitbox harmless, then
    /// sets off 20 small explosions around the body, 0.1 s apart, each with a white flash on the
    /// sprite material.
    /// </summary>
    IEnumerator End()
    {
        PersistentDataManager.Instance.PlayMusic("KanakoFight2", true, true, 1);
        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoDead"));
        SoundEffects.Instance.MakeSound("flash");
        GUIHelper.Instance.Screenflash(new Color(1, 1, 1, 1));
        SoundEffects.Instance.MakeSound("Hit");
        SoundEffects.Instance.MakeSound("hThunder");
        pausemove = true;
        mountain.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
        GUIHelper.Instance.EndSpellcard();
        var em = raingen.GetComponent<ParticleSystem>().emission;
        em.rateOverTime = 0;
        hitbox.GetComponent<Bullet>().type = Bullet.bullet_type.NEUTRAL;
        cloudparticles.gameObject.SetActive(false);
        GUIHelper.Instance.EndFight();
        yield return new WaitForSeconds(2);
        for(int i = 0; i < 20; i++)
        {
            yield return new WaitForSeconds(0.05f);
            Vector3 adjust = new Vector3((Random.value - 0.5f) * 50, (Random.value - 0.5f) * 50, 0.1f);
            Vector3 pos = transform.position + adjust;
            Transform kbomb = Instantiate(kanakobomb, pos, Quaternion.identity);
            SoundEffects.Instance.MakeSound("Hit");
            SoundEffects.Instance.MakeSound("hThunder");
            // _FlashColor and _FlashAmount are sprite shader properties; the amount is set to 1
            // and back to 0 after 0.05 s, a quick blink.
            sprite.GetComponent<SpriteRenderer>().material.SetColor("_FlashColor", new Color(255f / 255, 255f / 255, 255f / 255));
            sprite.GetComponent<SpriteRenderer>().material.SetFloat("_FlashAmount", 1f);

            yield return new WaitForSeconds(0.05f);
            sprite.GetComponent<SpriteRenderer>().material.SetFloat("_FlashAmount", 0f);
        }
        // The body turns upside down and falls with gravity; two seconds later the camera goes
        // back to normal so the player can walk on to the ending trigger.
        followingtarget = false;
        sprite.eulerAngles = new Vector3(0, 0, 180);
        GetComponent<Rigidbody2D>().gravityScale = 60;
        
        yield return new WaitForSeconds(2);
        GameFlow.Instance.ResetCamera();
    }

    /// <summary>
    /// Closing scene: places the boss below and lets it glide up to (4765, 1023) without bobbing,
    /// then plays dialogues in turn, each ending on DoneTalking and polled through done.
    /// </summary>
    IEnumerator Conclusion()
    {
        dir = -1;
        sprite.localScale = new Vector3(dir, 1, 1);
        GameFlow.Instance.SetCamera(1080, 1080, 6677, 6677);
        sprite.eulerAngles = new Vector3(0, 0, 0);
        GameFlow.Instance.player.GetComponent<Player>().Recover(2f);
        targetfloat = 0;
        pausemove = true;
        followingtarget = true;
        target = new Vector2(4765, 1023);
        GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
        GetComponent<Rigidbody2D>().gravityScale = 0;
        // Starting at y 500 makes the boss rise into view as the follow code eases it to its
        // target.
        transform.position = new Vector3(4500, 500, transform.position.z);

        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoFloat"));
        yield return new WaitForSeconds(0.4f);
        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoIdle"));
        yield return new WaitForSeconds(1f);
        done = false;
        Queue<DialogueBox> cutsceneScript = new Queue<DialogueBox>();
        cutsceneScript.Enqueue(new DialogueBox("...ow."));
        cutsceneScript.Enqueue(new DialogueBox("When did you get so strong, Sanae?"));
        cutsceneScript.Enqueue(new DialogueBox("I guess Suwako was right."));
        cutsceneScript.Enqueue(new DialogueBox("You really did grow up fast.", DoneTalking));
        GUIHelper.Instance.StartDialogueSmallStop(cutsceneScript, transform.position + new Vector3(0, 30, 0));

        while (!done)
        {
            yield return new WaitForSeconds(0.1f);
        }
        GameFlow.Instance.setTimeScale(0);
        yield return new WaitForSeconds(0.6f);
        done = false;
        cutsceneScript = new Queue<DialogueBox>();
        cutsceneScript.Enqueue(new DialogueBox("...Well, I guess there's no point in sending you home now."));
        cutsceneScript.Enqueue(new DialogueBox("Gensokyo's a pretty fun place, isn't it?", DoneTalking));
        GUIHelper.Instance.StartDialogueSmallStop(cutsceneScript, transform.position + new Vector3(0, 30, 0));

        while (!done)
        {
            yield return new WaitForSeconds(0.1f);
        }
        GameFlow.Instance.setTimeScale(0);
        // Starts the ending animation on ec before the next speaker's dialogue, which is anchored
        // to ec's "Suwako" child.
        ec.GetComponent<Animator>().Play(Animator.StringToHash("EndingCutscene2"));

        yield return new WaitForSeconds(1f);
        done = false;
        cutsceneScript = new Queue<DialogueBox>();
        cutsceneScript.Enqueue(new DialogueBox("Au.."));
        cutsceneScript.Enqueue(new DialogueBox("Kanako's too stubborn to say it,\nbut she wanted you to come with us all along.", DoneTalking));
        GUIHelper.Instance.StartDialogueSmallStop(cutsceneScript, ec.Find("Suwako").position + new Vector3(0, 30, 0));

        while (!done)
        {
            yield return new WaitForSeconds(0.1f);
        }
        done = false;
        cutsceneScript = new Queue<DialogueBox>();
        cutsceneScript.Enqueue(new DialogueBox("Su-"));
        cutsceneScript.Enqueue(new DialogueBox("Suwako???!?"));
        cutsceneScript.Enqueue(new DialogueBox("Where have you been all this time!?", DoneTalking));
        GUIHelper.Instance.StartDialogueSmallStop(cutsceneScript, transform.position + new Vector3(0, 30, 0));

        while (!done)
        {
            yield return new WaitForSeconds(0.1f);
        }
        GameFlow.Instance.setTimeScale(0);
        done = false;
        cutsceneScript = new Queue<DialogueBox>();
        cutsceneScript.Enqueue(new DialogueBox("Heh."));
        cutsceneScript.Enqueue(new DialogueBox("Watching over our cute little shrine maiden, of course.", DoneTalking));
        GUIHelper.Instance.StartDialogueSmallStop(cutsceneScript, ec.Find("Suwako").position + new Vector3(0, 30, 0));

        while (!done)
        {
            yield return new WaitForSeconds(0.1f);
        }
        done = false;
        cutsceneScript = new Queue<DialogueBox>();
        cutsceneScript.Enqueue(new DialogueBox("Aha.."));
        cutsceneScript.Enqueue(new DialogueBox("Neither of you have any common sense, do you?"));
        cutsceneScript.Enqueue(new DialogueBox("Well, we're all together now."));
        cutsceneScript.Enqueue(new DialogueBox("Ahem."));
        cutsceneScript.Enqueue(new DialogueBox("To the members of the Moriya Shrine!"));
        cutsceneScript.Enqueue(new DialogueBox("Soon, we will begin our grand conquest of this land's faith!"));
        cutsceneScript.Enqueue(new DialogueBox("But first, let's take a little break."));
        cutsceneScript.Enqueue(new DialogueBox("The view here is beautiful.", DoneTalking));
        GUIHelper.Instance.StartDialogueSmallStop(cutsceneScript, transform.position + new Vector3(0, 30, 0));

        while (!done)
        {
            yield return new WaitForSeconds(0.1f);
        }
        GameFlow.Instance.setTimeScale(0);
        // Saving the quest flag before loading credits makes Start show the post-fight scene from
        // now on; the achievement is stored with StoreStats so it is sent along with the local
        // save.
        GameFlow.quests[21].one = 1;
        GameFlow.Instance.SaveAll();
        SteamUserStats.SetAchievement("REUNITED");
        SteamUserStats.StoreStats();
        yield return new WaitForSeconds(1f);
        GameFlow.Instance.LoadScene("Credits", ScreenFader.FadeType.Credits);
    }

    /// <summary>
    /// Callback for the last box of each dialogue.
    /// </summary>
    void DoneTalking()
    {
        done = true;
    }

    /// <summary>
    /// Phase 7 intro: keeps attacks paused for three seconds, then starts heavy slanted rain with a
    /// lightning flash and returns to "Idle".
    /// </summary>
    IEnumerator Rainstart()
    {
        state = "Cutscene";
        yield return new WaitForSeconds(2f);
        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoFloatCast"));
        yield return new WaitForSeconds(1f);
        var em = raingen.GetComponent<ParticleSystem>().emission;
        em.rateOverTime = 1500;
        raingen.eulerAngles = new Vector3(0, 0, -30);
        Transform li = Instantiate(lightning);
        li.position = transform.position + new Vector3(0, 60, 0);
        SoundEffects.Instance.MakeSound("hThunder");
        pausemove = false;
        state = "Idle";
    }

    /// <summary>
    /// Phase 3 intro: freezes attacks, recentres the camera, parks the boss with its bob at the low
    /// point and makes it harmless, then a dialogue and spellcard lead to the sunrise backdrop.
    /// </summary>
    IEnumerator Sunrise()
    {
        state = "Cutscene";
        pausemove = true;
        GameFlow.Instance.SetCamera(994, 994, 1232, 1232);
        followingtarget = true;
        hitbox.GetComponent<Bullet>().type = Bullet.bullet_type.NEUTRAL;
        target = new Vector2(-735, 1040);
        targetfloat = 270;
        GetComponent<Rigidbody2D>().gravityScale = 0;
        yield return new WaitForSeconds(2f);
        Queue<DialogueBox> cutsceneScript = new Queue<DialogueBox>();
        cutsceneScript.Enqueue(new DialogueBox("Are the skies on your side, Sanae?", DoneTalking));
        GUIHelper.Instance.StartDialogueSmallStop(cutsceneScript, transform.position + new Vector3(0, 30, 0));

        while (!done)
        {
            yield return new WaitForSeconds(0.1f);
        }

        GUIHelper.Instance.CastSpellcard("Yamato Blessing ~Rising Sun over the Land~", spellcardFace);
        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoFloatCast"));
        yield return new WaitForSeconds(1f);
        state = "Cutscene";
        yield return new WaitForSeconds(1f);
        // The screen flash covers the swap of backdrop and lighting; the player and boss point
        // lights are switched off for this phase.
        plightplayer.GetComponent<Light>().enabled = false;
        plightkanako.GetComponent<Light>().enabled = false;
        SoundEffects.Instance.MakeSound("flash");
        GUIHelper.Instance.Screenflash(new Color(1, 1, 1, 1));
        bg.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
        bg.GetComponent<SpriteRenderer>().sprite = sunrisebg;
        light.GetComponent<Light>().color = new Color(0.1f, 0.1f, 0.1f, 1);
        yield return new WaitForSeconds(2f);
        flying = true;
        followingtarget = true;
        target = new Vector2(-703, 1041);
        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoFloat"));
        done = false;
        cutsceneScript = new Queue<DialogueBox>();
        cutsceneScript.Enqueue(new DialogueBox("Ah... the sunset here can't be beat.", DoneTalking));
        GUIHelper.Instance.StartDialogueSmallStop(cutsceneScript, transform.position + new Vector3(0, 30, 0));

        while (!done)
        {
            yield return new WaitForSeconds(0.1f);
        }
        // The scroll starts here: attacks and decoration resume a second later and the boss is
        // harmful again.
        state = "Idle";
        spellcounter1 = -1;
        decorcounter1 = -1;
        hitbox.GetComponent<Bullet>().type = Bullet.bullet_type.ENEMY;
    }

    /// <summary>
    /// Phase 4 intro: stops any dive motion, moves the camera to the daytime arena and waits until
    /// the player stands between x 6136 and 6189, with damage off.
    /// </summary>
    IEnumerator Daytime()
    {
        sprite.eulerAngles = new Vector3(0, 0, 0);
        GUIHelper.Instance.EndSpellcard();
        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoFloat"));
        state = "Cutscene";
        pausemove = true;
        GameFlow.Instance.SetCamera(994, 994, 6272, 6172);
        followingtarget = true;
        target = new Vector2(4265, 1000);
        targetfloat = 270;
        GetComponent<Rigidbody2D>().gravityScale = 0;
        GetComponent<Rigidbody2D>().velocity = new Vector2(0,0);
        GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
        GetComponent<Velocity>().velocity = new Vector2(0, 0);
        yield return new WaitForSeconds(2f);
        GetComponent<Velocity>().enabled = false;

        while(GameFlow.Instance.player.localPosition.x < 6136 || GameFlow.Instance.player.localPosition.x > 6189)
        {
            yield return new WaitForSeconds(0.1f);
            // Repeated each poll because phase 3 cleared takeDamage and a pending NoDamage would
            // switch it back on during the wait.
            GetComponent<Enemy>().takeDamage = false;
        }

        GetComponent<Enemy>().takeDamage = true;

        sprite.eulerAngles = new Vector3(0, 0, 0);
        done = false;
        Queue<DialogueBox> cutsceneScript = new Queue<DialogueBox>();
        cutsceneScript.Enqueue(new DialogueBox("Hmm. Not bad, young one."));
        cutsceneScript.Enqueue(new DialogueBox("Still, you're up against a god, you know?"));
        cutsceneScript.Enqueue(new DialogueBox("Sanae! If you want to stay in Gensokyo, prove your strength to me!"));
        cutsceneScript.Enqueue(new DialogueBox("Only the faithful may stand in the territory of heaven!", DoneTalking));
        GUIHelper.Instance.StartDialogueSmallStop(cutsceneScript, transform.position + new Vector3(0, 30, 0));

        while (!done)
        {
            yield return new WaitForSeconds(0.1f);
        }

        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoFloatCast"));
        // Three heals, 0.1 s apart, before the daytime spellcard.
        for (int i = 0; i < 3; i++)
        {
            GameFlow.Instance.player.GetComponent<Player>().Heal();
            yield return new WaitForSeconds(0.1f);
        }
        GameFlow.Instance.SetCamera(994, 994, 6272, 6172);
        GUIHelper.Instance.CastSpellcard("Divine Virtue ~Tommorrow Will Be Sunny~", spellcardFace);

        yield return new WaitForSeconds(1f);
        screenslide = 6222;
        state = "Cutscene";
        yield return new WaitForSeconds(1f);
        plightplayer.GetComponent<Light>().enabled = true;
        plightkanako.GetComponent<Light>().enabled = true;
        SoundEffects.Instance.MakeSound("flash");
        GUIHelper.Instance.Screenflash(new Color(1, 1, 1, 1));
        bg.GetComponent<SpriteRenderer>().sprite = daybg;
        bg.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
        // The day backdrop is repositioned and scaled down for this arena, and the point lights
        // are back on under full white light.
        bg.localPosition = new Vector3(69, -25, 0);
        bg.localScale = new Vector3(.6f, .6f, 1);
        light.GetComponent<Light>().color = new Color(1, 1, 1, 1);
        GameFlow.Instance.SetCamera(994, 994, 6272, 6172);


        yield return new WaitForSeconds(2f);
        GUIHelper.Instance.CastSpellcard("Tempest Sign ~Avatar of Wind and Storms~", spellcardFace);

        flying = true;
        followingtarget = true;
        sprite.GetComponent<Animator>().Play(Animator.StringToHash("KanakoFloat"));
        // Attacks resume here; phase 4's counter was set to -10 by NoHealth, so the first Typhoon
        // comes ten seconds later.
        state = "Idle";
        spellcounter1 = -1;
        decorcounter1 = -1;
        pausemove = false;
    }
}
