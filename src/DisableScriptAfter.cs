/*
 * Disables the assigned script component once the given number of seconds has passed after Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DisableScriptAfter : MonoBehaviour {
	public float time;
	public MonoBehaviour script;
	// Use this for initialization
	void Start () {
		StartCoroutine(DestroyDelay(time));
	}

	IEnumerator DestroyDelay(float time){
		yield return new WaitForSeconds(time);
		script.enabled = false;
	}
}
