/*
 * These tests check two shared services: SoundEffects, which plays named clips as new
 * AudioSources, and ScreenFader, which fades out, changes the scene and fades back in. Played
 * snapshots the existing sources, runs an action and returns the clip names of any sources that
 * action added. The fader test records the overlay's alpha every frame to check the length and the
 * direction of each fade phase.
 */
using System;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using System.Linq;
using Play;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

public class CoreClassTests
{
	static void NoExceptions() { Assert.DoesNotContain(Debug.Logged, l => l.Contains("Exception")); }

	/// <summary>The clip names of the sounds SoundEffects starts while act runs.</summary>
	static string[] Played(Action act)
	{
		var before = new HashSet<AudioSource>(SoundEffects.Instance.GetComponents<AudioSource>());
		act();
		// A source without a clip gives null, so a clipless sound still shows up in the
		// comparison.
		return SoundEffects.Instance.GetComponents<AudioSource>().Where(s => !before.Contains(s)).Select(s => s.clip == null ? null : s.clip.name).ToArray();
	}

	[Fact]
	public void SoundEffectsPlayAnElevatorsSoundByNameAndFadeItOutWhenItArrives()
	{
		Elevator elevator = null;
		Run.Start(level =>
		{
			var go = Scenes.Make("Elevator", null, new Vector3(300, 40, 0));
			go.AddComponent<Animator>();
			go.AddComponent<Velocity>();
			elevator = go.AddComponent<Elevator>();
			elevator.targets = new List<int> { 40, 140 };
			elevator.state = 0;
		});
		// The test clip goes to the front of the list with a length of three seconds, so it stays
		// playing through the arrival.
		SoundEffects.Instance.sounds.Insert(0, Scenes.Clip("elevator", 3f));

		AudioSource hum = null;
		Assert.Equal(new[] { "elevator" }, Played(() => elevator.SendMessage("NPCDone")));
		hum = SoundEffects.Instance.GetComponents<AudioSource>().Single(s => s.clip.name == "elevator");
		Assert.True(hum.isPlaying);
		// The elevator counts as arrived once the player's elevator flag clears. It must then sit
		// at the second target, y 140.
		Assert.True(Engine.StepUntil(() => !Run.Player.elevator, 60));
		Assert.Equal(140f, elevator.transform.position.y, 0.1f);
		Assert.Equal(1f, hum.volume);

		Run.Frames(30);
		// Thirty frames after arrival the fade is partway through: volume is between 0.3 and 0.7
		// and the sound still plays. After 35 more frames it is silent and stopped, and after 120
		// more the source has been destroyed.
		Assert.InRange(hum.volume, 0.3f, 0.7f);
		Assert.True(hum.isPlaying);
		Run.Frames(35);
		Assert.Equal(0f, hum.volume);
		Assert.False(hum.isPlaying);
		Run.Frames(120);
		Assert.True(hum == null);
		NoExceptions();
	}

	[Fact]
	public void ScreenFaderFadesOutLoadsTheSceneAndFadesIn()
	{
		Run.Start();
		SpriteRenderer overlay = Object.FindObjectOfType<ScreenFader>().transform.Find("Loading").GetComponent<SpriteRenderer>();

		GameFlow.Instance.LoadScene("FarmlandLevel");
		Run.Frames(1);
		Assert.True(ScreenFader.IsFading);
		Assert.Equal(0f, GameFlow.Instance.gameplayDeltaTime());
		Assert.True(Run.Player.stopped);
		var alphas = new List<float> { overlay.color.a };
		// The loop stops at the first frame in another scene, with a cap of 120 frames so a fade
		// that never finishes cannot hang the test.
		while (SceneManager.GetActiveScene().name == "BambooForestLevel" && alphas.Count < 120)
		{
			Run.Frames(1);
			Assert.True(ScreenFader.IsFading);
			alphas.Add(overlay.color.a);
		}
		Assert.InRange(alphas.Count, 55, 70);
		// Comparing the list with its own sorted copy proves the alpha never drops during the
		// fade-out, and it must end fully opaque at 1.
		Assert.Equal(alphas.OrderBy(a => a), alphas);
		Assert.Equal(1f, alphas.Last());

		Run.Frames(1);
		Assert.True(ScreenFader.IsFading);
		// Straight after the scene change the overlay is still between 0.8 and 1, so the fade-in
		// starts from near black.
		Assert.InRange(overlay.color.a, 0.8f, 1f);
		Assert.True(Engine.StepUntil(() => !ScreenFader.IsFading, 70));
		Assert.Equal(0f, overlay.color.a);
		Assert.Equal("FarmlandLevel", GameFlow.level);
		Assert.True(Object.FindObjectsOfType<ScreenFader>().Length == 1);
		NoExceptions();
	}
}
