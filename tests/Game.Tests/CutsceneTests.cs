/*
 * Drives each cutscene component the way a player would and checks what the scene leaves behind.
 * Run.Start calls a setup callback with the loaded level's name; the callback places the cutscene
 * object and the props it references. WalkIn then holds the right key until a Dialogue appears,
 * and Said clicks through every box and collects each one's finished text. The tests check the box
 * count and chosen lines, that gameplay time stopped and then resumed, and the camera limits,
 * quest values, animator states and objects left afterwards. Several tests preset a quest's first
 * value and expect the cutscene to skip its dialogue or remove itself.
 */
using System.Collections.Generic;
using System.Linq;
using Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Cutscenes: the player walks to a trigger or position, then clicks through the dialogue.</summary>
public class CutsceneTests
{
	/// <summary>
	/// Scans the whole collected log, but only lines that begin with "Exception" count. EnemyTests'
	/// Clean matches the word anywhere in a line.
	/// </summary>
	static void NoException()
	{
		Assert.DoesNotContain(Debug.Logged, l => l.StartsWith("Exception"));
	}

	/// <summary>
	/// Looked up again on every read, so it follows whichever camera handler GameFlow holds, even
	/// after a level change.
	/// </summary>
	static CameraHandler Camera { get { return GameFlow.Instance.cameraHandler.GetComponent<CameraHandler>(); } }

	/// <summary>A cutscene object at x on the floor, right of the level's NPC.</summary>
	static T At<T>(float x = 200, bool trigger = false) where T : Component
	{
		var go = Scenes.Make(typeof(T).Name, null, new Vector3(x, 40));
		// With trigger set, a 16 by 64 trigger box is attached before the cutscene component is
		// added.
		if (trigger) Scenes.Box(go, 16, 64, true);
		return go.AddComponent<T>();
	}

	/// <summary>Walks right until a dialogue opens (or the frames run out).</summary>
	static void WalkIn()
	{
		// Each pass holds "d" for one frame and then re-checks, stopping on the first frame a
		// Dialogue exists. After 200 frames it gives up without failing, which leaves the later
		// count assertions to fail.
		for (int i = 0; i < 200 && Object.FindObjectOfType<Dialogue>() == null; i++) Run.Hold("d", 1);
	}

	/// <summary>Clicks through every dialogue box until none has come for `quiet` frames; each box's full text,
	/// checking gameplay time is stopped while a cutscene's box shows.</summary>
	static List<string> Said(int quiet = 60, bool stopped = true)
	{
		var said = new List<string>();
		// idle counts consecutive frames without a dialogue and resets on every box, so gaps
		// shorter than quiet frames keep the collection going. i caps the loop at 4000 passes.
		for (int idle = 0, i = 0; idle < quiet && i < 4000; i++)
		{
			Dialogue d = Object.FindObjectOfType<Dialogue>();
			if (d == null) { idle++; Run.Frames(1); continue; }
			idle = 0;
			// Checked on every box, so a cutscene that resumes time in the middle of its
			// conversation fails here.
			if (stopped) Assert.Equal(0, GameFlow.Instance.timeScale);
			Text text = d.text.GetComponent<Text>();
			string t;
			// The text types out over time, so it is sampled every two frames until two samples
			// match. Example: "Hi" then "Hi." differ, so it samples again; "Hi." and "Hi." match,
			// and "Hi." is recorded.
			do { t = text.text; Run.Frames(2); } while (text.text != t);
			said.Add(t);
			// One click per finished box; the loop then waits for the next box.
			Run.Hold("mouse0", 1);
		}
		return said;
	}

	/// <summary>
	/// A named object with a w by h sprite, optionally parented, used for props that a scene hides,
	/// fades or moves.
	/// </summary>
	static GameObject Art(string name, Transform parent = null, int w = 16, int h = 16)
	{
		var go = Scenes.Make(name, parent);
		Scenes.Sprite(go, w, h);
		return go;
	}

