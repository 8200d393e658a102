/*
 * In Idle, waits for the player within 150 units on both axes, then spawns a quad with a sound and
 * switches to Fight. During Fight the quad rises for two seconds at a falling speed, then flies
 * straight at the player at 100 units per second. Once the quad is destroyed, the sound fades and
 * the engineer returns to Idle, ready to spawn another.
 */
using UnityEngine;

public class KappaEngineer : MonoBehaviour {
	
	Animator animator;
	public Transform quadPrefab;
	
	float counter;
	
	string state = "Idle";
	
	Transform quad;
	AudioSource aud;
	
	void Start() {
		animator = transform.Find("EnemySprite").GetComponent<Animator>();
	}
	
	void Dead() {
		SoundEffects.Instance.FadeOut(aud,0);
	}
	
	void Update () {
		if (state == "Idle") {
			if (Mathf.Abs(GameFlow.Instance.player.position.x-transform.position.x) < 150) {
				if (Mathf.Abs(GameFlow.Instance.player.position.y-transform.position.y) < 150) {
					animator.Play(Animator.StringToHash("KappaEngineerLoad"));
					state = "Fight";
					quad = Instantiate(quadPrefab,transform.position+new Vector3(0,0,0.01f),Quaternion.identity);
					quad.GetComponent<Velocity>().velocity = new Vector2(0,3f);
					aud = SoundEffects.Instance.MakeSound("quad");
					counter = -2f;
				}
			}
		}
		counter += GameFlow.Instance.gameplayDeltaTime();
		// Unity's == null is true for a destroyed object, so this detects the quad being
		// destroyed.
		if (state == "Fight" && quad == null) {
			state = "Idle";
			SoundEffects.Instance.FadeOut(aud,0);
		}
		if (state == "Fight") {
			if (counter < 0) {
				// counter runs from -2 up to 0, so the upward speed drops from 40 to 0; at -1 it
				// is 20.
				quad.GetComponent<Velocity>().velocity = new Vector2(0,-counter*20f);
			} else {
				float angle = Mathf.Atan2(GameFlow.Instance.player.position.y-quad.position.y,GameFlow.Instance.player.position.x-quad.position.x);
				quad.GetComponent<Velocity>().velocity = new Vector2(100f*Mathf.Cos(angle),100*Mathf.Sin(angle));
			}
		}
		transform.Find("EnemySprite").localScale = new Vector3(GetComponent<TowardsPlayer>().dir,1,1);
	}
}
