/*
 * Makes a body land and then float away. When it collides with a Solid-layer object not named
 * Wall, it halts its Velocity and starts its Animator. If destroyHitbox is set, it also removes
 * its Hitbox child with an impact sound. It then starts Rise.
 */
using UnityEngine;
using System.Collections;

public class BigHands : MonoBehaviour {

	public bool destroyHitbox = true;
	
	void OnCollisionEnter2D(Collision2D coll) {
		if (coll.gameObject.layer == LayerMask.NameToLayer("Solid") && coll.gameObject.name != "Wall") {
			if (GetComponent<Velocity>() != null) GetComponent<Velocity>().velocity = new Vector2(0f, 0f);
			if (GetComponent<Animator>() != null) {
				GetComponent<Animator>().enabled = true;
			}
			if (destroyHitbox && transform.Find("Hitbox") != null) {
				Destroy(transform.Find("Hitbox").gameObject);
				SoundEffects.Instance.MakeSound("robotimpact");
			}
			// Every qualifying collision starts another Rise coroutine.
			StartCoroutine(Rise());
		}
	}
	
	/// <summary>
	/// One second after landing it moves upward at 100, then it is destroyed three seconds later.
	/// </summary>
	private IEnumerator Rise() {
		yield return new WaitForSeconds(1f);
		GetComponent<Velocity>().velocity = new Vector2(0, 100f);
		yield return new WaitForSeconds(3f);
		Destroy(gameObject);
	}

}
