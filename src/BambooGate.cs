/*
 * Enables this object's AudioSource once the player comes within xwidth horizontally and ywidth
 * vertically; nothing here disables it again.
 */
using UnityEngine;

public class BambooGate : MonoBehaviour {
	
	public float xwidth = 50;
	public float ywidth = 50;
	
	void Update () {
		if (Mathf.Abs(GameFlow.Instance.player.position.x-transform.position.x) < xwidth) {
			if (Mathf.Abs(GameFlow.Instance.player.position.y-transform.position.y) < ywidth) {
				GetComponent<AudioSource>().enabled = true;
			}
		}
	}
}
