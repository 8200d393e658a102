/*
 * Plays a one-time cutscene when the player comes within 10 units horizontally of this object.
 * Gameplay time is set to 0, and three dialogue queues are shown one after another, each in a
 * bubble offset from this object. Each queue's last box carries DialogueEnd, and the coroutine
 * polls done until it is set before starting the next queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Intro1 : MonoBehaviour {
    /// <summary>
    /// Raised by DialogueEnd and cleared after each wait, so the next queue waits afresh.
    /// </summary>
    bool done = false;
    /// <summary>
    /// Set when the cutscene starts, so Update never starts it again.
    /// </summary>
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
        q.Enqueue(new DialogueBox("Sanae..."));
        q.Enqueue(new DialogueBox("..that's a good name."));
        q.Enqueue(new DialogueBox("You'll grow up fast.", DialogueEnd));
        GUIHelper.Instance.StartDialogueSmallStop(q, transform.position + new Vector3(40, 50, -0.1f));
        while (!done)
        {
   

            yield return new WaitForSeconds(0.1f);
        }
        done = false;
        Queue<DialogueBox> q2 = new Queue<DialogueBox>();
        q2.Enqueue(new DialogueBox("Can we really care for this child, Suwako?", DialogueEnd));
        // Anchored 50 units further right than the first and third bubbles (x 90 against 40).
        GUIHelper.Instance.StartDialogueSmallStop(q2, transform.position + new Vector3(90, 50, -0.1f));
        while (!done)
        {


            yield return new WaitForSeconds(0.1f);
        }
        done = false;
        Queue<DialogueBox> q3 = new Queue<DialogueBox>();
        q3.Enqueue(new DialogueBox("Of course! Moriya Shrine used to \nrule over half of Japan, you know."));
        q3.Enqueue(new DialogueBox("Well, that was a different age."));
        q3.Enqueue(new DialogueBox("Anyway, this is the least we can do as gods.", DialogueEnd));
        GUIHelper.Instance.StartDialogueSmallStop(q3, transform.position + new Vector3(40, 50, -0.1f));
        while (!done)
        {


            yield return new WaitForSeconds(0.1f);
        }
        done = false;


    }


}
