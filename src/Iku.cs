/*
 * Runs a boss encounter. When the player comes near, a dialogue line plays, and its callback
 * closes the walls, turns on the Enemy's doesDamage and takeDamage, starts music and locks the
 * camera. While state is neither Cutscene1 nor Dead, the health bar follows the Enemy's health.
 * When that health reaches zero in stage 1, FightDone sets Dead and shows a closing line. Its
 * callback reopens the walls and runs Quest, which turns Iku into an NPC.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class Iku : MonoBehaviour
{
    private Animator animator;
    public string state = "Cutscene1";
    private Enemy enemy;
    
    public Transform sprite;
    public Transform Wall1;
    public Transform Wall2;
    public Sprite spellcardFace;
    public Transform BallLightning;
    public Transform Lighting;
    public Transform Aura;
    public AnimationCurve DistanceVersusSpeed;
    public Transform SkyBg;
    private float counter = 0;
    private float counter2 = 0;
    private float dir = 1f;
    private float stage = 0;
    private bool spawning = false;

    void Awake()
    {
        animator = GetComponent<Enemy>().sprite.GetComponent<Animator>();
        enemy = GetComponent<Enemy>();
    }

    void Start()
    {
    }

    void Update()
    {
        if (state != "Cutscene1" && state != "Dead")
        {
            // The float cast keeps the ratio fractional, so 30 of 60 gives 0.5.
            GUIHelper.Instance.SetHealthbar((float)enemy.GetHealth() / enemy.startingHealth);
        }

        // Requiring a positive gameplayDeltaTime skips this check on frames where it is zero.
        if (enemy.GetHealth() <= 0 && GameFlow.Instance.gameplayDeltaTime() > 0f && state != "Dead")
        {
            NoHealth();
        }

        if (state == "Cutscene1")
        {
            // The trigger area is a square 250 units wide, not a circle: an offset of (100, -120)
            // starts the dialogue, but (130, 0) does not.
            if (Mathf.Abs(GameFlow.Instance.player.position.x - base.transform.position.x) < 125f)
            {
                if (Mathf.Abs(GameFlow.Instance.player.position.y - base.transform.position.y) < 125f)
                {
                    // Leaving Cutscene1 at once keeps the dialogue from being queued again on
                    // later frames.
                    state = "Nothing";
                    Queue<DialogueBox> queue = new Queue<DialogueBox>();
                    queue.Enqueue(new DialogueBox("I really need to relieve some stress.", new Action(this.Cutscene1Callback)));
                    GUIHelper.Instance.StartDialogueSmallStop(queue, new Vector3(base.transform.position.x, base.transform.position.y + 40f, base.transform.position.z));
                }
            }
        }

        // Mathf.Sign returns 1 for zero, so a player straight above or below makes Iku face +x.
        dir = Mathf.Sign(GameFlow.Instance.player.position.x - base.transform.position.x);
        base.transform.localScale = new Vector3(dir, 1, 1);

        if (state == "Idle")
        {
            counter2 += GameFlow.Instance.gameplayDeltaTime();
            counter += GameFlow.Instance.gameplayDeltaTime();
        }
    }

    private void NoHealth()
    {
        base.StartCoroutine(this.NoDamage());
        // Only the first zero-health frame of stage 1 calls FightDone, because setting stage to 2
        // keeps later calls from repeating it.
        if (stage == 1f)
        {
            stage = 2f;
            this.FightDone();
        }
    }

    private void Cutscene1Callback()
    {
        Wall1.gameObject.SetActive(true);
        Wall2.gameObject.SetActive(true);
        enemy.doesDamage = true;
        enemy.takeDamage = true;
        PersistentDataManager.Instance.SetClip(Resources.Load("Music/iku") as AudioClip, 1f);
        GUIHelper.Instance.StartFight();
        global::GameFlow.Instance.SetCamera(650, 600, 3070, 2970);
        stage = 1f;
        state = "Idle";
    }

    private IEnumerator DarkenBg()
    {
        float colorcounter = 0f;
        Color tmpColor = SkyBg.GetComponent<SpriteRenderer>().color;
        // Eases the background from its current color to 70% grey over one second of gameplay
        // time.
        while (colorcounter < 1f)
        {
            SkyBg.GetComponent<SpriteRenderer>().color = Color.Lerp(tmpColor, new Color(0.7f, 0.7f, 0.7f, 1f), colorcounter);
            colorcounter += GameFlow.Instance.gameplayDeltaTime();
            yield return null;
        }
    }

    private IEnumerator NotIdle(float time)
    {
        // While this runs, state is NotIdle, so the Idle counters in Update stop.
        state = "NotIdle";
        yield return new WaitForSeconds(time);
        state = "Idle";
    }

    private IEnumerator NoDamage()
    {
        GetComponent<Enemy>().takeDamage = false;
        yield return new WaitForSeconds(1.2f);
        // Damage is taken again after 1.2 s unless the fight has ended in the meantime.
        GetComponent<Enemy>().takeDamage = state != "Dead";
    }

    private void FightDone()
    {
        state = "Dead";
        GUIHelper.Instance.EndSpellcard();
        GUIHelper.Instance.EndFight();
        PersistentDataManager.Instance.PlayMusic(GameFlow.level, true, true, 1f);
        Queue<DialogueBox> queue = new Queue<DialogueBox>();
        queue.Enqueue(new DialogueBox("Ahh, that was a good fight.", new Action(this.DoneCallback)));
        GUIHelper.Instance.StartDialogueSmallStop(queue, new Vector3(base.transform.position.x, base.transform.position.y + 40f, base.transform.position.z));
    }

    private void DoneCallback()
    {
        global::GameFlow.Instance.ResetCamera();
        Wall1.gameObject.SetActive(false);
        Wall2.gameObject.SetActive(false);
        StartCoroutine(Quest());
    }

    private IEnumerator Quest()
    {
        GUIHelper.Instance.QuestComplete();
        yield return new WaitForSeconds(1f);
        // Turning the NPC on with an empty talkings list and clearing both damage flags leaves Iku
        // talkable and harmless.
        base.GetComponent<NPC>().enabled = true;
        enemy.doesDamage = false;
        enemy.takeDamage = false;
        base.GetComponent<NPC>().talkings = new List<string>();
        global::GameFlow.Instance.canTalk = true;
    }
}
