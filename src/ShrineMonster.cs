/*
 * Runs a multi-part boss fight gated by quest 0's counter one: at 2 the boss talks, after NPCDone
 * it fights, and above 2 it is removed. NPCDone switches stage to "Fight", locks the camera and
 * walls, and starts StartFight, which enables damage one second later. Each Update in the fight
 * eases three feet, a head, two arms and the body toward computed targets. It then launches Stomp
 * or Slap by health and cooldown. Those coroutines talk to Update only through the shared fields
 * target, attacking, whichfoot, arm1pos and arm2pos. At zero health every part is killed, the
 * parent destroyed and the quest set to 3.
 */
using UnityEngine;

public class ShrineMonster : MonoBehaviour {
    private Animator animator;

    public Transform foot1;
    public Transform foot2;
    public Transform foot3;
    public Transform head;
    public Transform arm1;
    public Transform arm2;
    public Transform wall;
    public Transform wall2;
    public Transform indicator;

    private float counter;
    private float attackcooldown;
    private int whichfoot;
    private Vector3 target;
    private bool attacking;


    /// <summary>
    /// Target local y for each arm; Update eases the arm toward it, and Slap lowers it to -68
    /// during a swing and restores 10 afterwards.
    /// </summary>
    private float arm1pos = 10;
    private float arm2pos = 10;

    /// <summary>
    /// Update does nothing while this holds "Cutscene"; only NPCDone changes it, to "Fight".
    /// </summary>
    private string stage = "Cutscene";
    private int p_maxY;
    private int p_minY;
    private int p_maxX;
    private int p_minX;

    // Start is called before the first frame update
    void Start() {
        // Quest progress above 2 means this fight was already won, so the whole parent with all
        // boss parts is removed.
        if(GameFlow.quests[0].one > 2) {
            Destroy(transform.parent.gameObject);
        }
    }

    private void NPCStart() {
        if(GameFlow.quests[0].one == 2) {
            // Replaces the NPC's lines with a single entry while the quest sits at stage 2.
            GetComponent<NPC>().talkings = new System.Collections.Generic.List<string>();
            GetComponent<NPC>().talkings.Add("bamboo_shrine_3");
        }  
    }

    private void NPCDone() {
        if(GameFlow.quests[0].one == 2) {
            this.stage = "Fight";
            GetComponent<NPC>().enabled = false;
            GameFlow.Instance.SetCamera(1130, 1130, 5430, 5340);
            wall.GetComponent<BoxCollider2D>().enabled = true;
            wall2.GetComponent<BoxCollider2D>().enabled = true;
            GUIHelper.Instance.StartFight();
            // StartFight waits one second before turning on doesDamage and takeDamage, so nothing
            // is hurt during that opening second.
            StartCoroutine(StartFight());
            //have it just start anyway
            head.GetComponent<Animator>().enabled = true;
        }
    }

