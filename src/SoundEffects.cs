/*
 * Plays sound effects by clip name from the list set in the inspector. Every sound gets an
 * AudioSource of its own on this object, removed once its clip has played, so a caller can keep
 * the source it was given and fade that one sound out while the others go on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundEffects : MonoBehaviour {
	public static SoundEffects Instance;

	/// <summary>
	/// Looked up by each clip's name, so "sword" plays the clip named sword.
	/// </summary>
	public List<AudioClip> sounds;

	void Awake() {
		if (Instance != null)
			Debug.LogError("Multiple instances of SoundEffects!");
		Instance = this;
	}

	/// <summary>
	/// A name with no clip in the list still gets a source, which plays nothing.
	/// </summary>
	public AudioSource MakeSound(string name) {
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.clip = sounds.Find(clip => clip.name == name);
		source.Play();
		Destroy(source, source.clip != null ? source.clip.length : 0f);
		return source;
	}

	/// <summary>
	/// Lowers the source's volume to 0 over the given seconds and stops it; with 0 seconds it stops
	/// at once. A source that is missing or already removed is left alone.
	/// </summary>
	public void FadeOut(AudioSource source, float seconds) {
		StartCoroutine(Fade(source, seconds));
	}

	IEnumerator Fade(AudioSource source, float seconds) {
		float startvol = source != null ? source.volume : 0f;
		for (float t = 0; t < seconds && source != null; t += Time.deltaTime) {
			source.volume = startvol * (1 - t / seconds);
			yield return null;
		}
		if (source != null) {
			source.volume = 0;
			source.Stop();
		}
	}
}
