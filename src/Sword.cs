/*
 * The umbrella strike's hitbox. An enemy it touches (the Enemy may sit on a parent of the touched
 * collider, and a SurrogateEnemy passes the hit on to its real enemy) takes one hit per strike
 * through Enemy.Damage, unless the Sword also touches a working Shield of that enemy. dir is the
 * opposite of the player's facing; Damage works out the knockback side itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class Sword : MonoBehaviour {

	public int dir;

	private List<Enemy> hit = new List<Enemy>();

	void OnTriggerEnter2D(Collider2D other) {
		Enemy enemy = other.GetComponentInParent<Enemy>();
		SurrogateEnemy surrogate = other.GetComponentInParent<SurrogateEnemy>();
		if (surrogate != null) {
			enemy = surrogate.real.GetComponent<Enemy>();
		}
		if (enemy == null || hit.Contains(enemy)) {
			return;
		}
		// Asked of the touch itself, so the block holds whichever message comes first.
		Shield shield = enemy.GetComponentInChildren<Shield>();
		if (shield != null && shield.working && GetComponent<Collider2D>().IsTouching(shield.GetComponent<Collider2D>())) {
			return;
		}
		hit.Add(enemy);
		enemy.Damage(dir);
	}
}
