/*
 * Runs a boss whose behaviour is keyed on the string state and the numeric stage. In "Cutscene1"
 * it waits for the player to come close, then plays dialogue whose callback closes the arena and
 * sets stage 1 and "Idle". During stage 1, Update advances three timers. One starts a SmallJump
 * about every 0.6 s, one a BigJump after 10 s once idle, and one a mob wave every 9 s. At zero
 * health NoHealth moves to stage 2 once, and FightDone bursts every spawned bunny into one-pixel
 * sprites and shows defeat lines. Their callback reopens the arena, records quest 27 and turns the
 * boss into a talking NPC; Start does the same directly when that quest is already recorded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Tewi : MonoBehaviour {
    Animator animator;
    Enemy enemy;
    public Transform sprite;
    public Transform streak;
    public Sprite spellcardFace;
    public Transform Wall1;
    public Transform Wall2;

    public Transform Bunny;
    public Transform GunBunny;
    public Transform FlyingBunny;
    public Transform WarriorBunny;
    public Transform bunnies;

    public AnimationCurve DistanceVersusSpeed;

    private Vector3 pixelAdjustment = new Vector3(0, 0, 0);
    private bool pixeldeathscale = false;

    public AudioClip bossbg;

    /// <summary>
    /// Starts at 5 rather than 0, so the first mob wave comes 4 seconds into stage 1.
    /// </summary>
    public float counter = 5f;
    /// <summary>
    /// Starts at 2, so the first BigJump becomes due after 8 seconds.
    /// </summary>
    private float counter2 = 2f;
    private float counter3;

    private float dir = 1;
    /// <summary>
    /// 0 before the fight, 1 while fighting, 2 after defeat; the timers and NoHealth only act at 1.
    /// </summary>
    private float stage;

    public string state = "Cutscene1";

    bool spawning;
   

    //States
    //Nothing
    //BigJump, the long jump, uses counter2
    //SmallJump, quick jump
    //Dead, when he's dead
    //NotIdle


    void Awake() {
        animator = GetComponent<Enemy>().sprite.GetComponent<Animator>();
        enemy = GetComponent<Enemy>();
    }
    // Start is called before the first frame update
    void Start() {
        // Quest 27 at 1 means this fight was won before, so the boss skips straight to the same
        // NPC setup that Quest applies.
        if (GameFlow.quests[27].one == 1) {
            this.state = "Dead";
            GetComponent<NPC>().enabled = true;
            enemy.doesDamage = false;
            enemy.takeDamage = false;
            GetComponent<NPC>().talkings = new List<string>();
            GetComponent<NPC>().talkings.Add("Didya like my prank?");
            GameFlow.Instance.canTalk = true;
        }
    }

    /// <summary>
    /// Holds "NotIdle" for the given seconds, then sets "Idle" regardless of what the state became
    /// meanwhile.
    /// </summary>
    private IEnumerator NotIdle(float time) {
        this.state = "NotIdle";
        yield return new WaitForSeconds(time);
        state = "Idle";
    }

    void Update() {

        if (this.state != "Cutscene1" && this.state != "Dead") {
            GUIHelper.Instance.SetHealthbar((float)enemy.GetHealth() / enemy.startingHealth);
        }
        // Only checked while gameplay time advances; NoHealth's stage test makes repeated calls
        // after the first do nothing.
        if (enemy.GetHealth() <= 0 && GameFlow.Instance.gameplayDeltaTime() > 0) {
            NoHealth();
        }

        if (state == "Cutscene1") {
            // Triggers when the player is within 125 units horizontally and 25 vertically.
            if (Mathf.Abs(GameFlow.Instance.player.position.x - transform.position.x) < 125) {
                if (Mathf.Abs(GameFlow.Instance.player.position.y - transform.position.y) < 25) {
                    // Switching to "Nothing" stops this check from firing the dialogue again while
                    // it plays.
                    state = "Nothing";
                    Queue<DialogueBox> q = new Queue<DialogueBox>();
                    q.Enqueue(new DialogueBox("A human, a human!"));
                    q.Enqueue(new DialogueBox("Check out my new trick!", Cutscene1Callback));
                    GUIHelper.Instance.StartDialogueSmallStop(q, new Vector3(transform.position.x, transform.position.y + 40, transform.position.z));
                }
            }
        }

        // Faces the player each frame; Mathf.Sign returns 1 for 0, so scale x is always ±1.
        dir = Mathf.Sign(GameFlow.Instance.player.position.x - transform.position.x);
        transform.localScale = new Vector3(dir, 1, 1);

        if (this.stage == 1) {
            // counter3 pauses during either jump, counter2 only during BigJump, and counter while
            // a wave is spawning.
            if(state != "SmallJump" && state != "BigJump") {
                counter3 += GameFlow.Instance.gameplayDeltaTime();
            }
            if (state != "BigJump") {
                counter2 += GameFlow.Instance.gameplayDeltaTime();
            }
            if (!spawning) {
                counter += GameFlow.Instance.gameplayDeltaTime();
            }
            

            // Once counter2 passes 10 but the state is not "Idle", the else branch is skipped, so
            // no SmallJump starts until the BigJump can.
            if (counter2 > 10) {
                if(state == "Idle") {
                    counter2 = 0;
                    StartCoroutine(BigJump());
                }
            } else if (counter3 > 0.6f) {
                counter3 = 0;
                StartCoroutine(SmallJump());
            }

            // Mob waves start whatever the current state is.
            if (counter > 9) {
                counter = 0;
                StartCoroutine(SpawnMobs());
            }
        }
    }

    private void NoHealth() {
        if (stage == 1) {
            stage = 2;
            FightDone();
        }
    }

    private void Cutscene1Callback() {
        // Wall1 closes the arena and Wall2 is turned off.
        this.Wall1.gameObject.SetActive(true);
        this.Wall2.gameObject.SetActive(false);
        enemy.doesDamage = true;
        enemy.takeDamage = true;
        PersistentDataManager.Instance.SetClip(bossbg, 1f);
        GUIHelper.Instance.ShowMusicname("Mochi-starved bunny forced to do manual labor");
        GUIHelper.Instance.StartFight();
        // The camera is restricted for the fight here; DoneCallback resets it afterwards.
        GameFlow.Instance.SetCamera(600, 600, 3070, 2970);
        stage = 1;
        state = "Idle";
    }


    IEnumerator BigJump() {
        state = "BigJump";
        float direction = dir;
        float localcounter = 0;
        animator.Play(Animator.StringToHash("TewiJump"));
        yield return new WaitForSeconds(0.1f);//actually want it here, to stop the early knockback from colliding w the player and messing it up
        // The rise goes straight up to y 800 at the current x.
        Vector2 goal = new Vector2(GetComponent<Rigidbody2D>().position.x, 800);
        // With gravity and the collider off, the rise is driven only by direct position changes
        // and passes through everything.
        GetComponent<Rigidbody2D>().gravityScale = 0;
        GetComponent<BoxCollider2D>().enabled = false;
        while (Mathf.Abs(GetComponent<Rigidbody2D>().position.y - goal.y) > 5f) {
            Vector2 deltaPosition = new Vector2(0, goal.y - GetComponent<Rigidbody2D>().position.y);
            float distanceToTarget = deltaPosition.magnitude;
            // The curve input is (250 − distance)/250: 250 away gives 0, 125 gives 0.5, at the
            // goal 1, and beyond 250 it goes negative. The step is capped at length speed, then
            // scaled by speed and dt again.
            float speed = DistanceVersusSpeed.Evaluate((250f - distanceToTarget) / 250f) * 1.5f;
            if (distanceToTarget > speed) {
                deltaPosition = deltaPosition.normalized * speed;
            }
            GetComponent<Rigidbody2D>().position += deltaPosition * speed * GameFlow.Instance.gameplayDeltaTime();
            localcounter += GameFlow.Instance.gameplayDeltaTime();
            yield return null;
        }
        yield return new WaitForSeconds(1f);
        // With integer arguments Random.Range excludes the maximum, so the landing x is 880 to
        // 1249.
        float x = Random.Range(880, 1250);
        transform.position = new Vector3(x, 800, 0);
        animator.Play(Animator.StringToHash("TewiFall"));
        GetComponent<Rigidbody2D>().gravityScale = 40;
        // Falls under gravity 40 until below y 636, and only then re-enables the collider.
        while (GetComponent<Rigidbody2D>().position.y > 636) {
            yield return null;
        }
        GetComponent<BoxCollider2D>().enabled = true;
        animator.Play(Animator.StringToHash("Tewi"));
        // Keeps "Dead" if the fight ended during the jump.
        if (state != "Dead") state = "Idle";
    }

    IEnumerator SmallJump() {
        state = "SmallJump";
        // The integer Random.Range(-1, 1) gives -1 or 0, and Mathf.Sign maps 0 to 1, so the hop
        // goes left or right with equal chance.
        dir = Mathf.Sign(Random.Range(-1, 1));
        animator.Play(Animator.StringToHash("TewiJump"));
        GetComponent<Enemy>().Knockback(-1, new Vector2(dir * 6f, 22f));
        yield return new WaitForSeconds(0.4f);
        // Gravity rises to 120 for 0.4 s after the hop's first 0.4 s, then returns to 40.
        GetComponent<Rigidbody2D>().gravityScale = 120;
        yield return new WaitForSeconds(0.4f);
        GetComponent<Rigidbody2D>().gravityScale = 40;
        if (state != "Dead") state = "Idle";
    }

    IEnumerator SpawnMobs() {
        spawning = true;
        // Wave size follows health: below 33% gives 3, below 66% gives 2, otherwise 1.
        float mobs = 2;
        if ((float)enemy.GetHealth() / enemy.startingHealth < 0.33) {
            mobs = 3;
        } else if ((float)enemy.GetHealth() / enemy.startingHealth < 0.66) {
            mobs = 2;
        } else {
            mobs = 1;
        }
        while (mobs > 0 && state != "Dead") {
            float r = Random.value;
            float x = Random.Range(880, 1250);
            // The warrior roll is a separate draw from r, so a warrior appears 30% of the time and
            // the other three split the rest.
            if (Random.value < 0.3f) {

                Transform u = Instantiate(this.WarriorBunny, new Vector3(x, 730, 0), Quaternion.identity);
                StartCoroutine(DisableCollider(u));
                // Together with the decrement below, a warrior uses two slots, e.g. a wave of 3
                // that rolls a warrior first spawns only one more mob.
                mobs--;

            } else if (r < 0.33f) {
                Transform u = Instantiate(Bunny, new Vector3(x, 730, 0), Quaternion.identity);
                StartCoroutine(DisableCollider(u));
            } else if (r < 0.66f) {
                Transform u = Instantiate(this.GunBunny, new Vector3(x, 730, 0), Quaternion.identity);
                StartCoroutine(DisableCollider(u));
            } else {
                Transform u = Instantiate(this.FlyingBunny, new Vector3(x, 730, 0), Quaternion.identity);
                StartCoroutine(DisableCollider(u));
            }

            mobs--;
            yield return new WaitForSeconds(1f);
        }
        spawning = false;
    }

    /// <summary>
    /// Parenting under bunnies is what lets FightDone find every spawned mob; the collider stays
    /// off for its first 0.5 s.
    /// </summary>
    IEnumerator DisableCollider(Transform u) {
        u.parent = this.bunnies;
        u.GetComponent<BoxCollider2D>().enabled = false;
        yield return new WaitForSeconds(0.5f);
        u.GetComponent<BoxCollider2D>().enabled = true;
    }

    /// <summary>
    /// Leaves ten copies of the current sprite slightly behind it (z + 0.1), time/20 apart. Within
    /// 25 units of goal x it zeroes velocity and waits only one frame per copy.
    /// </summary>
    IEnumerator DrawStreaks(float time, Vector2 goal) {
        for(int i = 0; i < 10; i++) {
            Transform u = Instantiate(streak, sprite.position + new Vector3(0, 0, 0.1f), Quaternion.identity);
            u.GetComponent<SpriteRenderer>().sprite = sprite.GetComponent<SpriteRenderer>().sprite;
            u.localScale = new Vector3(dir, 1, 1);
            if(Mathf.Abs(GetComponent<Rigidbody2D>().position.x - goal.x) < 25) {
                GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
                yield return new WaitForSeconds(0);
            } else {
                yield return new WaitForSeconds(time / 20);
            }
        }
    }

    private void FightDone() {
        this.state = "Dead";
        // Iterates over the children of bunnies, i.e. every mob spawned by SpawnMobs that still
        // exists.
        foreach (Transform t in this.bunnies) {
            if (t != null) {
                // These come from the sprite's rectangle in texture pixels, so each loop step
                // below maps to one texel.
                float w = t.Find("EnemySprite").GetComponent<SpriteRenderer>().sprite.rect.width;
                float h = t.Find("EnemySprite").GetComponent<SpriteRenderer>().sprite.rect.height;
                float xmin = t.Find("EnemySprite").GetComponent<SpriteRenderer>().sprite.rect.xMin;
                float ymin = t.Find("EnemySprite").GetComponent<SpriteRenderer>().sprite.rect.yMin;
                Vector2 v = t.position - GameFlow.Instance.player.position;
                float magnitude = v.magnitude;
                Vector2 dir = v / magnitude;
                float p = 0.2f;
                // About 20% of pixels become pieces, or 5% when the area is at least 128×128; e.g.
                // a 32×32 sprite yields roughly 205 pieces.
                if (w * h >= 128 * 128) {
                    p = 0.05f;
                }

                // u1 is an invisible container; the pieces are parented to it so it can be placed
                // and rotated to match the mob.
                Transform u1 = Instantiate(GameFlow.Instance.pixeldeath);
                u1.GetComponent<SpriteRenderer>().enabled = false;
                for (int x = 0; x < w; x++) {
                    for (int y = 0; y < h; y++) {
                        if (Random.value < p) {
                            Transform u = Instantiate(GameFlow.Instance.pixeldeath);
                            // Cuts a 1×1 sprite at that texel with a centred pivot and 1 pixel per
                            // unit, so each piece is one world unit.
                            u.GetComponent<SpriteRenderer>().sprite = Sprite.Create(t.Find("EnemySprite").GetComponent<SpriteRenderer>().sprite.texture, new Rect(x + xmin, y + ymin, 1, 1), new Vector2(.5f, .5f), 1f);
                            u.parent = u1;
                            // Subtracting half the width and height centres the pieces on the
                            // container.
                            u.localPosition = new Vector3(x - w / 2, y - h / 2, 0) + pixelAdjustment;
                            u.eulerAngles = new Vector3(0, 0, 0);
                            u.GetComponent<Destroyer>().DestroyDeep(Random.value * 1);
                        }
                    }
                }
                u1.transform.position = t.position;
                u1.transform.eulerAngles = t.eulerAngles;
                // The container gets 1.1, above any value 0 to 1 passed to a piece's DestroyDeep.
                u1.GetComponent<Destroyer>().Destroy(1.1f);
                // pixeldeathscale stays false in this class, so the mob's scale is copied only if
                // it is set elsewhere.
                if (pixeldeathscale) {
                    u1.transform.localScale = t.localScale;
                }

                Destroy(t.gameObject);
            }
        }
        GUIHelper.Instance.EndSpellcard();
        GUIHelper.Instance.EndFight();
        // Restores the gravity that a BigJump in progress would have left at 0.
        GetComponent<Rigidbody2D>().gravityScale = 40;

        // Switches from the boss track back to the level's music.
        PersistentDataManager.Instance.PlayMusic(GameFlow.level, true, true, 1f);

        Queue<DialogueBox> q = new Queue<DialogueBox>();
        q.Enqueue(new DialogueBox("Geh."));
        q.Enqueue(new DialogueBox("Ur too strong..", DoneCallback));
        GUIHelper.Instance.StartDialogueSmallStop(q, new Vector3(transform.position.x, transform.position.y + 40, transform.position.z));
    }

    private void DoneCallback() {
        GameFlow.Instance.ResetCamera();
        // Reopens the arena; Wall2 was already turned off when the fight began.
        this.Wall1.gameObject.SetActive(false);
        StartCoroutine(Quest());
    }

    IEnumerator Quest() {
        // Recording the quest first means Start will skip the fight on later loads; the NPC turns
        // on one second later.
        GameFlow.quests[27].one = 1;
        GUIHelper.Instance.QuestComplete();
        yield return new WaitForSeconds(1f);
        GetComponent<NPC>().enabled = true;
        enemy.doesDamage = false;
        enemy.takeDamage = false;
        GetComponent<NPC>().talkings = new List<string>();
        GetComponent<NPC>().talkings.Add("Didya like my prank?");
        GameFlow.Instance.canTalk = true;
    }
}
