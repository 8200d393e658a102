/*
 * A shield held by an enemy (WarriorBunny turns it off while it attacks). While working, a Sword
 * that touches it does not hurt the enemy it belongs to.
 */
using UnityEngine;

public class Shield : MonoBehaviour {

	public bool working = true;
}
