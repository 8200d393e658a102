/*
 * These tests cover the player's damage and death, pits and sticky platforms, the pause and title
 * menus, save and load, and music. Most start a level with Run.Start, add objects in its lambda
 * and then move time forward with Run.Frames or held keys. Engine.StepUntil waits up to a frame
 * limit for a condition and returns whether it came true, so every wait is wrapped in Assert.True.
 * Sounds and Bullet are shared helpers, and the file reads and writes PlayerData.dat in
 * persistentDataPath.
 */
using System.IO;
using System.Linq;
using Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Taking damage and dying, the pause menu, menus, save and load, music.</summary>
public class CoreJobsTests
{
	/// <summary>An enemy bullet flying left along the player's height.</summary>
	static GameObject Bullet(float x)
	{
		var go = Scenes.Make("Bullet", null, new Vector3(x, 36, 0));
		Scenes.Sprite(go, 6, 6);
		Scenes.Box(go, 6, 6, true);
		var b = go.AddComponent<Bullet>();
		// Heading 180 with speed 100 sends the bullet toward the player along the player's height,
		// y 36.
		b.direction = 180;
		b.speed = 100;
		b.destroy_on_hit = true;
		return go;
	}

	static void NoExceptions() { Assert.DoesNotContain(Debug.Logged, l => l.Contains("Exception")); }

	[Fact]
	public void TakingDamageAndDyingBurstsThePlayerAndReloadsTheLevel()
	{
		// Four bullets are spaced 130 units apart from x 230, so they arrive one after another
		// rather than together.
		Run.Start(level => { for (int k = 0; k < 4; k++) Bullet(230 + k * 130); });
		Player first = Run.Player;

		Run.Frames(60);
		Assert.Equal(2, first.getHealth());
		Assert.Equal("ph2", GUIHelper.Instance.playerhealth.GetComponent<SpriteRenderer>().sprite.name);
		// The wait is for health below zero, not zero, so the last bullets must still land after
		// the second hit.
		Assert.True(Engine.StepUntil(() => first.getHealth() < 0, 300));
		Run.Frames(5);
		Assert.False(first.sprite.GetComponent<SpriteRenderer>().enabled);
		Assert.True(Object.FindObjectsOfType<Destroyer>().Count(d => d.name.StartsWith("PixelDeath")) > 500);

		// Death destroys the old Player and reloads the level. The wait needs both that and the
		// end of the fade before the new player is checked.
		Assert.True(Engine.StepUntil(() => first == null && !ScreenFader.IsFading, 600));
		Assert.Equal("BambooForestLevel", SceneManager.GetActiveScene().name);
		Assert.Equal(3, Run.Player.getHealth());
		Assert.Equal(Scenes.PlayerStart.x, Run.PlayerPos.x, 0);
		Assert.Equal(1, PersistentDataManager.save.playerDeaths);
		Assert.Contains("Player died.", Debug.Logged);
		NoExceptions();
	}

