/*
 * Enemy that throws a bullet toward the player at most once a second when the player is within 300
 * units horizontally and 200 vertically. It plays the throw animation and uses the louder sound
 * only when its first child's renderer is visible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AncientApe : MonoBehaviour {
    Animator animator;
    public Transform bunnybullet;
    float counter;
    
    void Start () {
        animator = transform.Find ("EnemySprite").GetComponent <Animator>();
    }
    
    void Update () {
        counter += GameFlow.Instance.gameplayDeltaTime();
        // counter keeps growing while the player is out of range, so the throw comes the moment
        // the player steps inside.
        if (counter > 1)
        {
            if (Mathf.Abs (GameFlow.Instance.player.position.x - transform.position.x) < 300)
            {
                if (Mathf.Abs (GameFlow.Instance.player.position.y - transform.position.y) < 200)
                {
                    counter = 0;
                    animator.Play (Animator.StringToHash ("AncientApeThrow"));
                    StartCoroutine (Shoot());
                    if(transform.GetChild(0).GetComponent <Renderer>().isVisible)
                    {
                        SoundEffects.Instance.MakeSound ("gun");
                    }
                    else
                    {
                        SoundEffects.Instance.MakeSound ("gunsoft");
                    }
                    transform.localScale = new Vector3 (-1 * GetComponent <TowardsPlayer>().dir ,1,1);
                }
            }
        }
    }
    IEnumerator Shoot (){
        yield return new WaitForSeconds (0.2f);
            
        float dir = GetComponent <TowardsPlayer>().dir;
        Transform b2 = Instantiate (bunnybullet);
        b2.position = transform.position + new Vector3 (0, -20, 0.02f);
        // The throw force is 18,000,000 on x in the facing direction and 1,500,000 upward, applied
        // 0.2 s after the animation starts.
        b2.GetComponent <Rigidbody2D>().AddForce (new Vector2 (dir * 3000 * 6000, 1500000));
        b2.localScale = transform.localScale;
    }
}
