/*
 * Moves the hero without using physics directly. Here `movement` is a velocity in units per
 * second, and the CharacterController2D applies it once per frame. Each frame, startMovements runs
 * first. Then the input methods run; they only add to `dir` or set flags and speeds. Finally
 * computeMovements applies gravity, wall hangs, timers and animation, and performs the move.
 * Shared fields such as `state`, `sidejump`, `recoverTime` and `invincibleTimer` connect this loop
 * to coroutines for dashing, damage, death and respawning, and to trigger callbacks for conveyors,
 * doors and shrines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Player : MonoBehaviour {

    private Rigidbody2D rb;
    public Transform sprite;
    private CharacterController2D controller;
    private Animator animator;
    private SpriteRenderer sr;
    public Transform umbrellaStrike;
    public Transform umbrellaHand;
    public Transform playerStreak;

    public Material sanae;
    public Material sanaeAttack;

    public Transform wings;

    public Transform pixeldeath;

    [HideInInspector]
    public bool pauseToggle;
    [HideInInspector]
    public bool elevator = false;

    private float speed = 150f;
    private float gravity_origin = -1000;
    /// <summary>
    /// When grounded, vertical speed is floored at gravity × deltaTime × 3. At 60 fps that is
    /// -1000/60 × 3 = -50.
    /// </summary>
    private float k_GroundedStickingVelocityMultiplier = 3f;

    /// <summary>
    /// This is the live gravity. Dodge2 sets it to 0 for the dash and restores gravity_origin
    /// afterwards.
    /// </summary>
    private float gravity = -1000;
    /// <summary>
    /// Per-second rate at which computeMovements shrinks sidejump.x toward zero.
    /// </summary>
    private float sidegrav;

    /// <summary>
    /// Gravity is only added while vertical speed is above this, so falls level off near -500. A
    /// single frame can overshoot it.
    /// </summary>
    private float maxFall = -500;

    public float runSpeed = 1f;
    private float groundDamping = 20f;
    private float inAirDamping = 50f;

    private float jumpHeight = 50f;
    private float maxFallSpeed = -300f;

    /// <summary>
    /// False while Recover's timer runs. Input methods ignore presses until computeMovements sets
    /// it back.
    /// </summary>
    private bool control = true;
    /// <summary>
    /// Cleared for 0.14 s after an attack so that movement input cannot flip the sprite mid-swing.
    /// </summary>
    private bool dircontrol = true;

    /// <summary>
    /// Prefix put before every animator state name, e.g. "playerSmall" + "Idle".
    /// </summary>
    public string aniPre = "";
    /// <summary>
    /// Facing, as +1 or -1. It sets the dash direction, the streak and death mirroring, and the
    /// Sword's dir.
    /// </summary>
    private int lastdir = 1;

    /// <summary>
    /// A value of 2 means the ground jump is still available; a double jump sets it to 0. It
    /// refills on the ground once jump is released, and on a wall hang.
    /// </summary>
    private int jumpsLeft = 2;
    private int dashesleft = 1;

    public bool introstage = false;

    public Vector2 movement;
    public Vector2 lastmovement;

    /// <summary>
    /// Set by pause and respawn. It blocks input in PlayerControl and queued attacks, and holds
    /// recoverTime at 0.1 s or more.
    /// </summary>
    public bool stopped = false;

    /// <summary>
    /// Extra horizontal velocity from knockback and dashes, added on top of run speed each frame.
    /// </summary>
    private Vector2 sidejump;

    /// <summary>
    /// One of Idle, Dash, HangLeft or HangRight. A hang lasts one frame and is re-detected every
    /// frame.
    /// </summary>
    private string state = "Idle";

    private Vector2 dir;
    /// <summary>
    /// Conveyor push written by OnTriggerStay2D; computeMovements adds it on every frame until
    /// FixedUpdate clears it before the next physics step.
    /// </summary>
    private Vector2 platformMovement;

    private int health = 3;
    private int maxhealth = 3;

    /// <summary>
    /// Respawn point assigned from outside. An x of 0 counts as unset, and then
    /// lastGroundedPos_backup is used instead; that backup is written on every grounded frame.
    /// </summary>
    public Vector2 lastGroundedPos;
    private Vector2 lastGroundedPos_backup;

    private float dashtimer = 0;

    /// <summary>
    /// Seconds left in which holding jump keeps lifting. jumpcanhold ends on key release or when
    /// the hero hits a ceiling.
    /// </summary>
    private float jumpholdleft = 0;
    private bool jumpcanhold = false;

    private bool knocked_back = false;

    private float recoverTime = 0;
    private float dirRecoverTime = 0;
    private float attackRecoverTime = 0;
    private bool changedAnims = false;
    private float dashStartX;
    /// <summary>
    /// Damage is ignored while this is above 0.
    /// </summary>
    public float invincibleTimer = 0;
    private int attacknum = 0;
    private bool queuedAttack = false;
    /// <summary>
    /// Coyote window: reset to 0.2 s on the ground or a wall and counted down in the air. A full
    /// jump is therefore still allowed for 0.2 s after walking off a ledge.
    /// </summary>
    private float groundTime = 0;
    /// <summary>
    /// Set by down() for the current frame only. It lets a wall hang slide at up to 80 instead of
    /// 5.
    /// </summary>
    private bool sliding = false;

    public bool canDoubleJump = false;
    public bool canDash = false;
    public bool canWallClimb = false;

    public int miniscore = 0;

    void Awake() {

        rb = GetComponent<Rigidbody2D>();
        controller = GetComponent<CharacterController2D>();

        animator = sprite.GetComponent<Animator>();
        dir = new Vector2(0, 0);
        platformMovement = new Vector2(0, 0);
        sr = sprite.GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Returns to the idle state of the current prefix. Only the "player" prefix gets its normal
    /// speed of 150 back.
    /// </summary>
    public void ResetAnimation() {
        animator.Play(Animator.StringToHash(aniPre + "Idle"));
        if (aniPre == "player") {
            speed = 150f;
        }
    }

    // Use this for initialization
    void Start() {
        // Abilities unlock from entries 9, 11 and 23 of GameFlow.quests; otherwise they keep their
        // Inspector values.
        if (GameFlow.quests[9].one == 1) {
            canDoubleJump = true;
        }
        if (GameFlow.quests[11].one == 1) {
            canDash = true;
        }
        if (GameFlow.quests[23].one == 1) {
            canWallClimb = true;
        }

        // The intro stage uses the playerSmall animation set and a third of the normal run speed,
        // and jump and attack refuse to act.
        if (introstage == true) {
            aniPre = "playerSmall";
            animator.Play(Animator.StringToHash(aniPre + "Idle"));

            speed = 50f;
        }
    }

    // Update is called once per frame
    void Update() {

    }

    void FixedUpdate() {
        platformMovement = new Vector2(0, 0);
    }

    /// <summary>
    /// Must run before the input methods each frame. It clears dir so they can build it afresh, and
    /// it fires an attack that fastAttack queued.
    /// </summary>
    public void startMovements() {
        // On the ground, downward speed is reset to at most -2 so gravity does not pile up across
        // frames. A knockback launch is left untouched.
        if (controller.IsGrounded && !knocked_back) {
            movement.y = Mathf.Max(movement.y, -2f);
        }

        dir = new Vector2(0, 0);

        changedAnims = false;

        if (queuedAttack) {
            queuedAttack = false;
            if (!stopped) {
                SwordAttack(0f);
            }
        }
    }

    /// <summary>
    /// Adds -1 to dir; with both keys held, dir.x sums to 0 and the hero stands still. The sprite
    /// flips by scaling the whole transform, which is skipped during the post-attack lock or while
    /// state is HangRight.
    /// </summary>
    public void moveLeft() {
        if (control) {
            dir += new Vector2(-1, 0);
            if (dircontrol == true && state != "HangRight") {
                transform.localScale = new Vector3(-1, 1, 1);
            }
            lastdir = -1;
        }
    }

    public void moveRight() {
        if (control) {
            dir += new Vector2(1, 0);
            if (dircontrol == true && state != "HangLeft") {
                transform.localScale = new Vector3(1, 1, 1);
            }
            lastdir = 1;
        }
    }

    /// <summary>
    /// A ground jump needs jumpsLeft of 2 and time left in groundTime. It gives sqrt(2·50·700) ≈
    /// 264.6 upward and opens a 0.2 s hold window.
    /// </summary>
    public void jump() {
        if (jumpsLeft > 0 && control && !introstage) {
            if (groundTime > 0 && jumpsLeft > 1) {
                movement.y = Mathf.Sqrt(2 * jumpHeight * 700);
                jumpsLeft--;
                jumpcanhold = true;
                jumpholdleft = .2f;
            }
            else {
                if (canDoubleJump) {
                    // With the double jump unlocked, speeds below sqrt(30000) ≈ 173.2 are raised
                    // to it and faster ones are set to sqrt(40000) = 200. Either way jumpsLeft
                    // drops to 0 and a wings effect is parented to the hero.
                    if (movement.y < Mathf.Sqrt(2 * jumpHeight * 300)) {
                        movement.y = Mathf.Sqrt(2 * jumpHeight * 300);
                        jumpsLeft = 0;
                        jumpcanhold = true;
                        jumpholdleft = .05f;

                        SoundEffects.Instance.MakeSound("doublejump");

                        Transform hit_create = Instantiate(wings, transform.position + new Vector3(0f, 0f, 0f), Quaternion.identity);
                        hit_create.parent = this.transform;
                    }
                    else {
                        movement.y = Mathf.Sqrt(2 * jumpHeight * 400);
                        jumpsLeft = 0;
                        jumpcanhold = true;
                        jumpholdleft = .05f;

                        SoundEffects.Instance.MakeSound("doublejump");

                        Transform hit_create = Instantiate(wings, transform.position + new Vector3(0f, 0f, 0f), Quaternion.identity);
                        hit_create.parent = this.transform;
                    }
                }
            }
        }
    }

    public void down() {
        sliding = true;
    }

    public void jumpdone() {
        jumpcanhold = false;
    }

    /// <summary>
    /// While the key is held and jumpholdleft lasts, vertical speed is pinned at the ground-jump
    /// value of about 264.6. A tap gives a short hop and a 0.2 s hold a high one. After a double
    /// jump, the 0.05 s window also lifts speed to 264.6.
    /// </summary>
    public void jumphold() {
        if (controller.IsGrounded == false && control && jumpholdleft > 0 && jumpcanhold) {
            movement.y = Mathf.Sqrt(2 * jumpHeight * 700);
            jumpholdleft -= GameFlow.Instance.gameplayDeltaTime();
        }
    }

    /// <summary>
    /// A dash needs the unlock, a charge in dashesleft (refilled on the ground or a wall) and an
    /// expired 0.5 s cooldown. It starts only if the roll animation isn't already playing, and
    /// changedAnims keeps computeMovements from replacing the roll this frame.
    /// </summary>
    public void dodge() {
        if (control && dashesleft > 0 && dashtimer <= 0 && canDash == true) {
            dashesleft--;
            dashtimer = .5f;
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName(aniPre + "Roll")) {
                animator.Play(Animator.StringToHash(aniPre + "Roll"), -1, 0f);
                StartCoroutine("DodgeWait", .1f);
                StartCoroutine("Dodge2", .1f);
                changedAnims = true;
            }
        }
    }

    /// <summary>
    /// Plays the casting animation and locks out input for at least 2 s.
    /// </summary>
    public void Casting() {
        animator.Play(Animator.StringToHash(aniPre + "Casting"));
        Recover(2f);
    }

    /// <summary>
    /// Only queues the attack; startMovements fires it on the next frame. Holding the button
    /// requeues it every frame except while Attack1 plays. SwordAttack itself refuses until its 0.3
    /// s cooldown ends.
    /// </summary>
    public void fastAttack() {
        if (!introstage && control) {
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName(aniPre + "Attack1")) {
                queuedAttack = true;
            }
        }
    }

    /// <summary>
    /// Clears stopped after 0.15 s of scaled time, so input resumes shortly after an unpause or a
    /// respawn.
    /// </summary>
    public void StopBeingStopped() {
        StartCoroutine("SS");
    }

    IEnumerator SS() {
        yield return new WaitForSeconds(.15f);
        stopped = false;
    }

    /// <summary>
    /// Runs once per frame after the input methods. It updates hangs, animation, gravity,
    /// horizontal speed and every timer, then moves the controller by movement × deltaTime.
    /// </summary>
    public void computeMovements() {
        // A hang needs all of the following: holding toward a wall, every horizontal ray hitting,
        // not grounded and not rising. It restores both jumps and the coyote window, so jumping
        // off a wall is a full ground jump.
        if (canWallClimb == true) {
            if (dir.x == -1 && controller.allhorizrays == true && movement.y <= 0 && controller.IsGrounded == false) {
                state = "HangLeft";
                jumpsLeft = 2;
                groundTime = .2f;
            }

            if (dir.x == 1 && controller.allhorizrays == true && movement.y <= 0 && controller.IsGrounded == false) {
                state = "HangRight";
                jumpsLeft = 2;
                groundTime = .2f;
            }
        }
        // Letting go of the wall direction drops the hang.
        if (state == "HangLeft" && dir.x != -1) {
            state = "Idle";
        }
        if (state == "HangRight" && dir.x != 1) {
            state = "Idle";
        }

        // Locomotion animations are only chosen while one of them is already playing. Attacks,
        // rolls and casting therefore play out undisturbed.
        if (animator.GetCurrentAnimatorStateInfo(0).IsName(aniPre + "Running") ||
        animator.GetCurrentAnimatorStateInfo(0).IsName(aniPre + "Idle") ||
        animator.GetCurrentAnimatorStateInfo(0).IsName(aniPre + "Jump") ||
        animator.GetCurrentAnimatorStateInfo(0).IsName(aniPre + "Fall") ||
        animator.GetCurrentAnimatorStateInfo(0).IsName(aniPre + "Wallgrab")) {
            if (!changedAnims && state == "Idle") {
                if (!controller.IsGrounded && !elevator) {
                    if (movement.y <= 0) {
                        animator.Play(Animator.StringToHash(aniPre + "Fall"));
                    }
                    else {
                        animator.Play(Animator.StringToHash(aniPre + "Jump"));
                    }
                }
                else {
                    if (dir.x != 0) {
                        animator.Play(Animator.StringToHash(aniPre + "Running"));
                    }
                    else {
                        animator.Play(Animator.StringToHash(aniPre + "Idle"));
                    }
                }
            }
        }

        // Stopping mid-swing while running swaps to Idle.
        if (animator.GetCurrentAnimatorStateInfo(0).IsName(aniPre + "AttackOutreachRun") && movement.x == 0) {
            animator.Play(Animator.StringToHash(aniPre + "Idle"));
        }

        // Leaves an afterimage on each frame of a dash, mirrored to the dash direction.
        if (state == "Dash") {
            Transform hit_create = Instantiate(playerStreak, transform.position + new Vector3(0f, 0f, .01f), Quaternion.identity);
            hit_create.localScale = new Vector3(lastdir, 1f, 1f);
        }



        if (controller.IsGrounded) { groundTime = .2f; }

        // On the ground, gravity still pulls but speed is floored at three frames' worth (-50 at
        // 60 fps). The position is recorded for respawns and the dash charge is refilled.
        if (controller.IsGrounded) {
            movement.y += gravity * Time.deltaTime;
            if (movement.y < gravity * Time.deltaTime * k_GroundedStickingVelocityMultiplier) {
                movement.y = gravity * Time.deltaTime * k_GroundedStickingVelocityMultiplier;
            }

            lastGroundedPos_backup = (Vector2)transform.position;

            dashesleft = 1;
        }
        else {
            groundTime -= GameFlow.Instance.gameplayDeltaTime();
        }
        // Hitting a ceiling while rising cuts speed to a small positive value and ends the jump
        // hold, so the hero starts falling almost at once.
        if (controller.IsCeilinged && movement.y > 0) {
            if (jumpsLeft > 0) {
                movement.y = 10;
            }
            else {
                movement.y = 15;
            }
            jumpcanhold = false;
        }
        if (!controller.IsGrounded && movement.y > maxFall) {
            movement.y += gravity * Time.deltaTime;
        }


        // sidejump decays by sidegrav per gameplay second and snaps to 0 inside ±10; for example,
        // 9.5 becomes 0.
        if (sidejump.x > 10) {
            sidejump.x -= sidegrav * GameFlow.Instance.gameplayDeltaTime();
        }
        if (sidejump.x < -10) {
            sidejump.x += sidegrav * GameFlow.Instance.gameplayDeltaTime();
        }
        if (sidejump.x < 10 && sidejump.x > -10) {
            sidejump.x = 0;
        }

        // Run speed replaces movement.x each frame; for example, dir.x = 1 gives 150. During a
        // dash, or while gameplay time is frozen, it is 0 and only sidejump moves the hero.
        if (GameFlow.Instance.gameplayDeltaTime() > 0 && state != "Dash") {
            movement.x = speed * dir.x;
        }
        else {
            movement.x = 0f;
        }

        // For 0.3 s after an attack, running is at half speed (75).
        if (attackRecoverTime > 0) {
            movement.x *= 0.5f;
        }

        if (dashtimer > 0) {
            dashtimer -= GameFlow.Instance.gameplayDeltaTime();
        }

        // Knockback or dash speed and the conveyor push are added after run speed. The push lasts
        // only while OnTriggerStay2D keeps resending it on each physics step.
        movement = movement + sidejump;
        movement = movement + new Vector2(platformMovement.x, 0);

        // Landing refills jumps only once jump is released, so holding jump through a landing
        // gives no refill. Knockback momentum survives the landing frame that clears knocked_back.
        if (controller.IsGrounded && jumpcanhold == false) {
            jumpsLeft = 2;
            if (!knocked_back && state != "Dash") {
                sidejump.x = 0;
            }

            knocked_back = false;
        }

        // While stopped, recoverTime is held at 0.1 s or more and is not counted down.
        if (stopped) { recoverTime = Mathf.Max(.1f, recoverTime); }

        if (recoverTime > 0 && !stopped) {
            recoverTime -= GameFlow.Instance.gameplayDeltaTime();
        }
        else {
            control = true;
        }

        if (dirRecoverTime > 0) {
            dirRecoverTime -= GameFlow.Instance.gameplayDeltaTime();
        }
        else {
            dircontrol = true;
        }

        if (attackRecoverTime > 0) {
            attackRecoverTime -= GameFlow.Instance.gameplayDeltaTime();
        }

        // Can fall below zero by up to one frame's time, which still passes the <= 0 damage
        // checks.
        if (invincibleTimer >= 0) {
            invincibleTimer -= GameFlow.Instance.gameplayDeltaTime();
        }



        // A hang caps the fall at 5, or at 80 while down is held. It also cancels sidejump and
        // refills the dash. State goes back to Idle, so the hang must be re-detected next frame.
        if (state == "HangRight" || state == "HangLeft") {
            sidejump.x = 0;
            dashesleft = 1;
            if (!sliding) {
                if (movement.y < -5) {
                    movement.y = -5;
                }
            }
            else {
                if (movement.y < -80) {
                    movement.y = -80;
                }
            }
            animator.Play(Animator.StringToHash(aniPre + "Wallgrab"));
            state = "Idle";
        }

        // down() must be called again each frame to keep sliding.
        sliding = false;

        // movement is a per-second velocity scaled by Time.deltaTime, while the timers above use
        // GameFlow's gameplayDeltaTime.
        controller.Move(movement * Time.deltaTime);




        lastmovement = movement;
    }



    /// <summary>
    /// Launches with vertical speed sqrt(2·50·yStrength) and side speed sqrt(|2·50·xStrength|) in
    /// the sign of xStrength; for example, (100, -200) gives 100 up and about -141.4 sideways.
    /// knocked_back keeps this speed from being cleared on the next grounded frame. If damaged is
    /// true, input is also locked for 0.1 s.
    /// </summary>
    public void Knockback(bool damaged, float yStrength, float xStrength) {

        movement.y = Mathf.Sqrt(2 * jumpHeight * yStrength);
        sidejump.x = Mathf.Sqrt(Mathf.Abs(2 * jumpHeight * xStrength)) * Mathf.Sign(xStrength);
        knocked_back = true;

        if (damaged) {
            Recover(.1f);
        }
    }

    /// <summary>
    /// Takes the longer of the new and the remaining lock, so a short lock never shortens a long
    /// one.
    /// </summary>
    public void Recover(float time) {
        control = false;
        recoverTime = Mathf.Max(time, recoverTime);
    }

    /// <summary>
    /// Unlike Recover, this overwrites the timer.
    /// </summary>
    void DirRecover(float time) {
        dircontrol = false;
        dirRecoverTime = time;
    }

    void AttackRecover(float time) {
        attackRecoverTime = time;
    }

    /// <summary>
    /// Runs the dash for time seconds: gravity off, vertical speed 0, and a side speed of
    /// sqrt(500000) ≈ 707.1 toward lastdir, which covers about 70 units in 0.1 s. The Dash state
    /// blocks damage and run input. Afterwards, gravity and sidejump return to normal.
    /// </summary>
    IEnumerator Dodge2(float time) {
        SoundEffects.Instance.MakeSound("gtgfast");
        state = "Dash";
        gravity = 0;
        sidejump.x = Mathf.Sqrt(1000 * 1000 / 2) * lastdir;
        movement.y = 0f;
        dashStartX = transform.position.x;
        invincibleTimer = Mathf.Max(invincibleTimer, .15f);
        yield return new WaitForSeconds(time);
        gravity = gravity_origin;
        sidejump.x = 0;
        state = "Idle";
    }

    IEnumerator DodgeWait(float time) {
        for (int i = 0; i < 5; i++) {
            yield return new WaitForSeconds(time / 5);
        }
    }

    IEnumerator ReturnToRunning(float time) {
        yield return new WaitForSeconds(time);
        animator.Play(Animator.StringToHash(aniPre + "Idle"));
    }

    /// <summary>
    /// On the ground, a running attack uses the run swing and the plain material. A standing attack
    /// uses the full swing with the attack material until the animation nearly ends. In the air,
    /// vertical speed picks the fall or jump swing. In every case the sprite cannot flip for 0.14 s
    /// and further attacks wait 0.3 s.
    /// </summary>
    public void SwordAttack(float time) {
        if (attackRecoverTime <= 0) {
            SoundEffects.Instance.MakeSound("sanaesword");
            if (controller.IsGrounded) {
                if (movement.x != 0) {
                    sr.material = sanae;
                    animator.Play(Animator.StringToHash(aniPre + "AttackOutreachRun"));
                }
                else {
                    sr.material = sanaeAttack;
                    animator.Play(Animator.StringToHash(aniPre + "AttackOutreach"), -1, 0f);
                    StartCoroutine("OnCompleteAttackAnimation");
                }


                DirRecover(.14f);
                AttackRecover(.3f);
            }
            else {
                if (movement.y < 0) {
                    animator.Play(Animator.StringToHash(aniPre + "AttackOutreachFall"));
                }
                else {
                    animator.Play(Animator.StringToHash(aniPre + "AttackOutreachJump"));
                }
                DirRecover(.14f);
                AttackRecover(.3f);
            }
            // The strike spawns at the hero and is aimed at the mouse. Its angle is atan2 of the
            // mouse position minus the hero's screen position; a mouse 100 px to the left at equal
            // height gives 180°.
            Transform hit_create = Instantiate(umbrellaStrike, transform.position + new Vector3(0f, 0f, 0f), Quaternion.identity);

            Vector3 p = Input.mousePosition;
            p.z = 5.23f;
            Vector2 objectPos = (Vector2)GameFlow.Instance.camera.GetComponent<Camera>().WorldToScreenPoint(transform.position);
            p.x = p.x - objectPos.x;
            p.y = p.y - objectPos.y;
            float angle = Mathf.Atan2(p.y, p.x) * Mathf.Rad2Deg;

            // Toggles between 0 and 1 so that consecutive swings alternate; the Reverse hand
            // animations play on 0.
            attacknum = 1 - attacknum;

            // Beyond ±90° the target is on the left. A standing hero turns left and the hand
            // spawns 7.3 to the left. Both strike and hand get a y scale of -1, mirroring them
            // vertically after the rotation past 90°.
            if (angle > 90 || angle < -90) {
                hit_create.Rotate(new Vector3(0f, 0f, angle));

                if (movement.x == 0) {
                    transform.localScale = new Vector3(-1, 1, 1);
                    lastdir = -1;
                }

                Transform hit_hand = Instantiate(umbrellaHand, transform.position + new Vector3(-7.3f, 0.9f, 0f), Quaternion.identity);
                if (attacknum == 0) {
                    hit_hand.Find("UmbrellaHandLow").GetComponent<Animator>().Play(Animator.StringToHash("UmbrellaHand2Reverse"));
                    hit_hand.Find("UmbrellaHand").GetComponent<Animator>().Play(Animator.StringToHash("UmbrellaHandReverse"));
                }

                hit_hand.parent = this.transform;
                // Running moves the hand to fixed local offsets. Under a left-facing parent the
                // hand is rotated by -angle instead.
                if (movement.x != 0) {
                    hit_hand.localPosition = new Vector3(2.5f, 3.1f, 0f);
                }
                if (lastdir == 1) {
                    hit_hand.localScale = new Vector3(1, -1, 1);
                    hit_hand.Rotate(new Vector3(0f, 0f, angle));
                    if (movement.x != 0) {
                        hit_hand.localPosition = new Vector3(-3f, 3.1f, 0f);
                    }
                }
                if (lastdir == -1) {
                    hit_hand.localScale = new Vector3(-1, -1, 1);
                    hit_hand.Rotate(new Vector3(0f, 0f, -angle));
                }

                hit_create.localScale = new Vector3(1, -1, 1);

            }
            else {
                // Target on the right: the same steps mirrored, with the hand spawned 7.3 to the
                // right.
                hit_create.Rotate(new Vector3(0f, 0f, angle));

                if (movement.x == 0) {
                    transform.localScale = new Vector3(1, 1, 1);
                    lastdir = 1;
                }

                Transform hit_hand = Instantiate(umbrellaHand, transform.position + new Vector3(7.3f, 0.9f, 0f), Quaternion.identity);
                if (attacknum == 0) {
                    hit_hand.Find("UmbrellaHandLow").GetComponent<Animator>().Play(Animator.StringToHash("UmbrellaHand2Reverse"));
                    hit_hand.Find("UmbrellaHand").GetComponent<Animator>().Play(Animator.StringToHash("UmbrellaHandReverse"));
                }

                hit_hand.parent = this.transform;
                if (movement.x != 0) {
                    hit_hand.localPosition = new Vector3(2.5f, 3.1f, 0f);
                }
                if (lastdir == 1) {
                    hit_hand.Rotate(new Vector3(0f, 0f, angle));
                }
                if (lastdir == -1) {
                    hit_hand.localScale = new Vector3(-1, 1, 1);
                    hit_hand.Rotate(new Vector3(0f, 0f, -angle));
                    if (movement.x != 0) {
                        hit_hand.localPosition = new Vector3(-3f, 3.1f, 0f);
                    }
                }
            }

            // The Sword receives the opposite of the facing.
            hit_create.Find("Sword").GetComponent<Sword>().dir = -lastdir;
        }
    }

    /// <summary>
    /// Waits a frame for the swing to become the current state and then until it is 90% through,
    /// then restores the normal material.
    /// </summary>
    IEnumerator OnCompleteAttackAnimation() {
        yield return null;
        while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < .9f) {
            yield return null;
        }
        sr.material = sanae;
    }

    /// <summary>
    /// Flashes the current material fully white for 0.05 s through its _FlashColor and _FlashAmount
    /// properties.
    /// </summary>
    IEnumerator FlashWhite() {
        sr.material.SetColor("_FlashColor", new Color(1f, 1f, 1f));
        sr.material.SetFloat("_FlashAmount", 1f);
        yield return new WaitForSeconds(.05f);
        sr.material.SetFloat("_FlashAmount", 0f);
    }

    /// <summary>
    /// A dir of -5 only flashes the screen. Any other value deals damage after a short delay,
    /// unless the hero is invincible or dashing.
    /// </summary>
    private void onHit(float dir) {
        if (dir == -5f) {
            GUIHelper.Instance.Screenflash(new Color(.8f, .2f, .2f));
        }
        else {
            if (invincibleTimer <= 0f && state != "Dash") {

                StartCoroutine(WaitDmg());
            }
        }
    }

    /// <summary>
    /// Rechecks after 0.05 s, so a dash or invincibility begun in that gap still avoids the hit.
    /// Each hit grants 1 s of invincibility.
    /// </summary>
    IEnumerator WaitDmg() {
        yield return new WaitForSeconds(.05f);
        if (invincibleTimer <= 0f && state != "Dash") {
            SoundEffects.Instance.MakeSound("damage");
            invincibleTimer = 1f;
            health -= 1;
            GUIHelper.Instance.SetPlayerhealth(health);
            GUIHelper.Instance.Screenflash(new Color(.8f, .2f, .2f));
            // Death needs health below 0, so starting from 3 the fourth hit kills. The controller
            // is disabled, and 10 s of invincibility blocks further hits while Death runs.
            if (health < 0) {
                StartCoroutine("Death");
                invincibleTimer = 10f;
                transform.GetComponent<CharacterController2D>().enabled = false;
                SoundEffects.Instance.MakeSound("Death");
            }
        }

    }

    /// <summary>
    /// Adds one health up to a cap of 3 and always refreshes the health display.
    /// </summary>
    public void Heal() {
        if (health < 3) {
            health += 1;
        }
        GUIHelper.Instance.SetPlayerhealth(health);
    }

    public int getHealth() {
        return health;
    }

    /// <summary>
    /// The display update is skipped when no GUIHelper instance exists.
    /// </summary>
    public void setHealth(int h) {
        health = h;
        if (GUIHelper.Instance != null) {
            GUIHelper.Instance.SetPlayerhealth(health);
        }
    }



    /// <summary>
    /// Breaks the current sprite frame into 1×1 pixel sprites. Each texel of its rect has an 80%
    /// chance of becoming a child of a hidden parent, placed relative to the centre and removed
    /// after a random 0–1 s; a 32×32 frame makes about 819. The parent is then moved onto the hero,
    /// mirrored to lastdir and removed after 1.1 s. One second in, GameFlow is told the player
    /// died.
    /// </summary>
    IEnumerator Death() {
        float sizex = sprite.GetComponent<SpriteRenderer>().sprite.rect.width;
        float sizey = sprite.GetComponent<SpriteRenderer>().sprite.rect.height;
        float startx = sprite.GetComponent<SpriteRenderer>().sprite.rect.xMin;
        float starty = sprite.GetComponent<SpriteRenderer>().sprite.rect.yMin;
        float chance = .8f;
        Transform ps = Instantiate(pixeldeath);

        ps.GetComponent<SpriteRenderer>().enabled = false;
        sr.enabled = false;
        Recover(10f);
        for (int i = 0; i < sizex; i++) {
            for (int j = 0; j < sizey; j++) {
                if (Random.value < chance) {
                    Transform p = Instantiate(pixeldeath);
                    // A pixels-per-unit value of 1 makes each piece one world unit, which matches
                    // the one-unit offsets below.
                    p.GetComponent<SpriteRenderer>().sprite = Sprite.Create(sprite.GetComponent<SpriteRenderer>().sprite.texture, new Rect(i + startx, j + starty, 1f, 1f), new Vector2(.5f, .5f), 1f);
                    p.parent = ps;
                    p.localPosition = new Vector3(i - sizex / 2, j - sizey / 2, -5f);
                    p.eulerAngles = new Vector3(0f, 0f, 0f);
                    p.GetComponent<Destroyer>().DestroyDeep(Random.value * 1f);
                }
            }
        }
        // The parent is positioned only after its children have been set, so their local offsets
        // end up around the hero.
        ps.transform.position = this.transform.position;
        ps.transform.eulerAngles = this.transform.eulerAngles;
        ps.transform.localScale = new Vector3(lastdir, 1f, 1f);
        ps.GetComponent<Destroyer>().Destroy(1.1f);
        yield return new WaitForSeconds(1f);
        GameFlow.Instance.playerDead();
    }

    /// <summary>
    /// Entering a trigger touches a door or a shrine component if the object has one, takes a hit
    /// from an enemy whose doesDamage is on, and catches a barrel.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other) {
        DoorTouch doortouch = other.gameObject.GetComponent<DoorTouch>();
        if (doortouch != null) {
            doortouch.Touch();
        }

        StoneShrine shrine = other.gameObject.GetComponent<StoneShrine>();
        if (shrine != null) {
            shrine.Touch();
        }

        Enemy enemy = other.gameObject.GetComponentInParent<Enemy>();
        if (enemy != null && enemy.doesDamage) {
            Dmg(0f);
        }

        Barrel barrel = other.gameObject.GetComponent<Barrel>();
        if (barrel != null) {
            barrel.Hit();
        }
    }

    /// <summary>
    /// Conveyors are recognised by their clone names. Standard ones push left at 120 and reverse
    /// ones push right at 120, renewed on each physics step while touching.
    /// </summary>
    void OnTriggerStay2D(Collider2D other) {
        if (other.gameObject.name == "Conveyor(Clone)" ||
        other.gameObject.name == "ConveyorEndLeft(Clone)" ||
        other.gameObject.name == "ConveyorEndRight(Clone)") {
            platformMovement = new Vector2(-120, 0);
        }
        if (other.gameObject.name == "ConveyorReverse(Clone)" ||
        other.gameObject.name == "ConveyorReverseEndLeft(Clone)" ||
        other.gameObject.name == "ConveyorReverseEndRight(Clone)") {
            platformMovement = new Vector2(120, 0);
        }
    }

    public void Dmg(float dir) {
        onHit(dir);
    }

    public string GroundedBy() {
        return controller.GroundedBy;
    }

    public bool isPlayerGrounded() {
        return controller.IsGrounded;
    }

    /// <summary>
    /// Drops any jump hold so it cannot continue after the teleport.
    /// </summary>
    public void RespawnLastGround() {
        jumpcanhold = false;
        StartCoroutine("RespawnCoroutine");
    }

    /// <summary>
    /// Turns off the controller and camera follow and stops input. It then teleports to
    /// lastGroundedPos, or to the backup when its x is 0, and zeroes velocity. Invincibility starts
    /// 0.1 s later, and input returns about 0.65 s after the start through StopBeingStopped's 0.15
    /// s delay.
    /// </summary>
    IEnumerator RespawnCoroutine() {

        transform.GetComponent<CharacterController2D>().enabled = false;
        GameFlow.Instance.cameraHandler.GetComponent<CameraHandler>().move = false;
        GameFlow.Instance.player.GetComponent<Player>().stopped = true;
        GameFlow.Instance.player.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
        if (lastGroundedPos.x != 0) {
            GameFlow.Instance.player.GetComponent<CharacterController2D>().Teleport(lastGroundedPos);
        }
        else {
            GameFlow.Instance.player.GetComponent<CharacterController2D>().Teleport(lastGroundedPos_backup);
        }
        GameFlow.Instance.cameraHandler.GetComponent<CameraHandler>().move = true;
        movement = new Vector2(0, 0);
        transform.GetComponent<CharacterController2D>().enabled = true;

        yield return new WaitForSeconds(.1f);
        invincibleTimer = 1f;
        yield return new WaitForSeconds(.4f);
        GameFlow.Instance.player.GetComponent<Player>().StopBeingStopped();
        yield break;
    }
}
