/*
 * Same pattern as the hoe enemy: a three-second cooldown in Update gates a range check of 100
 * units horizontally and 50 vertically. When it passes, an attack animation plays and a Dash
 * coroutine pushes the enemy after 1.25 seconds, then drops four afterimages.
 */
using UnityEngine;
using System.Collections;

public class Scythe : MonoBehaviour {
	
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
					animator.Play(Animator.StringToHash("ScytheAttack"));
					counter = -3f;
					StartCoroutine(Dash());
				}
			}
		}
	}
	
	IEnumerator Dash() {
		SoundEffects.Instance.MakeSound("scythe");
		yield return new WaitForSeconds(1.25f);
		// The vertical part is only 1, so this push is almost flat; with dir = 1 the vector is
		// (-40, 1).
		GetComponent<Enemy>().Knockback(-1,new Vector2(GetComponent<TowardsPlayer>().dir*-40f,1));
		for (int i = 0; i < 4; i++) {
			// Each afterimage copies the sprite frame showing at that moment, so the four copies
			// trace the animation.
			Transform streak_ = Instantiate(streak,transform.position+new Vector3(0,0,0.1f),Quaternion.identity);
			streak_.GetComponent<SpriteRenderer>().sprite = GetComponent<Enemy>().sprite.GetComponent<SpriteRenderer>().sprite;
			streak_.localScale = new Vector3(GetComponent<TowardsPlayer>().dir,1,1);
			yield return new WaitForSeconds(0.1f);
		}
	}
}
