/*
 * Triggers a single short exchange when the player is within 10 units of this object on x.
 * Gameplay time is set to 0 and one two-line dialogue queue is shown at an offset of (33, 50).
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Intro3 : MonoBehaviour {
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
        q.Enqueue(new DialogueBox("Oh, did you scape your knee?"));
        // DialogueEnd on the final line sets done, which ends the 0.1 s polling loop below.
        q.Enqueue(new DialogueBox("Here, I'll heal it for you.", DialogueEnd));
        GUIHelper.Instance.StartDialogueSmallStop(q, transform.position + new Vector3(33, 50, -0.1f));
        while (!done)
        {
   

            yield return new WaitForSeconds(0.1f);
        }
        done = false;


    }


}
