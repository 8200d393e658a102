// Stand-in for Unity (not the engine): Animator and audio keep state and advance with time; nothing plays.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string stateName;
		public float normalizedTime { get; internal set; }
		public int shortNameHash { get { return Animator.StringToHash(stateName ?? ""); } }
		public float length { get { return 1f; } }
		public bool IsName(string name) { return stateName == name; }
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip { get; internal set; }
		public float weight { get { return 1f; } }
	}

	public class AnimationClip : Object
	{
		public float length = 1f;
	}

	/// <summary>Keeps the current state by name; every state is a 1 s clip whose normalizedTime advances with scaled time.</summary>
	public class Animator : Behaviour
	{
		static readonly Dictionary<int, string> names = new Dictionary<int, string>();
		public string state;
		public float normalizedTime;
		public float speed = 1f;
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

		public static int StringToHash(string name)
		{
			int h = 0;
			foreach (char c in name) h = unchecked(h * 31 + c);
			names[h] = name;
			return h;
		}

		/// <summary>
		/// The string overloads pass a time of 0, so playing the current state again restarts it
		/// from 0. Unity defaults to negative infinity, which the hash overloads pass here, and
		/// leaves a state that is already playing alone.
		/// </summary>
		public void Play(string name) { Play(name, -1, 0f); }
		public void Play(string name, int layer) { Play(name, layer, 0f); }
		public void Play(string name, int layer, float time)
		{
			if (state == name && float.IsNegativeInfinity(time)) return;
			state = name;
			normalizedTime = float.IsNegativeInfinity(time) ? 0 : time;
		}
		public void Play(int hash) { Play(hash, -1, float.NegativeInfinity); }
		public void Play(int hash, int layer) { Play(hash, layer, float.NegativeInfinity); }
		public void Play(int hash, int layer, float time) { Play(names.TryGetValue(hash, out string n) ? n : hash.ToString(), layer, time); }
		public void Play(string name, int layer, float time, bool _) { Play(name, layer, time); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo { stateName = state, normalizedTime = normalizedTime }; }
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layer) { return new[] { new AnimatorClipInfo { clip = new AnimationClip { name = state ?? "" } } }; }

		public void SetFloat(string name, float v) { parameters[name] = v; }
		public float GetFloat(string name) { return parameters.TryGetValue(name, out object v) && v is float f ? f : 0; }

		internal static void Advance(float dt)
		{
			foreach (Animator a in Object.FindObjectsOfType<Animator>())
				if (a.enabled) a.normalizedTime += dt * a.speed;
		}
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }
		public int samples { get; private set; }
		public int frequency { get; private set; }
		public int channels { get; private set; }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
		}
	}

	/// <summary>Plays nothing: keeps clip, volume and time, and stops a non-looping clip when its length has passed.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public float time;
		public bool isPlaying { get; private set; }
		public List<AudioClip> OneShots = new List<AudioClip>();

		public void Play() { isPlaying = clip != null; }
		/// <summary>
		/// The delay is ignored and the clip starts at once, whereas Unity waits that many samples
		/// before starting.
		/// </summary>
		public void Play(ulong delay) { Play(); }
		public void Stop() { isPlaying = false; time = 0; }
		public void PlayOneShot(AudioClip c) { OneShots.Add(c); }
		public void PlayOneShot(AudioClip c, float volumeScale) { OneShots.Add(c); }

		internal static void Advance(float dt)
		{
			foreach (AudioSource s in Object.FindObjectsOfType<AudioSource>())
			{
				if (!s.isPlaying || !s.enabled) continue;
				s.time += dt * s.pitch;
				if (s.clip.length > 0 && s.time >= s.clip.length)
				{
					if (s.loop) s.time %= s.clip.length;
					else { s.isPlaying = false; s.time = 0; }
				}
			}
		}
	}

}

namespace UnityEngine.Audio
{
	/// <summary>Keeps the exposed parameters' values.</summary>
	public class AudioMixer : Object
	{
		public readonly Dictionary<string, float> values = new Dictionary<string, float>();
		/// <summary>
		/// Any name is accepted and true is returned, whereas Unity returns false for a parameter
		/// the mixer does not expose.
		/// </summary>
		public bool SetFloat(string name, float value) { values[name] = value; return true; }
		public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
	}
}
