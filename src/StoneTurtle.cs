/*
 * Sits shelled, taking and dealing no damage, until the player comes within 100 units horizontally
 * and 50 vertically. It then opens, becomes able to take and deal damage, and walks toward the
 * player at 40 units per second for two seconds before closing. The three-second cooldown outlasts
 * the Dash, which takes about 2.33 seconds.
 */
using UnityEngine;
using System.Collections;

public class StoneTurtle : MonoBehaviour {
	
	Animator animator;
	
	float counter;
	
	float prevx;
	float dir;
	
	void Start () {
		animator = GetComponent<Enemy>().sprite.GetComponent<Animator>();
		GetComponent<Enemy>().takeDamage = false;
		GetComponent<Enemy>().doesDamage = false;
		// Uses TowardsPlayer's rule directly, because TowardsPlayer keeps its default dir of 1
		// until its first delay passes.
		dir = -1f*Mathf.Sign(transform.position.x - GameFlow.Instance.player.position.x);
	}
	

	void Update () {
		counter += GameFlow.Instance.gameplayDeltaTime();
		if (counter > 0f) {
			if (Mathf.Abs(GameFlow.Instance.player.position.x-transform.position.x) < 100) {
				if (Mathf.Abs(GameFlow.Instance.player.position.y-transform.position.y) < 50) {
					animator.Play(Animator.StringToHash("StoneTurtleUp"));
					counter = -3f;
					prevx = transform.position.x;
					StartCoroutine(Dash());
					dir = GetComponent<TowardsPlayer>().dir;
				}
			}
		}
		transform.Find("EnemySprite").localScale = new Vector3(dir,1,1);
	}
	
	IEnumerator Dash() {
		// Both flags turn on while it opens, 0.33 seconds before it starts moving.
		GetComponent<Enemy>().takeDamage = true;
		GetComponent<Enemy>().doesDamage = true;
		yield return new WaitForSeconds(0.33f);
		SoundEffects.Instance.MakeSound("stoneturd");
		GetComponent<Velocity>().velocity = new Vector2(40f*dir,0);
		animator.Play(Animator.StringToHash("StoneTurtleWalk"));
		yield return new WaitForSeconds(2f);
		GetComponent<Velocity>().velocity = new Vector2(0,0);
		animator.Play(Animator.StringToHash("StoneTurtleDown"));
		SoundEffects.Instance.MakeSound("stoneturd");
		// Clearing both flags returns it to the immune, harmless shell until the next trigger.
		GetComponent<Enemy>().takeDamage = false;
		GetComponent<Enemy>().doesDamage = false;
	}
}
