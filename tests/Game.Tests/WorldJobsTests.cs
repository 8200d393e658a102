/*
 * Exercises world objects through full play runs: each test starts a run with Run.Start, often
 * adding objects to each built level through its callback, then drives input and frames with
 * Run.Hold, Run.Frames and Engine.StepUntil. It checks scene objects, the shared GameFlow statics
 * (quests, tiledata, switches) and the save file. The helpers read the fader overlays, the open
 * dialogue box and an object's first-child indicator. Arrive waits for a fresh GameFlow instance,
 * so reloading the level already open is still detected. Tests end with NoExceptions, which fails
 * on any logged line starting with "Exception".
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Doors and fades, NPC talk, HUD, camera, level generation, shrines and gates, achievements.</summary>
public class WorldJobsTests
{
	/// <summary>Counts the NPCDone messages its NPC sends.</summary>
	class DoneCounter : MonoBehaviour
	{
		public int done;
		/// <summary>
		/// Must keep this exact name to receive the NPC's NPCDone message; the walk-away test
		/// expects the count to be exactly 1.
		/// </summary>
		void NPCDone() { done++; }
	}

	/// <summary>
	/// Looks up a named child of the first ScreenFader; the tests use the "Loading" and "Black"
	/// children and read their alpha to see the fade state.
	/// </summary>
	static SpriteRenderer Overlay(string type) { return Object.FindObjectOfType<ScreenFader>().transform.Find(type).GetComponent<SpriteRenderer>(); }
	/// <summary>
	/// Null when no Dialogue exists, which is how tests see that a conversation's last box has
	/// closed.
	/// </summary>
	static Dialogue Box() { return Object.FindObjectsOfType<Dialogue>().FirstOrDefault(); }
	/// <summary>
	/// Only valid while a box is open, since Box() is null otherwise.
	/// </summary>
	static string BoxText() { return Box().text.GetComponent<Text>().text; }
	/// <summary>
	/// One click is mouse0 for one step followed by a wait of 20 frames by default; some tests pass
	/// 40 or 100 before reading the next box.
	/// </summary>
	static void Click(int wait = 20) { Run.Hold("mouse0", 1); Run.Frames(wait); }
	/// <summary>Runs frames until the level has been loaded anew and, if fadedIn, has faded in.</summary>
	static bool Arrive(string level, bool fadedIn = true)
	{
		// Captured before stepping so that reloading the same level counts as arriving, as the
		// shrine and gate tests need.
		GameFlow old = GameFlow.Instance;
		// Returns false after 600 steps. With fadedIn false the wait ends while the fade may still
		// run, letting the DoorTouch test read the spawn spot before the player moves.
		return Engine.StepUntil(() => GameFlow.Instance != old && SceneManager.GetActiveScene().name == level && !(fadedIn && ScreenFader.IsFading), 600);
	}
	/// <summary>
	/// Assumes the indicator is the object's first child; tests expect it enabled only while the
	/// player is in range and not already talking.
	/// </summary>
	static SpriteRenderer Indicator(Component of) { return of.transform.GetChild(0).GetComponent<SpriteRenderer>(); }
	static void NoExceptions() { Assert.DoesNotContain(Debug.Logged, l => l.StartsWith("Exception")); }

	/// <summary>
	/// Builds a 16x32 sprite with an NPC holding the given lines. The box tests show that a '*'
	/// prefix is dropped and the rest shown as written, while an unknown key is shown unchanged.
	/// </summary>
	static GameObject Npc(string name, Vector3 pos, params string[] talkings)
	{
		var go = Scenes.Make(name, null, pos);
		Scenes.Sprite(go, 16, 32);
		go.AddComponent<NPC>().talkings = talkings.ToList();
		return go;
	}

	[Fact]
	public void DoorsChangeSceneBehindAFade()
	{
		Run.Start(level =>
		{
			// The callback runs for every level built in the run, so this guard adds the door only
			// to the starting forest and not again in FarmlandLevel.
			if (level != "BambooForestLevel") return;
			var door = Scenes.Make("Door", null, new Vector3(200, 40)).AddComponent<Door>();
			door.scene = "FarmlandLevel";
			door.playerpos = new Vector2(300, 40);
		});
		Door d = Object.FindObjectOfType<Door>();
		Assert.False(Indicator(d).enabled);
		Run.Hold("d", 50);
		// Walking right for 50 steps brings the player within the door's range.
		Assert.True(Indicator(d).enabled);

		Run.Hold("mouse0", 1);
		Run.Frames(30);
		// Thirty frames after the click the fade is still running, and the loading overlay is
		// part-opaque with alpha between 0.3 and 0.9.
		Assert.True(ScreenFader.IsFading);
		Assert.InRange(Overlay("Loading").color.a, 0.3f, 0.9f);
		Assert.True(Arrive("FarmlandLevel"));

		Assert.Equal(300f, Run.PlayerPos.x);
		// After the load exactly one ScreenFader exists and both overlays are fully clear.
		Assert.Single(Object.FindObjectsOfType<ScreenFader>());
		Assert.Equal(0f, Overlay("Loading").color.a);
		Assert.Equal(0f, Overlay("Black").color.a);
		NoExceptions();
	}

	[Fact]
	public void DoorTouchLoadsOnContactCarryingHealthJumpAndKanakoArrival()
	{
		Run.Start(level =>
		{
			var door = Scenes.Make("DoorTouch", null, new Vector3(150, 40));
			Scenes.Box(door, 16, 32, true);
			var touch = door.AddComponent<DoorTouch>();
			// The forest's door leads to FarmlandLevel, and the same callback gives Farmland's
			// door KanakoFight, which the second half of the test walks into.
			touch.scene = level == "BambooForestLevel" ? "FarmlandLevel" : "KanakoFight";
			touch.playerpos = new Vector2(500, 60);
			touch.playerJump = true;
		});
		// Health set to 2 before leaving must survive the load; one frame after arrival the HUD
		// sprite is named ph2.
		Run.Player.setHealth(2);
		Run.Hold("d", 45);
		Assert.True(Arrive("FarmlandLevel", false));
		Assert.Equal(500f, Run.PlayerPos.x);
		Assert.Equal(2, Run.Player.getHealth());
		Run.Frames(1);
		Assert.Equal("ph2", GUIHelper.Instance.playerhealth.GetComponent<SpriteRenderer>().sprite.name);
		Assert.True(Engine.StepUntil(() => !ScreenFader.IsFading, 120));
		// By the end of the fade the player is below x 480, away from the 500 spawn, which the
		// test expects because playerJump is set.
		Assert.True(Run.PlayerPos.x < 480);

		// Quest 21 done sends the player to the Kanako arena's own spot instead.
		GameFlow.quests[21].one = 1;
		// Placed at x 120, left of the door at 150, so 20 steps right reach it.
		GameFlow.Instance.player.position = new Vector3(120, 36, 0);
		Run.Hold("d", 20);
		Assert.True(Arrive("KanakoFight", false));
		// Expected x differs from the door's playerpos of 500 and is checked to whole units.
		Assert.Equal(6641f, Run.PlayerPos.x, 0);
		NoExceptions();
	}

	[Fact]
	public void TalkingToAnNpcShowsItsLinesBoxByBox()
	{
		Run.Start();
		NPC npc = Object.FindObjectOfType<NPC>();
		Assert.False(Indicator(npc).enabled);
		Run.Hold("d", 20);
		Assert.True(Indicator(npc).enabled);

		Click();
		Assert.True(GameFlow.Instance.talking);
		Assert.False(Indicator(npc).enabled);
		// Text comes from the start level's own NPC.
		Assert.Equal("Keine: line 5.", BoxText());
		Click();
		Assert.Equal("Good luck!", BoxText());
		Click();
		// The box disappears straight after the last click; talking clears and the indicator
		// returns only after 20 more frames.
		Assert.Null(Box());
		Run.Frames(20);
		Assert.False(GameFlow.Instance.talking);
		Assert.True(Indicator(npc).enabled);
		NoExceptions();
	}

	[Fact]
	public void WalkingAwayFromABoxEndsTheTalkOnce()
	{
		// Both lines carry '*', so the second box reads "Bye".
		Run.Start(level => Npc("Sign", new Vector3(200, 40), "*Hello", "*Bye").AddComponent<DoneCounter>());
		Run.Hold("d", 55);
		Click();
		Click();
		Assert.Equal("Bye", BoxText());

		// Walking left takes the player out of range of the open box, which must close it and send
		// NPCDone exactly once.
		Run.Hold("a", 60);
		Run.Frames(40);
		Assert.Empty(Object.FindObjectsOfType<Dialogue>());
		Assert.Equal(1, Object.FindObjectOfType<DoneCounter>().done);
		Assert.False(GameFlow.Instance.talking);
		NoExceptions();
	}

	[Fact]
	public void BoxesTranslateKeysAndColourMarkedWords()
	{
		Run.Start();
		// Worked example for the second line: each $word% becomes a coloured span, and # becomes a
		// newline, giving the string checked below.
		Object.FindObjectOfType<NPC>().talkings = new List<string> { "no_such_key", "*A $kappa% waits#by the $river" };
		Run.Hold("d", 20);
		Click();
		Assert.Equal("no_such_key", BoxText());
		// Waits 40 frames instead of 20 before reading the longer box.
		Click(40);
		Assert.Equal("A <color=#65C6BBff>kappa</color> waits\nby the <color=#65C6BBff>river</color>", BoxText());
		NoExceptions();
	}

	[Fact]
	public void AStoppingBoxHoldsThePlayerUntilItCloses()
	{
		Run.Start();
		Object.FindObjectOfType<NPC>().stop = true;
		Run.Hold("d", 20);
		Click();
		// Position is recorded while the box is open; holding d must leave x unchanged, and
		// GameFlow.timeScale reads 0.
		Vector3 at = Run.PlayerPos;
		Run.Hold("d", 30);
		Assert.Equal(at.x, Run.PlayerPos.x);
		Assert.Equal(0f, GameFlow.Instance.timeScale);
		// Two more clicks finish the lines, after which timeScale is back to 1.
		Click();
		Click();
		Run.Frames(20);
		Assert.Equal(1f, GameFlow.Instance.timeScale);
		Run.Hold("d", 30);
		// More than 40 units in 30 steps shows the player moves again.
		Assert.True(Run.PlayerPos.x > at.x + 40);
		NoExceptions();
	}

	[Fact]
	public void HudShowsHealthFlashAndSavesAfterQuestComplete()
	{
		Run.Start(level =>
		{
			var spike = Scenes.Make("Spike", null, new Vector3(90, 36));
			Scenes.Sprite(spike, 8, 8);
			Scenes.Box(spike, 8, 8, true);
			spike.AddComponent<Enemy>().sprite = spike.transform;
		});
		GUIHelper gui = GUIHelper.Instance;
		// Walking into the spike at x 90 drops health to 2 (sprite ph2) and raises the flash alpha
		// above 0.5, which falls to 0 within 30 frames.
		Run.Hold("d", 20);
		Run.Frames(5);
		Assert.Equal("ph2", gui.playerhealth.GetComponent<SpriteRenderer>().sprite.name);
		Assert.True(gui.screenflash.GetComponent<SpriteRenderer>().color.a > 0.5f);
		Run.Frames(30);
		Assert.Equal(0f, gui.screenflash.GetComponent<SpriteRenderer>().color.a);

		string save = Path.Combine(Application.persistentDataPath, "PlayerData.dat");
		// Deleted first, so the existence checks below only see a file written after
		// QuestComplete.
		File.Delete(save);
		GameFlow.quests[3].one = 1;
		gui.QuestComplete();
		Run.Frames(30);
		Transform banner = GameObject.Find("QuestComplete(Clone)").transform;
		// The banner sits 30 units above the player. The save does not exist 30 frames after
		// QuestComplete but does 40 frames later, with quest 3 as 1 in the fourth slot of
		// questsone.
		Assert.Equal(Run.PlayerPos + new Vector3(0, 30, 0), banner.position);
		Assert.False(File.Exists(save));
		Run.Frames(40);
		Assert.Contains("\"questsone\":[0,0,0,1,", File.ReadAllText(save));
		NoExceptions();
	}

	[Fact]
	public void BossBarGrowsToItsRatioAndSpellcardNamesTypeOut()
	{
		Run.Start();
		GUIHelper gui = GUIHelper.Instance;
		gui.StartFight();
		// The bar moves toward the ratio across frames, so it is set every frame and checked only
		// after 80 frames, to two decimals.
		for (int i = 0; i < 80; i++) { gui.SetHealthbar(0.6f); Run.Frames(1); }
		Assert.Equal(0.6f, gui.healthbar.localScale.x, 2);
		gui.EndFight();
		Assert.False(gui.healthbar.GetComponent<SpriteRenderer>().enabled);

		Sprite face = Scenes.Blank();
		// The '*' is dropped and the name types out: "F" right after casting, the full "Fire Sign"
		// after 60 frames.
		gui.CastSpellcard("*Fire Sign", face);
		Assert.Equal("F", gui.SpellcardName.GetComponent<Text>().text);
		Run.Frames(60);
		Assert.Equal("Fire Sign", gui.SpellcardName.GetComponent<Text>().text);
		Transform clone = GameObject.Find("SpellcardFace(Clone)").transform;
		Assert.Same(face, clone.GetChild(0).GetComponent<SpriteRenderer>().sprite);
		// The face clone is parented to the camera handler, and its first child shows the given
		// sprite.
		Assert.Same(GameFlow.Instance.cameraHandler, clone.parent);
		gui.EndSpellcard();
		Assert.Equal("", gui.SpellcardName.GetComponent<Text>().text);
		NoExceptions();
	}

	[Fact]
	public void CameraFollowsThePlayerWithALeadAndMovesParallax()
	{
		Transform layer = null;
		Run.Start(level =>
		{
			layer = Scenes.Make("Hills").transform;
			// Worked example: with factors 0.5 and 0.25 the child at (100, 40) is placed at
			// (100*(1-0.5), 40*(1-0.25)) = (50, 30).
			Scenes.Make("Hill", layer, new Vector3(100, 40, 0));
			var p = layer.gameObject.AddComponent<Parallax>();
			p.movementX = 0.5f;
			p.movementY = 0.25f;
			GameObject.Find("CameraHandler").GetComponent<CameraHandler>().parallax.Add(layer);
		});
		Transform handler = GameFlow.Instance.cameraHandler;
		Assert.Equal(new Vector3(50, 30, 0), layer.GetChild(0).localPosition);
		float start = handler.position.x;
		Run.Hold("d", 90);
		// While moving right the handler leads the player by over 20 units.
		Assert.True(handler.position.x > Run.PlayerPos.x + 20);
		Assert.True(handler.position.x > start + 150);
		// The layer follows the handler's local position scaled by its factors.
		Assert.Equal(handler.localPosition.x * 0.5f, layer.localPosition.x, 3);
		Assert.Equal(handler.localPosition.y * 0.25f, layer.localPosition.y, 3);

		// One frame after Shake the camera has an x/y offset while z stays -30; after 20 more
		// frames it is back at (0, 0, -30).
		CameraShake.Instance.Shake(4);
		Run.Frames(1);
		Transform cam = GameFlow.Instance.camera;
		Assert.NotEqual(Vector3.zero, new Vector3(cam.localPosition.x, cam.localPosition.y, 0));
		Assert.Equal(-30f, cam.localPosition.z);
		Run.Frames(20);
		Assert.Equal(new Vector3(0, 0, -30), cam.localPosition);
		NoExceptions();
	}

	[Fact]
	public void CameraBoundsHoldItsEdgeSoftlyUntilReset()
	{
		Run.Start();
		Transform handler = GameFlow.Instance.cameraHandler;
		GameFlow.Instance.SetCamera(200, 0, 100, 0);
		Run.Hold("d", 90);
		Assert.True(Run.PlayerPos.x > 250);
		// The player passes x 250, yet the handler stays between 100 and 102 under these bounds.
		Assert.InRange(handler.position.x, 100f, 102f);
		GameFlow.Instance.ResetCamera();
		CameraHandler c = handler.GetComponent<CameraHandler>();
		// ResetCamera sets the bounds in the order maxY, minY, maxX, minX to 600, 0, 800, 0.
		Assert.Equal(new[] { 600, 0, 800, 0 }, new[] { c.maxY, c.minY, c.maxX, c.minX });
		Run.Frames(30);
		// Within 30 frames of the reset the handler moves past 200.
		Assert.True(handler.position.x > 200);
		NoExceptions();
	}

	[Fact]
	public void FocusAreaCameraTrailsThePlayerAndHoldsStillInCutscenes()
	{
		Run.Start(level =>
		{
			var cam = Scenes.Make("FocusCamera").AddComponent<CameraHandler1>();
			cam.focusAreaSize = new Vector2(40, 60);
			cam.lookAheadDstX = 40;
			cam.maxX = 800;
			cam.maxY = 600;
			cam.parallax = new List<Transform>();
			var far = Scenes.Make("FarHills");
			far.AddComponent<Parallax>().movementX = 0.5f;
			cam.parallax.Add(far.transform);
			var back = Scenes.Make("Backdrop");
			Scenes.Make("Cloud", back.transform, new Vector3(80, 20, 0));
			var p2 = back.AddComponent<Parallax2>();
			p2.movementX = 0.75f;
			p2.movementY = 0.5f;
		});
		// Worked example: Parallax2 with 0.75 and 0.5 turns the cloud at (80, 20) into (80*0.25,
		// 20*0.5) = (20, 10).
		Assert.Equal(new Vector3(20, 10, 0), GameObject.Find("Cloud").transform.localPosition);
		var focus = Object.FindObjectOfType<CameraHandler1>();
		Run.Frames(2);
		// After two frames the focus camera sits at the player's start x, within one unit.
		Assert.Equal(Scenes.PlayerStart.x, focus.transform.position.x, 1);
		Run.Hold("d", 60);
		float x = focus.transform.position.x;
		// The allowed offset runs from 20 behind the player, half the 40-wide focus area, to 40
		// ahead, the lookAheadDstX.
		Assert.InRange(x - Run.PlayerPos.x, -20f, 40f);
		Assert.True(x > Scenes.PlayerStart.x + 100);
		// FarHills' local x is half the camera's x.
		Assert.Equal(x * 0.5f, GameObject.Find("FarHills").transform.localPosition.x, 3);

		focus.cutscene = true;
		Run.Hold("d", 30);
		// While cutscene is set the camera must not move at all.
		Assert.Equal(x, focus.transform.position.x);
		// Once the cutscene ends the camera eases on from where it was held.
		focus.cutscene = false;
		Run.Frames(1);
		Assert.InRange(focus.transform.position.x - x, 0f, 20f);
		NoExceptions();
	}

	[Fact]
	public void GenerationBuildsTheLevelFromItsMap()
	{
		Run.Start();
		Transform content = GameObject.Find("LevelContent").transform;
		var blocks = content.Cast<Transform>().ToList();
		// Map tiles become LevelContent children: a solid Grass block at (48, 16), a one-way block
		// at (160, 64), and no block with a collider at x 368 below y 24.
		Assert.Contains(blocks, b => b.gameObject.layer == Scenes.Solid && b.localPosition.x == 48 && b.localPosition.y == 16 && b.name == "Grass");
		Assert.Contains(blocks, b => b.gameObject.layer == Scenes.OneWay && b.localPosition.x == 160 && b.localPosition.y == 64);
		Assert.DoesNotContain(blocks, b => b.GetComponent<Collider2D>() != null && b.localPosition.x == 368 && b.localPosition.y < 24);
		StoneShrine shrine = Object.FindObjectOfType<StoneShrine>();
		Assert.Equal(new Vector2(256, 32), (Vector2)shrine.transform.position);
		Assert.Equal(1, shrine.id);
		// tiledata holds one entry per shrine in the level, 0 while unlit; the shrine test sees it
		// become 1.
		Assert.Equal(new List<int> { 0 }, GameFlow.tiledata["BambooForestLevel"]);
		Assert.Equal(36f, Run.PlayerPos.y, 0);
		NoExceptions();
	}

	[Fact]
	public void GenerationAyaBuildsBackdropAroundThePlayerAndSlidesItDown()
	{
		Run.Start(level =>
		{
			var gen = Scenes.Make("GenerationAya").AddComponent<GenerationAya>();
			gen.mapjson = new TextAsset(File.ReadAllText(Path.Combine(Scenes.DataFolder, "level.json")));
			gen.tiles = new Texture2D(16 * 18, 16 * 18);
			var bg = Scenes.Prefab("AyaBG");
			Scenes.Sprite(bg);
			gen.bgblock = bg.transform;
			gen.levelContent = Scenes.Make("AyaContent").transform;
		});
		Transform content = GameObject.Find("AyaContent").transform;
		// Twelve backdrop blocks are built around the player, at z 1.2.
		Assert.Equal(12, content.childCount);
		Assert.Contains(content.Cast<Transform>(), b => b.localPosition == new Vector3(64, 192, 1.2f));
		Assert.All(content.Cast<Transform>(), b => Assert.NotNull(b.GetComponent<SpriteRenderer>().sprite));

		// After EndGeneration the content slides to y -100 within 60 frames, and the block count
		// stays at 12.
		Object.FindObjectOfType<GenerationAya>().EndGeneration(0);
		Run.Frames(60);
		Assert.Equal(-100f, content.position.y, 0);
		Assert.Equal(12, content.childCount);
		// Rows past the map's top repeat it: after six seconds row 12 serves again as row 52.
		Run.Frames(300);
		// Worked example: 192/16 is row 12, and the same block later sits at 832/16, row 52.
		Assert.Contains(content.Cast<Transform>(), b => b.localPosition == new Vector3(64, 832, 1.2f));
		NoExceptions();
	}

	[Fact]
	public void TouchingAStoneShrineLightsItForGood()
	{
		Run.Start();
		StoneShrine shrine = Object.FindObjectOfType<StoneShrine>();
		// The light starts at scale (0, 0, 1).
		Assert.Equal(Vector3.zero, shrine.light.localScale - new Vector3(0, 0, 1));
		Run.Hold("d", 90);
		Assert.Equal(Vector3.one, shrine.light.localScale);
		// Touching the shrine sets its tiledata entry to 1 and puts a Chime clip on a SoundEffects
		// AudioSource.
		Assert.Equal(1, GameFlow.tiledata["BambooForestLevel"][0]);
		Assert.Contains(SoundEffects.Instance.GetComponents<AudioSource>(), s => s.clip != null && s.clip.name == "Chime");

		// The lit state must survive a reload and also a new run started from the saved
		// PlayerData.dat.
		GameFlow.Instance.LoadScene("BambooForestLevel");
		Assert.True(Arrive("BambooForestLevel"));
		Assert.Equal(Vector3.one, Object.FindObjectOfType<StoneShrine>().light.localScale);

		GameFlow.Instance.SaveAll();
		Run.Start(saveJson: File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerData.dat")));
		Assert.Equal(Vector3.one, Object.FindObjectOfType<StoneShrine>().light.localScale);
		NoExceptions();
	}

	[Fact]
	public void LeverFlipsItsSwitchAndTheBridgesFollow()
	{
		Sprite left = Scenes.Blank(), right = Scenes.Blank();
		Run.Start(level =>
		{
			var lever = Scenes.Make("Lever", null, new Vector3(200, 40));
			Scenes.Sprite(lever);
			var l = lever.AddComponent<Lever>();
			l.id = 3;
			l.left = left;
			l.right = right;
			Scenes.Make("Bridge", null, new Vector3(360, 24)).AddComponent<Bridge>().id = 3;
			var other = Scenes.Make("BridgeLeft", null, new Vector3(380, 24)).AddComponent<Bridge>();
			other.id = 3;
			other.left = true;
		});
		Lever lv = Object.FindObjectOfType<Lever>();
		Transform bridge = GameObject.Find("Bridge").transform, bridgeLeft = GameObject.Find("BridgeLeft").transform;
		// At rest the lever shows its left sprite; the plain bridge is at 90 degrees and the
		// left-flagged one at 270.
		Assert.Same(left, lv.GetComponent<SpriteRenderer>().sprite);
		Assert.Equal(90f, bridge.eulerAngles.z, 1);
		Assert.Equal(270f, bridgeLeft.eulerAngles.z, 1);

		// Each Tap flips the sprite and both bridges with the same id; a second Tap returns
		// switches[3] to 0 and the bridge to 90.
		lv.Tap();
		Run.Frames(1);
		Assert.Same(right, lv.GetComponent<SpriteRenderer>().sprite);
		Assert.Equal(0f, bridge.eulerAngles.z, 1);
		Assert.Equal(0f, bridgeLeft.eulerAngles.z, 1);
		lv.Tap();
		Run.Frames(1);
		Assert.Equal(0, GameFlow.switches[3]);
		Assert.Equal(90f, bridge.eulerAngles.z, 1);
		NoExceptions();
	}

	[Fact]
	public void TalkingToAnElevatorRidesItOneFloor()
	{
		Run.Start(level =>
		{
			var lift = Npc("Elevator", new Vector3(200, 68), "*Going up!");
			lift.AddComponent<Animator>();
			lift.AddComponent<Velocity>();
			var e = lift.AddComponent<Elevator>();
			// targets are the floor heights and state indexes them, so state 0 is y 68.
			e.targets = new List<int> { 68, 268, 468 };
			e.state = 0;
		});
		Elevator lift = Object.FindObjectOfType<Elevator>();
		Run.Hold("d", 55);
		Click();
		Click();
		// After the last box state is 1, meaning y 268. Once canTalk returns, the lift is at 268,
		// the player is 25 to 32 units below it, and elevator is false.
		Assert.Equal(1, lift.state);
		Assert.True(Engine.StepUntil(() => GameFlow.Instance.canTalk, 120));
		Assert.Equal(268f, lift.transform.position.y, 0);
		Assert.InRange(Run.PlayerPos.y, 236f, 243f);
		Assert.False(Run.Player.elevator);
		NoExceptions();
	}

	[Fact]
	public void GatesAndRockslidesClearOnceTheirQuestsAreDoneAndTheBambooGateWakes()
	{
		Run.Start(level =>
		{
			Scenes.Make("Gate").AddComponent<GateBlock>();
			Scenes.Make("Rocks").AddComponent<Rockslide>();
			Scenes.Make("Boulder").AddComponent<QuestDestroy>().questid = 7;
			var bamboo = Scenes.Make("BambooGate", null, new Vector3(160, 40));
			bamboo.AddComponent<AudioSource>().enabled = false;
			bamboo.AddComponent<BambooGate>();
		});
		Run.Frames(1);
		// With no quests done all three blockers exist; BambooGate's AudioSource becomes enabled
		// once the player walks toward x 160.
		Assert.NotNull(GameObject.Find("Gate"));
		Assert.NotNull(GameObject.Find("Rocks"));
		Assert.NotNull(GameObject.Find("Boulder"));
		Assert.False(GameObject.Find("BambooGate").GetComponent<AudioSource>().enabled);
		Run.Hold("d", 30);
		Assert.True(GameObject.Find("BambooGate").GetComponent<AudioSource>().enabled);

		// With quests 22, 12 and 7 done, the reload removes Rocks and Boulder (questid 7) but
		// keeps Gate; only adding quest 19 removes Gate.
		GameFlow.quests[22].one = 1;
		GameFlow.quests[12].one = 1;
		GameFlow.quests[7].one = 1;
		GameFlow.Instance.LoadScene("BambooForestLevel");
		Assert.True(Arrive("BambooForestLevel"));
		Assert.NotNull(GameObject.Find("Gate"));
		Assert.Null(GameObject.Find("Rocks"));
		Assert.Null(GameObject.Find("Boulder"));

		GameFlow.quests[19].one = 1;
		GameFlow.Instance.LoadScene("BambooForestLevel");
		Assert.True(Arrive("BambooForestLevel"));
		Assert.Null(GameObject.Find("Gate"));
		NoExceptions();
	}

	[Fact]
	public void AchievementsUnlockOnTheBambooStartAndTheHotSpring()
	{
		Run.Start(level => Scenes.Make("Achievement").AddComponent<BambooAchievement>());
		// START_GAME is stored as soon as the run starts with the BambooAchievement object.
		Assert.Equal(new[] { "START_GAME" }, Steamworks.SteamUserStats.Stored);

		// Set after the run starts, so the HotSpring trigger is added only when HotSprings loads.
		Scenes.ExtraLevelObjects = level => { if (level == "HotSprings") Scenes.Make("Achievement").AddComponent<HotSpringAchievement>(); };
		GameFlow.Instance.LoadScene("HotSprings");
		Assert.True(Arrive("HotSprings"));
		Assert.Equal(new[] { "START_GAME", "HOTSPRING" }, Steamworks.SteamUserStats.Stored);
		NoExceptions();
	}

	[Fact]
	public void FarseerGrantsQuestsDoneOnlyWhenNoQuestIsLeft()
	{
		Run.Start(level => GameObject.Find("NPC").AddComponent<FarseerQuest>());
		// With only quest 0 advanced, the Farseer's talk includes a coloured word and grants no
		// achievement.
		GameFlow.quests[0].one = 3;
		Run.Hold("d", 20);
		for (int i = 0; i < 5; i++) Click(100);
		Assert.Contains("<color=#65C6BBff>", BoxText());
		Click();
		Assert.Empty(Steamworks.SteamUserStats.Achievements);

		// Setting the remaining listed quests leaves none open, so the next talk ends with the
		// scenery line and stores QUESTS_DONE.
		GameFlow.quests[1].one = 4;
		GameFlow.quests[5].one = 3;
		foreach (int q in new[] { 13, 14, 15, 16, 17, 18, 24, 27 }) GameFlow.quests[q].one = 1;
		Run.Frames(20);
		for (int i = 0; i < 6; i++) Click(100);
		Assert.Equal("Take some time and enjoy the scenery.", BoxText());
		Assert.Equal(new[] { "QUESTS_DONE" }, Steamworks.SteamUserStats.Stored);
		NoExceptions();
	}
}
