/*
 * Waits out a cooldown, and when the player comes within 100 units horizontally and 50 vertically,
 * plays a jump animation and starts a delayed lunge. The lunge pushes the enemy through
 * Enemy.Knockback and leaves afterimage copies. Update owns the cooldown, and the Dash coroutine
 * only runs the timed lunge.
 */
using UnityEngine;
using System.Collections;

public class Hoe : MonoBehaviour {
	
	Animator animator;
	public Transform streak;
	
	float counter;
	
	void Start () {
		animator = GetComponent<Enemy>().sprite.GetComponent<Animator>();
	}
	

	void Update () {
		counter += GameFlow.Instance.gameplayDeltaTime();
		if (counter > 0f) {
			if (Mathf.Abs(GameFlow.Instance.player.position.x-transform.position.x) < 100) {
				if (Mathf.Abs(GameFlow.Instance.player.position.y-transform.position.y) < 50) {
					animator.Play(Animator.StringToHash("HoeJump"));
					// A value of -3 makes the range check wait three seconds of gameplay time, so
					// each trigger starts exactly one Dash.
					counter = -3f;
					StartCoroutine(Dash());
				}
			}
		}
	}
	
	IEnumerator Dash() {
		SoundEffects.Instance.MakeSound("hoe");
		yield return new WaitForSeconds(1.16f);
		// The push comes 1.16 seconds after the sound; with TowardsPlayer.dir = 1 the vector
		// passed is (-40, 50).
		GetComponent<Enemy>().Knockback(-1,new Vector2(GetComponent<TowardsPlayer>().dir*-40f,50));
		for (int i = 0; i < 4; i++) {
			// Four afterimages, 0.1 seconds apart, each copying the current sprite frame and
			// offset 0.1 on z from the enemy.
			Transform streak_ = Instantiate(streak,transform.position+new Vector3(0,0,0.1f),Quaternion.identity);
			streak_.GetComponent<SpriteRenderer>().sprite = GetComponent<Enemy>().sprite.GetComponent<SpriteRenderer>().sprite;
			streak_.localScale = new Vector2(GetComponent<TowardsPlayer>().dir,1);
			yield return new WaitForSeconds(0.1f);
		}
	}
}
