/*
 * Every delay seconds of gameplay time, sets dir to +1 when the player is to the right and -1
 * otherwise, and copies it to HorizMovement if present.
 */
using UnityEngine;

public class TowardsPlayer : MonoBehaviour {
	
	float counter;
	public float delay = 0.5f;
	
	public float dir = 1;
	
	void Update() {
		counter += GameFlow.Instance.gameplayDeltaTime();
		if (counter >= delay) {
			counter = 0;
			dir = -1f*Mathf.Sign(transform.position.x - GameFlow.Instance.player.position.x);
			if (GetComponent<HorizMovement>()!=null) {
				GetComponent<HorizMovement>().dir = dir;
			}
		}
	}
}
