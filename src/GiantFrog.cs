/*
 * Boss that waits until the player comes within 150 units on x and 100 on y, then locks the arena
 * and fights. Every 3 seconds it faces the player, leaps through Knockback and licks with a
 * spawned tongue. On zero health it sets quests[10].one to 1, opens the arena, shows a grave and
 * is removed. On later loads, Start sees that quest value and swaps the frog for the grave at
 * once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GiantFrog : MonoBehaviour {
    Animator animator;

    string state = "Cutscene";

    public Transform wall1;
    public Transform wall2;
    public Transform head;
    public Transform grave;
    public Transform streak;
    public Transform tongue;

    Transform to;
    float counter;
    void Start () {
        animator = GetComponent <Enemy>().sprite.GetComponent <Animator>();
        if (GameFlow.quests[10].one == 1)
        {
            grave.gameObject.SetActive (true);
            Destroy (gameObject);
        }
    }
    void NoHealth (){
        GameFlow.quests[10].one = 1;
        GUIHelper.Instance.QuestComplete();
        wall1.GetComponent<BoxCollider2D>().enabled = false;
        wall2.GetComponent<BoxCollider2D>().enabled = false;
        GameFlow.Instance.ResetCamera ();
        GUIHelper.Instance.EndFight ();
        // destroyOnDeath is turned on before the extra Damage(1) call so that call runs with it
        // set.
        GetComponent <Enemy>().destroyOnDeath = true;
        GetComponent <Enemy>().Damage (1);
        grave.gameObject.SetActive (true);
        state = "Dead";
    }
    void Update () {
        if (state == "Cutscene")
        {
            if (Mathf.Abs (GameFlow.Instance.player.position.x - transform.position.x) < 150)
            {
                if (Mathf.Abs (GameFlow.Instance.player.position.y - transform.position.y) < 100)
                {
                    state = "Idle";
                    GameFlow.Instance.SetCamera (518,518,1810,1810);
                    GetComponent <Rigidbody2D>().gravityScale = 300;
                    wall1.GetComponent<BoxCollider2D>().enabled = true;
                    wall2.GetComponent <BoxCollider2D>().enabled = true;
                    GUIHelper.Instance.StartFight ();
                }
            }
        }
        if (state == "Idle")
        {
            GUIHelper.Instance.SetHealthbar ((float)GetComponent <Enemy>().GetHealth () / GetComponent <Enemy>().startingHealth);
        }
        // counter starts at 0, so the first jump comes on the first Idle frame. Setting it to −3
        // spaces later jumps 3 seconds apart, longer than Dash's 1.7 s sequence.
        counter += GameFlow.Instance.gameplayDeltaTime();
        if (counter > 0 && state == "Idle")
        {
            animator.Play (Animator.StringToHash ("GiantToadJump"));
            counter = -3;
            StartCoroutine (Dash ());
        }
        if (GetComponent <Enemy>().GetHealth () <= 0 && GameFlow.Instance.gameplayDeltaTime() > 0)
        {
            NoHealth();
        }
    }
    /// <summary>
    /// Re-faces the sprite toward the player at each step. After 1 s it leaps with force (dir ×
    /// −20, 50) through Knockback. 0.5 s later it starts the lick animation, and after 0.2 s more
    /// it spawns the tongue 55.8 units ahead, flipped to match.
    /// </summary>
    IEnumerator Dash ()
    {
        transform.Find ("EnemySprite").localScale = 
            new Vector3 (GetComponent <TowardsPlayer>().dir,1,1);    
        SoundEffects.Instance.MakeSound ("leer");
        yield return new WaitForSeconds (1);
        GetComponent <Enemy>().Knockback (-1, new Vector2 (GetComponent <TowardsPlayer>().dir * -20,50));
        transform.Find ("EnemySprite").localScale = 
            new Vector3 (GetComponent <TowardsPlayer>().dir,1,1);    
        SoundEffects.Instance.MakeSound ("bodyslam");
        yield return new WaitForSeconds (0.5f);
        transform.Find ("EnemySprite").localScale = 
            new Vector3 (GetComponent <TowardsPlayer>().dir,1,1);    
        animator.Play (Animator.StringToHash ("GiantToadLick"));
        yield return new WaitForSeconds (0.2f);
        to = Instantiate (tongue, transform.position + new Vector3 
            (GetComponent <TowardsPlayer>().dir*55.8f,-21.5f,0.1f), Quaternion.identity);
        SoundEffects.Instance.MakeSound ("lick");
        to.localScale = new Vector3 (GetComponent <TowardsPlayer>().dir,1,1);
    }
    /// <summary>
    /// Flashes the head white for 0.05 s by setting the material's flash colour and amount, then
    /// clearing the amount.
    /// </summary>
    void IsHit (){
        StartCoroutine (FlashWhite());
    }
    IEnumerator FlashWhite (){
        head.GetComponent <SpriteRenderer>().material.SetColor("_FlashColor", new Color(1, 1, 1));
        head.GetComponent <SpriteRenderer>().material.SetFloat ("_FlashAmount", 1f);   
        yield return new WaitForSeconds (0.05f);
        head.GetComponent <SpriteRenderer>().material.SetFloat ("_FlashAmount", 0f);   
    }
}
