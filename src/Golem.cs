/*
 * Off cooldown, it turns to face the player. When the player is within 150 units on both axes, it
 * plays a smash and, 1.3 seconds later, bursts rock particles for a tenth of a second. The smash
 * repeats at most every three seconds.
 */
using UnityEngine;
using System.Collections;

public class Golem : MonoBehaviour {
	
	Animator animator;
	public Transform streak;
	
	float counter;
	
	void Start () {
		animator = GetComponent<Enemy>().sprite.GetComponent<Animator>();
	}
	

	void Update () {
		counter += GameFlow.Instance.gameplayDeltaTime();
		if (counter > 0f) {
			// The turn runs only while counter is positive, so the golem holds its facing through
			// the cooldown.
			transform.localScale = new Vector3(GetComponent<TowardsPlayer>().dir,1,1);
			if (Mathf.Abs(GameFlow.Instance.player.position.x-transform.position.x) < 150) {
				if (Mathf.Abs(GameFlow.Instance.player.position.y-transform.position.y) < 150) {
					animator.Play(Animator.StringToHash("GolemSmash"));
					counter = -3f;
					StartCoroutine(Smash());
				}
			}
		}
	}
	
	IEnumerator Smash() {
		SoundEffects.Instance.MakeSound("rocksmash");
		// Unity's emission module writes through to the particle system, so setting rateOverTime
		// on this copy takes effect later.
		ParticleSystem.EmissionModule em = transform.Find("EnemySprite/RockChunks").GetComponent<ParticleSystem>().emission;
		yield return new WaitForSeconds(1.3f);
		em.rateOverTime = 400;
		yield return new WaitForSeconds(0.1f);
		em.rateOverTime = 0;
	}
}
