/*
 * After delay seconds, spawns one waterbeam at this position, moved 0.1 on z, and turns it to this
 * object's z rotation.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;


public class WaterbeamDelay : MonoBehaviour
{

	public Transform waterbeam;

	public float delay = .7f;

	void Start(){
		StartCoroutine (Beam ());
	}

	private IEnumerator Beam() {
		yield return new WaitForSeconds (delay);

		Transform beam = Instantiate (waterbeam, transform.position + new Vector3 (0, 0, -.1f), Quaternion.identity);

		// Only the z angle is copied, so the beam's x and y rotation stay zero.
		beam.eulerAngles = new Vector3 (0, 0, transform.eulerAngles.z);
	}
}