	/// <summary>
	/// Each row gives the intro component, its box count and its last line. The intro is placed at
	/// x 200 without a trigger box.
	/// </summary>
	[Theory]
	[InlineData(typeof(Intro1), 7, "Anyway, this is the least we can do as gods.")]
	[InlineData(typeof(Intro2), 9, "Bring out the rice wine!")]
	[InlineData(typeof(Intro3), 2, "Here, I'll heal it for you.")]
	[InlineData(typeof(Intro4), 7, "Sanae here is a fast learner after all.")]
	[InlineData(typeof(Intro5), 4, "Hahahaha!")]
	[InlineData(typeof(Intro6), 6, "Sanaeeee, cover for me!")]
	[InlineData(typeof(Intro7), 5, "...yeah.")]
	public void Intro1To7(System.Type intro, int boxes, string last)
	{
		Run.Start(level => Scenes.Make(intro.Name, null, new Vector3(200, 40)).AddComponent(intro));

		WalkIn();
		List<string> said = Said();
		Assert.Equal(boxes, said.Count);
		Assert.Equal(last, said.Last());
		// After the last box, time must run again, and 20 more frames of walking must not open
		// another dialogue.
		Assert.Equal(1, GameFlow.Instance.timeScale);
		Run.Hold("d", 20);
		Assert.Empty(Object.FindObjectsOfType<Dialogue>());
		NoException();
	}

	[Fact]
	public void Intro8()
	{
		Run.Start(level =>
		{
			// introstage is set on the level's Player during setup. With it set, the player's
			// animation prefix is expected to start as playerSmall and become player after the
			// scene.
			GameObject.Find("Player").GetComponent<Player>().introstage = true;
			At<Intro8>();
		});
		Assert.Equal("playerSmall", Run.Player.aniPre);

		WalkIn();
		Assert.Equal(6, Said().Count);
		Assert.Equal("player", Run.Player.aniPre);
		Assert.Equal("playerIdle", Run.Player.sprite.GetComponent<Animator>().state);
		// Once the scene is over the player moves freely again: 30 frames of holding right must
		// cover more than 50 units.
		float x = Run.PlayerPos.x;
		Run.Hold("d", 30);
		Assert.True(Run.PlayerPos.x - x > 50);
		NoException();
	}

	static Transform PixelDeath()
	{
		var p = Scenes.Prefab("PixelDeath");
		Scenes.Sprite(p, 1, 1);
		p.AddComponent<Destroyer>();
		// The NEUTRAL Bullet on each pixel is what lets the Intro9 test count the spawned pixels
		// through FindObjectsOfType<Bullet>.
		p.AddComponent<Bullet>().type = Bullet.bullet_type.NEUTRAL;
		return p.transform;
	}

	[Fact]
	public void Intro9()
	{
		Intro9 scene = null;
		Run.Start(level =>
		{
			scene = At<Intro9>();
			var light = Scenes.Prefab("Light");
			light.AddComponent<Animator>();
			scene.light = light.transform;
			scene.pixeldeath = PixelDeath();
			scene.suwa = Art("Suwako").transform;
			scene.kanako = Art("Kanako").transform;
		});

		WalkIn();
		Assert.Equal(12, Said().Count);
		// Forty more frames let the scene finish. The light is found by its "(Clone)" name, since
		// it is an instance of the prefab; it must end at unit scale with its animator off, both
		// figures hidden, and over 200 pixel bullets present.
		Run.Frames(40);
		Transform light = Object.FindObjectsOfType<Animator>().First(a => a.name == "Light(Clone)").transform;
		Assert.Equal(Vector3.one, light.localScale);
		Assert.False(light.GetComponent<Animator>().enabled);
		Assert.False(scene.suwa.GetComponent<SpriteRenderer>().enabled);
		Assert.False(scene.kanako.GetComponent<SpriteRenderer>().enabled);
		Assert.True(Object.FindObjectsOfType<Bullet>().Length > 200);
		NoException();
	}

