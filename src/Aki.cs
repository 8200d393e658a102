/*
 * Runs a four-phase boss fight. NPCDone starts it by setting state to Idle. Update then eases the
 * boss toward mpos and the Shizuha transform toward spos, refreshes the health bar, and starts the
 * current phase's attack coroutine whenever counter passes that phase's interval. Each time health
 * reaches zero, NoHealth advances stage, refills health and shows the next spellcard. After the
 * fourth phase it sets state to Dead, and End, one second later, restores music, dialogue and
 * quest progress. Most attacks re-roll mpos, so the boss drifts to a new spot with each attack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Aki : MonoBehaviour {
    
    private Animator animator;
    private Enemy enemy;
    /// <summary>
    /// Facing sign set in Update: 1 when the player is right of or level with the boss, −1 when
    /// left. The root's x scale is set to its negation.
    /// </summary>
    private float dir = 1;
    public Transform sprite;
    public Transform wall1;
    public Transform wall2;
    public Transform shizuha;
    public Transform harvester;
    public AudioClip bossbg;
    public Sprite spellcardFace;

    public Transform streak;
    public Transform goldbullet;
    public Transform harvestbullet;
    public Transform grapebullet;
    public Transform indicator;
    public Transform leavesbullet;

    /// <summary>
    /// Only Idle, Channel and Hinamatsuri run the movement, facing and timer block in Update.
    /// Prefight holds the boss still until NPCDone, and Dead only glides it to mpos.
    /// </summary>
    string state = "Prefight";
    string aniPre = "Aki";
    /// <summary>
    /// Seconds since the last attack. It advances only in the moving states, and each phase resets
    /// it when its attack starts.
    /// </summary>
    float counter;
    float counter2;
    /// <summary>
    /// Phase of the sine bob on the sprite's local y, which has an amplitude of 10 units.
    /// </summary>
    float sind = 0;
    /// <summary>
    /// Fight phase from 0 to 4. It is stored as a float, but NoHealth only ever sets whole numbers.
    /// </summary>
    float stage = 0;

    /// <summary>
    /// mpos is the point the boss eases toward; spos is the point Shizuha eases toward.
    /// </summary>
    Vector2 mpos;
    Vector2 spos;

    /// <summary>
    /// Set by End so that an NPCDone call after dialogue is re-enabled returns without restarting
    /// the fight.
    /// </summary>
    bool defeated = false;

    /// <summary>
    /// Locks the camera to the arena and turns on both wall colliders. NoHealth turns the walls off
    /// again in the final phase.
    /// </summary>
    public void Setup (){
        GameFlow.Instance.SetCamera (1888,1888,1118,1063);
        wall1.GetComponent <BoxCollider2D>().enabled = true;
        wall2.GetComponent <BoxCollider2D>().enabled = true;
    }
    /// <summary>
    /// counter starts at 1 so the first basic attack comes one second later. mpos is offset (100,
    /// 70) from the current spot, so the boss drifts right and up as the fight begins.
    /// </summary>
    void NPCDone (){
        if (defeated)
        {
            return;
        }
        PersistentDataManager.Instance.SetClip (bossbg, 1f);
        GUIHelper.Instance.ShowMusicname ("A harvest as golden as the festival behind it");
        GUIHelper.Instance.StartFight ();
        enemy.takeDamage = true;
        GetComponent <NPC>().enabled = false;
        StartCoroutine (DoesDamage ());
        state = "Idle";
        GameFlow.Instance.canTalk = false;
        counter = 1;
        // With gravity off, the easing in Update is the only thing that moves the boss.
        GetComponent<Rigidbody2D>().gravityScale = 0;
        mpos = transform.localPosition + new Vector3 (100,70,0);
    }
    /// <summary>
    /// Contact damage comes on one second after the fight starts, while taking damage is enabled at
    /// once in NPCDone.
    /// </summary>
    IEnumerator DoesDamage (){
        yield return new WaitForSeconds (1);
        enemy.doesDamage = true;
    }
    void Awake () {
        // The Animator lives on the Enemy's sprite, not on this object.
        animator = GetComponent <Enemy>().sprite.GetComponent <Animator>();
        enemy = GetComponent <Enemy>();
    }
    void Start () {
        
    }
    void Update () {
        if (state != "Prefight" && state != "Dead")
        {
            // Fraction of the current phase's health; for example, 10 of 20 gives 0.5. NoHealth
            // resets startingHealth to 20 for each phase.
            GUIHelper.Instance.SetHealthbar ((float)enemy.GetHealth () / enemy.startingHealth);
        }
        // Checked only on frames where gameplay time advances. NoHealth refills health for stages
        // 0–2, so it fires once per phase. From stage 4 on, health stays at zero, but no branch in
        // NoHealth matches, so the repeated calls do nothing.
        if (enemy.GetHealth () <= 0 && GameFlow.Instance.gameplayDeltaTime () > 0)
        {
            NoHealth ();
        }
        if (state == "Idle" || state == "Channel" || state == "Hinamatsuri")
        {
            // Mathf.Sign returns 1 for zero, so a player exactly level counts as being to the
            // right.
            dir = Mathf.Sign (GameFlow.Instance.player.position.x - transform.position.x);
            transform.localScale = new Vector3 (-dir,1,1);

            counter += GameFlow.Instance.gameplayDeltaTime ();
            counter2 += GameFlow.Instance.gameplayDeltaTime ();
            // Exponential easing: each frame closes the fraction dt·2 of the gap. For example, 100
            // units off at dt 0.016 moves 3.2 units, then about 3.1 the next frame. It does not
            // overshoot while dt·2 stays below 1.
            float d = 2;
            transform.localPosition -= new Vector3 ((transform.localPosition.x - mpos.x) * GameFlow.Instance.gameplayDeltaTime()*d,
                (transform.localPosition.y - mpos.y) * GameFlow.Instance.gameplayDeltaTime()*d, 0);
            shizuha.position -= new Vector3 ((shizuha.position.x - spos.x) * GameFlow.Instance.gameplayDeltaTime()*d,
                (shizuha.position.y - spos.y) * GameFlow.Instance.gameplayDeltaTime()*d, 0);
            if (stage != 4)
            {
                sprite.localPosition = new Vector2 (0, Mathf.Sin (sind) * 10);
                sind += GameFlow.Instance.gameplayDeltaTime () * 2;
            }
            else
            {
                sprite.localPosition = new Vector2 (0, 0);
            }
        }
        
        // After defeat, only position easing runs, toward (714, 1741) set in NoHealth; facing,
        // timers and attacks stop.
        if (state == "Dead")
        {
            float d = 2;
            sprite.localPosition = new Vector2 (0, 0);
            transform.localPosition -= new Vector3 ((transform.localPosition.x - mpos.x) * GameFlow.Instance.gameplayDeltaTime()*d,
                (transform.localPosition.y - mpos.y) * GameFlow.Instance.gameplayDeltaTime()*d, 0);
        }
        // The stage checks below read counter, which only advances in the moving states, so no
        // attack starts before NPCDone or after the fight ends.
        if (stage == 0 && counter > 2)
        {
            counter = 0;
            StartCoroutine (BasicAttack ());   
        }
        if (stage == 1)
        {
            // sind also advances in the moving-state block above, so in stage 1 the bob runs at
            // twice the rate.
            sprite.localPosition = new Vector2 (0, Mathf.Sin (sind) * 10);
            sind += GameFlow.Instance.gameplayDeltaTime () * 2;
            if(counter > 3)
            {
                counter = 0;
                StartCoroutine (Harvest() );   
            }
        }
        // NoHealth leaves counter at 1 when stage 2 begins, so the first Wine comes after 3
        // seconds and later ones every 4.
        if (stage == 2 && counter > 4)
        {
            counter = 0;
            StartCoroutine (Wine());   
        }
        if (stage == 3 && counter > 2)
        {
            StartCoroutine (Turn ());
            counter = 0;
        }
    }
    /// <summary>
    /// Stage 3 attack. Shizuha appears at the boss and heads for the player's x at height 1800–1900
    /// while the gold burst fires. After 1.5 s it plays the vanish animation, and 0.166 s later 30
    /// leaf bullets scatter from wherever Shizuha has drifted before it is hidden.
    /// </summary>
    IEnumerator Turn ()
    {
        // Random spot with x 549–849 and y 1800–1900; Update eases the boss toward it.
        mpos = new Vector2 (549 + Random.value*300, 1800 + Random.value * 100);
        shizuha.GetComponent <SpriteRenderer>().enabled = true;
        shizuha.position = transform.position;

        shizuha.GetComponent <Animator>().Play (Animator.StringToHash ("ShizuhaAppear"));
        spos = new Vector2 (GameFlow.Instance.player.position.x, 1800 + Random.value * 100);
        SoundEffects.Instance.MakeSound ("basic");
        // Force x spans ±750,000, and y spans −300,000 to 2,700,000. Random.value minus 0.1 is
        // negative only below 0.1, so most bullets launch upward in a spray.
        for (int i = 0; i < 15; i++)
        {
            Transform gb = Instantiate (goldbullet, transform.position,
                Quaternion.identity);
            gb.GetComponent <Rigidbody2D>().AddForce (new Vector2 (
                (Random.value - 0.5f) * 1.5f * 1000 * 1000,
                (Random.value - 0.1f) * 3 * 1000 * 1000
            ));
        }
        yield return new WaitForSeconds (1.5f);
        shizuha.GetComponent <Animator>().Play (Animator.StringToHash ("ShizuhaDissapear"));

        yield return new WaitForSeconds (0.166f);
        SoundEffects.Instance.MakeSound ("turn");
        // Leaves spawn within 25 units of Shizuha on each axis. Their y force is ±1,500,000, so
        // unlike the gold burst they spread evenly up and down.
        for (int i = 0; i < 30; i++)
        {
            Transform gb = Instantiate (leavesbullet, shizuha.position + new Vector3 (
                (Random.value-0.5f) * 50,
                (Random.value-0.5f) * 50
            ), Quaternion.identity);
            gb.GetComponent <Rigidbody2D>().AddForce (new Vector2 (
                (Random.value - 0.5f) * 1.5f * 1000 * 1000,
                (Random.value - 0.5f) * 3 * 1000 * 1000
            ));
        }
        shizuha.GetComponent <SpriteRenderer>().enabled = false;
    }
    /// <summary>
    /// Stage 0 attack: after 0.166 s it re-rolls mpos and fires the same 15-bullet gold burst as
    /// Turn from the boss's current position.
    /// </summary>
    IEnumerator BasicAttack (){
        yield return new WaitForSeconds (0.166f);
        
        mpos = new Vector2 (549 + Random.value*300, 1800 + Random.value * 100);
        SoundEffects.Instance.MakeSound ("basic");
        for (int i = 0; i < 15; i++)
        {
            Transform gb = Instantiate (goldbullet, transform.position,
                Quaternion.identity);
            gb.GetComponent <Rigidbody2D>().AddForce (new Vector2 (
                (Random.value - 0.5f) * 1.5f * 1000 * 1000,
                (Random.value - 0.1f) * 3 * 1000 * 1000
            ));
        }
    }
    /// <summary>
    /// Stage 1 attack: the boss heads to a random x at the fixed height 1850, plays its cast
    /// animation, then fires three volleys half a second apart. Each volley is two fans of 20
    /// harvest bullets.
    /// </summary>
    IEnumerator Harvest ()
    {
        mpos = new Vector2 (549 + Random.value*300, 1850);
        yield return new WaitForSeconds (0.466f);
        animator.Play (Animator.StringToHash (aniPre + "Cast"));
        yield return new WaitForSeconds (0.4f);
        SoundEffects.Instance.MakeSound ("harvest");
        for (int i = 0; i < 3; i++)
        {
            yield return new WaitForSeconds (0.5f);
            
            // The first fan uses directions 300, 304 … 376, and the second 240 down to 164, both
            // in steps of 4, so the fans mirror each other around 270. Speeds are random from 200
            // to 400.
            for (int i2 = 0; i2 < 20; i2++)
            {
                // The z of 2.1 is reset to 0 on the next line, so only the (0, 10) part of the
                // offset stays.
                Transform b = Instantiate (harvestbullet, transform.position + new Vector3 (0, 10, 2.1f),
                    Quaternion.identity);
                b.position = new Vector3 (b.position.x, b.position.y, 0);
                b.GetComponent <Bullet>().speed = Random.value * 200 + 200;
                b.GetComponent <Bullet>().setDirection (300 + i2 * 4);
            }
            for (int i2 = 0; i2 < 20; i2++)
            {
                Transform b = Instantiate (harvestbullet, transform.position + new Vector3 (0, 10, 2.1f),
                    Quaternion.identity);
                b.position = new Vector3 (b.position.x, b.position.y, 0);
                b.GetComponent <Bullet>().speed = Random.value * 200 + 200;
                b.GetComponent <Bullet>().setDirection (240 - i2 * 4);
            }
        }
    }
    /// <summary>
    /// Stage 2 attack: marks three random columns with indicators and waits a second. For 1.5 s it
    /// then drops five grape bullets per column every 0.1 s with camera shake, and ends with
    /// another half second of shaking.
    /// </summary>
    IEnumerator Wine ()
    {
        mpos = new Vector2 (549 + Random.value*300, 1850);
        yield return new WaitForSeconds (0.166f);
        yield return new WaitForSeconds (0.2f);
        animator.Play (Animator.StringToHash (aniPre + "Cast"));
        SoundEffects.Instance.MakeSound ("wine");
        // Subtracting the boss's local x here, then adding its world position when spawning,
        // cancels the boss's own place. With no parent offset, each column lands at x 549–849
        // wherever the boss is.
        float pos1 = 549f + Random.value * 300 - transform.localPosition.x;
        float pos2 = 549f + Random.value * 300 - transform.localPosition.x;
        float pos3 = 549f + Random.value * 300 - transform.localPosition.x;
        yield return new WaitForSeconds (0.2f);

        Transform ind1 = Instantiate (indicator, transform.position + new Vector3 (pos1, -115, 0), Quaternion.identity);
        Transform ind2 = Instantiate (indicator, transform.position + new Vector3 (pos2, -115, 0), Quaternion.identity);
        Transform ind3 = Instantiate (indicator, transform.position + new Vector3 (pos3, -115, 0), Quaternion.identity);
        // The columns use where the indicators stood when spawned, copied here before the wait.
        Vector3 poss1 = ind1.position;
        Vector3 poss2 = ind2.position;
        Vector3 poss3 = ind3.position;

        yield return new WaitForSeconds (1f);
        for (int i = 0; i < 15; i++)
        {
            yield return new WaitForSeconds (0.1f);
            
            // Five bullets 10 apart, from 20 left to 20 right of the column and 80 below the
            // indicator, all with direction 90; 15 rounds give 75 bullets per column. Shake is
            // called once per bullet in this first column only, five times per round.
            for (int i2 = 0; i2 < 5; i2++)
            {
                Transform b = Instantiate (grapebullet, poss1 + new Vector3 (-20 + i2 * 10, -80, 2.1f),
                    Quaternion.identity);
                b.position = new Vector3 (b.position.x, b.position.y, 0);
                b.GetComponent <Bullet>().speed = Random.value * 200 + 200;
                b.GetComponent <Bullet>().setDirection (90);
                CameraShake.Instance.Shake(1);
            }
            for (int i2 = 0; i2 < 5; i2++)
            {
                Transform b = Instantiate (grapebullet, poss2 + new Vector3 (-20 + i2 * 10, -80, 2.1f),
                    Quaternion.identity);
                b.position = new Vector3 (b.position.x, b.position.y, 0);
                b.GetComponent <Bullet>().speed = Random.value * 200 + 200;
                b.GetComponent <Bullet>().setDirection (90);
            }
            for (int i2 = 0; i2 < 5; i2++)
            {
                Transform b = Instantiate (grapebullet, poss3 + new Vector3 (-20 + i2 * 10, -80, 2.1f),
                    Quaternion.identity);
                b.position = new Vector3 (b.position.x, b.position.y, 0);
                b.GetComponent <Bullet>().speed = Random.value * 200 + 200;
                b.GetComponent <Bullet>().setDirection (90);
            }
        }
        // Trailing shake: five rounds 0.1 s apart, each with five Shake calls and no bullets.
        for (int i = 0; i < 5; i++)
        {
            yield return new WaitForSeconds (0.1f);
            
            for (int i2 = 0; i2 < 5; i2++)
            {
                CameraShake.Instance.Shake(1);
            }
        }
        
    }
    /// <summary>
    /// Advances the fight one phase per call. Stages 0–2 refill health to 20, set startingHealth to
    /// match so the bar reads full, and show the next spellcard. Stage 3 ends the fight: it disarms
    /// the enemy, restores the camera, opens the walls and hands off to End.
    /// </summary>
    void NoHealth (){
        if (stage == 0)
        {
            stage = 1;
            enemy.SetHealth (20);
            enemy.startingHealth = 20;
            GUIHelper.Instance.CastSpellcard ("farmland_aki_6", spellcardFace);
            animator.Play (Animator.StringToHash (aniPre + "Cast"));
            counter = 0;
            GetComponent <Rigidbody2D>().gravityScale = 0;
        }
        else if (stage == 1)
        {
            stage = 2;
            enemy.SetHealth (20);
            enemy.startingHealth = 20;
            GUIHelper.Instance.CastSpellcard ("farmland_aki_7", spellcardFace);
            counter = 1;
            GetComponent <Rigidbody2D>().gravityScale = 0;
        }
        else if(stage == 2)
        {
            stage = 3;
            enemy.SetHealth (20);
            enemy.startingHealth = 20;
            GUIHelper.Instance.CastSpellcard ("farmland_aki_8", spellcardFace);
            counter = 0;
            mpos = new Vector2 (700,1850);
            GetComponent <Rigidbody2D>().gravityScale = 0;
        } 
        else if  (stage == 3)
        {
            stage = 4;
            GUIHelper.Instance.EndSpellcard ();
            GUIHelper.Instance.EndFight ();
            counter = 0;
            // Resting spot that the Dead state in Update eases toward.
            mpos = new Vector2 (714,1741);
            GetComponent <Rigidbody2D>().gravityScale = 0;
            GetComponent <Enemy>().takeDamage = false;
            GetComponent <Enemy>().doesDamage = false;
            GameFlow.Instance.ResetCamera ();
            wall1.GetComponent <BoxCollider2D>().enabled = false;
            wall2.GetComponent <BoxCollider2D>().enabled = false;
            StartCoroutine (End());
            state = "Dead";
        }
    }
    /// <summary>
    /// Runs one second after defeat. It restores the level music and re-enables talking with new
    /// dialogue keys. Marking defeated makes NPCDone return at once. It then sets quests[1].one to
    /// 4 and calls the harvester's End.
    /// </summary>
    IEnumerator End (){
        yield return new WaitForSeconds (1);
        PersistentDataManager.Instance.PlayMusic(GameFlow.level, true, true, 1f);
        GameFlow.Instance.canTalk = true;
        defeated = true;
        GetComponent <NPC>().talkings = new List<string>();
        GetComponent <NPC>().talkings.Add ("farmland_aki_4");
        GetComponent <NPC>().talkings.Add ("farmland_aki_5");
        GetComponent <NPC>().enabled = true;
        GUIHelper.Instance.EndFight ();
        GameFlow.quests[1].one = 4;
        GUIHelper.Instance.QuestComplete();
        harvester.GetComponent <Harvester>().End ();
    }
    /// <summary>
    /// Sets state to NotIdle for the given seconds, which pauses movement, facing and timers in
    /// Update, then returns it to Idle.
    /// </summary>
    IEnumerator NotIdle (float time){
        state = "NotIdle";
        yield return new WaitForSeconds (time);
        state = "Idle";
    }
}
