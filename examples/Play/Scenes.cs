/*
 * The host's part of the start: the layer table, the clips and assets, and the scene builders that
 * Unity would load from the project's scenes: "Title", "UIMenu", and one level builder used for
 * every other level name. Tests build on the same builders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Play
{
	/// <summary>
	/// Builds every scene from code through the builders that Register installs, so Register has to
	/// run before the first LoadScene; the level layout, the HUD, the player and the map all come
	/// from the helpers below, with placeholder sprites and clips in place of art and sound.
	/// </summary>
	public static class Scenes
	{
		/// <summary>
		/// The layer numbers that Register enters under the names Solid, OneWay and Player;
		/// BuildLevel turns the first two into the masks that the controller's rays use, 1 &lt;&lt;
		/// 8 = 256 for solid and 1 &lt;&lt; 9 = 512 for one-way.
		/// </summary>
		public const int Solid = 8, OneWay = 9, PlayerLayer = 10;
		/// <summary>Where the player stands when a level starts: on the floor of data/level.json, left of everything.</summary>
		public static Vector2 PlayerStart = new Vector2(48, 40);
		/// <summary>Where the level's NPC stands, a few steps right of the player.</summary>
		public static Vector2 NpcPosition = new Vector2(112, 40);
		/// <summary>
		/// Worked out once, when the class is first used.
		/// </summary>
		public static string DataFolder = FindData();
		/// <summary>Runs after a level scene is built and before it wakes: tests add their own objects here.</summary>
		public static Action<string> ExtraLevelObjects;

		/// <summary>
		/// Walks up from the program's base directory one parent at a time and stops at the first
		/// folder that holds data/level.json, so the program finds its data from any output folder
		/// below it.
		/// </summary>
		static string FindData()
		{
			for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
				if (File.Exists(Path.Combine(dir, "data", "level.json"))) return Path.Combine(dir, "data");
			// Past the file-system root GetDirectoryName gives null and the loop ends; the
			// relative path is then read against the current directory.
			return "data";
		}

		/// <summary>The engine's project settings and the scenes, as the engine would have them on start.</summary>
		public static void Register()
		{
			Engine.Reset();
			// Bullet looks Solid up through LayerMask.NameToLayer, so these names have to stay in
			// step with the constants.
			LayerMask.Layers["Solid"] = Solid;
			LayerMask.Layers["OneWay"] = OneWay;
			LayerMask.Layers["Player"] = PlayerLayer;
			Screen.width = 1280;
			Screen.height = 720;
			// Placed under the path that Resources.Load would be given for the master mixer.
			Resources.Assets["Sounds/MasterAudio"] = new AudioMixer { name = "MasterAudio" };
			UnityEngine.SceneManagement.SceneManager.Register("Title", _ => BuildTitle());
			UnityEngine.SceneManagement.SceneManager.Register("UIMenu", _ => BuildMenu());
			UnityEngine.SceneManagement.SceneManager.Register("Credits", _ => BuildCredits());
			// Any name not registered above, such as GameFlow.level, reaches BuildLevel with that
			// name, so every level shares one layout.
			UnityEngine.SceneManagement.SceneManager.RegisterDefault(BuildLevel);
		}

		/// <summary>Blank placeholder art: a sprite of the given size in pixels, one pixel a unit.</summary>
		public static UnityEngine.Sprite Blank(int w = 16, int h = 16)
		{
			// The pivot is centred and the scale is one pixel to one unit, so a 16 by 16 sprite
			// spans one 16-unit tile.
			return UnityEngine.Sprite.Create(new Texture2D(w, h), new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 1f);
		}

		public static AudioClip Clip(string name, float seconds = 1f)
		{
			// Mono at 44100 Hz with seconds times 44100 samples, so the clip's length equals
			// seconds; SoundEffects removes each source after that length, e.g. half a second for
			// a 0.5 clip.
			return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
		}

		public static GameObject Make(string name, Transform parent = null, Vector3? local = null)
		{
			var go = new GameObject(name);
			// worldPositionStays is false, so the new object takes its local values under the
			// parent.
			if (parent != null) go.transform.SetParent(parent, false);
			// Set after parenting, so local is relative to the parent.
			if (local.HasValue) go.transform.localPosition = local.Value;
			return go;
		}

		public static SpriteRenderer Sprite(GameObject go, int w = 16, int h = 16)
		{
			var sr = go.AddComponent<SpriteRenderer>();
			sr.sprite = Blank(w, h);
			return sr;
		}

		public static GameObject Prefab(string name)
		{
			return Engine.Prefab(new GameObject(name));
		}

		/// <summary>
		/// Sizes are in units, which match pixels at one pixel a unit; a trigger box reports
		/// touches instead of blocking.
		/// </summary>
		public static BoxCollider2D Box(GameObject go, float w, float h, bool trigger = false)
		{
			var box = go.AddComponent<BoxCollider2D>();
			box.size = new Vector2(w, h);
			box.isTrigger = trigger;
			return box;
		}

		/// <summary>The managers that keep themselves across loads; every scene carries a copy, and the later copies remove themselves.</summary>
		static void BuildManagers()
		{
			var pdm = Make("PersistentDataManager");
			pdm.AddComponent<AudioSource>();
			// Twelve two-minute placeholder tracks, named music0 to music11.
			pdm.AddComponent<PersistentDataManager>().musictd = Enumerable.Range(0, 12).Select(i => Clip("music" + i, 120f)).ToList();

			var fader = Make("ScreenFader");
			fader.AddComponent<ScreenFader>();
			// One child per FadeType, named by the enum, because ScreenFader.SetAlpha finds its
			// overlay by the type's name under the fader.
			foreach (string type in Enum.GetNames(typeof(ScreenFader.FadeType)))
			{
				// An orthographic size of 135 shows 270 units of height, and at 1280 by 720 that
				// is 480 units across, so a 480 by 270 overlay covers the view.
				var overlay = Sprite(Make(type, fader.transform), 480, 270);
				// Black but clear until a fade raises the alpha.
				overlay.color = new Color(0, 0, 0, 0);
			}

			var sounds = Make("SoundEffects");
			// MakeSound finds a clip by its name, so each name here is one clip that can be
			// played.
			sounds.AddComponent<SoundEffects>().sounds = SoundNames.Select(n => Clip(n, 0.5f)).ToList();
		}

		/// <summary>Every clip name that the scripts play through SoundEffects.MakeSound.</summary>
		public static readonly string[] SoundNames = ("Chime Death FootstepGrass FootstepStone FootstepWater Hit ab back basic bat beam bodyslam bodyslamaya camera cannon charge chargefast circle confirm creak crow curse damage dialogue doublejump elevator exuprosion fivepoint flap flappybirb flapsoft flash flood gtgfast gun gunsoft hThunder harvest hoe hurricane impact katanashort leer lick longfireball m8bit magic1 magic2 metalclaw missile phase pillar presser quad razor robotimpact rock rockslide rocksmash sanaesword scythe select signalbeam slash smallfireball spellcard spider spiral star stoneturd stream sword tackle thunder turn typhoon ubw vending warning waterbeam wine wings").Split(' ');

		static void BuildTitle()
		{
			// Every scene gets its own copy of the managers; a later ScreenFader destroys itself
			// in Awake and the first one is kept.
			BuildManagers();
			var flow = Make("GameFlow").AddComponent<GameFlow>();
			flow.thislevel = "Title";
			Make("Title").AddComponent<Title>();
			var cam = Make("Main Camera", null, new Vector3(0, 0, -30));
			cam.tag = "MainCamera";
			// Same size and z as the level camera, so the view stays the same across scenes.
			cam.AddComponent<Camera>().orthographicSize = 135;
			flow.camera = cam.transform;
			Make("EventSystem").AddComponent<EventSystem>();
			// Root objects without a parent, each with an EventTrigger and ButtonSounds.
			foreach (string name in new[] { "Start", "Quit" }) Button(name, null);
		}

		/// <summary>The credits roll behind the Credits overlay: no level, no GameFlow.</summary>
		static void BuildCredits()
		{
			// The managers come with it, as with any scene, but there is no GameFlow here.
			BuildManagers();
			var cam = Make("Main Camera", null, new Vector3(0, 0, -30));
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>().orthographicSize = 135;
		}

		static GameObject Button(string name, Transform parent)
		{
			var b = Make(name, parent);
			b.AddComponent<EventTrigger>();
			b.AddComponent<ButtonSounds>();
			return b;
		}

		/// <summary>The pause menu, loaded additively over a level.</summary>
		static void BuildMenu()
		{
			var menu = Make("UIMenu");
			menu.AddComponent<Options>();
			foreach (string name in new[] { "Resume", "MusicSlider", "Back", "Quit" }) Button(name, menu.transform);
			// The menu loads additively over a level, so an EventSystem already present is reused
			// rather than doubled.
			if (EventSystem.current == null) Make("EventSystem").AddComponent<EventSystem>();
		}

		static void BuildLevel(string level)
		{
			BuildManagers();

			var flow = Make("GameFlow").AddComponent<GameFlow>();
			// The Aya fight's scene plays the second cave track, under the name the music tables give it.
			flow.thislevel = level == "AyaFight" ? "CaveLevel2" : level;
			// The CharacterController2D rays cast against these masks through GameFlow.Instance,
			// so Block and Oneway have to sit on these layers.
			flow.platformMask = 1 << Solid;
			flow.onewayMask = 1 << OneWay;

			var locale = Make("Locale").AddComponent<Locale>();
			// text.json has to exist in DataFolder, or ReadAllText throws while the scene is
			// built.
			locale.textjson = new TextAsset(File.ReadAllText(Path.Combine(DataFolder, "text.json")));

			var handler = Make("CameraHandler");
			var cameraHandler = handler.AddComponent<CameraHandler>();
			cameraHandler.parallax = new List<Transform>();
			cameraHandler.minX = 0;
			cameraHandler.maxX = 800;
			cameraHandler.minY = 0;
			cameraHandler.maxY = 600;
			var cam = Make("Camera", handler.transform, new Vector3(0, 0, -30));
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>().orthographicSize = 135;
			// The camera that CameraShake moves is the same one that GameFlow is given.
			Make("CameraShake").AddComponent<CameraShake>().Camera = cam.transform;
			flow.camera = cam.transform;
			flow.cameraHandler = handler.transform;

			flow.pixeldeath = Pixel();
			flow.dialogueIndicator = Prefab("DialogueIndicator").transform;
			Sprite(flow.dialogueIndicator.gameObject, 8, 8);
			flow.doorIndicator = Prefab("DoorIndicator").transform;
			Sprite(flow.doorIndicator.gameObject, 8, 8);

			// The HUD hangs under the camera handler, so it moves with the view.
			BuildHud(handler.transform);
			flow.player = BuildPlayer().transform;
			// Built after the player, so GameFlow.player is set before the map exists.
			BuildGeneration();

			var npc = Make("NPC", null, NpcPosition);
			Sprite(npc, 16, 32);
			npc.AddComponent<NPC>().talkings = new List<string> { "bamboo_keine_5", "*Good luck!" };
			// Called last, with the level's name as it was asked for, once every object above
			// exists.
			if (ExtraLevelObjects != null) ExtraLevelObjects(level);
		}

		/// <summary>
		/// A new 1 by 1 prefab on each call, so GameFlow and the player each hold their own.
		/// </summary>
		static Transform Pixel()
		{
			var p = Prefab("PixelDeath");
			Sprite(p, 1, 1);
			p.AddComponent<Destroyer>();
			return p.transform;
		}

		static void BuildHud(Transform cameraHandler)
		{
			var gui = Make("GUIHelper").AddComponent<GUIHelper>();
			Transform hud = Make("HUD", cameraHandler).transform;
			Transform Part(string name, bool text = false)
			{
				var go = Make(name, hud);
				if (text) go.AddComponent<Text>(); else Sprite(go);
				return go.transform;
			}
			gui.SpellcardName = Part("SpellcardName", true);
			gui.healthbar = Part("Healthbar");
			// The healthbar starts hidden.
			gui.healthbar.GetComponent<SpriteRenderer>().enabled = false;
			gui.faceIcon = Part("FaceIcon");
			gui.healthbarOutline = Part("HealthbarOutline");
			gui.screenflash = Part("Screenflash");
			gui.playerhealth = Part("PlayerHealth");
			gui.sanaeFace = Blank();
			gui.phdead = Blank(); gui.phdead.name = "phdead";
			gui.ph0 = Blank(); gui.ph0.name = "ph0";
			gui.ph1 = Blank(); gui.ph1.name = "ph1";
			gui.ph2 = Blank(); gui.ph2.name = "ph2";
			gui.ph3 = Blank(); gui.ph3.name = "ph3";

			var face = Prefab("SpellcardFace");
			Sprite(Make("Face", face.transform));
			face.AddComponent<Destroyer>();
			gui.SpellcardFace = face.transform;
			var effect = Prefab("SpellcardEffect");
			Sprite(effect);
			gui.SpellcardEffect = effect.transform;
			var quest = Prefab("QuestComplete");
			Sprite(quest);
			quest.AddComponent<QuestComplete>();
			gui.questComplete = quest.transform;
			var music = Prefab("Musicname");
			music.AddComponent<Destroyer>();
			// Removed after three seconds.
			music.AddComponent<DestroyAfter>().time = 3f;
			// The text sits three levels down, as Moveing, then Canvas, then TextReal.
			Make("TextReal", Make("Canvas", Make("Moveing", music.transform).transform).transform).AddComponent<Text>();
			gui.musicname = music.transform;
			gui.Dialogue = DialoguePrefab("Dialogue");
			gui.DialogueSmall = DialoguePrefab("DialogueSmall");
		}

		static Transform DialoguePrefab(string name)
		{
			var d = Prefab(name);
			var dialogue = d.AddComponent<Dialogue>();
			dialogue.name = Make("Name", d.transform).AddComponent<Text>().transform;
			dialogue.text = Make("Text", d.transform).AddComponent<Text>().transform;
			dialogue.face = Make("Face", d.transform).AddComponent<SpriteRenderer>().transform;
			return d.transform;
		}

		static GameObject BuildPlayer()
		{
			var player = Make("Player", null, PlayerStart);
			player.layer = PlayerLayer;
			var body = player.AddComponent<Rigidbody2D>();
			// Kinematic, so physics does not move the player; CharacterController2D moves it with
			// rays.
			body.bodyType = RigidbodyType2D.Kinematic;
			// With a skin of 0.02 and three rays, the side rays start at the bottom, middle and
			// top of this 24-unit-tall box, 0.02 inside each end.
			Box(player, 10, 24);
			player.AddComponent<CharacterController2D>();
			var sprite = Make("Sprite", player.transform);
			var animator = sprite.AddComponent<Animator>();
			animator.Play("playerIdle");
			Sprite(sprite, 32, 32);
			var p = player.AddComponent<Player>();
			p.sprite = sprite.transform;
			p.aniPre = "player";
			p.sanae = new Material((Shader)null) { name = "sanae" };
			p.sanaeAttack = new Material((Shader)null) { name = "sanaeAttack" };
			p.pixeldeath = Pixel();

			var strike = Prefab("UmbrellaStrike");
			strike.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
			strike.AddComponent<Destroyer>();
			// Each strike is a new object with a new Sword, so that Sword's list of enemies it has
			// hit starts empty and an enemy can take one hit per strike.
			strike.AddComponent<DestroyAfter>().time = 0.2f;
			// A 30 by 30 trigger centred 20 units along local +x reaches from 5 to 35 units on
			// that side of the strike's origin; the trigger is what gives Sword its
			// OnTriggerEnter2D.
			var sword = Make("Sword", strike.transform, new Vector3(20, 0, 0));
			Box(sword, 30, 30, true);
			sword.AddComponent<Sword>();
			p.umbrellaStrike = strike.transform;

			var hand = Prefab("UmbrellaHand");
			hand.AddComponent<Destroyer>();
			hand.AddComponent<DestroyAfter>().time = 0.2f;
			Make("UmbrellaHandLow", hand.transform).AddComponent<Animator>();
			Make("UmbrellaHand", hand.transform).AddComponent<Animator>();
			p.umbrellaHand = hand.transform;

			var wings = Prefab("Wings");
			wings.AddComponent<Destroyer>();
			wings.AddComponent<DestroyAfter>().time = 0.3f;
			p.wings = wings.transform;
			var streak = Prefab("PlayerStreak");
			streak.AddComponent<Destroyer>();
			streak.AddComponent<DestroyAfter>().time = 0.3f;
			p.playerStreak = streak.transform;

			player.AddComponent<PlayerControl>().player = player.transform;
			return player;
		}

		static void BuildGeneration()
		{
			var gen = Make("Generation").AddComponent<Generation>();
			gen.mapjson = new TextAsset(File.ReadAllText(Path.Combine(DataFolder, "level.json")));
			gen.tiles = new Texture2D(16 * 18, 16 * 18);
			var solid = Prefab("Block");
			// On Solid, so rays using the platform mask stop at these blocks from every side.
			solid.layer = Solid;
			Sprite(solid);
			Box(solid, 16, 16);
			gen.collisionblock = solid.transform;
			var bg = Prefab("BG");
			Sprite(bg);
			gen.bgblock = bg.transform;
			var oneway = Prefab("Oneway");
			// On OneWay, so Cast counts these blocks only for downward rays that start above their
			// top.
			oneway.layer = OneWay;
			Sprite(oneway);
			Box(oneway, 16, 16);
			gen.onewayblock = oneway.transform;
			// Sixty-four empty placeholders, Prop0 to Prop63.
			gen.prefabs = Enumerable.Range(0, 64).Select(i => Prefab("Prop" + i).transform).ToList();
			var shrine = Prefab("StoneShrine");
			Box(shrine, 16, 32, true);
			shrine.AddComponent<StoneShrine>().light = Make("Light", shrine.transform).transform;
			// Slot 13 holds the shrine in place of Prop13.
			gen.prefabs[13] = shrine.transform;
		}
	}
}
