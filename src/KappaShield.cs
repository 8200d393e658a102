/*
 * Off cooldown, with the player within 300 units horizontally and 50 vertically, it locks a facing
 * from TowardsPlayer and charges. After 0.25 seconds it moves at 300 units per second for twelve
 * 0.05-second steps, about 180 units, dropping an afterimage each step. It then stops and returns
 * to the shield animation.
 */
using UnityEngine;
using System.Collections;

public class KappaShield : MonoBehaviour {
	
	Animator animator;
	public Transform streak;
	
	float counter;
	
	float prevx;
	float dir;
	
	void Start () {
		animator = GetComponent<Enemy>().sprite.GetComponent<Animator>();
	}
	

	void Update () {
		counter += GameFlow.Instance.gameplayDeltaTime();
		if (counter > 0f) {
			if (Mathf.Abs(GameFlow.Instance.player.position.x-transform.position.x) < 300) {
				if (Mathf.Abs(GameFlow.Instance.player.position.y-transform.position.y) < 50) {
					animator.Play(Animator.StringToHash("KappaShieldCharge"));
					counter = -3f;
					prevx = transform.position.x;
					StartCoroutine(Dash());
					// This is set after StartCoroutine, but Dash waits 0.25 seconds before reading
					// dir, so the charge uses this value.
					dir = GetComponent<TowardsPlayer>().dir;
				}
			}
		}
		// The sprite keeps the locked dir between charges, so it only turns when a new charge
		// starts.
		transform.Find("EnemySprite").localScale = new Vector3(dir,1,1);
	}
	
	IEnumerator Dash() {
		yield return new WaitForSeconds(0.25f);
		SoundEffects.Instance.MakeSound("gtgfast");
		GetComponent<Velocity>().velocity = new Vector2(300f*dir,0);
		for (int i = 0; i < 12; i++) {
			yield return new WaitForSeconds(0.05f);
			Transform streak_ = Instantiate(streak,transform.position+new Vector3(0,0,0.1f),Quaternion.identity);
			streak_.GetComponent<SpriteRenderer>().sprite = GetComponent<Enemy>().sprite.GetComponent<SpriteRenderer>().sprite;
			// These afterimages read TowardsPlayer.dir live, not the locked dir.
			streak_.localScale = new Vector2(GetComponent<TowardsPlayer>().dir,1);
		}
		GetComponent<Velocity>().velocity = new Vector2(0,0);
		animator.Play(Animator.StringToHash("KappaShield"));
	}
}
