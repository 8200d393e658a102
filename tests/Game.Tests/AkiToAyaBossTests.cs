/*
 * Plays each boss fight through the engine, from what starts it through every stage to the state
 * its defeat leaves, and checks that bosses already beaten or not yet due start no fight. Each
 * test hands StartIn or Run.Start a builder that adds a boss with its walls, prefabs and scenery
 * while a level is built. The builder keeps the boss in a static field, which the next build
 * overwrites. Tests then step frames with held keys and clicks, check with Strike that a hit costs
 * one health, end each stage with Drain, and use Fired and Count to see what each stage spawns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Play;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Each boss's fight as its scene holds it, from the talk that starts it to its end.</summary>
public class AkiToAyaBossTests
{
	/// <summary>
	/// The music player is the AudioSource on the PersistentDataManager instance; tests tell the
	/// fight by its clip name, such as akiTheme during Aki's fight and music1 after it.
	/// </summary>
	static AudioSource Music { get { return PersistentDataManager.Instance.GetComponent<AudioSource>(); } }
	/// <summary>
	/// Tests take this renderer's enabled flag as the sign that a boss fight is on: each fight
	/// asserts it on once it starts and off after the defeat.
	/// </summary>
	static SpriteRenderer Healthbar { get { return GUIHelper.Instance.healthbar.GetComponent<SpriteRenderer>(); } }
	/// <summary>
	/// The spell card name's text, compared to a translated line such as farmland_aki_6 or, for
	/// Aya, a fixed English name.
	/// </summary>
	static string Spellcard { get { return GUIHelper.Instance.SpellcardName.GetComponent<UnityEngine.UI.Text>().text; } }

	/// <summary>Starts the game, then loads the level the boss lives in; build adds the boss's objects to that level only.</summary>
	static void StartIn(string level, Action build)
	{
		// The builder runs only when the level with the wanted name is built, so any other level
		// built stays without the boss; StartIn("FarmlandLevel", BuildAki) builds Aki only there.
		Run.Start(l => { if (l == level) build(); });
		// Seeding Random with 1 makes the patterns repeat from run to run, which exact counts such
		// as 15 GoldBullets rely on.
		UnityEngine.Random.InitState(1);
		// When GameFlow.level already names the wanted level, its builder has run and no second
		// load is made.
		if (level == GameFlow.level) return;
		GameFlow.Instance.LoadScene(level);
		// Steps at most 600 frames until the level is active and the fade has ended; the result is
		// not asserted, so a load that never finishes shows up in the asserts after it.
		Engine.StepUntil(() => SceneManager.GetActiveScene().name == level && !ScreenFader.IsFading, 600);
	}

	/// <summary>Clicks until no dialogue is left on screen.</summary>
	static void ClickThrough(int clicks = 80)
	{
		while (Object.FindObjectOfType<Dialogue>() != null && clicks-- > 0) Run.Hold("mouse0", 1);
		// Each pass holds the left button for one frame while a Dialogue exists, for at most
		// clicks passes (80 by default); a dialogue still open after that fails the test here.
		Assert.Null(Object.FindObjectOfType<Dialogue>());
	}

	/// <summary>
	/// The fights move the camera handler's maxX, for example to 1810 for the frog and back to 800
	/// once it is beaten.
	/// </summary>
	static CameraHandler Cam { get { return GameFlow.Instance.cameraHandler.GetComponent<CameraHandler>(); } }

	static bool Talking { get { return Object.FindObjectOfType<Dialogue>() != null; } }

	/// <summary>
	/// Only objects named prefab + "(Clone)" count, the name Unity gives an instantiated copy.
	/// </summary>
	static int Count(string prefab) { return Object.FindObjectsOfType<Transform>().Count(t => t.name == prefab + "(Clone)"); }

	/// <summary>A strike of the umbrella aimed at the boss, once the player may move again and has walked up to it; tells the health it took.</summary>
	static int Strike(Enemy target)
	{
		// Waits 12 frames first, then walks toward the boss two frames at a time, holding d or a
		// by which side it is on, until within 25 units or after 30 steps (60 frames).
		Run.Frames(12);
		for (int n = 0; n < 30 && Mathf.Abs(target.transform.position.x - Run.PlayerPos.x) > 25; n++)
			Run.Hold(target.transform.position.x > Run.PlayerPos.x ? "d" : "a", 2);
		int before = target.GetHealth();
		// The mouse is put on the boss's screen position so the click aims at it.
		Input.mousePosition = Camera.main.WorldToScreenPoint(target.transform.position);
		// Three frames of click, then 20 frames before health is read again; each fight expects
		// exactly 1 lost.
		Run.Hold("mouse0", 3);
		Run.Frames(20);
		return before - target.GetHealth();
	}

	/// <summary>Runs frames and tells the most copies of the prefab that were out at once.</summary>
	static int Fired(string prefab, int frames)
	{
		// Samples the count after each frame and keeps the highest, so a burst of 15 bullets out
		// together reads 15 even if they are gone by the last frame.
		int most = 0;
		for (int i = 0; i < frames; i++) { Run.Frames(1); most = Math.Max(most, Count(prefab)); }
		return most;
	}

	/// <summary>Takes the boss's current stage to zero health and lets it react.</summary>
	static void Drain(Enemy boss, int frames = 2)
	{
		// The boss's own code then sees zero and moves on; tests pass longer waits, such as 200 or
		// 400 frames, where a stage change plays out before the next check.
		boss.SetHealth(0);
		Run.Frames(frames);
	}

	/// <summary>
	/// Debug.LogException writes lines starting with "Exception: ", so any exception logged during
	/// the test fails it here.
	/// </summary>
	static void NoExceptions() { Assert.DoesNotContain(Debug.Logged, l => l.Contains("Exception")); }

	/// <summary>The boss body: a sprite child with its animator, a trigger box and a body, and its Enemy.</summary>
	static GameObject Boss(string name, Vector3 pos, int health, bool npc = false, bool solid = false)
	{
		// The root at pos with no parent; the sprite made next is its first child, which the
		// builders read back with GetChild(0).
		var boss = Scenes.Make(name, null, pos);
		var sprite = Scenes.Make("EnemySprite", boss.transform);
		sprite.AddComponent<Animator>();
		Scenes.Sprite(sprite, 32, 32);
		var body = boss.AddComponent<Rigidbody2D>();
		// Gravity off, so the boss keeps its height until its own code changes gravityScale, as
		// Aya's dive sets it to 40.
		body.gravityScale = 0;
		body.mass = 1000;
		// The last argument is !solid, so a solid boss such as Mokou, Hina or the frog gets a box
		// that is not the trigger the others have.
		Scenes.Box(boss, 20, 30, !solid);
		var enemy = boss.AddComponent<Enemy>();
		enemy.sprite = sprite.transform;
		enemy.startingHealth = health;
		// destroyOnDeath off keeps the object when health reaches zero, which the staged fights
		// need; the frog and shrine tests still expect those bosses removed on defeat.
		enemy.destroyOnDeath = false;
		// doesDamage stays off unless a builder or the fight turns it on, as BuildFrog does and
		// the shrine's arms do while they strike.
		enemy.doesDamage = false;
		// An NPC boss gets two lines to say when the player talks to it.
		if (npc) boss.AddComponent<NPC>().talkings = new List<string> { "*So you came.", "*Then fight me!" };
		return boss;
	}

	static Transform Prefab(string name, bool bullet = false, bool body = false)
	{
		// A prefab with an 8 by 8 sprite; body adds a Rigidbody2D and bullet a Bullet component.
		var p = Scenes.Prefab(name);
		Scenes.Sprite(p, 8, 8);
		if (body) p.AddComponent<Rigidbody2D>();
		if (bullet) p.AddComponent<Bullet>();
		return p.transform;
	}

	static Transform Wall(string name, float x)
	{
		// Placed at height 64 on the Solid layer, with a 16 by 80 box that starts disabled, so it
		// blocks nothing until the fight enables it; tests read that collider to see the arena
		// closed or open.
		var wall = Scenes.Make(name, null, new Vector3(x, 64));
		wall.layer = Scenes.Solid;
		Scenes.Box(wall, 16, 80).enabled = false;
		return wall.transform;
	}

	// ---- Aki ----

	static Aki aki;
	/// <summary>
	/// Set by BuildAki; like the other boss fields, each build overwrites it.
	/// </summary>
	static Harvester harvester;

	static void BuildAki()
	{
		// Aki stands at x 200 between walls at x 8 and 330, with 20 health and two lines of NPC
		// talk.
		var go = Boss("Aki", new Vector3(200, 40), 20, true);
		aki = go.AddComponent<Aki>();
		aki.sprite = go.transform.GetChild(0);
		aki.wall1 = Wall("Wall1", 8);
		aki.wall2 = Wall("Wall2", 330);
		var shizuha = Scenes.Make("Shizuha");
		Scenes.Sprite(shizuha).enabled = false;
		shizuha.AddComponent<Animator>();
		aki.shizuha = shizuha.transform;
		// The clip's name, akiTheme, is what Music must show during the fight.
		aki.bossbg = Scenes.Clip("akiTheme", 60);
		aki.spellcardFace = Scenes.Blank();
		aki.goldbullet = Prefab("GoldBullet", false, true);
		aki.leavesbullet = Prefab("LeavesBullet", false, true);
		aki.harvestbullet = Prefab("HarvestBullet", true);
		aki.grapebullet = Prefab("GrapeBullet", true);
		aki.indicator = Prefab("Indicator");
		aki.streak = Prefab("Streak");
		// Aki starts hidden; the harvester's talk about the crops brings her in, which the test
		// checks after 90 frames.
		go.SetActive(false);

		// The harvester stands at x 20 with one line, farmland_npc4_1, and holds Aki, the Dark
		// overlay and a campfire that starts hidden.
		var h = Scenes.Make("Harvester", null, new Vector3(20, 40));
		Scenes.Sprite(h, 16, 32);
		h.AddComponent<NPC>().talkings = new List<string> { "farmland_npc4_1" };
		harvester = h.AddComponent<Harvester>();
		harvester.aki = go.transform;
		harvester.dark = Scenes.Sprite(Scenes.Make("Dark"), 480, 270).transform;
		harvester.campfire = Scenes.Make("Campfire").transform;
		harvester.campfire.gameObject.SetActive(false);
		aki.harvester = h.transform;
	}

	[Fact]
	public void AkiFightRunsFromTheHarvestFestivalToHerDefeat()
	{
		// quests[1] at 1 with quests 2 to 4 at 1 is the state in which the harvester's talk moves
		// quest 1 on to 3; her defeat then sets it to 4.
		StartIn("FarmlandLevel", BuildAki);
		GameFlow.quests[1].one = 1;
		GameFlow.quests[2].one = GameFlow.quests[3].one = GameFlow.quests[4].one = 1;
		// An invincibility timer far longer than any test, so the fight cannot end with the player
		// beaten.
		Run.Player.invincibleTimer = 1e6f;

		// The harvester hears of the three crops, and Aki comes down to the campfire.
		Run.Hold("mouse0", 1);
		// One click has opened the harvester's talk; ClickThrough reads it to the end.
		ClickThrough();
		Run.Frames(90);
		Assert.Equal(3, GameFlow.quests[1].one);
		Assert.True(aki.gameObject.activeSelf);
		Assert.True(aki.wall1.GetComponent<BoxCollider2D>().enabled);

		// Seventy frames of walking right bring the player up to Aki, where a click opens her
		// challenge.
		Run.Hold("d", 70);
		Run.Hold("mouse0", 1);
		ClickThrough();
		Assert.Equal("akiTheme", Music.clip.name);
		Assert.True(Healthbar.enabled);
		Enemy enemy = aki.GetComponent<Enemy>();
		Assert.Equal(1, Strike(enemy));

		// Exactly 15 GoldBullets out at once in the first stage; with Random seeded to 1 the count
		// repeats.
		Assert.Equal(15, Fired("GoldBullet", 100));
		Drain(enemy);
		// Each Drain ends a stage: harvest bullets (40 or more), then the spell card
		// farmland_aki_6, grape bullets (15 or more) and leaves bullets (exactly 30).
		Assert.True(Fired("HarvestBullet", 300) >= 40);
		Assert.Equal(Locale.Instance.Translate("farmland_aki_6"), Spellcard);
		Drain(enemy);
		Assert.True(Fired("GrapeBullet", 300) >= 15);
		Drain(enemy);
		Assert.Equal(30, Fired("LeavesBullet", 240));

		// 200 frames let the defeat finish: walls open, quest 1 reaches 4, the campfire is
		// inactive, the overlay is clear and music1 plays again.
		Drain(enemy, 200);
		Assert.False(Healthbar.enabled);
		Assert.False(aki.wall1.GetComponent<BoxCollider2D>().enabled);
		Assert.Equal(4, GameFlow.quests[1].one);
		Assert.False(harvester.campfire.gameObject.activeSelf);
		Assert.Equal(0f, harvester.dark.GetComponent<SpriteRenderer>().color.a);
		// Her talk is replaced by the two after-fight lines farmland_aki_4 and farmland_aki_5.
		Assert.Equal(new List<string> { "farmland_aki_4", "farmland_aki_5" }, aki.GetComponent<NPC>().talkings);
		Assert.Equal("music1", Music.clip.name);
		NoExceptions();
	}

	// ---- Mokou ----

	static Mokou mokou;

	static void BuildMokou()
	{
		// A solid 12-health body whose NPC, Velocity and HorizMovement are added disabled; the
		// test expects her NPC enabled again after the defeat.
		var go = Boss("Mokou", new Vector3(200, 40), 12, false, true);
		go.AddComponent<NPC>().enabled = false;
		go.AddComponent<Velocity>().enabled = false;
		go.AddComponent<HorizMovement>().enabled = false;
		go.AddComponent<TowardsPlayer>();
		mokou = go.AddComponent<Mokou>();
		mokou.sprite = go.transform.GetChild(0);
		// The hitbox is her second child, after the sprite, with its own 16 by 28 trigger box.
		var hitbox = Scenes.Make("Hitbox", go.transform);
		Scenes.Box(hitbox, 16, 28, true);
		mokou.hitbox = hitbox.transform;
		mokou.wall1 = Wall("Wall1", 8);
		mokou.wall2 = Wall("Wall2", 330);
		mokou.wall3 = Wall("Wall3", 600);
		// Her arena, where her flights and eruptions set her down: ground whose top is at y 1561, walled at both ends.
		TewiToKanakoBossTests.Floor(-390, 410, 1561);
		TewiToKanakoBossTests.Block("Arena", -370, 1661, 40, 200);
		TewiToKanakoBossTests.Block("Arena", 390, 1661, 40, 200);
		mokou.bgmusic = Scenes.Make("BGMusic").transform;
		var lever = Scenes.Make("Lever", null, new Vector3(300, 40));
		Scenes.Sprite(lever);
		var l = lever.AddComponent<Lever>();
		// Lever id 2: the defeat sets GameFlow.switches[2] to 1 and shows the lever's right
		// sprite.
		l.id = 2;
		l.left = Scenes.Blank();
		l.right = Scenes.Blank();
		mokou.lever = lever.transform;
		mokou.bossbg = Scenes.Clip("mokouTheme", 60);
		mokou.spellcardFace = Scenes.Blank();
		mokou.yakitori = Prefab("Yakitori", false, true);
		mokou.fireball = Prefab("Fireball", false, true);
		mokou.light = Prefab("Light");
		mokou.streak = Prefab("Streak");
		mokou.streak.gameObject.AddComponent<Animator>();
	}

	[Fact]
	public void MokouFightRunsFromHerChallengeToTheDoubleJump()
	{
		StartIn("BambooForestLevel", BuildMokou);
		Run.Player.invincibleTimer = 1e6f;
		Enemy enemy = mokou.GetComponent<Enemy>();

		// Sixty frames of walking right bring up her challenge without a click.
		Run.Hold("d", 60);
		Assert.True(Talking);
		ClickThrough();
		Assert.Equal("mokouTheme", Music.clip.name);
		Assert.Equal(0.8f, Music.volume);
		Assert.True(Healthbar.enabled);
		// A third wall, at x 600, closes alongside the usual two.
		Assert.True(mokou.wall3.GetComponent<BoxCollider2D>().enabled);
		Assert.Equal(1, Strike(enemy));

		// 200 frames to reach the yakitori stage, then 20 frames and a talk before the fireballs
		// and the spell card bamboo_mokou_19.
		Drain(enemy, 200);
		Assert.True(Fired("Yakitori", 400) > 0);
		Drain(enemy, 20);
		ClickThrough();
		Assert.True(Fired("Fireball", 700) > 0);
		Assert.Equal(Locale.Instance.Translate("bamboo_mokou_19"), Spellcard);
		// Read after the fireball stage has run 700 frames, so at least one Streak must still be
		// out.
		Assert.True(Count("Streak") > 0);
		Rigidbody2D body = mokou.GetComponent<Rigidbody2D>();
		// Struck once her flight has set her down in her arena.
		Assert.True(Engine.StepUntil(() => mokou.transform.position.y == 1576 && body.velocity == Vector2.zero, 900));
		// 400 frames to move into the light stage, whose spell card is bamboo_mokou_20.
		Drain(enemy, 400);
		Assert.True(Fired("Light", 300) > 0);
		Assert.Equal(Locale.Instance.Translate("bamboo_mokou_20"), Spellcard);
		// Each eruption drops her back into her arena, where she is struck again.
		Assert.True(Engine.StepUntil(() => mokou.GetComponent<BoxCollider2D>().enabled && body.velocity.y == 0, 300));
		// 1576 is the floor top at 1561 plus 15, half of the 30-high box Boss gives her; the last
		// argument rounds both to one decimal place.
		Assert.Equal(1576, mokou.transform.position.y, 1);

		// The final blow mid-eruption, while her body's collider is off.
		Assert.True(Engine.StepUntil(() => !mokou.GetComponent<BoxCollider2D>().enabled, 600));
		// The defeat turns her body collider back on even when it lands mid-eruption.
		Drain(enemy, 20);
		Assert.True(mokou.GetComponent<BoxCollider2D>().enabled);
		Assert.False(Healthbar.enabled);
		Assert.Equal(1, GameFlow.switches[2]);
		Assert.Same(mokou.lever.GetComponent<Lever>().right, mokou.lever.GetComponent<SpriteRenderer>().sprite);
		// After 100 frames her parting talk opens; once it is read, quest MOKOU is 1 and the
		// player can double jump.
		Run.Frames(100);
		ClickThrough();
		Assert.Equal(1, GameFlow.quests[(int)Quest.MOKOU].one);
		Assert.True(Run.Player.canDoubleJump);
		// 240 frames later she is an NPC again, resting at 1576, and music0 plays.
		Run.Frames(240);
		Assert.True(mokou.GetComponent<NPC>().enabled);
		Assert.Equal(1576, mokou.transform.position.y, 1);
		Assert.Equal("music0", Music.clip.name);
		// Put 20 to her right and clicked, the player gets her first after-fight line,
		// bamboo_mokou_12, in the Dialogue's text.
		GameFlow.Instance.player.position = mokou.transform.position + new Vector3(20, 0);
		Run.Hold("mouse0", 1);
		Run.Frames(60);
		Assert.Equal(Locale.Instance.Translate("bamboo_mokou_12"), Object.FindObjectOfType<Dialogue>().text.GetComponent<UnityEngine.UI.Text>().text);
		NoExceptions();
	}

	// ---- GiantFrog ----

	static GiantFrog frog;

	static void BuildFrog()
	{
		// The frog sits at y 44, solid, and both takes and does damage from the start; its head is
		// the sprite child.
		var go = Boss("GiantFrog", new Vector3(200, 44), 10, false, true);
		go.GetComponent<Enemy>().takeDamage = go.GetComponent<Enemy>().doesDamage = true;
		go.AddComponent<TowardsPlayer>();
		frog = go.AddComponent<GiantFrog>();
		frog.head = go.transform.GetChild(0);
		frog.wall1 = Wall("Wall1", 8);
		frog.wall2 = Wall("Wall2", 330);
		// The grave at x 200 starts hidden and shows on the frog's defeat, or at once when quest
		// 10 says it was already beaten.
		frog.grave = Scenes.Make("Grave", null, new Vector3(200, 32)).transform;
		frog.grave.gameObject.SetActive(false);
		frog.streak = Prefab("Streak");
		frog.tongue = Prefab("Tongue");
		frog.tongue.gameObject.AddComponent<LineRenderer>();
		frog.tongue.gameObject.AddComponent<GiantFrogTongue>();
		frog.tongue.gameObject.AddComponent<Destroyer>();
		frog.tongue.gameObject.AddComponent<DestroyAfter>().time = 0.5f;
	}

	[Fact]
	public void GiantFrogFightRunsFromItsAmbushToItsGrave()
	{
		StartIn("BambooForestLevel", BuildFrog);
		Run.Player.invincibleTimer = 1e6f;
		Enemy enemy = frog.GetComponent<Enemy>();

		// Ten frames of walking already spring the ambush: the arena closes, the health bar shows
		// and maxX goes to 1810.
		Run.Hold("d", 10);
		Assert.True(frog.wall1.GetComponent<BoxCollider2D>().enabled);
		Assert.True(Healthbar.enabled);
		Assert.Equal(1810, Cam.maxX);
		Assert.True(Fired("Tongue", 150) > 0);
		Assert.Equal(1, Strike(enemy));

		Drain(enemy);
		// A destroyed object compares equal to null under Unity's == while its C# fields, such as
		// grave, stay readable; the test counts on both.
		Assert.True(frog == null);
		Assert.True(Count("PixelDeath") > 0);
		Assert.True(frog.grave.gameObject.activeSelf);
		// quests[10] at 1 marks the frog beaten, the state
		// GiantFrogAlreadyBeatenLeavesOnlyItsGrave starts from.
		Assert.Equal(1, GameFlow.quests[10].one);
		Assert.False(frog.wall2.GetComponent<BoxCollider2D>().enabled);
		Assert.False(Healthbar.enabled);
		Assert.Equal(800, Cam.maxX);
		NoExceptions();
	}

	// ---- ShrineMonster ----

	static ShrineMonster shrine;

	static Enemy Part(string name, Transform parent, Vector3 local)
	{
		// A child part at a local offset with a 16 by 16 trigger box and its own Enemy with
		// doesDamage off.
		var go = Scenes.Make(name, parent, local);
		Scenes.Sprite(go, 16, 16);
		Scenes.Box(go, 16, 16, true);
		var e = go.AddComponent<Enemy>();
		e.sprite = go.transform;
		e.doesDamage = false;
		return e;
	}

	static void BuildShrine()
	{
		var rig = Scenes.Make("ShrineMonsterRig", null, new Vector3(20, 40));
		// Placed at local zero under a rig at (20, 40), so its world position is the rig's; the
		// test later expects the whole rig gone.
		var go = Boss("ShrineMonster", Vector3.zero, 30, true);
		go.transform.SetParent(rig.transform, false);
		// Kinematic, so forces and gravity do not move the body.
		go.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
		shrine = go.AddComponent<ShrineMonster>();
		// Three feet in a row at local y -10 and two arms at x -30 and 30, each its own Enemy; the
		// arms' doesDamage turns on while they strike.
		shrine.foot1 = Part("Foot1", go.transform, new Vector3(-20, -10)).transform;
		shrine.foot2 = Part("Foot2", go.transform, new Vector3(0, -10)).transform;
		shrine.foot3 = Part("Foot3", go.transform, new Vector3(20, -10)).transform;
		shrine.arm1 = Part("Arm1", go.transform, new Vector3(-30, 10)).transform;
		shrine.arm2 = Part("Arm2", go.transform, new Vector3(30, 10)).transform;
		shrine.head = go.transform.GetChild(0);
		// The head animator starts off; waking the monster turns it on.
		shrine.head.gameObject.GetComponent<Animator>().enabled = false;
		shrine.wall = Wall("Wall1", 8);
		shrine.wall2 = Wall("Wall2", 330);
		shrine.indicator = Prefab("Indicator");
		shrine.indicator.gameObject.AddComponent<Destroyer>();
		shrine.indicator.gameObject.AddComponent<DestroyAfter>().time = 1f;
	}

	[Fact]
	public void ShrineMonsterFightRunsFromTheShrineToQuestThree()
	{
		StartIn("BambooForestLevel", BuildShrine);
		// quests[0] at 2 is the value the tests wake it with; at 1 it stays asleep and at 3 it is
		// gone on the next load.
		GameFlow.quests[0].one = 2;
		Run.Player.invincibleTimer = 1e6f;
		Enemy enemy = shrine.GetComponent<Enemy>();
		Transform rig = shrine.transform.parent;

		Run.Hold("mouse0", 1);
		ClickThrough();
		Assert.True(shrine.wall.GetComponent<BoxCollider2D>().enabled);
		Assert.True(shrine.head.GetComponent<Animator>().enabled);
		Assert.Equal(5430, Cam.maxX);
		Assert.True(Fired("Indicator", 200) > 0);
		Assert.True(enemy.takeDamage);
		Assert.Equal(1, Strike(enemy));

		// Health is set to 10 before the arm check; slapped records whether either arm had
		// doesDamage on in any of 200 frames.
		enemy.SetHealth(10);
		bool slapped = false;
		for (int i = 0; i < 200; i++) { Run.Frames(1); slapped |= shrine.arm1.GetComponent<Enemy>().doesDamage || shrine.arm2.GetComponent<Enemy>().doesDamage; }
		Assert.True(slapped);

		Drain(enemy);
		// The defeat destroys the whole rig, sets quest 0 to 3, hides the health bar, restores
		// maxX 800 and shows a QuestComplete.
		Assert.True(rig == null);
		Assert.Equal(3, GameFlow.quests[0].one);
		Assert.False(Healthbar.enabled);
		Assert.Equal(800, Cam.maxX);
		Assert.True(Count("QuestComplete") > 0);
		NoExceptions();
	}

	// ---- Iku ----

	static Iku iku;

	static void BuildIku()
	{
		// Registered so a load of Music/iku finds a clip named iku, which the test expects as the
		// music; the Resources stub gives null for paths not registered.
		Resources.Assets["Music/iku"] = Scenes.Clip("iku", 60);
		var go = Boss("Iku", new Vector3(200, 40), 10);
		var npc = go.AddComponent<NPC>();
		npc.talkings = new List<string>();
		npc.enabled = false;
		iku = go.AddComponent<Iku>();
		iku.sprite = go.transform.GetChild(0);
		iku.Wall1 = Wall("Wall1", 8);
		// Her walls start as inactive objects, Wall1 with its collider already on, and the fight
		// shows them by activating the objects rather than enabling colliders.
		iku.Wall1.GetComponent<BoxCollider2D>().enabled = true;
		iku.Wall1.gameObject.SetActive(false);
		iku.Wall2 = Wall("Wall2", 330);
		iku.Wall2.gameObject.SetActive(false);
		iku.spellcardFace = Scenes.Blank();
		iku.SkyBg = Scenes.Sprite(Scenes.Make("SkyBg"), 480, 270).transform;
	}

	[Fact]
	public void IkuFightRunsFromHerStressToBecomingAnNpc()
	{
		StartIn("TenshiLevel", BuildIku);
		Run.Player.invincibleTimer = 1e6f;
		Enemy enemy = iku.GetComponent<Enemy>();

		// Thirty frames of walking right bring her talk.
		Run.Hold("d", 30);
		Assert.True(Talking);
		ClickThrough();
		Assert.True(iku.Wall1.gameObject.activeSelf);
		Assert.True(iku.Wall2.gameObject.activeSelf);
		Assert.Equal("iku", Music.clip.name);
		Assert.True(Healthbar.enabled);
		Assert.Equal(3070, Cam.maxX);
		Assert.Equal(1, Strike(enemy));

		// Her closing line clicked away at once: the quest's disable comes before NoDamage's 1.2 s are out.
		Drain(enemy);
		Assert.False(Healthbar.enabled);
		ClickThrough();
		Assert.False(iku.Wall1.gameObject.activeSelf || iku.Wall2.gameObject.activeSelf);
		Assert.Equal(800, Cam.maxX);
		// After 120 frames she is an NPC that neither deals nor takes damage, talking is allowed
		// again and music3 plays.
		Run.Frames(120);
		Assert.True(iku.GetComponent<NPC>().enabled);
		Assert.False(enemy.doesDamage || enemy.takeDamage);
		Assert.True(GameFlow.Instance.canTalk);
		Assert.Equal("music3", Music.clip.name);
		NoExceptions();
	}

	// ---- Hina ----

	static Hina hina;

	static Transform Particles(string name, Transform parent)
	{
		// A child with a ParticleSystem, for Hina's particles, absorb and desorb fields.
		var go = Scenes.Make(name, parent);
		go.AddComponent<ParticleSystem>();
		return go.transform;
	}

	static void BuildHina()
	{
		// Hina at x 240 with 20 health, solid, her NPC and Velocity added disabled.
		var go = Boss("Hina", new Vector3(240, 40), 20, false, true);
		go.AddComponent<NPC>().enabled = false;
		go.AddComponent<Velocity>().enabled = false;
		hina = go.AddComponent<Hina>();
		hina.sprite = go.transform.GetChild(0);
		var hitbox = Scenes.Make("Hitbox", go.transform);
		Scenes.Box(hitbox, 16, 28, true);
		hina.hitbox = hitbox.transform;
		hina.dark = Scenes.Sprite(Scenes.Make("Dark"), 480, 270).transform;
		hina.wall1 = Wall("Wall1", 8);
		hina.wall2 = Wall("Wall2", 330);
		// WallStop at x 300 closes as her scene starts; the test sees its collider on, then off
		// after the second talk.
		hina.wallstop = Wall("WallStop", 300);
		hina.particles = Particles("Particles", go.transform);
		hina.absorb = Particles("Absorb", go.transform);
		hina.desorb = Particles("Desorb", go.transform);
		hina.bossbg = Scenes.Clip("hinaTheme", 60);
		hina.spellcardFace = Scenes.Blank();
		// Two named materials with no shader; the test checks by reference that her sprite takes
		// the inverted one once her theme plays.
		hina.inverted = new Material((Shader)null) { name = "inverted" };
		hina.regularSprite = new Material((Shader)null) { name = "regular" };
		hina.streak = Prefab("Streak");
		hina.lightBullet = Prefab("LightBullet", true);
		hina.lightBullet.gameObject.AddComponent<ShrinkOut>();
		hina.darkBullet = Prefab("DarkBullet", true);
		hina.darkBullet.gameObject.AddComponent<ShrinkOut>();
		hina.darkBullet.gameObject.AddComponent<Velocity>();
		hina.darkBulletBig = Prefab("DarkBulletBig", true);
		hina.darkBulletCombo = Prefab("DarkBulletCombo", true);
		hina.blackBullet = Prefab("BlackBullet", true);
		hina.blackBulletCombo = Prefab("BlackBulletCombo", true);
		hina.typhoonPrefab = Prefab("Typhoon");
		Scenes.Sprite(Scenes.Make("Sprite", hina.typhoonPrefab));
		hina.hinadoll = Prefab("HinaDoll");
		hina.lightning = Prefab("Lightning");
		hina.light = Prefab("Light");
	}

	[Fact]
	public void HinaFightRunsFromHerMisfortuneToTheDash()
	{
		StartIn("FarmlandLevel", BuildHina);
		Run.Player.invincibleTimer = 1e6f;
		Enemy enemy = hina.GetComponent<Enemy>();

		// Twenty frames of walking right start her scene: WallStop closes and maxX goes to 5890.
		Run.Hold("d", 20);
		Assert.True(hina.wallstop.GetComponent<BoxCollider2D>().enabled);
		Assert.Equal(5890, Cam.maxX);
		ClickThrough();
		Run.Frames(130);
		ClickThrough();
		Assert.False(hina.wallstop.GetComponent<BoxCollider2D>().enabled);
		Run.Frames(70);
		Assert.Equal("hinaTheme", Music.clip.name);
		Assert.Same(hina.inverted, hina.sprite.GetComponent<SpriteRenderer>().material);
		ClickThrough();
		Assert.True(Healthbar.enabled);
		Assert.False(GameFlow.Instance.canTalk);
		Assert.Equal(1, Strike(enemy));
		// Either bullet kind counts: the most DarkBullets out at once plus the DarkBulletCombo
		// copies left at the end.
		Assert.True(Fired("DarkBullet", 200) + Count("DarkBulletCombo") > 0);

		// Draining with 300 frames reaches the typhoon stage, with one Typhoon and the spell card
		// farmland_hina_19; the next drain clears it for the BlackBulletCombo stage.
		Drain(enemy, 300);
		Assert.Equal(Locale.Instance.Translate("farmland_hina_19"), Spellcard);
		Assert.Equal(1, Count("Typhoon"));
		Drain(enemy, 300);
		Assert.Equal(0, Count("Typhoon"));
		Assert.True(Fired("BlackBulletCombo", 200) > 0);
		// Two drains, the second with 400 frames, reach the doll stage, which must show exactly
		// five HinaDolls and fire LightBullets.
		Drain(enemy, 120);
		Drain(enemy, 400);
		Assert.Equal(5, Count("HinaDoll"));
		Assert.True(Fired("LightBullet", 30) > 0);

		// The last drain removes the dolls; the talks and waits after it let her defeat play out
		// to quest 11, the dash and her one after-fight line.
		Drain(enemy, 80);
		Assert.Equal(0, Count("HinaDoll"));
		ClickThrough();
		Run.Frames(400);
		ClickThrough();
		Assert.False(Healthbar.enabled);
		Assert.False(hina.wall1.GetComponent<BoxCollider2D>().enabled);
		Run.Frames(70);
		ClickThrough();
		Run.Frames(80);
		Assert.Equal(1, GameFlow.quests[11].one);
		Assert.True(Run.Player.canDash);
		Assert.Equal(800, Cam.maxX);
		Assert.Equal(new List<string> { "farmland_hina_10" }, hina.GetComponent<NPC>().talkings);
		Assert.True(GameFlow.Instance.canTalk);
		Assert.Equal("music1", Music.clip.name);
		NoExceptions();
	}

	// ---- Aya ----

	static Aya aya;

	static Transform Platform(string name)
	{
		// A 32 by 8 solid box whose MovingPlatform nodes run from its start to 300 below, removed
		// after a DestroyAfter time of 20.
		var p = Prefab(name);
		Scenes.Box(p.gameObject, 32, 8);
		p.gameObject.layer = Scenes.Solid;
		p.gameObject.AddComponent<MovingPlatform>().localNodes = new[] { Vector3.zero, new Vector3(0, -300) };
		p.gameObject.AddComponent<Destroyer>();
		p.gameObject.AddComponent<DestroyAfter>().time = 20f;
		return p;
	}

	static void BuildAya()
	{
		// Her level is generated by GenerationAya on the camera handler's parent, which she stops and slides away.
		var level = Scenes.Make("Level");
		// Parented under Level so that GenerationAya sits on the camera handler's parent, where
		// the test looks it up.
		Object.FindObjectOfType<CameraHandler>().transform.SetParent(level.transform);
		var gen = level.AddComponent<GenerationAya>();
		// The map comes from level.json in the test data folder.
		gen.mapjson = new TextAsset(File.ReadAllText(Path.Combine(Scenes.DataFolder, "level.json")));
		gen.tiles = new Texture2D(16 * 18, 16 * 18);
		gen.collisionblock = gen.bgblock = gen.onewayblock = Prefab("AyaTile");
		// Sixty-four props, AyaProp0 to AyaProp63, fill the generator's prefab list.
		gen.prefabs = Enumerable.Range(0, 64).Select(i => Prefab("AyaProp" + i)).ToList();
		gen.levelContent = Scenes.Make("LevelContent").transform;

		// Aya at x 80 with 10 health takes damage from the start; her sprite child gets its own 16
		// by 28 trigger box.
		var go = Boss("Aya", new Vector3(80, 40), 10);
		go.GetComponent<Enemy>().takeDamage = true;
		go.AddComponent<Velocity>().enabled = false;
		aya = go.AddComponent<Aya>();
		aya.sprite = go.transform.GetChild(0);
		Scenes.Box(aya.sprite.gameObject, 16, 28, true);
		var wings = Scenes.Make("Wings", go.transform);
		wings.AddComponent<Animator>().Play("WingIdle");
		aya.wings = wings.transform;
		aya.blocks = Scenes.Make("Blocks").transform;
		aya.bossbg = Scenes.Clip("ayaTheme", 60);
		aya.spellcardFace = Scenes.Blank();
		aya.fallingblock = Platform("FallingStone");
		aya.fallingoneway = Platform("FallingOneway");
		aya.smallPlat = Platform("SmallPlat");
		aya.streak = Prefab("Streak");
		aya.indicator = Prefab("Indicator");
		aya.crowIndicator = Prefab("CrowIndicator");
		aya.feather = Prefab("Feather", true);
		aya.crow = Prefab("Crow", true);
		aya.crowbig = Prefab("CrowBig", true);
		Scenes.Make("Sprites", aya.crowbig);
		aya.ayabullet = Prefab("AyaBullet", true);
		aya.camerabullet = Prefab("CameraBullet", true);
		Scenes.Box(aya.camerabullet.gameObject, 64, 64, true);
		// The prefab's CameraBullet has spr pointing at the prefab itself and a blank flash
		// sprite.
		var camera = aya.camerabullet.gameObject.AddComponent<CameraBullet>();
		camera.spr = aya.camerabullet;
		camera.flash = Scenes.Blank();
	}

	[Fact]
	public void AyaFightRunsUpTheCollapsingMountainToTheCave()
	{
		StartIn("CaveLevel2", BuildAya);
		Run.Player.invincibleTimer = 1e6f;
		Enemy enemy = aya.GetComponent<Enemy>();
		Transform content = GameFlow.Instance.cameraHandler.parent.GetComponent<GenerationAya>().levelContent;

		// Her theme plays before any talk, so the fight begins as the level loads.
		Assert.Equal("ayaTheme", Music.clip.name);
		ClickThrough();
		Assert.True(Healthbar.enabled);
		Assert.Equal(1, Strike(enemy));
		// FallingOneway platforms appear within 60 frames of the strike.
		Assert.True(Fired("FallingOneway", 60) > 0);

		// The player climbs the falling stones above the start.
		GameFlow.Instance.player.position = new Vector3(100, 160);
		Assert.True(Fired("Indicator", 200) > 0);
		// Her chase dive: set 200 above the player, she drops about 50 in its first half second, still within reach.
		Rigidbody2D body = aya.GetComponent<Rigidbody2D>();
		Assert.True(Engine.StepUntil(() => body.gravityScale == 40, 900));
		float from = aya.transform.position.y;
		Run.Frames(30);
		// The range 30 to 100 leaves room around the drop of about 50, but fails a dive that
		// stalls or falls out of reach.
		Assert.InRange(from - aya.transform.position.y, 30, 100);
		Drain(enemy);
		// Later stages in turn: big crows within 700 frames, falling stones, then camera bullets
		// with a spell card checked as a fixed English string rather than a translated line.
		Assert.True(Fired("CrowBig", 700) > 0);
		Drain(enemy);
		Assert.True(Fired("FallingStone", 300) > 0);
		Drain(enemy, 200);
		Assert.True(Fired("CameraBullet", 300) > 0);
		Assert.Equal("Photo Sign ~The Daring Tengu Reporter~", Spellcard);
		// The level content has slid below zero by this stage.
		Assert.True(content.position.y < 0);

		// The final drain stops the generator and sets music2; after her talk, quest 19 is 1 and
		// within 300 frames the game is in CaveLevel with the player at (1823, 2048).
		Drain(enemy, 300);
		Assert.False(GameFlow.Instance.cameraHandler.parent.GetComponent<GenerationAya>().enabled);
		Assert.Equal("music2", Music.clip.name);
		ClickThrough();
		Assert.Equal(1, GameFlow.quests[19].one);
		Assert.True(Engine.StepUntil(() => SceneManager.GetActiveScene().name == "CaveLevel", 300));
		Assert.Equal(new Vector2(1823, 2048), GameFlow.playerpos);
		NoExceptions();
	}

	[Fact]
	public void AyaPutsAPlayerWhoFallsBelowTheStageBackAboveOnASmallPlatformWithAHurt()
	{
		// No invincibility here, so the hurt shows: 10 frames after being put at y -150 the player
		// has 2 health, is above y -100 and exactly one SmallPlat exists.
		StartIn("CaveLevel2", BuildAya);
		ClickThrough();
		Run.Frames(20);

		GameFlow.Instance.player.position = new Vector3(100, -150);
		Run.Frames(10);
		Assert.Equal(2, Run.Player.getHealth());
		Assert.True(Run.PlayerPos.y > -100);
		Assert.Equal(1, Count("SmallPlat"));
		NoExceptions();
	}

	[Fact]
	public void GiantFrogAlreadyBeatenLeavesOnlyItsGrave()
	{
		// The frog is built in every level loaded; quest 10 is set to 1 before BambooForestLevel
		// loads, so it meets a beaten frog.
		Run.Start(l => BuildFrog());
		GameFlow.quests[10].one = 1;
		GameFlow.Instance.LoadScene("BambooForestLevel");
		// Waits until the frog is built and its grave shown; then, as in the fight, the frog
		// compares equal to null while its grave is active.
		Engine.StepUntil(() => frog != null && frog.grave.gameObject.activeSelf, 300);
		Run.Frames(2);

		Assert.True(frog == null);
		Assert.True(frog.grave.gameObject.activeSelf);
		// Walking into its place starts no fight.
		Run.Hold("d", 20);
		Assert.False(Healthbar.enabled);
		NoExceptions();
	}

	[Fact]
	public void ShrineMonsterWakesOnlyOnceKeineSentThePlayerAndIsGoneAfterward()
	{
		StartIn("BambooForestLevel", BuildShrine);
		// At quest 0 value 1 the talk happens but the monster stays asleep: no health bar, no
		// closed wall, no damage taken.
		GameFlow.quests[0].one = 1;
		Run.Hold("mouse0", 1);
		ClickThrough();
		Run.Frames(30);
		Assert.False(Healthbar.enabled);
		Assert.False(shrine.wall.GetComponent<BoxCollider2D>().enabled);
		Assert.False(shrine.GetComponent<Enemy>().takeDamage);

		GameFlow.quests[0].one = 3;
		// At 3 the reload builds the monster again, into the static shrine field, and the test
		// waits for that new one to be destroyed.
		GameFlow.Instance.LoadScene("BambooForestLevel");
		Engine.StepUntil(() => !ScreenFader.IsFading && shrine == null, 300);
		Assert.Null(Object.FindObjectOfType<ShrineMonster>());
		NoExceptions();
	}

	[Fact]
	public void MokouAndHinaOnceBeatenStayNpcsAndStartNoFight()
	{
		// Both bosses are built in every level, with their quests already done before
		// FarmlandLevel loads.
		Run.Start(l => { BuildMokou(); BuildHina(); });
		GameFlow.quests[(int)Quest.MOKOU].one = 1;
		GameFlow.quests[11].one = 1;
		GameFlow.Instance.LoadScene("FarmlandLevel");
		Engine.StepUntil(() => SceneManager.GetActiveScene().name == "FarmlandLevel" && !ScreenFader.IsFading, 600);

		Assert.True(mokou.GetComponent<NPC>().enabled);
		Assert.Equal(new List<string> { "bamboo_mokou_12", "bamboo_mokou_13" }, mokou.GetComponent<NPC>().talkings);
		Assert.False(mokou.GetComponent<Enemy>().takeDamage || mokou.GetComponent<Enemy>().doesDamage);
		Assert.Equal(new List<string> { "farmland_hina_10" }, hina.GetComponent<NPC>().talkings);
		// Walking 60 frames right opens no talk, shows no health bar and closes no wall.
		Run.Hold("d", 60);
		Assert.False(Talking);
		Assert.False(Healthbar.enabled);
		Assert.False(hina.wall1.GetComponent<BoxCollider2D>().enabled);
		NoExceptions();
	}
}
