/*
 * Moves a platform between the y values in targets and carries the player with it. NPCDone steps
 * to the next target, wrapping to the first, and starts the ride. Update drives Velocity at 400
 * when more than 50 away and 200 within that, and pins the player 32 below the platform. On
 * arrival it stops, sets the player 25 below and restores talking. While idle, every 2 seconds it
 * jumps straight to whichever target is closest to the player.
 */
using System.Collections.Generic;
using UnityEngine;

public class Elevator : MonoBehaviour {
    public float targetY = 2323;
    public int state = 2;
    bool donemove = false;
    public List<int> targets;
    float counter;
    AudioSource audio;
    
    void Start () {
        // state must be a valid index here, so targets needs at least state + 1 entries, which is
        // 3 with the default.
        targetY = targets[state];
    }
    void NPCDone (){
        state++;
        if (state >= targets.Count)
        {
            // For example, with 3 targets, state 2 becomes 3 and wraps to 0.
            state -= targets.Count;
        }
        targetY = targets[state];
        donemove = true;
        GameFlow.Instance.player.GetComponent <Player>().elevator = true;
        audio = SoundEffects.Instance.MakeSound ("elevator");
        // Starting at −5 delays the closest-target snap until 7 seconds after the ride starts.
        counter = -5;

        GetComponent <Animator>().Play (Animator.StringToHash ("ElevatorSpin"));
    }
    void Update () {
        counter += GameFlow.Instance.gameplayDeltaTime ();
        
        if (counter > 2)
        {
            if(Mathf.Abs (targetY - transform.position.y) < 5)
            {
                counter = 0;
                //go to closest y
                float lowest = -1;
                // Scans from the current index, wrapping; −1 marks that there is no candidate yet.
                // A later target replaces the best only when strictly closer, so ties keep the
                // first in scan order. For example, targets 0, 1000, 2000 with the player at y
                // 1100 pick index 1.
                int closest = state;
                for (int i = 0; i < targets.Count; i++)
                {
                    int targ = state + i;
                    if (targ >= targets.Count)
                    {
                        targ -= targets.Count;
                    }
                    if (lowest != -1)
                    {
                        if (Mathf.Abs (targets[targ] - GameFlow.Instance.player.transform.position.y) >= lowest)
                        {
                            continue;
                        }
                    }
                    lowest = Mathf.Abs (targets[targ] - GameFlow.Instance.player.transform.position.y);
                    closest = targ;
                }
                state = closest;
                targetY = targets[state];
                transform.position = new Vector3 (transform.position.x, targetY, transform.position.z);
            }
        }
        if (Mathf.Abs (targetY - transform.position.y) > 50)
        {
            GetComponent<Velocity>().velocity = new Vector2 (
                0,
                Mathf.Sign (targetY - transform.position.y) * 400
            );
            GameFlow.Instance.player.transform.position = new Vector2 (
                GameFlow.Instance.player.transform.position.x,
                transform.position.y - 32
            );
            GameFlow.Instance.player.GetComponent<Player>().Recover (0.2f);
            GameFlow.Instance.canTalk = false;
        }
        else if (Mathf.Abs (targetY - transform.position.y) > 5)
        {
            GetComponent<Velocity>().velocity = new Vector2 (
                0,
                Mathf.Sign (targetY - transform.position.y) * 200
            );
            GameFlow.Instance.player.transform.position = new Vector2 (
                GameFlow.Instance.player.transform.position.x,
                transform.position.y - 32
            );
        }
        else if (donemove)
        {
            GetComponent <Animator>().Play (Animator.StringToHash ("ElevatorIdle"));

            donemove = false;
            GetComponent <Velocity>().velocity = new Vector2 (0,0);
            GameFlow.Instance.player.transform.position = new Vector2 (
                GameFlow.Instance.player.transform.position.x,
                transform.position.y - 25
            );
            GameFlow.Instance.canTalk = true;
            SoundEffects.Instance.FadeOut (audio, 1);
            GameFlow.Instance.player.GetComponent <Player>().elevator = false;
        }
        if(!donemove)
        {
            // Outside a ride, any drift from targetY is removed by snapping back and zeroing
            // velocity.
            if (transform.position.y != targetY)
            {
                GetComponent<Velocity>().velocity = new Vector2 (0,0);
                transform.position = new Vector3 (transform.position.x, targetY, transform.position.z);
            }
        }
    }
}