	[Fact]
	public void IntroCutscene()
	{
		IntroCutscene scene = null;
		Run.Start(level =>
		{
			// The callback runs for each loaded level; only "Intro" gets the floor, the trigger at
			// x 1580 and its props.
			if (level != "Intro") return;
			var floor = Scenes.Make("Floor", null, new Vector3(1400, 16));
			floor.layer = Scenes.Solid;
			Scenes.Box(floor, 400, 16);
			scene = At<IntroCutscene>(1580, true);
			var leaf = Scenes.Prefab("Leaves");
			leaf.AddComponent<Velocity>();
			Art("LeavesSprites", leaf.transform);
			scene.leafprefab = leaf.transform;
			scene.pixeldeath = PixelDeath();
			// The grass sits under a Tuft that is the scene's first child, which is how the test
			// reads it back later.
			Art("Grass", Scenes.Make("Tuft", scene.transform, new Vector3(-300, 0)).transform);
		});
		GameFlow.Instance.LoadScene("Intro");
		// Loading fades the screen, so the test waits up to 600 frames for Intro to be active with
		// the fader idle, then puts the player at x 1240, left of the trigger.
		Assert.True(Engine.StepUntil(() => SceneManager.GetActiveScene().name == "Intro" && !ScreenFader.IsFading, 600));
		GameFlow.Instance.player.position = new Vector3(1240, 40);

		// Twenty frames of walking in: the grass must still be more than half opaque.
		Run.Hold("d", 20);
		SpriteRenderer grass = scene.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>();
		Assert.True(grass.color.a > 0.5f);
		// After 120 frames, exactly 10 Velocity objects (the leaf copies) exist and the player's
		// prefix is playerMiddle.
		Run.Frames(120);
		Assert.Equal(10, Object.FindObjectsOfType<Velocity>().Length);
		Assert.Equal("playerMiddle", Run.Player.aniPre);

		// 150 more frames of walking: the player's sprite is hidden, the grass has faded below
		// 0.01 alpha, and the scene must then load BambooForestLevel.
		Run.Hold("d", 150);
		Assert.False(Run.Player.sprite.GetComponent<SpriteRenderer>().enabled);
		Assert.True(grass.color.a < 0.01f);
		Assert.True(Engine.StepUntil(() => SceneManager.GetActiveScene().name == "BambooForestLevel" && !ScreenFader.IsFading, 600));
		NoException();
	}

	[Fact]
	public void IntroCutsceneFight()
	{
		IntroCutsceneFight scene = null;
		Run.Start(level =>
		{
			// The scene sits at x 0 with two tufts at PlayerStart.x + 8 and + 33.
			scene = At<IntroCutsceneFight>(0);
			Art("Near", Scenes.Make("Tuft", scene.transform, new Vector3(Scenes.PlayerStart.x + 8, 0)).transform);
			Art("Far", Scenes.Make("Tuft", scene.transform, new Vector3(Scenes.PlayerStart.x + 33, 0)).transform);
		});
		Run.Frames(1);
		// After one frame the nearer grass has alpha 0.5 and the farther one 0.25, each to two
		// decimals.
		Assert.Equal(0.5f, scene.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color.a, 2);
		Assert.Equal(0.25f, scene.transform.GetChild(1).GetChild(0).GetComponent<SpriteRenderer>().color.a, 2);
		NoException();
	}

	/// <summary>
	/// The NPC starts disabled, so the tests can see the cutscene turn it on when it finishes.
	/// </summary>
	static NPC Npc(GameObject go)
	{
		var npc = go.AddComponent<NPC>();
		npc.talkings = new List<string> { "*Hi." };
		npc.xwidth = 8;
		npc.enabled = false;
		return npc;
	}

	[Fact]
	public void KappaCutscene()
	{
		KappaCutscene kappa = null;
		Run.Start(level =>
		{
			// Quest 12's first value is preset to 1. Without it, the next test finds no cutscene
			// object left once play starts.
			GameFlow.quests[12].one = 1;
			kappa = At<KappaCutscene>(200, true);
			Scenes.Sprite(kappa.gameObject);
			Npc(kappa.gameObject);
		});
		Assert.False(Run.Player.canWallClimb);

		WalkIn();
		List<string> said = Said();
		Assert.Equal(6, said.Count);
		// The third box keeps its rich-text colour tags, because Said records the raw string.
		Assert.Equal("It's a pair of <color=#65C6BBff>kappa climbing gloves</color>!!", said[2]);
		// Sixty frames after the dialogue, quest 23's first value is 1, wall climbing is granted
		// and the NPC is enabled.
		Run.Frames(60);
		Assert.Equal(1, GameFlow.quests[23].one);
		Assert.True(Run.Player.canWallClimb);
		Assert.True(kappa.GetComponent<NPC>().enabled);
		NoException();
	}

