/*
 * A boss that starts fighting once the player comes within 210 units horizontally and 250
 * vertically. Starting enables both door animators and raises the boss toward local y 600. While
 * fighting, it re-aims its velocity at the player every half second at 40 units per second. When
 * the player is within 150 units on both axes and its three-second cooldown allows, it smashes.
 * Dead plays the open animation on both doors.
 */
using UnityEngine;
using System.Collections;

public class Unzan : MonoBehaviour {
	
	Animator animator;
	public Transform sprite;
	
	public Transform door1;
	public Transform door2;
	
	float dir;
	
	/// <summary>
	/// Both counters start at -1 and advance only while fighting, so the first smash check comes
	/// after one second and the first re-aim after 1.5.
	/// </summary>
	float counter = -1f;
	float counter2 = -1f;
	
	void Start () {
		animator = GetComponent<Enemy>().sprite.GetComponent<Animator>();
	}
	
	bool fighting;
	
	void Update () {
		if (Mathf.Abs(GameFlow.Instance.player.position.x-transform.position.x) < 210) {
			if (Mathf.Abs(GameFlow.Instance.player.position.y-transform.position.y) < 250) {
				// CloseDoors sets fighting before its first yield, so it starts only once.
				if (!fighting)
					StartCoroutine(CloseDoors());
			}
		}
		
		
		if (fighting) {
			counter += GameFlow.Instance.gameplayDeltaTime();
			counter2 += GameFlow.Instance.gameplayDeltaTime();
			if (counter2 >= 0.5f) {
				counter2 = 0;
				dir = -1f*Mathf.Sign(transform.position.x - GameFlow.Instance.player.position.x);
				if (GetComponent<HorizMovement>()!=null) {
					// Velocity is set here only when the object also carries HorizMovement.
					GetComponent<Velocity>().velocity = new Vector2(dir,0)*40f;
				}
			}
		}
		
		if (counter > 0f) {
			if (Mathf.Abs(GameFlow.Instance.player.position.x-transform.position.x) < 150) {
				if (Mathf.Abs(GameFlow.Instance.player.position.y-transform.position.y) < 150) {
					counter = -3f;
					StartCoroutine(Dash());
				}
			}
		}
	}
	
	IEnumerator CloseDoors() {
		fighting = true;
		door1.GetComponent<Animator>().enabled = true;
		door2.GetComponent<Animator>().enabled = true;
		yield return new WaitForSeconds(0.25f);
		Vector2 goal = new Vector2(transform.localPosition.x,600);
		float localcounter = 0;
		while (localcounter < 2) {
			localcounter += GameFlow.Instance.gameplayDeltaTime();
			// Each frame covers the remaining gap times frame time, so the gap shrinks by about
			// e^-2 over two seconds; a start at y 400 ends near 573.
			Vector3 deltaPosition = new Vector3(0,goal.y-transform.localPosition.y,0);
			transform.localPosition += deltaPosition * GameFlow.Instance.gameplayDeltaTime();
			yield return null;
		}
		// Only z is reset here, to 0; x and y stay where the rise left them.
		transform.localPosition = new Vector3(transform.localPosition.x,transform.localPosition.y,0);
	}
	
	IEnumerator Dash() {
		animator.Play(Animator.StringToHash("UnzanSmash"));
		yield return new WaitForSeconds(1.25f);
	}
	
	void Dead() {
		door1.GetComponent<Animator>().Play(Animator.StringToHash("Dooropen"));
		door2.GetComponent<Animator>().Play(Animator.StringToHash("Dooropen"));
	}
}
