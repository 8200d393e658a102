/*
 * Runs once, when the player's x is within 10 units of this object's x. Gameplay time drops to 0,
 * then four dialogue queues play in turn, with bubbles alternating between x offsets of 33 or 40
 * and -17, at height 85. The coroutine checks done every 0.1 s; DialogueEnd on each queue's final
 * box sets it, and it is cleared before the next queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Intro2 : MonoBehaviour {
    bool done = false;
    bool over = false;
    // Use this for initialization
    void Start () {
	}

    void DialogueEnd()
    {
        done = true;

    }

    // Update is called once per frame
    void Update () {
		// over latches on the first close approach, so moving away and back does nothing.
		if (!over)
        {
            if (Mathf.Abs(GameFlow.Instance.player.position.x- transform.position.x) < 10)
            {
                over = true;

                StartCoroutine(Cutscene());

            }
        }
	}

    IEnumerator Cutscene()
    {
        GameFlow.Instance.setTimeScale(0);

        Queue<DialogueBox> q = new Queue<DialogueBox>();
        q.Enqueue(new DialogueBox("Sanae~~"));
        q.Enqueue(new DialogueBox("We're having a feast for dinner tonight!"));
        q.Enqueue(new DialogueBox("Kanako will pay, of course.", DialogueEnd));
        // Offsets are added to this object's position, so moving the object moves every bubble
        // with it.
        GUIHelper.Instance.StartDialogueSmallStop(q, transform.position+ new Vector3(33, 85, -0.1f));
        while (!done)
        {
   

            yield return new WaitForSeconds(0.1f);
        }
        done = false;
        Queue<DialogueBox> q2 = new Queue<DialogueBox>();
        q2.Enqueue(new DialogueBox("What!?"));
        q2.Enqueue(new DialogueBox("When did I ever say that?"));
        q2.Enqueue(new DialogueBox("Well.. once in a while is OK.", DialogueEnd));
        // The negative x offset places this reply 50 units left of the opening bubble.
        GUIHelper.Instance.StartDialogueSmallStop(q2, transform.position + new Vector3(-17, 85, -0.1f));
        while (!done)
        {


            yield return new WaitForSeconds(0.1f);
        }
        done = false;
        Queue<DialogueBox> q3 = new Queue<DialogueBox>();
        q3.Enqueue(new DialogueBox("Hahaha! Kanako is so easy to convince.", DialogueEnd));
        GUIHelper.Instance.StartDialogueSmallStop(q3, transform.position + new Vector3(40, 85, -0.1f));
        while (!done)
        {


            yield return new WaitForSeconds(0.1f);
        }
        done = false;
        Queue<DialogueBox> q4 = new Queue<DialogueBox>();
        q4.Enqueue(new DialogueBox("Oh, shut up."));
        q4.Enqueue(new DialogueBox("Bring out the rice wine!", DialogueEnd));
        GUIHelper.Instance.StartDialogueSmallStop(q4, transform.position + new Vector3(-17, 85, -0.1f));
        while (!done)
        {


            yield return new WaitForSeconds(0.1f);
        }
        done = false;


    }


}
