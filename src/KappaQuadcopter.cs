/*
 * Touching any Solid-layer collider whose name lacks Conveyor sets health to 1, then applies a
 * zero-damage hit through Enemy.
 */
using UnityEngine;

public class KappaQuadcopter : MonoBehaviour {
	
	void OnTriggerEnter2D(Collider2D coll) {
		if (coll.gameObject.layer == LayerMask.NameToLayer("Solid")) {
			if (!coll.gameObject.name.Contains("Conveyor")) {
				GetComponent<Enemy>().SetHealth(1);
				GetComponent<Enemy>().Damage(0);
			}
		}
	}
}