	[Fact]
	public void KappaCutsceneWaitsForNitoriThenPlaysOnlyOnce()
	{
		// With quest 12 not set, the cutscene object is already gone when the first check runs.
		Run.Start(level => At<KappaCutscene>(200, true));
		Assert.Null(Object.FindObjectOfType<KappaCutscene>());

		// With both quests preset, wall climbing is on from the start, walking through opens no
		// dialogue, and the NPC is already enabled.
		Run.Start(level => { GameFlow.quests[12].one = 1; GameFlow.quests[23].one = 1; Npc(At<KappaCutscene>(200, true).gameObject); });
		Assert.True(Run.Player.canWallClimb);
		Run.Hold("d", 90);
		Assert.Null(Object.FindObjectOfType<Dialogue>());
		Assert.True(Object.FindObjectOfType<KappaCutscene>().GetComponent<NPC>().enabled);
	}

	/// <summary>
	/// Trigger at 200, a child marker at 260, a damageable one-health monster at 300, and a Kero
	/// object whose Animator starts disabled so the test can see the scene enable it.
	/// </summary>
	static KeroCutscene1 Kero1()
	{
		var scene = At<KeroCutscene1>(200, true);
		scene.child = Scenes.Make("Child", null, new Vector3(260, 40)).transform;
		var monster = Scenes.Make("Monster", null, new Vector3(300, 40));
		var enemy = monster.AddComponent<Enemy>();
		enemy.sprite = Art("Sprite", monster.transform).transform;
		enemy.startingHealth = 1;
		enemy.takeDamage = true;
		scene.monster = monster.transform;
		scene.kero = Art("Kero").transform;
		scene.kero.gameObject.AddComponent<Animator>().enabled = false;
		return scene;
	}

	[Fact]
	public void KeroCutscene1()
	{
		KeroCutscene1 scene = null;
		Run.Start(level => scene = Kero1());

		WalkIn();
		// Entering raises the camera's maxY to 1990; 60 frames after the scene it is back to 600.
		Assert.Equal(1990, Camera.maxY);
		// Said waits 150 quiet frames here instead of 60, so a longer gap between boxes does not
		// end the collection early.
		Assert.Equal(new[] { "Bamboo cutscene: line 1.", "Bamboo cutscene: line 2.", "Bamboo cutscene: line 3.", "Bamboo cutscene: line 4.", "Bamboo cutscene: line 5.", "Bamboo cutscene: line 6." }, Said(150));
		// Compared with == so the destroyed monster counts as null.
		Assert.True(scene.monster == null);
		Animator kero = scene.kero.GetComponent<Animator>();
		Assert.True(kero.enabled);
		Assert.Equal("SuwaScene3", kero.state);
		Run.Frames(60);
		Assert.Equal(600, Camera.maxY);
		Assert.Equal(1, GameFlow.quests[7].one);
		NoException();
	}

	[Fact]
	public void KeroCutscene1OnceSeenLeavesTheMonsterGoneAndKeroWaiting()
	{
		KeroCutscene1 scene = null;
		// With quest 7 preset, walking through plays nothing, yet the monster is still removed and
		// the Kero animator ends in SuwaScene4.
		Run.Start(level => { GameFlow.quests[7].one = 1; scene = Kero1(); });
		Run.Hold("d", 90);
		Assert.True(scene.monster == null);
		Assert.Equal("SuwaScene4", scene.kero.GetComponent<Animator>().state);
		Assert.Null(Object.FindObjectOfType<Dialogue>());
	}

