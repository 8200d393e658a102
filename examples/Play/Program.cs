/*
 * The start: sets up the engine stand-in as the host would, opens the title scene, loads the level
 * that GameFlow.level names as the title's start button does, and runs frames at 60 a second while
 * it reads typed lines from standard input.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Play
{
	public static class Program
	{
		const string Help = "lines: KEY [FRAMES] (keys a d w s escape, mouse0 mouse1; KEY+KEY holds several), wait FRAMES, mouse X Y, ExitPause, QuitToMenu, title, quit";

		public static void Main(string[] args)
		{
			Start();
			Console.WriteLine(Help);
			Report();
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (!Run(line.Trim())) break;
				Report();
			}
		}

		/// <summary>The engine's start: the title scene first, then the level it leads to, faded in.</summary>
		public static void Start()
		{
			Scenes.Register();
			SceneManager.LoadScene("Title");
			Engine.StepUntil(() => !ScreenFader.IsFading, 600);
			StartLevel();
		}

		/// <summary>What the title's start button does: loads GameFlow.level, a new game's first level or the saved one.</summary>
		public static void StartLevel()
		{
			GameFlow.Instance.LoadScene(GameFlow.level);
			Engine.StepUntil(() => SceneManager.GetActiveScene().name == GameFlow.level && !ScreenFader.IsFading, 600);
		}

		public static bool Run(string line)
		{
			string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) return true;
			int frames = w.Length > 1 && int.TryParse(w[w.Length - 1], out int f) ? f : 1;
			if ((w[0] == "ExitPause" || w[0] == "QuitToMenu") && UnityEngine.Object.FindObjectOfType<Options>() == null) { Console.WriteLine("no pause menu is open"); return true; }
			switch (w[0])
			{
				case "quit": return false;
				case "wait": Engine.Step(frames); return true;
				case "mouse": Input.mousePosition = new Vector3(float.Parse(w[1]), float.Parse(w[2]), 0); return true;
				case "ExitPause": UnityEngine.Object.FindObjectOfType<Options>().ExitPause(); Engine.Step(); return true;
				case "QuitToMenu": UnityEngine.Object.FindObjectOfType<Options>().QuitToMenu(); Engine.StepUntil(() => SceneManager.GetActiveScene().name == "Title" && !ScreenFader.IsFading, 600); return true;
				case "title": StartLevel(); return true;
			}
			Hold(w[0].Split('+'), frames);
			return true;
		}

		/// <summary>Holds the keys or mouse buttons for that many frames, then lets go and runs one more frame.</summary>
		public static void Hold(string[] keys, int frames)
		{
			foreach (string k in keys) Press(k, true);
			Engine.Step(frames);
			foreach (string k in keys) Press(k, false);
			Engine.Step();
		}

		static void Press(string key, bool down)
		{
			if (key.StartsWith("mouse")) Input.SetMouseButton(int.Parse(key.Substring(5)), down);
			else Input.SetKey(key, down);
		}

		static void Report()
		{
			string where = "no player";
			if (GameFlow.Instance != null && GameFlow.Instance.player != null)
			{
				Vector3 p = GameFlow.Instance.player.position;
				where = "player at (" + p.x.ToString("F1") + ", " + p.y.ToString("F1") + ") health " + GameFlow.Instance.player.GetComponent<Player>().getHealth();
			}
			Console.WriteLine("[" + SceneManager.GetActiveScene().name + "] " + where + (GameFlow.Instance != null && GameFlow.Instance.paused ? " paused" : ""));
			// What the screen's texts show: the music title, the dialogue, a spellcard's name.
			foreach (UnityEngine.UI.Text text in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
				if (text.text.Length > 0) Console.WriteLine("  " + text.name + ": " + text.text);
		}
	}
}
