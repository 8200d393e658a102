/*
 * After its dialogue ends, this object waits one second and then swaps the scene into a new phase.
 * It flashes the screen, replaces and rescales the background, and casts a spellcard. It also
 * calls SetCamera with fixed values, swaps kanablocks for suwablocks, hides kanako and destroys
 * itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SuwaStart : MonoBehaviour
{

	public Transform bg;
	public Sprite newbg;
	public Sprite suwasprite;
	public Transform kanablocks;
	public Transform suwablocks;
	public Transform kanako;

	void NPCDone(){
		StartCoroutine (Begin ());
	}

	void Start(){

	}

	private IEnumerator Begin(){
		yield return new WaitForSeconds (1.0f);
		GUIHelper.Instance.Screenflash (new Color(1,1,1,1));

		bg.GetComponent<SpriteRenderer> ().sprite = newbg;
		// A half-grey tint keeps the new background dimmer than its sprite's own colors.
		bg.GetComponent<SpriteRenderer> ().color = new Color(.5f,.5f,.5f,1);
		// Half scale plus a fixed local offset place the new sprite. These values belong to newbg,
		// not to the old sprite.
		bg.localScale = new Vector3 (.5f, .5f, 1);
		bg.localPosition = new Vector3 (11, 27);

		GUIHelper.Instance.CastSpellcard ("Native God ~Creation of a Country~", suwasprite);

		GameFlow.Instance.SetCamera (1320, 1090, 6777, 6677);

		kanablocks.gameObject.SetActive (false);
		suwablocks.gameObject.SetActive (true);

		kanako.gameObject.SetActive (false);

		Destroy (gameObject);
	}
}