	[Fact]
	public void DeathsAreCountedInTheSaveWhileASaveFileExists()
	{
		Run.Start();
		// Saving first makes sure a save file exists before the deaths are counted.
		GameFlow.Instance.SaveAll();
		for (int i = 0; i < 2; i++)
		{
			Player p = Run.Player;
			GameFlow.Instance.playerDead();
			// Each death waits for the old player to be destroyed and the fade to end, so the
			// second playerDead call acts on the reloaded level.
			Assert.True(Engine.StepUntil(() => p == null && !ScreenFader.IsFading, 600));
		}
		GameFlow.Instance.SaveAll();

		// The count is read back from the JSON file itself rather than from memory.
		Assert.Equal(2, JsonUtility.FromJson<PersistentDataManager.Save>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerData.dat"))).playerDeaths);
	}

	[Fact]
	public void InvincibilityAfterAHitAndADashLetBulletsThroughUnharmed()
	{
		GameObject last = null;
		// Bullets at 230 and 260 arrive close together, so the second lands during the
		// invincibility from the first. Quest 11 is the flag that the save test ties to canDash.
		Run.Start(level => { Bullet(230); Bullet(260); last = Bullet(560); GameFlow.quests[11].one = 1; });

		Run.Frames(120);
		Assert.Equal(2, Run.Player.getHealth());
		// The dash on mouse1 starts only once the last bullet is within 90, so it passes through
		// the dash.
		Assert.True(Engine.StepUntil(() => last.transform.position.x < 90, 600));
		Run.Hold("mouse1", 1);
		Run.Frames(30);
		Assert.Equal(2, Run.Player.getHealth());
		Assert.Empty(Object.FindObjectsOfType<Bullet>());
	}

	[Fact]
	public void PitsRespawnThePlayerAtTheSafeSpotItPassed()
	{
		Run.Start(level =>
		{
			var pit = Scenes.Make("Pit", null, new Vector3(368, -30, 0));
			Scenes.Box(pit, 48, 16, true);
			pit.AddComponent<DieOnHit>().dmg = false;
			var safe = Scenes.Make("SafeSpot", null, new Vector3(200, 32, 0));
			Scenes.Box(safe, 16, 16, true);
			safe.AddComponent<SafeSpot>();
		});

		// The safe spot at x 200 lies before the pit at 368, so a walk right crosses the spot
		// first and then falls.
		Run.Hold("d", 130);
		Run.Frames(60);
		// The player comes back at the safe spot's x of 200 with y 36 and full health, because the
		// pit's dmg flag is off.
		Assert.Equal(200, Run.PlayerPos.x, 0);
		Assert.Equal(36, Run.PlayerPos.y, 0);
		Assert.Equal(3, Run.Player.getHealth());
		// Walking on past x 220 shows the player is not left stuck after the respawn.
		Run.Hold("d", 20);
		Assert.True(Run.PlayerPos.x > 220);
		NoExceptions();
	}

	[Fact]
	public void StickyPlatformHoldsThePlayerWhileTouchingIt()
	{
		GameObject sticky = null;
		Run.Start(level =>
		{
			sticky = Scenes.Make("Sticky", null, new Vector3(150, 36, 0));
			Scenes.Box(sticky, 20, 30, true);
			sticky.AddComponent<StickyPlatform>();
		});

		Run.Hold("d", 60);
		float caught = Run.PlayerPos.x;
		Assert.InRange(caught, 130f, 170f);
		Run.Hold("d", 60);
		// Holding right for another sixty frames leaves x unchanged while the sticky platform is
		// touched.
		Assert.Equal(caught, Run.PlayerPos.x, 0);

		Object.Destroy(sticky);
		Run.Frames(40);
		// Forty frames pass after the Destroy so the removal takes effect before movement is
		// tested.
		Run.Hold("d", 30);
		Assert.True(Run.PlayerPos.x > caught + 40);
	}

	[Fact]
	public void PauseMenuOpensOnEscapeAndExitPauseResumesPlay()
	{
		Run.Start();
		float x = Run.PlayerPos.x;

		Run.Hold("escape", 1);
		Assert.True(GameFlow.Instance.paused);
		Assert.Equal(0, Time.timeScale);
		Assert.NotNull(Object.FindObjectOfType<Options>());
		// With timeScale at 0, held keys must not move the player.
		Run.Hold("d", 30);
		Assert.Equal(x, Run.PlayerPos.x);

		Object.FindObjectOfType<Options>().ExitPause();
		// Twelve frames let the menu close before its removal and timeScale are checked.
		Run.Frames(12);
		Assert.False(GameFlow.Instance.paused);
		Assert.Equal(1, Time.timeScale);
		Assert.Null(Object.FindObjectOfType<Options>());
		Run.Hold("d", 30);
		Assert.True(Run.PlayerPos.x > x + 40);
		NoExceptions();
	}

	[Fact]
	public void EscapeAgainUnpausesAndQuitToMenuReturnsToTheTitleIgnoringEscapeWhileFading()
	{
		Run.Start();
		Run.Hold("escape", 1);
		Run.Hold("escape", 1);
		Run.Frames(10);
		Assert.False(GameFlow.Instance.paused);
		Assert.False(Run.Player.stopped);
		Assert.Null(Object.FindObjectOfType<Options>());

		Run.Hold("escape", 1);
		Object.FindObjectOfType<Options>().QuitToMenu();
		// This escape falls during the fade to the title. The test requires it to change nothing,
		// and the title to end unpaused with no Options and with music10 playing.
		Run.Hold("escape", 1);
		Assert.True(Engine.StepUntil(() => SceneManager.GetActiveScene().name == "Title" && !ScreenFader.IsFading, 600));
		Assert.Equal(1, Time.timeScale);
		Assert.Null(Object.FindObjectOfType<Options>());
		Assert.Equal("music10", PersistentDataManager.Instance.GetComponent<AudioSource>().clip.name);

		Program.StartLevel();
		Assert.Equal("BambooForestLevel", SceneManager.GetActiveScene().name);
		Assert.Equal(3, Run.Player.getHealth());
		NoExceptions();
	}

	static string[] Sounds() { return SoundEffects.Instance.GetComponents<AudioSource>().Select(a => a.clip.name).ToArray(); }

	[Fact]
	public void MenusTitleButtonsPlayTheirSoundsOnlyWhileTheTitleIsInteractable()
	{
		Run.Fresh();
		SceneManager.LoadScene("Title");
		Run.Frames(2);
		var events = UnityEngine.EventSystems.EventSystem.current;

		events.SetSelectedGameObject(GameObject.Find("Start"));
		events.Submit();
		events.SetSelectedGameObject(GameObject.Find("Quit"));
		events.Submit();
		// Start plays select then confirm, and Quit plays select then back.
		Assert.Equal(new[] { "select", "confirm", "select", "back" }, Sounds());

		// Sounds lists every source still on SoundEffects, so the empty check also requires the
		// four earlier sounds to be gone within these 40 frames.
		Run.Frames(40);
		Title.Instance.interactable = false;
		events.Submit();
		Assert.Empty(Sounds());
	}

	[Fact]
	public void PauseMenuButtonsPlaySoundsWithoutATitleAndSlidersNone()
	{
		Run.Start();
		Run.Hold("escape", 1);
		Run.Frames(40);
		var events = UnityEngine.EventSystems.EventSystem.current;
		foreach (string name in new[] { "Resume", "MusicSlider", "Back" })
		{
			events.SetSelectedGameObject(GameObject.Find(name));
			events.Submit();
		}
		// The slider adds only select, while Resume adds confirm and Back adds back.
		Assert.Equal(new[] { "select", "confirm", "select", "select", "back" }, Sounds());
	}

	[Fact]
	public void MusicMenuPagesThroughSongsWithTheKeysAndResetsWhenClosed()
	{
		MusicMenu menu = null;
		Run.Start(level =>
		{
			Scenes.Make("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
			var go = Scenes.Make("MusicMenu");
			menu = go.AddComponent<MusicMenu>();
			menu.songs = new System.Collections.Generic.List<Transform>();
			menu.firstsongs = new System.Collections.Generic.List<Transform>();
			for (int i = 0; i < 3; i++)
			{
				var page = Scenes.Make("Page" + i, go.transform);
				var button = Scenes.Make("Song" + i, page.transform);
				button.AddComponent<UnityEngine.EventSystems.EventTrigger>();
				menu.songs.Add(page.transform);
				menu.firstsongs.Add(button.transform);
				// Only the first page starts active, as the paging checks expect.
				page.SetActive(i == 0);
			}
		});
		var events = UnityEngine.EventSystems.EventSystem.current;

		Run.Hold("d", 1);
		Assert.True(menu.songs[1].gameObject.activeSelf);
		Assert.False(menu.songs[0].gameObject.activeSelf);
		Assert.Equal("Song1", events.currentSelectedGameObject.name);
		Assert.Contains("select", Sounds());
		Run.Hold("d", 1);
		// From page 1, two more presses leave page 2 showing, so paging does not go past the last
		// page.
		Run.Hold("d", 1);
		Assert.True(menu.songs[2].gameObject.activeSelf);
		Run.Hold("a", 1);
		Assert.Equal("Song1", events.currentSelectedGameObject.name);

		// Disabling the menu's object must bring back page 0 and hide the others.
		menu.gameObject.SetActive(false);
		Assert.True(menu.songs[0].gameObject.activeSelf);
		Assert.False(menu.songs[1].gameObject.activeSelf);
		NoExceptions();
	}

	[Fact]
	public void SaveAndLoadRestoresPositionSwitchesAndQuestsFromPlayerData()
	{
		Run.Start();
		Run.Hold("d", 40);
		float x = Run.PlayerPos.x;
		GameFlow.switches[5] = 1;
		GameFlow.quests[11].one = 1;
		GameFlow.Instance.SaveAll();
		string json = File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerData.dat"));

		// The saved JSON is passed to a new start, so position, switches and quests must all come
		// from the file.
		Run.Start(saveJson: json);
		Assert.Equal(x, Run.PlayerPos.x, 0);
		Assert.Equal(1, GameFlow.switches[5]);
		Assert.True(Run.Player.canDash);
		Assert.Contains("BambooForestLevel", GameFlow.tiledata.Keys);
		NoExceptions();
	}

	[Fact]
	public void SavedVolumePreferencesAreSetOnTheMixerInDecibels()
	{
		Run.Fresh();
		PlayerPrefs.SetFloat("MasterVolume", 0.5f);
		PlayerPrefs.SetFloat("MusicVolume", 0f);
		PlayerPrefs.SetInt("Fullscreen", 0);
		Program.Start();

		var mixer = (UnityEngine.Audio.AudioMixer)Resources.Load("Sounds/MasterAudio");
		// Levels are set as 20·log10 of the value: 0.5 gives about -6.02 dB. Zero gives the -80 dB
		// floor, and SfxVolume is left unset because no preference was stored for it.
		Assert.Equal(-6.02f, mixer.values["MasterVolume"], 2);
		Assert.Equal(-80f, mixer.values["MusicVolume"]);
		Assert.False(mixer.values.ContainsKey("SfxVolume"));
		Assert.False(GameFlow.fullscreen);
		// GameFlow.fullscreen is static, so it is set back to true before later tests in the same
		// process read it.
		GameFlow.fullscreen = true;
	}

	[Fact]
	public void MusicResumesTheLevelTrackWhereABossClipStoppedIt()
	{
		Run.Start();
		AudioSource music = PersistentDataManager.Instance.GetComponent<AudioSource>();
		Run.Frames(120);
		float stopped = music.time;

		PersistentDataManager.Instance.SetClip(Scenes.Clip("boss", 60f), 0.8f);
		Assert.Equal("boss", music.clip.name);
		Run.Frames(180);
		PersistentDataManager.Instance.PlayMusic(GameFlow.level, true, true, 1f);
		Run.Frames(30);
		// Thirty frames after the call the volume is still below the boss clip's 0.8, which shows
		// the level track fading in.
		Assert.True(music.volume < 0.8f);
		Run.Frames(80);

		Assert.Equal("music0", music.clip.name);
		Assert.Equal(1f, music.volume);
		// The level track resumes within half a second of where the boss clip cut it off, and the
		// level title text is shown.
		Assert.InRange(music.time, stopped, stopped + 0.5f);
		Assert.Contains(Object.FindObjectsOfType<UnityEngine.UI.Text>(), t => t.text.Contains("Bamboo Forest"));
		NoExceptions();
	}

	[Fact]
	public void PlayMusicWithoutFadeResumesAtOnceAndTheCaveTrackPlaysQuieter()
	{
		Run.Start();
		AudioSource music = PersistentDataManager.Instance.GetComponent<AudioSource>();
		Run.Frames(60);
		float stopped = music.time;
		PersistentDataManager.Instance.SetClip(Scenes.Clip("boss", 60f));
		Run.Frames(60);

		PersistentDataManager.Instance.PlayMusic(GameFlow.level);
		Assert.Equal("music0", music.clip.name);
		// Without a fade the level track resumes at once at the exact saved time.
		Assert.Equal(stopped, music.time);

		PersistentDataManager.Instance.PlayMusic("CaveLevel", false, false, 1f);
		Assert.Equal("music2", music.clip.name);
		// The cave track plays at 0.7 and starts from time 0 instead of resuming.
		Assert.Equal(0.7f, music.volume);
		Assert.Equal(0f, music.time);

		PersistentDataManager.Instance.PlayMusic("Credits");
		Assert.Equal("music11", music.clip.name);
	}
}
