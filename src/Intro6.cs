/*
 * Starts a one-off cutscene the first time the player is within 10 units of this object
 * horizontally. Gameplay time goes to 0 and two three-line dialogue queues play in order. Each
 * ends on DialogueEnd, which the coroutine polls for every 0.1 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Intro6 : MonoBehaviour {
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

                StartCoroutine(Cutscene());

            }
        }
	}

    IEnumerator Cutscene()
    {
        GameFlow.Instance.setTimeScale(0);

        Queue<DialogueBox> q = new Queue<DialogueBox>();
        q.Enqueue(new DialogueBox("Psst, Sanae."));
        q.Enqueue(new DialogueBox("Look at Kanako all serious over there."));
        q.Enqueue(new DialogueBox("Make her relax or something.", DialogueEnd));
        GUIHelper.Instance.StartDialogueSmallStop(q, transform.position + new Vector3(35, 50, -0.1f));
        while (!done)
        {
   

            yield return new WaitForSeconds(0.1f);
        }
        done = false;
        Queue<DialogueBox> q2 = new Queue<DialogueBox>();
        q2.Enqueue(new DialogueBox("Gaaaah, where did all this work come from?!?"));
        q2.Enqueue(new DialogueBox("...I'm gonna get a drink."));
        q2.Enqueue(new DialogueBox("Sanaeeee, cover for me!", DialogueEnd));
        // This bubble sits well above and to the right of the first, at (84, 147) against (35,
        // 50).
        GUIHelper.Instance.StartDialogueSmallStop(q2, transform.position + new Vector3(84, 147, -0.1f));
        while (!done)
        {


            yield return new WaitForSeconds(0.1f);
        }
        // Cleared after the last queue too, leaving done false once the cutscene ends.
        done = false;


    }


}
