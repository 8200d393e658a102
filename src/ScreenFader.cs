/*
 * Fades the screen out before a scene change and back in after it. One fader object is kept across
 * scene loads; its children hold one overlay sprite per FadeType, named after it, and follow the
 * camera. FadeSceneOut raises the alpha of the overlay for its type from 0 to 1, and FadeSceneIn
 * lowers the last overlay shown from 1 to 0, the black one if none has been shown yet, so the first
 * scene fades in from black. IsFading is true from the start of a fade out until the fade in after
 * the load ends, so input stays blocked while the new scene loads.
 */
using System.Collections;
using UnityEngine;

public class ScreenFader : MonoBehaviour {
	public enum FadeType { Black, Loading, Credits }

	/// <summary>
	/// NPC, Door and PlayerControl ignore input while this is true.
	/// </summary>
	public static bool IsFading = false;

	static FadeType shown = FadeType.Black;

	protected static ScreenFader instance;
	/// <summary>
	/// Finds the fader in the scene if none is cached yet, so a fade started from another object's
	/// Awake still reaches it.
	/// </summary>
	static ScreenFader Instance { get { if (instance != null) return instance; instance = FindObjectOfType<ScreenFader>(); return instance; } }

	/// <summary>
	/// A fader placed in a later scene destroys itself and the first one is kept.
	/// </summary>
	void Awake() {
		if (Instance != this) {
			Destroy(this.gameObject);
		} else {
			DontDestroyOnLoad(this.gameObject);
		}
	}

	void LateUpdate() {
		// Kept in front of whichever camera the current scene has.
		if (Camera.main != null) {
			transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, transform.position.z);
		}
	}

	public static IEnumerator FadeSceneOut(FadeType type, float duration) {
		IsFading = true;
		shown = type;
		for (float t = 0; t < duration; t += Time.deltaTime) {
			SetAlpha(t / duration);
			yield return null;
		}
		SetAlpha(1);
	}

	public static IEnumerator FadeSceneIn(float duration) {
		IsFading = true;
		for (float t = 0; t < duration; t += Time.deltaTime) {
			SetAlpha(1 - t / duration);
			yield return null;
		}
		SetAlpha(0);
		IsFading = false;
	}

	static void SetAlpha(float alpha) {
		SpriteRenderer overlay = Instance.transform.Find(shown.ToString()).GetComponent<SpriteRenderer>();
		overlay.color = new Color(overlay.color.r, overlay.color.g, overlay.color.b, alpha);
	}
}
