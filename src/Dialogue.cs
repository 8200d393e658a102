/*
 * Shows a queue of dialogue boxes one at a time, typing each text out character by character with
 * inline colour markup and stretching the panel vertically when the portrait changes.
 * StartDialogue hands over the queue and flags the first box, and Update then advances on clicks:
 * the first click finishes the typing, the second moves on. Each box's action runs when that box
 * is dismissed, and after the last box the player is released and the object destroyed. Moving
 * more than 120 units away on either axis ends the conversation early.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One entry in the queue; the text-only constructors pass the text through Locale, while those
/// taking a name and sprite store it unchanged.
/// </summary>
public struct DialogueBox{
	public string name;
	public string text;
	public Sprite sprite;
	public Action action;
	public DialogueBox (string name_in, string text_in, Sprite sprite_in){
		name = name_in;
		text = text_in;
		sprite = sprite_in;
		action = GameFlow.Instance.Nothing;
	}
	public DialogueBox (string name_in, string text_in, Sprite sprite_in, Action action_in){
		name = name_in;
		text = text_in;
		sprite = sprite_in;
		action = action_in;
	}
	public DialogueBox (string text_in){
		name = null;
		text = Locale.Instance.Translate(text_in);
		sprite = null;
		action = GameFlow.Instance.Nothing;
	}
	public DialogueBox (string text_in, Action action_in){
		name = null;
		text = Locale.Instance.Translate(text_in);
		sprite = null;
		action = action_in;
	}
}

public class Dialogue : MonoBehaviour {

	public Transform name;
	public Transform text;
	public Transform textInvisible;
	public Transform textInvisible2;
	public Transform face;

	bool textDone;
	float textDoneTime;
	bool nextBox;
	Queue<DialogueBox> dialogs;
	bool stopped;
	bool shaking;

	/// <summary>
	/// Vertical panel scale, set to 0.5 when a box changes or lacks the portrait; Update grows it
	/// by 5 per second, so it reaches 1 after 0.1 s.
	/// </summary>
	float scale;

	Action curac;

	// Use this for initialization
	void Start () {
		curac = GameFlow.Instance.Nothing;
	}
	
	// Update is called once per frame
	void Update () {
		if(scale < 1.0f){
			scale += Time.deltaTime * 5;
		}
		else{
			scale = 1;
		}
		transform.localScale = new Vector3(1,scale,1);
		if(textDone){
			textDoneTime += Time.deltaTime;
		}
		if(Input.GetMouseButtonDown(0) && !GameFlow.Instance.paused){
			// A click during typing only marks the text done, which makes ShowText write the
			// remaining characters without waiting.
			if(!textDone){
				textDone = true;
				textDoneTime = 0;
			}
			else{
				nextBox = true;
			}
		}
		if(GameFlow.Instance.player != null && !stopped){
			if(Mathf.Abs(GameFlow.Instance.player.position.x - transform.position.x) > 120 || Mathf.Abs(GameFlow.Instance.player.position.y - transform.position.y) > 120){
				curac ();
				StartCoroutine(DialogueReset());
				enabled = false;
			}
		}

		if(nextBox){
			// Captured before curac is replaced, so the action of the box being dismissed runs
			// after the next box is set up.
			Action curaction = curac;
			nextBox = false;
			textDone = false;
			if(dialogs.Count > 0){
				SoundEffects.Instance.MakeSound("dialogue");
				DialogueBox curdialog = dialogs.Dequeue();
				if(curdialog.name != null){
					name.GetComponent<Text>().text = curdialog.name;
				}
				if(textInvisible != null){
					textInvisible.GetComponent<Text>().text = ColorProcess(curdialog.text,false);
					textInvisible2.GetComponent<Text>().text = ColorProcess(curdialog.text,false);
					LayoutRebuilder.ForceRebuildLayoutImmediate(textInvisible.parent.GetComponent<RectTransform>());
					LayoutRebuilder.ForceRebuildLayoutImmediate(textInvisible2.parent.GetComponent<RectTransform>());
				}

				text.GetComponent<Text>().text = string.Empty;
				StartCoroutine(ShowText(curdialog.text));
				if(curdialog.sprite != null){
					if(curdialog.sprite != face.GetComponent<SpriteRenderer>().sprite){
						scale = 0.5f;
					}
					face.GetComponent<SpriteRenderer>().sprite = curdialog.sprite;
				}
				else{
					scale = 0.5f;
				}
				curac = curdialog.action;
				
				curaction();
			}
			else{
				GameFlow.Instance.setTimeScale(1);
				curaction();
				if(GameFlow.Instance.player != null){
					GameFlow.Instance.player.GetComponent<Player>().StopBeingStopped();
				}
				Destroy(gameObject);
			}
		}
	}

	public void StartDialogue(Queue<DialogueBox> diags, bool stop, bool shake = false){
		dialogs = diags;
		nextBox = true;
		if(GameFlow.Instance.player != null){
			GameFlow.Instance.player.GetComponent<Player>().stopped = stop;
		}
		stopped = stop;
		shaking = shake;
	}

	IEnumerator ShowText(string fulltext){
		for (int i = 0; i < fulltext.Length; i++) {
			if(shaking){
				CameraShake.Instance.Shake(1.0f);
			}
			text.GetComponent<Text>().text = ColorProcess(fulltext.Substring (0, i + 1),true);
			if(!textDone){
				yield return new WaitForSeconds(0.01f);
			}
		}
		textDone = true;
	}

	IEnumerator DialogueReset(){
		yield return new WaitForSeconds(0.5f);
		GameFlow.Instance.talking = false;
		Destroy(gameObject);
	}

	/// <summary>
	/// '$' opens and '%' closes a coloured span, and '#' becomes a line break; with color false the
	/// markers are just stripped, so "a$b%c" gives "abc" instead of
	/// "a&lt;color=#65C6BBff&gt;b&lt;/color&gt;c".
	/// </summary>
	public string ColorProcess(string instring, bool color){
		bool inside = false;
		string endstring = string.Empty;
		for (int i = 0; i < instring.Length; i++) {
			if(instring[i] == '$'){
				if(color){
					endstring += "<color=#65C6BBff>";
				}
				inside = true;
			}
			else if(instring[i] == '%'){
				if(color){
					endstring += "</color>";
				}
				inside = false;
			}
			else if(instring[i] == '#'){
				endstring += "\n";
			}
			else{
				endstring += instring[i];
			}
		}
		// Closes a span left open, as happens while ShowText has typed only part of it.
		if(inside && color){
			endstring += "</color>";
		}
		return endstring;
	}
}
