/*
 * Takes the Sword's hits for another enemy: a Sword that touches this object hurts the Enemy on
 * real instead (Nitori's big hands pass their hits on to Nitori).
 */
using UnityEngine;

public class SurrogateEnemy : MonoBehaviour {

	public Transform real;
}
