/*
 * A thrown wrench. It faces the player on spawn and flashes white, fading over ten 0.05-second
 * steps. It then aims again, waits half a second and flies at speed 400 toward where the player
 * was. Touching a Solid-layer collider stops it, resets its rotation, starts its animator and
 * plays a sound.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;


public class Wrench : MonoBehaviour
{

	void Start(){
		// Atan2 gives radians, and Rad2Deg converts them for eulerAngles, so the sprite points at
		// the player.
		float angle = Mathf.Rad2Deg * Mathf.Atan2 (GameFlow.Instance.player.position.y - transform.position.y,
			GameFlow.Instance.player.position.x - transform.position.x);
		
		transform.eulerAngles = new Vector3 (0, 0, angle);

		StartCoroutine (Begin ());
	}

	private IEnumerator Begin() {

		for (int i = 0; i < 10; i++) {
			GetComponent<SpriteRenderer> ().material.SetColor ("_FlashColor", new Color (1, 1, 1));
			// The flash amount falls 1.0, 0.9, and so on down to 0.1. It never reaches 0 inside
			// the loop.
			GetComponent<SpriteRenderer> ().material.SetFloat ("_FlashAmount", 1f - (i / 10f));
			yield return new WaitForSeconds (.05f);
		}

		// This stays in radians for Cos and Sin. The aim is taken before the half-second wait, so
		// the player's movement during the wait is not tracked.
		float angle = Mathf.Atan2 (GameFlow.Instance.player.position.y - transform.position.y,
			GameFlow.Instance.player.position.x - transform.position.x);
		yield return new WaitForSeconds (.5f);
		transform.GetComponent<Velocity> ().velocity = new Vector2 (400 * Mathf.Cos (angle), 400 * Mathf.Sin (angle));
	}

	void Update(){

	}
	

	void OnTriggerEnter2D(Collider2D coll){
		if (coll.gameObject.layer == LayerMask.NameToLayer ("Solid")) {
			GetComponent<Animator> ().enabled = true;
			GetComponent<Velocity> ().velocity = new Vector2 (0, 0);
			transform.eulerAngles = new Vector3 (0, 0, 0);
			SoundEffects.Instance.MakeSound ("ubw");
		}
	}

}
