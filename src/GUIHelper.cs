/*
 * Drives the on-screen interface: the player health icon, boss health bar, spellcard banners,
 * dialogue boxes, BGM title card, quest-complete pop-up and a colored screen flash. Other scripts
 * reach it through the static Instance. Pop-ups are cloned from prefab Transforms and are mostly
 * parented to GameFlow's camera handler so they follow the view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GUIHelper : MonoBehaviour {
	/// <summary>
	/// Set in Awake. A second instance logs an error and then replaces the first.
	/// </summary>
	public static GUIHelper Instance;
	public Transform SpellcardName;
	public Transform healthbar;
	public Transform faceIcon;
	public Transform healthbarOutline;
	public Transform screenflash;
	public Transform playerhealth;	
	public Transform SpellcardFace;
	public Transform Dialogue;
	public Transform DialogueSmall;
	public Transform SpellcardEffect;
	public Transform questComplete;
	public Transform musicname;
	public Sprite sanaeFace;
	public Sprite phdead;
	public Sprite ph0;
	public Sprite ph1;
	public Sprite ph2;
	public Sprite ph3;
	private string fullSpellcardName;
	private int charactersShown;
	/// <summary>
	/// Displayed bar width, which SetHealthbar steps toward the requested ratio.
	/// </summary>
	private float healthAnimRatio;
	private float flashcolor;
	private Color c;

	void Awake() {
		if (Instance != null)
			Debug.LogError("Multiple instances of SoundEffectsHelper!");
		Instance = this;
  }

	void Start(){
		Instance.SetPlayerhealth (GameFlow.Instance.player.GetComponent<Player> ().getHealth());
	}

	void Update(){
		// The flash fades at 3 units per second, so it lasts about a third of a second. Mathf.Max
		// stops the last step from giving a negative alpha.
		if (flashcolor > 0) {
			flashcolor -= Time.deltaTime * 3;
			screenflash.GetComponent<SpriteRenderer> ().color = new Color (c.r, c.g, c.b, Mathf.Max (0, flashcolor));
		}
	}

	public void ShowMusicname(string name){
		Transform clone = Instantiate(musicname);
		clone.parent = GameFlow.Instance.cameraHandler;
		clone.localPosition = new Vector3 (180, -95, 1);
		clone.Find ("Moveing/Canvas/TextReal").GetComponent<Text> ().text = "<color=#65C6BBff>BGM</color> " + name;
	}

	public void SetPlayerhealth(int health){

		// Negative health shows the dead sprite and 0 to 3 each pick their own sprite. Any value
		// above 3 leaves the current sprite in place.
		if (health < 0) {
			playerhealth.GetComponent<SpriteRenderer> ().sprite = phdead;
		}

		if (health == 0) {
			playerhealth.GetComponent<SpriteRenderer> ().sprite = ph0;
		}

		if (health == 1) {
			playerhealth.GetComponent<SpriteRenderer> ().sprite = ph1;
		}

		if (health == 2) {
			playerhealth.GetComponent<SpriteRenderer> ().sprite = ph2;
		}

		if (health == 3) {
			playerhealth.GetComponent<SpriteRenderer> ().sprite = ph3;
		}
	}

	public void CastSpellcard (string name, Sprite sprite){
		SoundEffects.Instance.MakeSound("spellcard");
		// StartCoroutine runs ShowSpellcardName up to its first yield at once, so the face sprite
		// is put on the SpellcardFace template before it is cloned below.
		StartCoroutine(ShowSpellcardName(Locale.Instance.Translate(name),sprite));
		Transform clone = Instantiate (SpellcardFace, new Vector3 (0, 0, 0), Quaternion.identity);
		clone.SetParent (GameFlow.Instance.cameraHandler, true);
		clone.localPosition = new Vector3 (200, 0, -.01f);
		Transform clone2 = Instantiate (SpellcardEffect, new Vector3 (0, 0, 0), Quaternion.identity);
		clone2.SetParent (GameFlow.Instance.cameraHandler, true);
		clone2.localPosition = new Vector3 (0, 0, 0);
		clone2.eulerAngles = new Vector3 (0, 0, 30);
	}
	 	
	IEnumerator ShowSpellcardName (string name,Sprite sprite){
		SpellcardFace.GetChild(0).GetComponent<SpriteRenderer> ().sprite = sprite;
		// Reveals one more character every 0.03 seconds of scaled time, so a 20-character name
		// takes about 0.6 seconds. An empty name leaves the text unchanged.
		for (int i = 0; i < name.Length; i++){
			SpellcardName.GetComponent<Text>().text = name.Substring(0,i+1);
			yield return new WaitForSeconds(.03f);
		}
	}

	public void EndSpellcard (){
		SpellcardName.GetComponent<Text>().text = string.Empty;
	}

	public void SetHealthbar (float ratio){
		if (healthbar.GetComponent<SpriteRenderer>().enabled) {
			// The bar is drawn with the value from the previous call before that value is stepped,
			// so it lags one call behind.
			healthbar.transform.localScale = new Vector2 (healthAnimRatio, 1.0f);
			// Moves 0.01 per call and snaps once within 0.02. Going from 0 toward 0.5 takes about
			// 50 calls.
			if (Mathf.Abs (ratio - healthAnimRatio) < .02f)
				healthAnimRatio = ratio;
			else
				healthAnimRatio += Mathf.Sign (ratio - healthAnimRatio) * .01f;
		}
	}

	public void Dead(){

	}

	public void StartDialogue(Queue<DialogueBox> q){
		Transform clone = Instantiate (Dialogue, new Vector3 (0, 0, 0), Quaternion.identity);
		clone.SetParent (GameFlow.Instance.cameraHandler, true);
		clone.localPosition = new Vector3 (0, 43, -.1f);
		clone.GetComponent<Dialogue>().StartDialogue(q,false,false);
		// The full dialogue and the Stop and Shake variants set the time scale to 0, while the
		// plain small box leaves time running.
		GameFlow.Instance.setTimeScale(0);
	}

	public void StartDialogueSmall(Queue<DialogueBox> q, Vector3 pos){
		Transform clone = Instantiate (DialogueSmall, new Vector3 (0, 0, 0), Quaternion.identity);
		clone.position = pos+new Vector3(0,0,-5);
		clone.GetComponent<Dialogue>().StartDialogue(q,false,false);
	}

	public void StartDialogueSmallStop(Queue<DialogueBox> q, Vector3 pos){
		Transform clone = Instantiate (DialogueSmall, new Vector3 (0, 0, 0), Quaternion.identity);
		clone.position = pos+new Vector3(0,0,-5);
		clone.GetComponent<Dialogue>().StartDialogue(q,true,false);
		GameFlow.Instance.setTimeScale(0);
	}

	public void StartDialogueSmallShake(Queue<DialogueBox> q, Vector3 pos){
		Transform clone = Instantiate (DialogueSmall, new Vector3 (0, 0, 0), Quaternion.identity);
		clone.position = pos+new Vector3(0,0,-5);
		clone.GetComponent<Dialogue>().StartDialogue(q,true,true);
		GameFlow.Instance.setTimeScale(0);
	}

	public void StartFight(){
		healthbar.GetComponent<SpriteRenderer> ().enabled = true;
		healthbar.transform.localScale = new Vector2 (0,1);
	}

	public void QuestComplete(){
		Transform clone = Instantiate (questComplete, GameFlow.Instance.player.position + new Vector3 (0, 50, -5), Quaternion.identity);
		StartCoroutine (SaveLater ());
	}

	IEnumerator SaveLater(){
		// WaitForSeconds counts scaled time, so the save is held back while the time scale is 0.
		yield return new WaitForSeconds (1);
		GameFlow.Instance.SaveAll ();
	}

	public void EndFight(){
		healthbar.GetComponent<SpriteRenderer> ().enabled = false;
		faceIcon.GetComponent<SpriteRenderer> ().enabled = false;
		healthbarOutline.GetComponent<SpriteRenderer> ().enabled = false;
	}

	public void Screenflash(Color c_in){
		c = c_in;
		flashcolor = 1.0f;
	}

}
