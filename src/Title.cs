/*
 * Marks the title screen. ButtonSounds plays submit sounds only while the title is interactable,
 * and always when no title screen is loaded.
 */
using UnityEngine;

public class Title : MonoBehaviour {
	public static Title Instance;
	public bool interactable = true;

	void Awake() {
		Instance = this;
	}
}
