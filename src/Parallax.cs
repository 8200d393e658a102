/*
 * Moves a layer by a fraction of a distance, so movementX 0.5 and xDist 100 place it at x 50.
 * Start first scales child offsets by one minus that fraction.
 */
using UnityEngine;

public class Parallax : MonoBehaviour {

	public float movementX;
	public float movementY;

	// Use this for initialization
	void Start () {
		foreach (Transform child in transform) {
			child.localPosition = new Vector3 (child.localPosition.x*(1-movementX),child.localPosition.y*(1-movementY),child.localPosition.z);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void Move(float xDist, float yDist){
		transform.localPosition = new Vector3 (xDist * movementX, yDist * movementY, transform.localPosition.z);
	}
}
