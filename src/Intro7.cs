/*
 * When the player's x comes within 10 units of this object's x, shows two dialogue queues once
 * with gameplay time set to 0. Both bubbles are anchored to the left of this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Intro7 : MonoBehaviour {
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
		if (!over)
        {
            // Only the x distance counts; the player's height does not matter.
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
        q.Enqueue(new DialogueBox("Suwako..."));
        q.Enqueue(new DialogueBox("The Shrine's starting to run low on faith."));
        q.Enqueue(new DialogueBox("We're already beginning to fade away.", DialogueEnd));
        // Offset -90 on x; the reply below sits 30 units nearer, at -60.
        GUIHelper.Instance.StartDialogueSmallStop(q, transform.position + new Vector3(-90, 50, -0.1f));
        while (!done)
        {
   

            yield return new WaitForSeconds(0.1f);
        }
        // Cleared so the second wait loop needs a fresh DialogueEnd.
        done = false;
        Queue<DialogueBox> q2 = new Queue<DialogueBox>();
        q2.Enqueue(new DialogueBox("..."));
        q2.Enqueue(new DialogueBox("...yeah.", DialogueEnd));
        GUIHelper.Instance.StartDialogueSmallStop(q2, transform.position + new Vector3(-60, 50, -0.1f));
        while (!done)
        {


            yield return new WaitForSeconds(0.1f);
        }
        done = false;


    }


}
