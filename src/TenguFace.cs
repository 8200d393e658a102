/*
 * An enemy that lunges at the player in repeating 0.9-second cycles. Each cycle aims at the
 * player's position, moves straight at 150 units/s for 0.7 s while swinging its tilt through 90
 * degrees, then pauses 0.2 s before aiming again.
 */
using UnityEngine;
using UnityEngine.UI;
public class TenguFace : MonoBehaviour
{
    Animator animator;
    private float prevx;
    private float angle;
    /// <summary>
    /// Starting at 5 sends the first frame into the aiming branch, so the enemy aims before its
    /// first move.
    /// </summary>
    private float counter = 5f;
    private int tiltdir = 1;
    private float dir = 1f;
    // Use this for initialization
    void Start()
    {
        animator = GetComponent<Enemy>().sprite.GetComponent<Animator>();
    }
    private void Dead()
    {
    }
    // Update is called once per frame
    void Update()
    {
        counter+= GameFlow.Instance.gameplayDeltaTime();
        if (counter < 0.7f)
        {
            // Tilt sweeps from -45 to +45 degrees, or back, across 0.7 s; e.g. counter 0.35 gives
            // 0.35×128.6−45 ≈ 0. The direction alternates every cycle.
            if (tiltdir == 1)
            {
                transform.eulerAngles = new Vector3(0, 0, counter * (90 / 0.7f) - 45);
            } else
            {
                transform.eulerAngles = new Vector3(0, 0, (0.7f - counter) * (90 / 0.7f) - 45);
            }
            GetComponent<Velocity>().velocity = new Vector2(150f * Mathf.Cos(angle), 150f * Mathf.Sin(angle));
        } else if (counter < 0.9f)
        {
            GetComponent<Velocity>().velocity = new Vector2(0, 0);
        } else
        {
            dir = GetComponent<TowardsPlayer>().dir;
            SoundEffects.Instance.MakeSound("creak");
            transform.Find("EnemySprite").localScale = new Vector3(dir, 1, 1);
            tiltdir = -1 * tiltdir;
            counter = 0;
            // The angle is in radians and fixed for the whole next lunge, so the lunge heads at
            // where the player stood.
            angle = Mathf.Atan2(GameFlow.Instance.player.position.y - transform.position.y, GameFlow.Instance.player.position.x - transform.position.x);
        }
    }
}