	[Fact]
	public void KeroCutscene2()
	{
		KeroCutscene2 scene = null;
		Run.Start(level =>
		{
			scene = At<KeroCutscene2>(200, true);
			scene.kero = Art("Kero").transform;
			scene.kero.gameObject.AddComponent<Animator>();
		});

		WalkIn();
		// maxY is 515 while this scene plays and 600 after 80 more frames.
		Assert.Equal(515, Camera.maxY);
		List<string> said = Said();
		Assert.Equal(6, said.Count);
		Assert.Equal("..!!", said[3]);
		Assert.Equal("SuwaScene2-2", scene.kero.GetComponent<Animator>().state);
		Run.Frames(80);
		Assert.Equal(600, Camera.maxY);
		Assert.Equal(1, GameFlow.quests[8].one);
		NoException();
	}

	[Fact]
	public void KeroCutscene2IsGoneOnceSeen()
	{
		KeroCutscene2 scene = null;
		Run.Start(level =>
		{
			// With quest 8 preset, the Kero object is destroyed, no dialogue opens and maxY stays
			// 600.
			GameFlow.quests[8].one = 1;
			scene = At<KeroCutscene2>(200, true);
			scene.kero = Art("Kero").transform;
		});
		Run.Hold("d", 90);
		Assert.True(scene.kero == null);
		Assert.Null(Object.FindObjectOfType<Dialogue>());
		Assert.Equal(600, Camera.maxY);
	}

	[Fact]
	public void KeroCutscene3()
	{
		KeroCutscene3 scene = null;
		Run.Start(level =>
		{
			scene = At<KeroCutscene3>(200, true);
			scene.keroholder = Scenes.Make("KeroHolder", null, new Vector3(260, 40)).transform;
			scene.kero = Art("Kero", scene.keroholder).transform;
			scene.kero.gameObject.AddComponent<Animator>();
		});

		WalkIn();
		// Entering sets maxY to 155 and flips the holder to x scale -1.
		Assert.Equal(155, Camera.maxY);
		Assert.Equal(-1, scene.keroholder.localScale.x);
		List<string> said = Said();
		Assert.Equal(8, said.Count);
		Assert.Equal("Attention, Tengu of the caves!", said[4]);
		Assert.Equal("SuwaScene3-2", scene.kero.GetComponent<Animator>().state);
		// Here maxY is already back to 600 when the last box closes, before any further frames
		// run.
		Assert.Equal(600, Camera.maxY);
		Run.Frames(80);
		Assert.Equal(1, GameFlow.quests[25].one);
		NoException();
	}

	/// <summary>
	/// The Kero object at 260 carries a disabled NPC that the scene enables at its end.
	/// </summary>
	static MoriyaCutscene Moriya()
	{
		var scene = At<MoriyaCutscene>(200, true);
		scene.kero = Art("Kero").transform;
		scene.kero.position = new Vector3(260, 40);
		Npc(scene.kero.gameObject);
		return scene;
	}

	[Fact]
	public void MoriyaCutscene()
	{
		MoriyaCutscene scene = null;
		Run.Start(level =>
		{
			// Quests 19 and 22 are both preset. The next test shows that 19 alone removes the Kero
			// object, plays nothing and leaves quest 26 at 0.
			GameFlow.quests[19].one = 1;
			GameFlow.quests[22].one = 1;
			scene = Moriya();
		});

		WalkIn();
		Assert.Equal(822, Camera.maxY);
		List<string> said = Said();
		Assert.Equal(6, said.Count);
		Assert.Equal("The path to tommorow lies here.", said.Last());
		// maxY is restored and quest 26 set as soon as the last box closes.
		Assert.Equal(600, Camera.maxY);
		Assert.Equal(1, GameFlow.quests[26].one);
		Run.Frames(60);
		Assert.True(scene.kero.GetComponent<NPC>().enabled);
		NoException();
	}

	[Fact]
	public void MoriyaCutsceneNeedsBothTheCrowAndTheChallenger()
	{
		MoriyaCutscene scene = null;
		Run.Start(level => { GameFlow.quests[19].one = 1; scene = Moriya(); });
		Run.Hold("d", 90);
		Assert.True(scene.kero == null);
		Assert.Null(Object.FindObjectOfType<Dialogue>());
		Assert.Equal(0, GameFlow.quests[26].one);
	}