    // Update is called once per frame
    void Update() {
        if (stage == "Fight") {
            // The float cast avoids integer division; e.g. 30 of 60 health gives 0.5 instead of 0.
            GUIHelper.Instance.SetHealthbar((float)GetComponent<Enemy>().GetHealth() / GetComponent<Enemy>().startingHealth);
            float speed = 2.0f;
            float speedmod = 1.0f;
            counter += GameFlow.Instance.gameplayDeltaTime();
            attackcooldown += GameFlow.Instance.gameplayDeltaTime();
            // Hover is built while speed is still 2, so the bob between y 40 and 80 keeps the same
            // rate even in the faster phase.
            Vector3 Hover = new Vector3(0, 60 + Mathf.Sin(counter * speed) * 20, 0);
            if (GetComponent<Enemy>().GetHealth() <= 0) {
                //victory!
                GUIHelper.Instance.EndFight();
                GameFlow.Instance.ResetCamera();
                // takeDamage is set before each Damage(-1) call on every limb, then the body
                // itself gets destroyOnDeath and the same call.
                foot1.GetComponent<Enemy>().takeDamage = true;
                foot1.GetComponent<Enemy>().Damage(-1);
                foot2.GetComponent<Enemy>().takeDamage = true;
                foot2.GetComponent<Enemy>().Damage(-1);
                foot3.GetComponent<Enemy>().takeDamage = true;
                foot3.GetComponent<Enemy>().Damage(-1);
                arm1.GetComponent<Enemy>().takeDamage = true;
                arm1.GetComponent<Enemy>().Damage(-1);
                arm2.GetComponent<Enemy>().takeDamage = true;
                arm2.GetComponent<Enemy>().Damage(-1);
                GetComponent<Enemy>().destroyOnDeath = true;
                GetComponent<Enemy>().Damage(-1);
                Destroy(transform.parent.gameObject);
                // Setting the counter to 3 makes Start remove the boss on any later load, since it
                // checks for values above 2.
                GameFlow.quests[0].one = 3;
                GUIHelper.Instance.QuestComplete();
            }

            // Above 15 health the boss stomps every 3 seconds; at 15 or below it slaps every 2
            // seconds.
            if (GetComponent<Enemy>().GetHealth() > 15) {
                if (attackcooldown > 3f) {
                    StartCoroutine(Stomp());
                    attackcooldown = 0f;
                }
            } else {
                // In this phase speedmod 4 makes each foot's vertical swing cycle four times per
                // horizontal one, so the feet stop circling evenly, and speed 4 doubles the easing
                // rate.
                speed = 4.0f;
                speedmod = 4.0f;
                if (attackcooldown > 2f) {
                    StartCoroutine(Slap());
                    attackcooldown = 0f;
                }
            }
            Vector3 pos1 = new Vector3(Mathf.Sin(counter) * 50, Mathf.Cos(counter * speedmod) * 50, 0) + Hover;
            // 2.0943333 is about 2π/3, so the three feet sit 120 degrees apart on a radius-50
            // circle around Hover.
            Vector3 pos2 = new Vector3(Mathf.Sin(counter + 2.0943333f) * 50, Mathf.Cos(counter * speedmod + 2.0943333f) * 50, 0) + Hover;
            Vector3 pos3 = new Vector3(Mathf.Sin(counter + 2.0943333f + 2.0943333f) * 50, Mathf.Cos(counter * speedmod + 2.0943333f + 2.0943333f) * 50, 0) + Hover;

            if (attacking) {
                if (whichfoot == 0) {
                    // Subtracting the body position turns the world-space target into an offset
                    // from the body, placed 20 units below the marked spot.
                    pos1 = target - transform.position + new Vector3(0, -20, 0);
                }
                if (whichfoot == 1) {
                    pos2 = target - transform.position + new Vector3(0, -20, 0);
                }
                if (whichfoot == 2) {
                    pos3 = target - transform.position + new Vector3(0, -20, 0);
                }
            }

            // Each frame closes a fraction dt × speed of the gap; e.g. dt 0.016 at speed 2 moves a
            // foot about 3.2% of the remaining distance.
            foot1.localPosition -= new Vector3((foot1.localPosition.x - pos1.x) * GameFlow.Instance.gameplayDeltaTime() * speed, (foot1.localPosition.y - pos1.y) * GameFlow.Instance.gameplayDeltaTime() * speed, 0);
            foot2.localPosition -= new Vector3((foot2.localPosition.x - pos2.x) * GameFlow.Instance.gameplayDeltaTime() * speed, (foot2.localPosition.y - pos2.y) * GameFlow.Instance.gameplayDeltaTime() * speed, 0);
            foot3.localPosition -= new Vector3((foot3.localPosition.x - pos3.x) * GameFlow.Instance.gameplayDeltaTime() * speed, (foot3.localPosition.y - pos3.y) * GameFlow.Instance.gameplayDeltaTime() * speed, 0);
            head.localPosition -= new Vector3((head.localPosition.x - Hover.x) * GameFlow.Instance.gameplayDeltaTime() * 2.0f, (head.localPosition.y - Hover.y) * GameFlow.Instance.gameplayDeltaTime() * 2.0f, 0);

            // Arms only move vertically here; Slap sets their x directly.
            arm1.localPosition -= new Vector3(0, (arm1.localPosition.y - arm1pos) * GameFlow.Instance.gameplayDeltaTime() * 6.0f, 0);
            arm2.localPosition -= new Vector3(0, (arm2.localPosition.y - arm2pos) * GameFlow.Instance.gameplayDeltaTime() * 6.0f, 0);

            // The body drifts horizontally toward the player, closing 0.6 of the gap per second of
            // gameplay time.
            transform.position -= new Vector3((transform.position.x - GameFlow.Instance.player.position.x) * GameFlow.Instance.gameplayDeltaTime() * 0.6f, 0, 0);
        }

    }

