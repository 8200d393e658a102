/*
 * Carries the player out of the level. When talk ends, NPCDone either shows confirmBox (when
 * quests[19].one is 1) or calls Callback1 at once. Callback1 disables the NPC component, shakes
 * the camera and runs C1. C1 lifts the body with a large force while Update pins the player's
 * height to it. It then saves health and loads one of two scenes, chosen by the same quest value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AyaNPC : MonoBehaviour
{
    /// <summary>
    /// Force added to the Rigidbody2D every frame in Update; it is zero except during the
    /// half-second lift in C1.
    /// </summary>
    Vector2 acceleration = new Vector2(0, 0);
    public Transform wings;
    /// <summary>
    /// Once true, Update keeps the player's y equal to this object's y so they rise together.
    /// </summary>
    bool carryplayer = false;
    public Transform confirmBox;
    
    public void Callback1()
    {
        GetComponent<NPC>().enabled = false;
        CameraShake.Instance.Shake(2f);
        StartCoroutine(C1());
        Done();
    }

    IEnumerator C1()
    {
        GetComponent<Rigidbody2D>().gravityScale = 0;
        wings.GetComponent<Animator>().Play(Animator.StringToHash("WingsLaunch"));
        yield return new WaitForSeconds(0.5f);
        CameraShake.Instance.Shake(5f);
        SoundEffects.Instance.MakeSound("flappybirb");
        acceleration = new Vector2(0, 600000);
        carryplayer = true;
        yield return new WaitForSeconds(0.5f);
        acceleration = new Vector2(0, 0);
        if (GameFlow.quests[19].one == 1)
        {
            GameFlow.Instance.SetPlayerPos(new Vector2(1848, 764));
            GameFlow.Instance.SetPlayerJump(false);
            // Health is copied into a static GameFlow field before LoadScene, so the value
            // outlives the current scene's objects.
            GameFlow.playerhealth = GameFlow.Instance.player.GetComponent<Player>().getHealth();
            GameFlow.Instance.LoadScene("HotSprings", ScreenFader.FadeType.Loading);
        }
        else
        {
            GameFlow.Instance.SetPlayerPos(new Vector2(37, 60));
            GameFlow.Instance.SetPlayerJump(false);
            GameFlow.playerhealth = GameFlow.Instance.player.GetComponent<Player>().getHealth();
            GameFlow.Instance.LoadScene("AyaFight", ScreenFader.FadeType.Loading);
        }
    }

    void NPCDone()
    {
        if (GameFlow.quests[19].one == 1)
        {
            confirmBox.gameObject.SetActive(true);
            // Talking stays off while confirmBox is shown; Done, called from Callback1, turns it
            // back on after 0.5 s.
            GameFlow.Instance.canTalk = false;
        }
        else
        {
            Callback1();
        }

    }

    public void Done()
    {
        StartCoroutine(Donehere());
    }

    IEnumerator Donehere()
    {
        yield return new WaitForSeconds(0.5f); ;
        GameFlow.Instance.canTalk = true;
    }

    void NPCStart()
    {
        if (GameFlow.quests[19].one == 1)
        {
            // A fresh list replaces the lines the NPC component had, so only this greeting is
            // spoken.
            GetComponent<NPC>().talkings = new List<string>();
            GetComponent<NPC>().talkings.Add("Hey, hey, little shrine maiden!");
        }
    }

    // Update is called once per frame
    void Update()
    {
        GetComponent<Rigidbody2D>().AddForce(acceleration);
        if (carryplayer)
        {

            // Only y follows this object; the player's x is kept and z is forced to 0.
            GameFlow.Instance.player.position = new Vector3(GameFlow.Instance.player.position.x, transform.position.y, 0);


        }

    }
}
