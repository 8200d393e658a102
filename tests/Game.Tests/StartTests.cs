/*
 * Checks what Run.Start produces on launch. Without a save, the game opens BambooForestLevel at
 * full health, with the fade cleared, music0 playing and the level title shown. A save whose level
 * name is rewritten to FarmlandLevel restores that level and its quest data. A pause-menu command
 * typed with no menu open reports that and leaves the scene alone.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartLevelBeginsANewGameWithoutASaveFile()
	{
		Run.Start();

		Assert.Equal("BambooForestLevel", SceneManager.GetActiveScene().name);
		Assert.Equal(3, Run.Player.getHealth());
		Assert.False(ScreenFader.IsFading);
		// Every sprite under the ScreenFader must be fully transparent. Max throws if it finds
		// none.
		Assert.Equal(0f, Object.FindObjectsOfType<SpriteRenderer>().Where(s => s.transform.parent != null && s.transform.parent.name == "ScreenFader").Max(s => s.color.a));
		Assert.Equal("ph3", GUIHelper.Instance.playerhealth.GetComponent<SpriteRenderer>().sprite.name);
		AudioSource music = PersistentDataManager.Instance.GetComponent<AudioSource>();
		Assert.True(music.isPlaying);
		Assert.Equal("music0", music.clip.name);
		Assert.Contains(Object.FindObjectsOfType<UnityEngine.UI.Text>(), t => t.text.Contains("Bamboo Forest"));
	}

	[Fact]
	public void StartLevelRestoresTheSavedLevelFromPlayerData()
	{
		Run.Start();
		GameFlow.quests[9].one = 1;
		GameFlow.Instance.SaveAll();
		// Replacing the quoted level name in the saved JSON makes the second start load
		// FarmlandLevel while keeping quest 9.
		string json = File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerData.dat")).Replace("\"BambooForestLevel\"", "\"FarmlandLevel\"");

		Run.Start(saveJson: json);

		Assert.Equal("FarmlandLevel", SceneManager.GetActiveScene().name);
		Assert.Equal(1, GameFlow.quests[9].one);
		// With quest 9 restored to 1, the player must be able to double jump.
		Assert.True(Run.Player.canDoubleJump);
		Assert.Equal("music1", PersistentDataManager.Instance.GetComponent<AudioSource>().clip.name);
	}

	[Fact]
	public void PauseMenuLinesTypedWithNoMenuOpenSayNoneIsOpenAndGoOn()
	{
		Run.Start();
		var output = new StringWriter();
		// Console output is captured while Program.Run handles the line and restored in finally,
		// even if the assert throws.
		TextWriter was = System.Console.Out;
		System.Console.SetOut(output);
		// Run returning true means play goes on after the line.
		try { Assert.True(Play.Program.Run("QuitToMenu")); }
		finally { System.Console.SetOut(was); }

		Assert.Equal("no pause menu is open", output.ToString().Trim());
		Assert.Equal("BambooForestLevel", SceneManager.GetActiveScene().name);
	}
}