    /// <summary>
    /// Marks the player's current spot with an indicator 16 below it, waits 0.4 s, holds the
    /// current foot on that spot for 0.8 s, then advances whichfoot 0→1→2→0.
    /// </summary>
    private System.Collections.IEnumerator Stomp() {
        target = GameFlow.Instance.player.position;
        Transform ind = Instantiate(indicator);
        ind.position = target + new Vector3(0, -16, -1);
        yield return new WaitForSeconds(0.4f);
        attacking = true;
        yield return new WaitForSeconds(0.8f);
        attacking = false;
        whichfoot = (whichfoot + 1) % 3;
    }

    private System.Collections.IEnumerator Slap() {
        // Arm choice comes from whichfoot's parity; Slap increments whichfoot without wrapping, so
        // the arms alternate, e.g. 3 picks arm2.
        int whicharm = this.whichfoot % 2;
        if (whicharm == 0) {
            arm1pos = -68;
        } else {
            arm2pos = -68;
        }
        yield return new WaitForSeconds(0.4f);
        // The target is read only after the 0.4 s wind-up, so it marks where the player is then.
        target = GameFlow.Instance.player.position;
        Transform ind = Instantiate(indicator);
        ind.position = target + new Vector3(0, -16, -1);
        yield return new WaitForSeconds(0.4f);
        if (whicharm == 0) {
            // Only x is set; y keeps easing toward arm1pos or arm2pos in Update.
            arm1.position = new Vector3(target.x, arm1.position.y, arm1.position.z);
        } else {
            arm2.position = new Vector3(target.x, arm2.position.y, arm2.position.z);
        }
        yield return new WaitForSeconds(0.8f);
        if (whicharm == 0) {
            // The arm is harmful and tinted red only during the 0.4 s while it returns toward y
            // 10.
            arm1.GetComponent<Enemy>().doesDamage = true;
            arm1.GetComponent<SpriteRenderer>().color = new Color(1, 0.39215687f, 0.39215687f);
        } else {
            arm2.GetComponent<Enemy>().doesDamage = true;
            arm2.GetComponent<SpriteRenderer>().color = new Color(1, 0.39215687f, 0.39215687f);
        }

        if (whicharm == 0) {
            arm1pos = 10;
        } else {
            arm2pos = 10;
        }
        yield return new WaitForSeconds(0.4f);
        if (whicharm == 0) {
            arm1.GetComponent<Enemy>().doesDamage = false;
            arm1.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1);
        } else {
            arm2.GetComponent<Enemy>().doesDamage = false;
            arm2.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1);
        }

        // This increment is what alternates the next Slap to the other arm.
        this.whichfoot++;
    }

    /// <summary>
    /// The head's Animator is enabled immediately in NPCDone, while damage on the feet and body
    /// waits here for one second.
    /// </summary>
    private System.Collections.IEnumerator StartFight() {
        yield return new WaitForSeconds(1f);
        foot1.GetComponent<Enemy>().doesDamage = true;
        foot2.GetComponent<Enemy>().doesDamage = true;
        foot3.GetComponent<Enemy>().doesDamage = true;
        GetComponent<Enemy>().doesDamage = true;
        GetComponent<Enemy>().takeDamage = true;
    }
}
