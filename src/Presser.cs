/*
 * A crusher that, while idle, runs one drop cycle when the player passes within 25 units
 * horizontally and 200 vertically. The cycle shakes, falls, pauses, rises and resets, and state
 * blocks a second cycle from starting mid-drop.
 */
using UnityEngine;
using System.Collections;

public class Presser : MonoBehaviour {
	
	string state = "Idle";
	
	void Start() {
		
	}
	
	void Update() {
		if (state == "Idle") {
			if (Mathf.Abs(GameFlow.Instance.player.position.x-transform.position.x) < 25) {
				if (Mathf.Abs(GameFlow.Instance.player.position.y-transform.position.y) < 200) {
					StartCoroutine(Drop());
				}
			}
		}
	}
	
	IEnumerator Drop() {
		SoundEffects.Instance.MakeSound("presser");
		// This is set before the first yield, so it takes effect before the next Update can start
		// another Drop.
		state = "Dropping";
		for (int i = 0; i < 3; i++) {
			transform.localPosition = new Vector2((Random.value-0.5f)*3,(Random.value-0.5f)*3);
			yield return new WaitForSeconds(0.1f);
		}
		// It falls at 100 for 0.5 seconds (50 units), then rises at 25 for 2 seconds (50 units),
		// ending near its start before the reset to zero.
		GetComponent<Velocity>().velocity = new Vector2(0,-100);
		yield return new WaitForSeconds(0.5f);
		GetComponent<Velocity>().velocity = new Vector2(0,0);
		
		yield return new WaitForSeconds(1f);
		GetComponent<Velocity>().velocity = new Vector2(0,25f);
		yield return new WaitForSeconds(2f);
		GetComponent<Velocity>().velocity = new Vector2(0,0);
		
		transform.localPosition = new Vector2(0,0);
		state = "Idle";
	}
}
