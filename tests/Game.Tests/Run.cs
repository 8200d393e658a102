using System;
using System.IO;
using Play;
using UnityEngine;

/// <summary>Starts the game as the start does, on a fresh save folder, and drives it with held input.</summary>
public static class Run
{
	/// <summary>A fresh engine and game state, then the start: title, then the level GameFlow.level names.</summary>
	public static void Start(Action<string> extraLevelObjects = null, string saveJson = null)
	{
		Fresh();
		if (saveJson != null) File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerData.dat"), saveJson);
		Scenes.ExtraLevelObjects = extraLevelObjects;
		Program.Start();
	}

	/// <summary>Forgets every static the game keeps between scenes, as a new process would.</summary>
	public static void Fresh()
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		GameFlow.firstload = true;
		GameFlow.switches = null;
		GameFlow.level = "BambooForestLevel";
		GameFlow.playerhealth = 3;
		GameFlow.playerpos = Vector2.zero;
		GameFlow.playerjump = false;
		GameFlow.deadload = false;
		ScreenFader.IsFading = false;
		Scenes.ExtraLevelObjects = null;
		Steamworks.SteamUserStats.Achievements.Clear();
		Steamworks.SteamUserStats.Stored.Clear();
		Debug.Echo = false;
		Debug.Logged.Clear();
		Scenes.Register();
	}

	public static Player Player { get { return GameFlow.Instance.player.GetComponent<Player>(); } }
	public static Vector3 PlayerPos { get { return GameFlow.Instance.player.position; } }

	/// <summary>Holds the keys ("a", "d", "w", "s", "escape", "mouse0", "mouse1") for that many frames, then lets go for one frame.</summary>
	public static void Hold(string keys, int frames) { Program.Hold(keys.Split('+'), frames); }

	public static void Frames(int n) { Engine.Step(n); }
}
