/*
 * Bobs up and down at 33 units per second between its start height and height above it, flipping
 * vertically at each turn. Whenever the player is within 150 units on both axes and its
 * three-second cooldown has run out, it plays a slash with a sound.
 */
using UnityEngine;
using System.Collections;

public class Kamaitachi : MonoBehaviour {
	
	Animator animator;
	public Transform sprite;
	
	float counter;
	public float height;
	float startheight;
	
	float heading = 1;
	
	void Start () {
		animator = GetComponent<Enemy>().sprite.GetComponent<Animator>();
		startheight = transform.position.y;
	}
	

	void Update () {
		if (heading == 1) {
			// It turns only after passing the limit, so it can overshoot by one frame's step;
			// scale (-1,-1) turns it upside down while heading down.
			if (transform.position.y > startheight+height) {
				heading = -1;
				transform.localScale = new Vector3(-1,-1,1);
			}
		}
		if (heading == -1) {
			if (transform.position.y < startheight){
				heading = 1;
				transform.localScale = new Vector3(-1,1,1);
			}
		}
		// Movement uses gameplay time, so the bob follows the same clock as the cooldown.
		transform.position += new Vector3(0,heading*GameFlow.Instance.gameplayDeltaTime()*33f,0);
		counter += GameFlow.Instance.gameplayDeltaTime();
		if (counter > 0f) {
			if (Mathf.Abs(GameFlow.Instance.player.position.x-transform.position.x) < 150) {
				if (Mathf.Abs(GameFlow.Instance.player.position.y-transform.position.y) < 150) {
					counter = -3f;
					StartCoroutine(Dash());
				}
			}
		}
	}
	
	IEnumerator Dash() {
		SoundEffects.Instance.MakeSound("metalclaw");
		animator.Play(Animator.StringToHash("KamaitachiSlash"));
		yield return new WaitForSeconds(1.25f);
	}
}
