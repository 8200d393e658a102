/*
 * Pans the camera once from a start point to an end point when the Player enters its trigger.
 * Cutscene stops the player and sets time scale 0. It then moves X and Y in fixed integer steps
 * every 0.1 s until both reach their ends, and finally restores time scale, camera and player
 * control.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GenericCutscene : MonoBehaviour {
    public int startX;
    public int startY;
    public int endX;
    public int endY;

    public int time = 2;

    private int X;
    private int Y;

    private bool done = false;
    /// <summary>
    /// Set on the first Player entry so the cutscene runs only once.
    /// </summary>
    private bool activated = false;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    void OnTriggerEnter2D(Collider2D other)
    {
        
        if (other.gameObject.name == "Player" && !activated)
        {
            X = startX;
            Y = startY;
            GameFlow.Instance.SetCamera(startY,startY,startX,startX);
            activated = true;
            StartCoroutine(Cutscene());
        }
    }

    void MoveEnd()
    {
        done = true;
    }

    IEnumerator Cutscene()
    {


        GameFlow.Instance.player.GetComponent<Player>().stopped = true;
        GameFlow.Instance.setTimeScale(0f);

        // time is lowered by 2 before the step size is computed. E.g. time 4 becomes 2, giving
        // (int)(2/0.1) = 20 steps; a start x of 0 and end x of 200 then move 10 per tick. There is
        // at least one step, and each moves at least 1.
        time -= 2;
        yield return new WaitForSeconds(1f);

        while (!done)
        {

            if (activated)
            {
                // Movement only increases X and Y. A coordinate stops changing once it reaches or
                // passes its end, and the pan ends when both have.
                if (X < endX)
                {
                    X += Mathf.Max((endX - startX) / Mathf.Max((int)(time / 0.1), 1), 1);
                }

                if (Y < endY)
                {
                    Y += Mathf.Max((endY - startY) / Mathf.Max((int)(time / 0.1), 1), 1);
                }


                if (X >= endX && Y >= endY)
                {
                    MoveEnd();
                }

                GameFlow.Instance.SetCamera(Y, Y, X, X);
            }

            yield return new WaitForSeconds(0.1f);

        }



        yield return new WaitForSeconds(1f);
        GameFlow.Instance.setTimeScale(1f);

        GameFlow.Instance.ResetCamera();
        GameFlow.Instance.player.GetComponent<Player>().StopBeingStopped();


    }
}
