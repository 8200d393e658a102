/*
 * When the player comes within 10 units of this object on x, sets gameplay time to 0 once and
 * shows two dialogue queues in turn. The first is at offset (35, 50) and the second higher and to
 * the left at (-20, 81).
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Intro5 : MonoBehaviour {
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
            if (Mathf.Abs(GameFlow.Instance.player.position.x- transform.position.x) < 10)
            {
                over = true;

                // StartCoroutine lets the cutscene wait on dialogue across frames while Update
                // keeps returning.
                StartCoroutine(Cutscene());

            }
        }
	}

    IEnumerator Cutscene()
    {
        GameFlow.Instance.setTimeScale(0);

        Queue<DialogueBox> q = new Queue<DialogueBox>();
        q.Enqueue(new DialogueBox("Sanae, you've grown so much..!", DialogueEnd));
        GUIHelper.Instance.StartDialogueSmallStop(q, transform.position + new Vector3(35, 50, -0.1f));
        while (!done)
        {
   

            yield return new WaitForSeconds(0.1f);
        }
        // Reset so the second queue's loop waits for its own DialogueEnd.
        done = false;
        Queue<DialogueBox> q2 = new Queue<DialogueBox>();
        q2.Enqueue(new DialogueBox("I remember when Sanae was just a little girl."));
        q2.Enqueue(new DialogueBox("Now we can put you to work as a shrine maiden.", DialogueEnd));
        q2.Enqueue(new DialogueBox("Hahahaha!"));
        GUIHelper.Instance.StartDialogueSmallStop(q2, transform.position + new Vector3(-20, 81, -0.1f));
        while (!done)
        {


            yield return new WaitForSeconds(0.1f);
        }
        done = false;


    }


}
