/*
 * Makes a falling body land. On entering a trigger with a Solid-layer object not named Wall, it
 * halts its Velocity and, if destroyHitbox is set, removes its Hitbox child with an impact sound.
 * It then enables its Animator.
 */
using UnityEngine;

public class FallingRobot : MonoBehaviour {

	public bool destroyHitbox = true;
	
	void OnTriggerEnter2D(Collider2D coll) {
		if (coll.gameObject.layer == LayerMask.NameToLayer("Solid") && coll.gameObject.name != "Wall") {
			if (GetComponent<Velocity>() != null) GetComponent<Velocity>().velocity = new Vector2(0f, 0f);
			if (destroyHitbox && transform.Find("Hitbox") != null) {
				Destroy(transform.Find("Hitbox").gameObject);
				SoundEffects.Instance.MakeSound("robotimpact");
			}
			if (GetComponent<Animator>() != null) {
				GetComponent<Animator>().enabled = true;
			}
		}
	}
}
