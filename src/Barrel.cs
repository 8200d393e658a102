/*
 * Reacts to a hit: a barrel whose good flag is false damages its own Enemy, then heals and knocks
 * back the player, while a good one enables ShrinkOut and adds one to miniscore.
 */
using UnityEngine;

public class Barrel : MonoBehaviour {
    public bool good;

    public void Hit() {
        if (!this.good) {
            GetComponent<Enemy>().takeDamage = true;
            GetComponent<Enemy>().Damage(0);
            GameFlow.Instance.player.GetComponent<Player>().Recover(1f);
            // The sign of Random.value - 0.5 is ±1, so the 700 horizontal push goes left or right
            // at random.
            GameFlow.Instance.player.GetComponent<Player>().Knockback(true, 700f, Mathf.Sign(Random.value - 0.5f) * 700f);
        } else {
            GetComponent<ShrinkOut>().enabled = true;
            GameFlow.Instance.player.GetComponent<Player>().miniscore++;
        }
    }

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }
}
