/*
 * An enemy that, once the player comes within 150 units on both axes, teleports above the player
 * and sprays bat bullets left and right. A 3-second cooldown gates each attack, and it faces the
 * player every frame using TowardsPlayer.dir.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
public class TenguStaff : MonoBehaviour
{
    Animator animator;
    private float prevx;
    /// <summary>
    /// Starting at -3 blocks any attack for the first 3 seconds.
    /// </summary>
    private float counter = -3f;
    private float dir = 1f;
    public Transform batBullet;
    // Use this for initialization
    void Start()
    {
        animator = GetComponent<Enemy>().sprite.GetComponent<Animator>();
    }
    // Update is called once per frame
    void Update()
    {
        counter+= GameFlow.Instance.gameplayDeltaTime();
        if (counter > 0)
        {
            if (Mathf.Abs(GameFlow.Instance.player.position.x - transform.position.x) < 150f)
            {
                if (Mathf.Abs(GameFlow.Instance.player.position.y - transform.position.y) < 150f)
                {
                    animator.Play(Animator.StringToHash("TenguStaffAttack"));
                    // Resetting to -3 gives a 3 s cooldown, longer than the Dash's 1.25 + 0.55 + 7
                    // × 0.05 = 2.15 s, so dashes do not overlap.
                    counter = -3f;
                    StartCoroutine(Dash());
                }
            }
        }
        dir = GetComponent<TowardsPlayer>().dir;
        transform.localScale = new Vector3(-dir, 1, 1);
    }
    private IEnumerator Dash()
    {
        SoundEffects.Instance.MakeSound("bat");
        yield return new WaitForSeconds(1.25f);
        // The enemy neither takes nor deals contact damage from the teleport until the spray ends.
        GetComponent<Enemy>().takeDamage = false;
        GetComponent<Enemy>().doesDamage = false;
        transform.position = new Vector3(GameFlow.Instance.player.position.x, GameFlow.Instance.player.position.y + 30, transform.position.z);
        yield return new WaitForSeconds(0.55f);
        for (int k = 0; k < 7; k++)
        {
            for (int i = 0; i < 4; i++)
            {
                Transform bat = Instantiate(batBullet, transform.position + new Vector3(0, 0, 0.05f), Quaternion.identity);
                bat.position = new Vector3(bat.position.x, bat.position.y, 0.05f);
                bat.GetComponent<Bullet>().speed = UnityEngine.Random.value * 200f + 200f;
                // Even-indexed bats fly right within ±10 degrees and odd ones left around 180, at
                // speeds of 200–400.
                if (i % 2 == 0)
                {
                    bat.GetComponent<Bullet>().setDirection(-(UnityEngine.Random.value - 0.5f) * 20f);
                } else
                {
                    bat.GetComponent<Bullet>().setDirection(180f + (UnityEngine.Random.value - 0.5f) * 20f);
                }
                // Turns the bat's Front child so that its sprite lines up with the flight
                // direction, offset by 90 degrees.
                bat.Find("Front").eulerAngles = new Vector3(0, 0, bat.GetComponent<Bullet>().direction - 90f);
            }
            yield return new WaitForSeconds(0.05f);
        }
        GetComponent<Enemy>().takeDamage = true;
        GetComponent<Enemy>().doesDamage = true;
    }
}
