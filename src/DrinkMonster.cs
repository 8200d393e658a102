/*
 * A festival drinking minigame NPC tied to quest 17. While the quest flag is zero, finishing the
 * conversation walls off an arena, fixes the camera, lifts the NPC and starts a 15-second round.
 * During the round it throws barrels, 30% bad and 70% good, from shifting x positions, and their
 * speed grows over time while the scoreboard shows the time left and the player's miniscore. When
 * time runs out the NoTime coroutine judges the score, plays a line of dialogue, lowers the walls
 * and re-enables talking. The stage string gates Update, target is the point the body eases
 * toward, and isTalking links the dialogue callback to the waiting coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class DrinkMonster : MonoBehaviour
{
    Animator animator;
    /// <summary>
    /// Round length in seconds, counted down during the fight and restored to 15 after each round.
    /// </summary>
    private float lifetime = 15f;
    /// <summary>
    /// Seconds between throws; attackcooldown builds up against this value.
    /// </summary>
    private float cooldown = 0.5f;
    private string stage = "idle";
    private bool isTalking = true;
    public Transform wall;
    public Transform wall2;
    public Transform wall3;
    public Text score;
    public Text time;
    public Canvas scoreboard;
    public Transform barrel;
    public Transform badbarrel;
    /// <summary>
    /// Position that Update eases toward each frame; NPCDone, the throws and NoTime move it instead
    /// of moving the body directly.
    /// </summary>
    private Vector2 target;
    private float totaltime;
    private int minx;
    private int maxx;
    private float attackcooldown;
    private int xpos;
    // Use this for initialization
    void Start()
    {
        animator = transform.Find("sprite").GetComponent<Animator>();
        target = new Vector2(transform.localPosition.x, transform.localPosition.y);
    }
    private void NPCStart()
    {
        // A zero flag means the minigame has not been won yet, so the invitation lines are used;
        // otherwise a single repeat line replaces them.
        if (GameFlow.quests[17].one == 0)
        {
            GetComponent<NPC>().talkings = new List<string>();
            GetComponent<NPC>().talkings.Add("Hey, hey! A new face!");
            GetComponent<NPC>().talkings.Add("There's always a festival going on somewhere in these caves.");
            GetComponent<NPC>().talkings.Add("Drink up, drink up! I'll toss you the good stuff!");
        } else
        {
            GetComponent<NPC>().talkings = new List<string>();
            GetComponent<NPC>().talkings.Add("Ehehehe... More drinks!");
        }
    }
    private void NPCDone()
    {
        if (GameFlow.quests[17].one == 0)
        {
            // Raises the resting point 130 units for the fight; NoTime lowers it by the same
            // amount.
            target = new Vector2(target.x, target.y + 130f);
            GetComponent<NPC>().enabled = false;
            GameFlow.Instance.SetCamera(1750, 1750, 1900, 1900);
            wall.GetComponent<BoxCollider2D>().enabled = true;
            wall2.GetComponent<BoxCollider2D>().enabled = true;
            wall3.GetComponent<BoxCollider2D>().enabled = true;
            // Fight bounds sit 100 units inside the side walls, and the first throw lands at their
            // midpoint, e.g. walls at 1700 and 2000 give 1800, 1900 and xpos 1850.
            minx = (int)wall2.position.x + 100;
            maxx = (int)wall.position.x - 100;
            xpos = (minx + maxx) / 2;
            stage = "fight";
            animator.Play(Animator.StringToHash("SuikaFly"));
            scoreboard.enabled = true;
            score.enabled = true;
        }
    }
    // Update is called once per frame
    private float speed;
    void Update()
    {
        float k = 8f;
        // Exponential easing: each frame closes the fraction deltaTime*8 of the gap to target,
        // about 13% at 60 fps, so the NPC slows as it arrives.
        transform.localPosition -= new Vector3((transform.localPosition.x - target.x) * GameFlow.Instance.gameplayDeltaTime() * k, (transform.localPosition.y - target.y) * GameFlow.Instance.gameplayDeltaTime() * k, 0);
        if (stage == "fight")
        {
            attackcooldown += GameFlow.Instance.gameplayDeltaTime();
            totaltime += GameFlow.Instance.gameplayDeltaTime();
            lifetime -= GameFlow.Instance.gameplayDeltaTime();
            time.text = "Time: " + ((int)Mathf.Round(lifetime)).ToString();
            score.text = "Score: " + GameFlow.Instance.player.GetComponent<Player>().miniscore.ToString();
            // After each throw resets count, for six frames the NPC adds speed to x and faces
            // target: scale 1 when the target is to the left, -1 when it is to the right.
            if (count <= 5)
            {
                transform.position += new Vector3(speed, 0, 0);
                count++;
                if (target.x < transform.localPosition.x)
                {
                    transform.localScale = new Vector3(1, 1, 1);
                } else
                {
                    transform.localScale = new Vector3(-1, 1, 1);
                }
            }
            if (attackcooldown > cooldown)
            {
                float a = UnityEngine.Random.Range(0f, 1f);
                // 30% chance of a bad barrel per throw.
                if (a < 0.3)
                {
                    ThrowBad();
                } else
                {
                    ThrowGood();
                }
                attackcooldown = 0f;
            }
            // NoTime sets stage to idle before its first yield, so this starts it only once.
            if (lifetime <= 0.5f)
            {
                StartCoroutine(NoTime());
            }
        }
    }
    private void DoneTalking()
    {
        isTalking = false;
    }
    int count = 0;
    private void ThrowGood()
    {
        // Speed bonus of 10 for every rounded 30 seconds of fight time: at 14 s round(0.47)=0, at
        // 20 s round(0.67)=1 gives +10.
        int barrelspeed = (int)Mathf.Round(totaltime / 30f) * 10;
        // The integer Range excludes its upper bound, so the base speed is 80–119.
        int randomspeed = UnityEngine.Random.Range(80, 120) + barrelspeed;
        Transform thrown = Instantiate(barrel);
        thrown.GetComponent<Bullet>().speed = randomspeed;
        // The barrel spawns 50 units right of the current xpos at the NPC's height; a new xpos in
        // -200..49 is then picked and becomes the next target.
        thrown.position = new Vector3(xpos, transform.position.y, transform.position.z) + new Vector3(50, 0, 0);
        xpos = UnityEngine.Random.Range(-200, 50);
        target = new Vector2(xpos, target.y);
        count = 0;
    }
    private void ThrowBad()
    {
        int barrelspeed = (int)Mathf.Round(totaltime / 30f) * 10;
        int randomspeed = UnityEngine.Random.Range(80, 120) + barrelspeed;
        Transform thrown = Instantiate(badbarrel);
        thrown.GetComponent<Bullet>().speed = randomspeed;
        thrown.position = new Vector3(xpos, transform.position.y, transform.position.z) + new Vector3(50, 0, 0);
        xpos = UnityEngine.Random.Range(-200, 50);
        target = new Vector2(xpos, target.y);
        count = 0;
    }
    private IEnumerator NoTime()
    {
        scoreboard.enabled = false;
        score.enabled = false;
        // A catch score of 15 or more wins; both branches reset the round, but only this one sets
        // quest 17's flag and reports completion.
        if (GameFlow.Instance.player.GetComponent<Player>().miniscore >= 15)
        {
            stage = "idle";
            lifetime = 15f;
            GameFlow.Instance.player.GetComponent<Player>().miniscore = 0;
            // Sends the NPC back down 130 units toward x=-65.
            target = new Vector2(-65f, target.y - 130f);
            animator.Play(Animator.StringToHash("SuikaIdle"));
            yield return new WaitForSeconds(1f);
            Queue<DialogueBox> dialogue = new Queue<DialogueBox>();
            // Set before the dialogue starts so the polling loop below waits until the DoneTalking
            // callback clears it.
            isTalking = true;
            dialogue.Enqueue(new DialogueBox("Ahahaha! You sure can hold your stuff!", new Action(DoneTalking)));
            GUIHelper.Instance.StartDialogueSmallStop(dialogue, transform.position + new Vector3(0, 30, 0));
            while (isTalking)
            {
                yield return new WaitForSeconds(0.01f);
            }
            wall.GetComponent<BoxCollider2D>().enabled = false;
            wall2.GetComponent<BoxCollider2D>().enabled = false;
            wall3.GetComponent<BoxCollider2D>().enabled = false;
            GameFlow.Instance.ResetCamera();
            GameFlow.quests[17].one = 1;
            GUIHelper.Instance.QuestComplete();
            yield return new WaitForSeconds(0.3f);
            // Talking is enabled again only after the walls and camera are restored and a 0.3 s
            // pause has passed.
            GetComponent<NPC>().enabled = true;
        } else
        {
            stage = "idle";
            lifetime = 15f;
            GameFlow.Instance.player.GetComponent<Player>().miniscore = 0;
            target = new Vector2(-65f, target.y - 130f);
            animator.Play(Animator.StringToHash("SuikaIdle"));
            yield return new WaitForSeconds(1f);
            Queue<DialogueBox> dialogue = new Queue<DialogueBox>();
            isTalking = true;
            dialogue.Enqueue(new DialogueBox("You couldn't even catch $15%? Lame...", new Action(DoneTalking)));
            GUIHelper.Instance.StartDialogueSmallStop(dialogue, transform.position + new Vector3(0, 30, 0));
            while (isTalking)
            {
                yield return new WaitForSeconds(0.01f);
            }
            wall.GetComponent<BoxCollider2D>().enabled = false;
            wall2.GetComponent<BoxCollider2D>().enabled = false;
            wall3.GetComponent<BoxCollider2D>().enabled = false;
            GameFlow.Instance.ResetCamera();
            yield return new WaitForSeconds(0.3f);
            GetComponent<NPC>().enabled = true;
        }
    }
}