	/// <summary>A GenericCutscene trigger at x 200 that pans from (100, 100) to (300, endY); walks in until it stops the player.</summary>
	static void PanIn(int time, int endY)
	{
		Run.Start(level =>
		{
			var pan = At<GenericCutscene>(200, true);
			pan.startX = 100;
			pan.startY = 100;
			pan.endX = 300;
			pan.endY = endY;
			pan.time = time;
		});

		// Stops on the first frame Player.stopped is true, meaning the trigger has taken control,
		// or after 200 frames.
		for (int i = 0; i < 200 && !Run.Player.stopped; i++) Run.Hold("d", 1);
	}

	[Fact]
	public void GenericCutscene()
	{
		PanIn(4, 200);
		// Right after the trigger, time is stopped and minX is pinned at startX 100. 120 frames
		// later minX lies between the start and end x, and equals maxX, so the view is locked to
		// one x.
		Assert.Equal(0, GameFlow.Instance.timeScale);
		Assert.Equal(100, Camera.minX);
		Run.Frames(120);
		Assert.InRange(Camera.minX, 110, 290);
		Assert.Equal(Camera.minX, Camera.maxX);
		// Once time resumes, the limits return to 0 to 800 across and 600 up, and 15 frames later
		// the player is free.
		Assert.True(Engine.StepUntil(() => GameFlow.Instance.timeScale == 1, 300));
		Assert.Equal(0, Camera.minX);
		Assert.Equal(800, Camera.maxX);
		Assert.Equal(600, Camera.maxY);
		Run.Frames(15);
		Assert.False(Run.Player.stopped);
		NoException();
	}

	[Theory]
	[InlineData(2, 200)] // the default time leaves no time to pan: one step
	[InlineData(4, 110)] // a span shorter than the 20 steps
	public void GenericCutsceneEndsWithItsDefaultTimeOrAShortSpan(int time, int endY)
	{
		PanIn(time, endY);
		// Both rows must still end within 400 frames and restore maxX.
		Assert.True(Engine.StepUntil(() => GameFlow.Instance.timeScale == 1, 400));
		Assert.Equal(800, Camera.maxX);
		NoException();
	}

	[Fact]
	public void SuwaStart()
	{
		SuwaStart suwa = null;
		// Made before Run.Start so the test holds the sprite it later compares against.
		Sprite newbg = Scenes.Blank(64, 64);
		Run.Start(level =>
		{
			// Added to the level's own NPC object instead of being placed with At.
			suwa = GameObject.Find("NPC").AddComponent<SuwaStart>();
			suwa.bg = Art("Background").transform;
			suwa.newbg = newbg;
			suwa.suwasprite = Scenes.Blank();
			suwa.kanablocks = Scenes.Make("KanakoBlocks").transform;
			suwa.suwablocks = Scenes.Make("SuwakoBlocks").transform;
			// The suwablocks start inactive while the kanablocks stay active; the scene swaps
			// them.
			suwa.suwablocks.gameObject.SetActive(false);
			suwa.kanako = Art("Kanako").transform;
		});

		// Walk 20 frames and click once. The two boxes are then collected without the time check,
		// since this conversation does not stop gameplay time.
		Run.Hold("d", 20);
		Run.Hold("mouse0", 1);
		Assert.Equal(2, Said(stopped: false).Count);
		Run.Frames(90);
		// After 90 frames the component is destroyed and compares equal to null, yet its fields
		// still reach the objects it changed, which the checks below read.
		Assert.True(suwa == null);
		Assert.Equal(newbg, suwa.bg.GetComponent<SpriteRenderer>().sprite);
		// Those checks: the background at local (11, 27, 0) with the new sprite, block sets
		// swapped, the kanako object hidden, maxY 1320 and the spell card title shown.
		Assert.Equal(new Vector3(11, 27, 0), suwa.bg.localPosition);
		Assert.False(suwa.kanablocks.gameObject.activeSelf);
		Assert.True(suwa.suwablocks.gameObject.activeSelf);
		Assert.False(suwa.kanako.gameObject.activeSelf);
		Assert.Equal(1320, Camera.maxY);
		Assert.Equal("Native God ~Creation of a Country~", GUIHelper.Instance.SpellcardName.GetComponent<Text>().text);
		NoException();
	}
}
