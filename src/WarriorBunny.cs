/*
 * Repeats a four-second attack cycle timed by counter: for the first 3 seconds the shield points
 * at the player and the bunny walks at speed 60. From 3 to 3.1 the shield stops working, the sword
 * sound and attack animation play once, movement stops and the hitbox widens. Until 4 the hitbox
 * is narrow again, and then everything resets. Dead leaves two small bunnies in the same parent.
 */
using UnityEngine;

public class WarriorBunny : MonoBehaviour {
    Animator animator;
    public Transform shield;
    public Transform smallbunny;
    private float counter;
    private bool hasplayed;

    void Start() {
        animator = GetComponent<Enemy>().sprite.GetComponent<Animator>();
    }

    void Update() {
        counter += GameFlow.Instance.gameplayDeltaTime();
        if (counter < 3f && counter > 0) {
            // Aims 10 units above the player's position.
            float degree = Mathf.Rad2Deg * Mathf.Atan2(GameFlow.Instance.player.position.y - GetComponent<Transform>().transform.position.y + 10, GameFlow.Instance.player.position.x - GetComponent<Transform>().transform.position.x);
            shield.eulerAngles = new Vector3(0, 0, degree);
            shield.localScale = new Vector3(GetComponent<TowardsPlayer>().dir, 1, 1);
            GetComponent<HorizMovement>().speed = 60;
        } else if(counter < 3.1) {
            // hasplayed limits the sound and animation to once per cycle, though this branch runs
            // on every frame of its 0.1 s window.
            if (!hasplayed) {
                shield.GetComponent<Shield>().working = false;
                SoundEffects.Instance.MakeSound("sword");
                animator.Play(Animator.StringToHash("WarriorBunnyAttack"));
                hasplayed = true;
            }
            shield.localScale = new Vector3(GetComponent<TowardsPlayer>().dir, 1, 1);
            shield.eulerAngles = new Vector3(0, 0, 270);
            GetComponent<TowardsPlayer>().enabled = false;
            GetComponent<HorizMovement>().speed = 0;
            // The 60-wide box shifted by -15 is the swing's reach, held for 0.1 s before 575
            // narrows it.
            GetComponent<Enemy>().sprite.GetComponent<BoxCollider2D>().size = new Vector2(60, 30);
            GetComponent<Enemy>().sprite.GetComponent<BoxCollider2D>().offset = new Vector2(-15, 0);
        } else if (counter < 4f) {
            GetComponent<Enemy>().sprite.GetComponent<BoxCollider2D>().size = new Vector2(20, 30);
            GetComponent<Enemy>().sprite.GetComponent<BoxCollider2D>().offset = new Vector2(5, 0);
        } else {
            shield.GetComponent<Shield>().working = true;
            counter = 0;
            hasplayed = false;
            GetComponent<TowardsPlayer>().enabled = true;
            GetComponent<HorizMovement>().speed = 60;
        }
    }

    private void Dead() {
        Transform u = Instantiate(this.smallbunny);
        u.position = transform.position;
        u.parent = transform.parent;
        Transform v = Instantiate(this.smallbunny);
        // The second bunny is placed 16 higher and 0.01 further back, so the two do not overlap
        // exactly.
        v.position = transform.position + new Vector3(0, 16, 0.01f);
        v.parent = transform.parent;
    }
}
