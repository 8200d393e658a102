/*
 * Plays three dialogue queues in sequence on the player's first approach within 10 units on x,
 * with gameplay time set to 0. Bubbles switch between x offsets of -11 and 48 at height 50. Each
 * queue waits on done, which DialogueEnd on its last box sets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Intro4 : MonoBehaviour {
    bool done = false;
    /// <summary>
    /// Latches true so Update's distance check can start the coroutine only once.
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
        q.Enqueue(new DialogueBox("Sanae!! Want to learn how Spellcards work?"));
        q.Enqueue(new DialogueBox("They're like miniature miracles."));
        q.Enqueue(new DialogueBox("You can even make plants like this grow instantly!", DialogueEnd));
        GUIHelper.Instance.StartDialogueSmallStop(q, transform.position + new Vector3(-11, 50, -0.1f));
        while (!done)
        {
   

            yield return new WaitForSeconds(0.1f);
        }
        done = false;
        Queue<DialogueBox> q2 = new Queue<DialogueBox>();
        q2.Enqueue(new DialogueBox("Isn't a bit early to teach that, Suwako?"));
        q2.Enqueue(new DialogueBox("Spellcards are dangerous...", DialogueEnd));
        // Anchored 59 units right of the other two bubbles (48 against -11).
        GUIHelper.Instance.StartDialogueSmallStop(q2, transform.position + new Vector3(48, 50, -0.1f));
        while (!done)
        {


            yield return new WaitForSeconds(0.1f);
        }
        // done is cleared before each new queue; otherwise the next loop would exit at once.
        done = false;
        Queue<DialogueBox> q3 = new Queue<DialogueBox>();
        q3.Enqueue(new DialogueBox("Au.. it'll be fine."));
        q3.Enqueue(new DialogueBox("Sanae here is a fast learner after all.", DialogueEnd));
        GUIHelper.Instance.StartDialogueSmallStop(q3, transform.position + new Vector3(-11, 50, -0.1f));
        while (!done)
        {


            yield return new WaitForSeconds(0.1f);
        }
        done = false;


    }


}
