/*
 * A keep-the-ball-up minigame tied to quest 18. While the quest flag is zero, finishing the
 * conversation walls off an area, sets the camera, starts the fight and drops one ball at a random
 * x between the walls. Update counts the elapsed time upward and checks each ball's touchGround
 * flag, which JuggleBall sets on touching objects named Stone or Grass. The first ground touch
 * starts NoTime, which destroys the balls and judges the time survived: 10 seconds or more wins
 * the quest. The isTalking flag links the dialogue callback to the coroutine that waits on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class JuggleGuy : MonoBehaviour
{
    Animator animator;
    private float counter;
    /// <summary>
    /// Seconds survived in the current round; unlike a countdown, it only grows until a ball lands.
    /// </summary>
    private float lifetime;
    private float totalCounter;
    private string stage = "idle";
    private bool isTalking = true;
    public Transform wall;
    public Transform wall2;
    public Text time;
    public Canvas scoreboard;
    public Transform ball;
    private int minx;
    private int maxx;
    private float attackcooldown;
    private Vector3 target;
    /// <summary>
    /// Live balls for the round; NoTime destroys them and replaces the list.
    /// </summary>
    private List<Transform> balls;
    // Use this for initialization
    void Start()
    {
        balls = new List<Transform>();
    }
    private void NPCStart()
    {
        // A zero flag means the prize has not been won, so the invitation lines are used.
        if (GameFlow.quests[18].one == 0)
        {
            GetComponent<NPC>().talkings = new List<string>();
            GetComponent<NPC>().talkings.Add("Balance the ball! Balance the ball!");
            GetComponent<NPC>().talkings.Add("Hey you! Want to try a Tengu festival game?");
            GetComponent<NPC>().talkings.Add("Keep the ball off the ground for $10 seconds%!");
            GetComponent<NPC>().talkings.Add("Winners get a special prize!");
        } else
        {
            GetComponent<NPC>().talkings = new List<string>();
            GetComponent<NPC>().talkings.Add("Come back next month!");
        }
    }
    private void NPCDone()
    {
        if (GameFlow.quests[18].one == 0)
        {
            GetComponent<NPC>().enabled = false;
            GameFlow.Instance.SetCamera(2000, 2000, 2200, 2200);
            wall.GetComponent<BoxCollider2D>().enabled = true;
            wall2.GetComponent<BoxCollider2D>().enabled = true;
            // Spawn range runs from 200 units right of the first wall to 300 units left of the
            // second.
            minx = (int)wall.position.x + 200;
            maxx = (int)wall2.position.x - 300;
            GUIHelper.Instance.StartFight();
            stage = "fight";
            scoreboard.enabled = true;
            AddBall();
        }
    }
    // Update is called once per frame
    void Update()
    {
        if (stage == "fight")
        {
            counter += GameFlow.Instance.gameplayDeltaTime();
            lifetime += GameFlow.Instance.gameplayDeltaTime();
            time.text = "Time: " + ((int)Mathf.Round(lifetime)).ToString();
            for (int i = 0; i < balls.Count; i++)
            {
                // Any ball touching the ground ends the round.
                if (balls[i].GetComponent<JuggleBall>().touchGround)
                {
                    StartCoroutine(NoTime());
                }
            }
        }
    }
    private void DoneTalking()
    {
        isTalking = false;
    }
    private void AddBall()
    {
        Transform one = Instantiate(ball);
        // The integer Range excludes maxx, so balls spawn from minx up to maxx-1.
        int xpos = UnityEngine.Random.Range(minx, maxx);
        // The ball starts 130 units above the NPC so it has to fall into play.
        one.position = new Vector3(xpos, transform.position.y + 130f, transform.position.z);
        one.localScale = new Vector3(1f, 1f, 0f);
        balls.Add(one);
    }
    private IEnumerator NoTime()
    {
        // Balls are destroyed and the list emptied before any yield, so Update finds no grounded
        // ball in later frames and cannot start NoTime again while the coroutine runs.
        for (int i = 0; i < balls.Count; i++)
        {
            GameObject.Destroy(balls[i].gameObject);
        }
        balls = new List<Transform>();
        // Win threshold: at least 10 seconds aloft.
        if (lifetime >= 10f)
        {
            stage = "idle";
            // Must be true before the dialogue starts so the wait loop holds until DoneTalking
            // runs on the last box.
            isTalking = true;
            Queue<DialogueBox> dialogue = new Queue<DialogueBox>();
            dialogue.Enqueue(new DialogueBox("Wow, nice moves!"));
            dialogue.Enqueue(new DialogueBox("The prize? Oh, you can have this $rice cake% then."));
            dialogue.Enqueue(new DialogueBox("Ahahaha!", new Action(DoneTalking)));
            GUIHelper.Instance.StartDialogueSmallStop(dialogue, transform.position + new Vector3(0, 40, 0));
            scoreboard.enabled = false;
            while (isTalking)
            {
                yield return new WaitForSeconds(0.01f);
            }
            wall.GetComponent<BoxCollider2D>().enabled = false;
            wall2.GetComponent<BoxCollider2D>().enabled = false;
            GameFlow.Instance.ResetCamera();
            GameFlow.quests[18].one = 1;
            GUIHelper.Instance.QuestComplete();
            yield return new WaitForSeconds(0.5f);
            GetComponent<NPC>().enabled = true;
        } else
        {
            // On a loss the fight stage stays set for this half second; the timer keeps counting,
            // but with no balls left no second NoTime starts.
            yield return new WaitForSeconds(0.5f);
            stage = "idle";
            lifetime = 0;
            counter = 0;
            isTalking = true;
            Queue<DialogueBox> dialogue = new Queue<DialogueBox>();
            dialogue.Enqueue(new DialogueBox("Aw, you'll get it next time!", new Action(DoneTalking)));
            GUIHelper.Instance.StartDialogueSmallStop(dialogue, transform.position + new Vector3(0, 40, 0));
            while (isTalking)
            {
                yield return new WaitForSeconds(0.01f);
            }
            wall.GetComponent<BoxCollider2D>().enabled = false;
            wall2.GetComponent<BoxCollider2D>().enabled = false;
            GameFlow.Instance.ResetCamera();
            scoreboard.enabled = false;
            yield return new WaitForSeconds(0.5f);
            GetComponent<NPC>().enabled = true;
        }
    }
}
