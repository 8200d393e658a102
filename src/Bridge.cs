/*
 * Rotates the bridge on each frame to match the shared switch with its id. Switch value 1 lays it
 * flat; any other value stands it up, turning one way or the other depending on left.
 */
using UnityEngine;

public class Bridge : MonoBehaviour {

	public int id;
	public bool left;

	void Start () {
	
	}

	void Update () {
	
		if (GameFlow.switches[id] == 1) {
			transform.eulerAngles = new Vector3(0f, 0f, 0f);
		} else {
			if (!left) {
				transform.eulerAngles = new Vector3(0f, 0f, 90f);
			} else {
				transform.eulerAngles = new Vector3(0f, 0f, -90f);
			}
		}
		
	}
}
