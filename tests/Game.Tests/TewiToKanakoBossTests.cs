/*
 * Builds each boss arena by hand inside Run.Start's level callback: bodies, walls, floors and
 * prefabs made through the Scenes helpers. It then drives the fight with Strike, Hit and Talk and
 * asserts on state strings, health bars, spawned object names, music and quest entries. Build
 * methods store each boss in a static field that the test reads afterwards. To skip long
 * stretches, tests set Enemy health to 1 before a strike and keep the player's invincibleTimer
 * high. Count finds spawned attacks by name prefix. The Kanako tests add Shift, and Play records
 * animator states in the shared seen set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Play;
using UnityEngine;
using Xunit;
using Obj = UnityEngine.Object;

/// <summary>Each fight run through the start's level builder with its scene objects.</summary>
public class TewiToKanakoBossTests
{
	/// <summary>A boss body: Rigidbody2D, BoxCollider2D, Enemy with an "EnemySprite" child (Animator, SpriteRenderer).</summary>
	static GameObject Body(string name, Vector3 pos, int w = 32, int h = 32, bool prefab = false)
	{
		// Prefab bodies ignore pos and are the only ones destroyed on death. Scene bosses stay in
		// place, where their beaten state is asserted.
		var go = prefab ? Scenes.Prefab(name) : Scenes.Make(name, null, pos);
		go.AddComponent<Rigidbody2D>().mass = 1000;
		Scenes.Box(go, w, h);
		var sprite = Scenes.Make("EnemySprite", go.transform);
		sprite.AddComponent<Animator>();
		Scenes.Sprite(sprite, w, h);
		var enemy = go.AddComponent<Enemy>();
		enemy.sprite = sprite.transform;
		enemy.destroyOnDeath = prefab;
		// A tiny horizontal knockback.
		enemy.knockback = new Vector2(0.01f, 0);
		return go;
	}

	static Transform O(string name, Transform parent = null, bool active = true)
	{
		var go = Scenes.Make(name, parent);
		go.SetActive(active);
		return go.transform;
	}

	/// <summary>A prefab with the given components; its sprite is on the root, or on a named child for the art that
	/// turns on its own (so that child, not a Bullet, hears OnBecameInvisible).</summary>
	static Transform P(string name, string child = null, params Type[] parts)
	{
		var go = Scenes.Prefab(name);
		foreach (Type t in parts) go.AddComponent(t);
		// With no child name, the 8x8 sprite goes on the root; otherwise it goes on a new child of
		// that name.
		Scenes.Sprite(child == null ? go : Scenes.Make(child, go.transform), 8, 8);
		return go.transform;
	}

	static Transform P(string name, Type part) { return P(name, null, part); }

	/// <summary>A Solid block; its collider on or off, its object active or not.</summary>
	internal static Transform Block(string name, float x, float y, float w, float h, bool on = true, bool active = true)
	{
		var go = Scenes.Make(name, null, new Vector3(x, y, 0));
		// Put on the Solid layer so bodies stand on it. `on` controls the collider and `active`
		// controls the object.
		go.layer = Scenes.Solid;
		Scenes.Box(go, w, h).enabled = on;
		go.SetActive(active);
		return go.transform;
	}

	/// <summary>Ground whose top is at y from x0 to x1, deep enough that falling bodies stay on it.</summary>
	internal static void Floor(float x0, float x1, float top) { Block("Floor", (x0 + x1) / 2, top - 200, x1 - x0, 400); }

	/// <summary>
	/// A flat curve, 10 at both ends, so DistanceVersusSpeed yields 10 for Tewi and Tenshi wherever
	/// it is sampled.
	/// </summary>
	static readonly AnimationCurve Curve = new AnimationCurve(new Keyframe(0, 10), new Keyframe(1, 10));

	/// <summary>
	/// Sets the world position, which also holds for a player that Shift has parented.
	/// </summary>
	static void Put(Vector3 world) { GameFlow.Instance.player.position = world; }

	/// <summary>Puts the player beside the target and strikes it with the umbrella, aimed at it with the mouse.</summary>
	static void Strike(Transform target)
	{
		// The player stands 25 left of the target. The mouse aims 30 right of the target, 55 right
		// of the player, so the swing points through it.
		Put(target.position + new Vector3(-25, 0, 0));
		// Input.mousePosition takes screen coordinates, so the world point is converted through
		// the game camera.
		Input.mousePosition = GameFlow.Instance.camera.GetComponent<Camera>().WorldToScreenPoint(target.position + new Vector3(30, 0, 0));
		Run.Hold("mouse0", 1);
		// 25 frames for the swing to play out before the caller checks health.
		Run.Frames(25);
	}

	/// <summary>Waits until the boss can be hurt in play and the player is free, then strikes it.</summary>
	static void Hit(Transform boss, Enemy enemy)
	{
		// Strikes after at most 900 frames whether or not the condition held. The caller's later
		// asserts show whether the hit counted.
		Engine.StepUntil(() => enemy.takeDamage && GameFlow.Instance.gameplayDeltaTime() > 0 && !Run.Player.stopped, 900);
		Run.Player.invincibleTimer = 100;
		Strike(boss);
	}

	/// <summary>Waits for a dialogue and clicks through it.</summary>
	static void Talk()
	{
		Engine.StepUntil(() => Obj.FindObjectOfType<Dialogue>() != null, 600);
		// Clicks at the centre of a 1280x720 screen.
		Input.mousePosition = new Vector3(640, 360, 0);
		// Each click holds mouse0 for 2 frames, up to 40 clicks, until no Dialogue is left.
		for (int i = 0; i < 40 && Obj.FindObjectOfType<Dialogue>() != null; i++) Run.Hold("mouse0", 2);
		Run.Frames(2);
	}

	/// <summary>
	/// Matches by prefix and counts only active objects. For example, "Linebullet" also counts
	/// "LinebulletRed", and "KanakoBullet(Clone)" counts only the spawned copies.
	/// </summary>
	static int Count(string prefix) { return Obj.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith(prefix)); }

	static string Music { get { return PersistentDataManager.Instance.GetComponent<AudioSource>().clip.name; } }

	static void NoExceptions()
	{
		// Matches "Exception" anywhere in a line and puts all matching lines in the failure
		// message.
		string found = string.Join("\n", Debug.Logged.Where(l => l.Contains("Exception")));
		Assert.True(found == "", found);
	}

	/// <summary>The Moriya scenes keep the player and camera under a level root at x -1935: the camera bounds the bosses
	/// set are local to it (Kanako's 1232 frames her x -703), and Kanako reads the player's localPosition.</summary>
	static void Shift()
	{
		// SetParent with worldPositionStays false keeps the local coordinates, so positions move
		// by -1935. For example, a player at local x 1180 stands at world x -755.
		var root = Scenes.Make("Level", null, new Vector3(-1935, 0, 0)).transform;
		GameFlow.Instance.player.SetParent(root, false);
		GameFlow.Instance.cameraHandler.SetParent(root, false);
	}

	// ---- Tewi ----

	static Tewi tewi;

	static void BuildTewi(string level)
	{
		var go = Body("Tewi", new Vector3(1000, 640, 0));
		// Gravity scale 40 and mass 2000 override the Body defaults.
		go.GetComponent<Rigidbody2D>().gravityScale = 40;
		go.GetComponent<Rigidbody2D>().mass = 2000;
		go.GetComponent<Enemy>().startingHealth = 20;
		// The NPC stays disabled during the fight, and winning must enable it with one line.
		go.AddComponent<NPC>().enabled = false;
		tewi = go.AddComponent<Tewi>();
		tewi.sprite = go.transform.Find("EnemySprite");
		tewi.streak = P("Streak");
		// Wall1 is inactive until the opening talk and inactive again after the win. Wall2 and
		// Wall3 hold the arena from the start.
		tewi.Wall1 = Block("Wall1", 870, 700, 16, 200, true, false);
		tewi.Wall2 = Block("Wall2", 860, 700, 16, 200);
		Block("Wall3", 1270, 700, 16, 200);
		// Floor centred at x 1100 and y 424, 1200 wide and 400 deep, so its top sits at y 624.
		Floor(500, 1700, 624);
		// Each bunny kind is a 16x16 prefab body, destroyed on death.
		Transform Mob(string name) { return Body(name, Vector3.zero, 16, 16, true).transform; }
		tewi.Bunny = Mob("Bunny"); tewi.GunBunny = Mob("GunBunny");
		tewi.FlyingBunny = Mob("FlyingBunny"); tewi.WarriorBunny = Mob("WarriorBunny");
		tewi.bunnies = O("Bunnies");
		tewi.DistanceVersusSpeed = Curve;
		tewi.bossbg = Scenes.Clip("tewi", 60);
	}

	[Fact]
	public void TewiFight()
	{
		Run.Start(BuildTewi);
		Enemy enemy = tewi.GetComponent<Enemy>();
		// The player stands 80 left of Tewi, and two frames later her dialogue must already be
		// open.
		Put(new Vector3(920, 640, 0));
		Run.Frames(2);
		Assert.NotNull(Obj.FindObjectOfType<Dialogue>());
		Talk();
		Assert.True(tewi.Wall1.gameObject.activeSelf);
		Assert.Equal("tewi", Music);

		float top = 0;
		// Keeps the player invincible for 720 frames while tracking Tewi's highest y, which must
		// pass 780.
		for (int i = 0; i < 720; i++) { Run.Player.invincibleTimer = 1; Run.Frames(1); top = Mathf.Max(top, tewi.transform.position.y); }
		Assert.True(top > 780, "BigJump rose to " + top);
		Assert.True(tewi.bunnies.childCount > 0);
		Engine.StepUntil(() => tewi.state == "Idle", 300);
		Strike(tewi.transform);
		// One strike does one damage, so 20 becomes 19.
		Assert.Equal(19, enemy.GetHealth());
		enemy.SetHealth(1);
		// A wave of bunnies, one a second, is under way when she falls; its first is out and solid.
		tewi.counter = 9.5f;
		Run.Frames(40);
		// Bunny positions are recorded before the killing strike so each burst can be matched to
		// one.
		List<Vector3> mobs = tewi.bunnies.Cast<Transform>().Select(t => t.position).ToList();
		Strike(tewi.transform);
		Assert.Equal("Dead", tewi.state);
		Assert.Equal(0, tewi.bunnies.childCount);
		// Each bunny bursts into pixels where it stood.
		var bursts = Obj.FindObjectsOfType<Destroyer>().Where(d => d.name.StartsWith("PixelDeath") && d.transform.childCount > 0).Select(d => d.transform.position).ToList();
		foreach (Vector3 m in mobs) Assert.Contains(bursts, b => (b - m).magnitude < 60);
		Talk();
		Run.Frames(90);
		Assert.Equal(0, tewi.bunnies.childCount);
		// After the closing talk and 90 frames, quest 27 is set, the bunnies stay gone and Tewi
		// can be talked to but not damaged.
		Assert.Equal(1, GameFlow.quests[27].one);
		Assert.True(tewi.GetComponent<NPC>().enabled);
		Assert.Equal(new List<string> { "Didya like my prank?" }, tewi.GetComponent<NPC>().talkings);
		Assert.False(enemy.takeDamage);
		Assert.False(tewi.Wall1.gameObject.activeSelf);
		NoExceptions();
	}

	// ---- Nitori ----

	static Nitori nitori;

	static void BuildNitori(string level)
	{
		var go = Body("Nitori", Vector3.zero);
		// The arena sits at 1733,1800. Her local -33,-250 puts Nitori at world 1700,1550.
		go.transform.SetParent(Scenes.Make("NitoriArena", null, new Vector3(1733, 1800, 0)).transform, false);
		go.transform.localPosition = new Vector3(-33, -250, 0);
		// She keeps her height (her jumps are drawn and she is placed by hand), or the robot's rise would carry her off.
		go.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezePositionY;
		nitori = go.AddComponent<Nitori>();
		nitori.sprite = go.transform.Find("EnemySprite");
		nitori.hitbox = O("Hitbox", go.transform);
		// The hitbox is a 32x32 child of its own.
		Scenes.Box(nitori.hitbox.gameObject, 32, 32, true);
		// wall1 and wall2 start off and wall3 on. The opening talk enables wall1, and 60 frames
		// later wall3 is off.
		nitori.wall1 = Block("Wall1", 1610, 1600, 16, 200, false);
		nitori.wall2 = Block("Wall2", 1856, 1600, 16, 200, false);
		nitori.wall3 = Block("Wall3", 1780, 1600, 16, 200);
		// Floor top at y 1534, 1400 to 2100.
		Floor(1400, 2100, 1534);
		nitori.bossbg = Scenes.Clip("nitori", 60);
		nitori.realitymarble = Scenes.Sprite(Scenes.Make("RealityMarble"), 64, 64).transform;
		var kappa = Scenes.Make("KappaCutscene", null, new Vector3(1650, 1546, 0));
		Scenes.Box(kappa, 16, 32, true);
		var npc = kappa.AddComponent<NPC>();
		npc.talkings = new List<string> { "*Gloves!" };
		// The cutscene kappa starts inactive with a disabled NPC, and winning must turn both on.
		npc.enabled = false;
		kappa.AddComponent<KappaCutscene>();
		kappa.SetActive(false);
		nitori.kappacutscene = kappa.transform;
		nitori.spellcardFace = Scenes.Blank();
		// A one-point damageable prefab. Three copies are expected after the opening, and each is
		// struck down.
		var vending = Body("KappaVending", Vector3.zero, 16, 16, true).GetComponent<Enemy>();
		vending.startingHealth = 1;
		vending.takeDamage = true;
		nitori.kappaVending = vending.transform;
		nitori.waterbeam = P("Waterbeam");
		nitori.lasergap = P("Lasergap");
		nitori.fallingRobot1 = P("FallingRobot1");
		nitori.fallingRobot2 = P("FallingRobot2");
		nitori.waterBulletSmall = P("WaterBulletSmall", typeof(Bullet));
		nitori.waterBulletMedium = P("WaterBulletMedium", typeof(Bullet));
		nitori.streak = P("Streak");
		nitori.shockwave = P("Shockwave");
		nitori.bighands = P("BigHands", typeof(SurrogateEnemy));
		nitori.gear = P("Gear");
		nitori.wrench = P("Wrench");
	}

	[Fact]
	public void NitoriFight()
	{
		Run.Start(BuildNitori);
		Enemy enemy = nitori.GetComponent<Enemy>();
		Put(new Vector3(1620, 1546, 0));
		Run.Frames(2);
		Talk();
		Assert.True(nitori.wall1.GetComponent<BoxCollider2D>().enabled);
		Run.Frames(60);
		Assert.False(nitori.wall3.GetComponent<BoxCollider2D>().enabled);
		// All three vending machines are struck before the real fight starts.
		var vendings = Obj.FindObjectsOfType<Enemy>().Where(e => e.name.StartsWith("KappaVending")).ToList();
		Assert.Equal(3, vendings.Count);
		foreach (Enemy v in vendings) Strike(v.transform);
		// The player stands 60 left of Nitori for the second dialogue, which makes her damageable.
		Put(nitori.transform.position + new Vector3(-60, 0, 0));
		Run.Frames(2);
		Talk();
		Assert.True(enemy.takeDamage);
		Assert.Equal("nitori", Music);
		Run.Player.invincibleTimer = 100;
		// After 180 invincible frames, at least one Streak or Waterbeam must exist.
		Run.Frames(180);
		Assert.True(Count("Streak") + Count("Waterbeam") > 0);

		// Each stage's health bar and the attack name expected within 400 frames of that stage
		// starting.
		int[] bars = { 10, 15, 10, 30 };
		string[] attacks = { "FallingRobot", "Shockwave", "Lasergap", "Gear" };
		for (int i = 0; i < 4; i++)
		{
			enemy.SetHealth(1);
			Hit(nitori.transform, enemy);
				// A dialogue follows each stage break, and health above zero shows the next bar
				// has filled.
				Talk();
			Engine.StepUntil(() => enemy.GetHealth() > 0, 600);
			Assert.Equal(bars[i], enemy.startingHealth);
			Run.Player.invincibleTimer = 100;
			Assert.True(Engine.StepUntil(() => Count(attacks[i]) > 0, 400), attacks[i]);
		}
		enemy.SetHealth(1);
		Hit(nitori.transform, enemy);
		Run.Frames(240);
		Talk();
		// After the final strike, 240 frames and the closing talk, quest 12 is set, the kappa
		// cutscene is live and wall1 is off.
		Assert.Equal(1, GameFlow.quests[12].one);
		Assert.True(nitori.kappacutscene.gameObject.activeSelf);
		Assert.True(nitori.kappacutscene.GetComponent<NPC>().enabled);
		Assert.False(nitori.wall1.GetComponent<BoxCollider2D>().enabled);
		NoExceptions();
	}

	// ---- PastSanae with SanaeClone ----

	static PastSanae sanae;

	static void BuildPastSanae(string level)
	{
		// Shift comes first so the player and camera are under the level root when Sanae is
		// placed.
		Shift();
		var go = Body("PastSanae", new Vector3(-600, 644, -2));
		// Kinematic body moved by its Velocity component rather than by gravity.
		go.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
		go.AddComponent<Velocity>();
		sanae = go.AddComponent<PastSanae>();
		sanae.sprite = go.transform.Find("EnemySprite");
		sanae.spellcardFace = Scenes.Blank();
		// These prefabs carry their art on a "LeavesSprites" child.
		sanae.leafprefab = P("Leaves", "LeavesSprites", typeof(Velocity));
		sanae.leafSmall = P("LeafSmall", "LeavesSprites", typeof(Velocity));
		sanae.floodprefab = P("Flood", "LeavesSprites", typeof(Velocity));
		sanae.starbullet = P("Starbullet", typeof(Bullet));
		sanae.starbulletspin = P("StarbulletSpin", typeof(Bullet));
		// StarbulletWind's art child is named "StarbulletSpin", so Count("StarbulletSpin") also
		// counts active wind bullets.
		sanae.starbulletwind = P("StarbulletWind", "StarbulletSpin", typeof(Bullet));
		sanae.linebullet = P("Linebullet", "Linebullet", typeof(Bullet));
		sanae.linebulletred = P("LinebulletRed", "LinebulletRed", typeof(Bullet));
		sanae.indicatorSanae = P("IndicatorSanae");
		sanae.sanaebomb = P("SanaeBomb");
		var clone = Scenes.Prefab("SanaeClone");
		clone.AddComponent<Velocity>();
		var cloneSprite = Scenes.Make("Sprite", clone.transform);
		cloneSprite.AddComponent<Animator>();
		Scenes.Sprite(cloneSprite, 32, 32);
		var sc = clone.AddComponent<SanaeClone>();
		sc.sprite = cloneSprite.transform;
		// The clone shares Sanae's bomb prefab.
		sc.sanaebomb = sanae.sanaebomb;
		sanae.sanaeClone1 = clone.transform;
		sanae.bossbg = Scenes.Clip("sanae", 60);
		sanae.introCutscene = O("IntroCutscene");
		sanae.wall1 = Block("Wall1", -910, 700, 16, 300, false);
		sanae.wall2 = Block("Wall2", -290, 700, 16, 300, false);
		// Floor top at y 632, from -920 to -280, between the two walls.
		Floor(-920, -280, 632);
	}

	[Fact]
	public void PastSanaeFightWithSanaeClones()
	{
		Run.Start(BuildPastSanae);
		Enemy enemy = sanae.GetComponent<Enemy>();
		// The player stands 80 left of Sanae, and within two frames the intro cutscene object must
		// be destroyed.
		Put(new Vector3(-680, 644, 0));
		Run.Frames(2);
		Assert.True(sanae.introCutscene == null);
		Run.Frames(90);
		Assert.True(Count("Leaves") > 0);
		Talk();
		Assert.True(sanae.wall1.GetComponent<BoxCollider2D>().enabled);
		Assert.Equal("sanae", Music);
		Assert.True(Engine.StepUntil(() => Count("Starbullet") > 0, 600));

		// Each stage's expected attack and bar. The third stage, SanaeClone, must also drop a
		// SanaeBomb within 300 frames.
		string[] attacks = { "Flood", "StarbulletSpin", "SanaeClone", "Linebullet", "StarbulletWind" };
		int[] bars = { 10, 10, 10, 10, 25 };
		for (int i = 0; i < 5; i++)
		{
			enemy.SetHealth(1);
			Hit(sanae.transform, enemy);
			Assert.Equal(bars[i], enemy.startingHealth);
			Assert.True(Engine.StepUntil(() => Count(attacks[i]) > 0, 900), attacks[i]);
			if (i == 2) Assert.True(Engine.StepUntil(() => Count("SanaeBomb") > 0, 300));
		}
		// Struck down while her Wind still blows: the stars go with the stage.
		enemy.SetHealth(1);
		Hit(sanae.transform, enemy);
		Talk();
		Run.Frames(240);
		// Winning sets quest 20, disables wall1 and hides Sanae's sprite.
		Assert.Equal(1, GameFlow.quests[20].one);
		Assert.False(sanae.wall1.GetComponent<BoxCollider2D>().enabled);
		Assert.False(sanae.sprite.GetComponent<SpriteRenderer>().enabled);
		NoExceptions();
	}

	// ---- Tenshi ----

	static Tenshi tenshi;

	/// <summary>A flying platform: a Solid body with a "Sprite" child (art, Animator, PlatformCatcher, rock particles).</summary>
	static Transform Plat(string name, float x, float y, bool prefab = false, bool active = false)
	{
		var go = prefab ? Scenes.Prefab(name) : Scenes.Make(name, null, new Vector3(x, y, 0));
		go.layer = Scenes.Solid;
		Scenes.Box(go, 48, 8);
		var sprite = Scenes.Make("Sprite", go.transform);
		Scenes.Sprite(sprite, 48, 8);
		sprite.AddComponent<PlatformCatcher>();
		O("RockChunks", sprite.transform).gameObject.AddComponent<ParticleSystem>();
		var fly = go.AddComponent<FlyingPlatformSmall>();
		fly.sprite = sprite.transform;
		fly.animator = sprite.AddComponent<Animator>();
		// Platforms made in the scene are permanent and prefab copies are not.
		fly.permanent = !prefab;
		// Prefabs stay active. Scene platforms start inactive unless `active` is passed, as it is
		// only for TenshiPlatSmall.
		go.SetActive(active || prefab);
		return go.transform;
	}

	/// <summary>One half of Tenshi's stage: a pivot at the arena's centre whose "Blocks" child is the floor that rises and sinks.</summary>
	static Transform Half(string name, float side)
	{
		var wall = O(name);
		wall.position = new Vector3(-1670, 408, 0);
		// Blocks sit side*110 from the pivot at -1670,408. For example, the left half is centred
		// at -1780,392 and the right at -1560,392, each 220 wide, meeting at the pivot.
		var blocks = Scenes.Make("Blocks", wall, new Vector3(side * 110, -16, 0));
		blocks.layer = Scenes.Solid;
		Scenes.Box(blocks, 220, 32);
		O("RockChunks", blocks.transform).gameObject.AddComponent<ParticleSystem>();
		return wall;
	}

	static void BuildTenshi(string level)
	{
		var go = Body("Tenshi", Vector3.zero);
		go.transform.SetParent(Scenes.Make("TenshiArena", null, new Vector3(-1510, 410, 0)).transform, false);
		// The arena sits at -1510,410. Her local -60,14 puts Tenshi at world -1570,424.
		go.transform.localPosition = new Vector3(-60, 14, 0);
		go.GetComponent<Rigidbody2D>().gravityScale = 40;
		go.AddComponent<NPC>().enabled = false;
		tenshi = go.AddComponent<Tenshi>();
		tenshi.sprite = go.transform.Find("EnemySprite");
		tenshi.streak = P("Streak");
		tenshi.dmghitbox = O("DmgHitbox", go.transform);
		tenshi.wephitbox = O("WepHitbox", go.transform);
		tenshi.largesolid = Block("LargeSolid", 0, 0, 96, 16, true, false);
		tenshi.spellcardFace = Scenes.Blank();
		// The prefab platform is the rescue platform. A copy named "SmallPlat(" must appear at
		// -1670,370 after a fall into the pit.
		tenshi.smallPlat = Plat("SmallPlat", 0, 0, true);
		tenshi.smallMidPlat = Plat("SmallMidPlat", -1670, 440);
		tenshi.smallLeftPlat = Plat("SmallLeftPlat", -1800, 480);
		tenshi.smallRightPlat = Plat("SmallRightPlat", -1540, 520);
		tenshi.TenshiPlatSmall = Plat("TenshiPlatSmall", -1670, 400, false, true);
		tenshi.TenshiPlatLarge = Plat("TenshiPlatLarge", -1670, 500);
		tenshi.TenshiPlatLargeHitbox = O("TenshiPlatLargeHitbox", null, false);
		// HiddenWall1 and HiddenWall2 start inactive; HiddenWall3 stands from the start.
		tenshi.HiddenWall1 = Block("HiddenWall1", -1880, 500, 16, 200, true, false);
		tenshi.HiddenWall2 = Block("HiddenWall2", -1450, 500, 16, 200, true, false);
		tenshi.HiddenWall3 = Block("HiddenWall3", -1450, 700, 16, 200);
		tenshi.Wall1 = Half("Wall1", -1);
		tenshi.Wall2 = Half("Wall2", 1);
		tenshi.DarkClouds = O("DarkClouds");
		tenshi.SkyBg = Scenes.Sprite(Scenes.Make("SkyBg"), 64, 64).transform;
		tenshi.RockLaser = P("RockLaser", "Sprite", typeof(Bullet));
		tenshi.indicator = P("Indicator");
		tenshi.DistanceVersusSpeed = Curve;
		tenshi.bossbg = Scenes.Clip("tenshi", 60);
		var pit = Scenes.Make("Pit", null, new Vector3(-1670, 100, 0));
		Scenes.Box(pit, 800, 40, true);
		// An 800x40 DieOnHit box at y 100 under the arena serves as the pit.
		pit.AddComponent<DieOnHit>();
		// A floor with its top at y 2128, far above the arena. After the win, the player must be
		// above y 2100.
		Floor(-1800, -1500, 2128);
	}

	[Fact]
	public void TenshiFightThenElevatorTalk()
	{
		Run.Start(BuildTenshi);
		Enemy enemy = tenshi.GetComponent<Enemy>();
		Put(new Vector3(-1680, 420, 0));
		Run.Frames(2);
		Talk();
		Assert.Equal("Idle", tenshi.state);
		Assert.Equal("tenshi", Music);
		var states = new HashSet<string>();
		// Up to 1200 invincible frames, recording Tenshi's states until three distinct ones are
		// seen.
		for (int i = 0; i < 1200 && states.Count < 3; i++) { Run.Player.invincibleTimer = 100; Run.Frames(1); states.Add(tenshi.state); }
		Assert.True(states.Count > 2, string.Join(",", states));

		// A fall into the pit: the player is brought back, and a rescue platform waits below the respawn point.
		Put(new Vector3(-1700, 200, 0));
		Assert.True(Engine.StepUntil(() => Count("SmallPlat(") > 0, 120));
		Assert.Contains(Obj.FindObjectsOfType<FlyingPlatformSmall>(), f => f.name.StartsWith("SmallPlat(") && f.transform.position == new Vector3(-1670, 370, 0));
		Run.Frames(40);
		// 40 frames after the rescue platform appears, the player must be back above y 400.
		Assert.True(Run.PlayerPos.y > 400);
		// The bars expected after each stage break. The last entry, 0, marks the final strike,
		// which has no next bar to wait for.
		foreach (int bar in new[] { 15, 20, 20, 0 })
		{
			enemy.SetHealth(1);
			Engine.StepUntil(() => tenshi.state == "Idle" && enemy.takeDamage, 900);
			Hit(tenshi.transform, enemy);
			if (bar > 0) Assert.True(Engine.StepUntil(() => enemy.startingHealth == bar && enemy.GetHealth() > 0, 900), "stage to " + bar);
		}
		Talk();
		Run.Frames(200);
		Assert.Equal(1, GameFlow.quests[22].one);
		Assert.True(tenshi.GetComponent<NPC>().enabled);
		Assert.True(Run.PlayerPos.y > 2100);

		// Coming back later, she takes the player up when talked to.
		GameFlow.Instance.LoadScene(GameFlow.level);
		Engine.StepUntil(() => tenshi == null, 300);
		Engine.StepUntil(() => tenshi != null && !ScreenFader.IsFading, 300);
		Assert.Equal("Dead", tenshi.state);
		// A returning player finds her beaten and greeting them. One talk carries the player above
		// y 2100 within 60 frames.
		Assert.Equal("You're back?", tenshi.GetComponent<NPC>().talkings[0]);
		Put(tenshi.transform.position + new Vector3(-20, 0, 0));
		Run.Frames(5);
		Input.mousePosition = new Vector3(640, 360, 0);
		Run.Hold("mouse0", 1);
		Talk();
		Run.Frames(60);
		Assert.True(Run.PlayerPos.y > 2100, "elevator " + Run.PlayerPos);
		NoExceptions();
	}

	// ---- Suwako ----

	static Suwako suwako;

	static void BuildSuwako(string level)
	{
		var go = Body("Suwako", new Vector3(520, 40, 0));
		// Suwako starts with 12 health and is damageable at once, with no opening dialogue.
		go.GetComponent<Enemy>().startingHealth = 12;
		go.GetComponent<Enemy>().takeDamage = true;
		suwako = go.AddComponent<Suwako>();
		suwako.sprite = go.transform.Find("EnemySprite");
		suwako.spellcardFace = Scenes.Blank();
		suwako.indicator = P("Indicator");
		var wheat = Scenes.Prefab("WheatRise");
		// WheatRise holds a "Wheat" child whose "EnemySprite" grandchild carries the 8x32 art.
		Scenes.Sprite(Scenes.Make("EnemySprite", Scenes.Make("Wheat", wheat.transform).transform), 8, 32);
		suwako.wheat = wheat.transform;
		suwako.frogbounce = P("FrogBounce", typeof(Rigidbody2D));
		suwako.snakesmash = P("Snakesmash", typeof(Velocity));
	}

	[Fact]
	public void SuwakoFight()
	{
		Run.Start(BuildSuwako);
		Enemy enemy = suwako.GetComponent<Enemy>();
		// The boss health bar must show right after the start.
		Assert.True(GUIHelper.Instance.healthbar.GetComponent<SpriteRenderer>().enabled);
		Run.Frames(150);
		Assert.True(Count("Indicator") > 0);
		Assert.True(Count("WheatRise") > 0);
		// Within 150 frames she must have moved away from x 520.
		Assert.NotEqual(520, suwako.transform.position.x);

		Run.Player.invincibleTimer = 100;
		Strike(suwako.transform);
		Assert.Equal(11, enemy.GetHealth());
		enemy.SetHealth(1);
		Strike(suwako.transform);
		// Breaking the first bar sets the next to 6 and stops damage until the spell card name
		// appears.
		Assert.Equal(6, enemy.startingHealth);
		Assert.False(enemy.takeDamage);
		Run.Frames(60);
		Assert.Contains("Wind God", GUIHelper.Instance.SpellcardName.GetComponent<UnityEngine.UI.Text>().text);

		// Her second bar: frogs bounce in and snakes smash through.
		Assert.True(Engine.StepUntil(() => Count("FrogBounce") > 1 && Count("Snakesmash") > 1, 600));
		NoExceptions();
	}

	// ---- Kanako ----

	static Kanako kanako;

	/// <summary>
	/// Adds a T to the object and returns the same transform, for one-line field assignment.
	/// </summary>
	static Transform With<T>(Transform t) where T : Component { t.gameObject.AddComponent<T>(); return t; }

	/// <summary>MoriyaLevel: the player enters beside Kanako on the mountain path that runs east to the shrine's view at x 4700.</summary>
	static void BuildKanako(string level)
	{
		// Builds nothing in the start's BambooForestLevel, only when MoriyaLevel loads.
		if (level != "MoriyaLevel") return;
		Shift();
		// Under the -1935 root this places the player at world x -755, 50 left of Kanako's body at
		// -705.
		GameFlow.Instance.player.localPosition = new Vector3(1180, 892, 0);
		// Floor top at y 880, from -1000 to 4900, covering the path out to the shrine's view.
		Floor(-1000, 4900, 880);
		var go = Body("Kanako", new Vector3(-705, 1000, 0), 32, 48);
		go.GetComponent<Rigidbody2D>().gravityScale = 0;
		go.GetComponent<Enemy>().takeDamage = true;
		go.AddComponent<Velocity>().enabled = false;
		go.AddComponent<NPC>().enabled = false;
		kanako = go.AddComponent<Kanako>();
		kanako.sprite = go.transform.Find("EnemySprite");
		kanako.hitbox = O("Hitbox", go.transform);
		Scenes.Box(kanako.hitbox.gameObject, 32, 48, true);
		// A zero-speed Bullet on the hitbox. When she is beaten, its type must be NEUTRAL.
		kanako.hitbox.gameObject.AddComponent<Bullet>().speed = 0;
		kanako.spellcardFace = Scenes.Blank();
		// The names "sunrise" and "day" are what the tests read back from the background sprite.
		kanako.sunrisebg = Scenes.Blank(); kanako.sunrisebg.name = "sunrise";
		kanako.daybg = Scenes.Blank(); kanako.daybg.name = "day";
		// The pooled bullet's art is on its "Sprites" child, so parking or leaving the view does not destroy it.
		kanako.kanakobullet = P("KanakoBullet", "Sprites", typeof(Bullet), typeof(GrowIn), typeof(ShrinkOut));
		kanako.kanakobullet.GetComponent<GrowIn>().time = 0.2f;
		kanako.kanakobullet.GetComponent<ShrinkOut>().deactivate = true;
		// The pool test expects exactly this many bullets, all inactive at the start.
		kanako.amountToPool = 300;
		kanako.waterbeam = P("Waterbeam");
		kanako.bigpillar = P("BigPillar");
		kanako.pillarfront = P("PillarFront");
		kanako.pillarplatform = P("PillarPlatform", typeof(Velocity));
		kanako.pillarhoriz = P("PillarHoriz", typeof(Velocity));
		kanako.typhoon = P("Typhoon", "Sprite", typeof(Bullet));
		kanako.lightning = Scenes.Prefab("Lightning").transform;
		O("LightningStart", kanako.lightning);
		O("LightningEnd", kanako.lightning);
		// Lightning carries start and end markers and a 10x20 hitbox child.
		Scenes.Box(O("Hitbox", kanako.lightning).gameObject, 10, 20, true);
		kanako.indicator = P("Indicator");
		kanako.kanakobomb = P("KanakoBomb");
		kanako.smallPlat = Scenes.Prefab("SmallPlat").transform;
		kanako.smallPlat.gameObject.layer = Scenes.Solid;
		Scenes.Box(kanako.smallPlat.gameObject, 48, 8);
		kanako.bg = Scenes.Sprite(Scenes.Make("Bg"), 64, 64).transform;
		kanako.light = With<Light>(O("Light"));
		kanako.plightkanako = With<Light>(O("PointLightKanako"));
		kanako.plightplayer = With<Light>(O("PointLightPlayer"));
		// Pillars stand at y 960 and are 16x64. The beams must start within 21 units of pillar1
		// and pillar2.
		Transform Pillar(string name, float x) { return Scenes.Sprite(Scenes.Make(name, null, new Vector3(x, 960, 0)), 16, 64).transform; }
		kanako.pillar1 = Pillar("Pillar1", -900);
		kanako.pillar2 = Pillar("Pillar2", -820);
		kanako.pillar3 = Pillar("Pillar3", -600);
		kanako.pillar4 = Pillar("Pillar4", -520);
		kanako.secondary = O("Secondary", go.transform, false);
		kanako.cloudparticles = With<ParticleSystem>(O("CloudParticles", null, false));
		kanako.mountain = Scenes.Sprite(Scenes.Make("Mountain"), 64, 64).transform;
		kanako.raingen = With<ParticleSystem>(O("RainGen"));
		kanako.faithgen = With<ParticleSystem>(O("FaithGen"));
		kanako.ec = With<Animator>(O("EndingCutscene"));
		// The ending cutscene stands at x 4700 with a "Suwako" child 40 to its right.
		kanako.ec.position = new Vector3(4700, 892, 0);
		O("Suwako", kanako.ec).localPosition = new Vector3(40, 0, 0);
		// MoriyaBack starts inactive and must be active when Kanako is met beaten.
		kanako.moriyaback = O("MoriyaBack", null, false);
		kanako.bossbg = Scenes.Clip("kanako", 60);
	}

	static void StartKanako(string save = null)
	{
		// Run.Start opens BambooForestLevel, where BuildKanako does nothing. Loading MoriyaLevel
		// builds her, and the wait lasts until she exists and the fade is done.
		Run.Start(BuildKanako, save);
		GameFlow.Instance.LoadScene("MoriyaLevel");
		Engine.StepUntil(() => kanako != null && !ScreenFader.IsFading, 600);
	}

	/// <summary>
	/// Shared across Play calls and cleared at the start of the fight test.
	/// </summary>
	static readonly HashSet<string> seen = new HashSet<string>();

	/// <summary>Steps frames until the condition holds, keeping the player safe and where the fight needs it, noting Kanako's animations.</summary>
	static bool Play(Func<bool> until, int frames, Func<Vector3> where = null)
	{
		for (int i = 0; i < frames && !until(); i++)
		{
			Run.Player.invincibleTimer = 100;
			// Every 30 frames the player is moved back to where(), for example to follow the
			// camera's x.
			if (where != null && i % 30 == 0) Put(where());
			Run.Frames(1);
			seen.Add(kanako.sprite.GetComponent<Animator>().state);
		}
		// Checks the condition again, so a run that met it on its last frame still returns true.
		return until();
	}

	static void NextStage(Enemy enemy, int bar)
	{
		enemy.SetHealth(1);
		Hit(kanako.transform, enemy);
		// Play waits up to 600 frames for the new bar size.
		Assert.True(Play(() => enemy.startingHealth == bar, 600), "stage to " + bar);
	}

	[Fact]
	public void KanakoFightToTheCredits()
	{
		StartKanako();
		seen.Clear();
		Enemy enemy = kanako.GetComponent<Enemy>();
		Talk();
		Assert.Equal("kanako", Music);
		// Within 200 frames of the talk, at least one pooled bullet copy must be out.
		Assert.True(Play(() => Count("KanakoBullet(Clone)") > 0, 200));
		NextStage(enemy, 8);
		NextStage(enemy, 10);
		// Onbashira Cannon: each beam starts at its own pillar.
		Assert.True(Play(() => Count("Waterbeam") > 0, 600));
		Assert.True(Vector2.Distance(kanako.beamaim1.position, kanako.pillar1.position) < 21);
		Assert.True(Vector2.Distance(kanako.beamaim2.position, kanako.pillar2.position) < 21);

		enemy.SetHealth(1);
		Hit(kanako.transform, enemy);
		Talk();
		// Two dialogues come between the stages, after which the background is the sunrise sprite.
		Talk();
		Assert.Equal("sunrise", kanako.bg.GetComponent<SpriteRenderer>().sprite.name);
		// Rising Sun: the screen slides east along the path until Kanako lands by the shrine.
		Assert.True(Play(() => enemy.startingHealth == 30, 6000, () => new Vector3(GameFlow.Instance.camera.position.x, 892, 0)));
		Assert.True(seen.Contains("KanakoSmashdown") || seen.Contains("KanakoCircle"), string.Join(",", seen));
		// The player stands at 4220 while waiting for the dialogue near the shrine.
		Assert.True(Play(() => Obj.FindObjectOfType<Dialogue>() != null, 600, () => new Vector3(4220, 892, 0)));
		Talk();
		Assert.True(Play(() => Count("Typhoon") > 0, 900));
		Assert.Equal("day", kanako.bg.GetComponent<SpriteRenderer>().sprite.name);
		NextStage(enemy, 10);
		Assert.True(Play(() => Count("Lightning") > 0, 600));
		NextStage(enemy, 10);
		Assert.True(Play(() => Count("KanakoBomb") > 0, 600));
		NextStage(enemy, 20);
		// At least 144 pooled bullets must be out at once in this stage.
		Assert.True(Play(() => Count("KanakoBullet(Clone)") >= 144, 900));
		Assert.True(Play(() => Count("PillarHoriz") > 0, 600));
		enemy.SetHealth(1);
		Hit(kanako.transform, enemy);
		// Runs 300 frames unconditionally after the last strike.
		Play(() => false, 300);

		// The ending: beyond x 4700 the reunion plays, then the credits.
		Play(() => Obj.FindObjectOfType<Dialogue>() != null, 300, () => new Vector3(4720, 892, 0));
		// Up to 8 dialogues are clicked through until quest 21 is set.
		for (int i = 0; i < 8 && GameFlow.quests[21].one == 0; i++) Talk();
		Assert.Equal(1, GameFlow.quests[21].one);
		string save = File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerData.dat"));
		// Parses the save with System.Text.Json directly and reads questsone[21].
		Assert.Equal(1, System.Text.Json.JsonDocument.Parse(save).RootElement.GetProperty("questsone")[21].GetInt32());
		Assert.Contains("REUNITED", Steamworks.SteamUserStats.Achievements);
		NoExceptions();
		SpriteRenderer credits = Obj.FindObjectOfType<ScreenFader>().transform.Find("Credits").GetComponent<SpriteRenderer>();
		// The credits sprite under the ScreenFader must fade above 0.9 alpha before the Credits
		// scene loads.
		Assert.True(Engine.StepUntil(() => credits.color.a > 0.9f, 400));
		Assert.True(Engine.StepUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Credits", 400));
		Run.Frames(2);
		NoExceptions();
	}

	[Fact]
	public void KanakoPoolHandsOutAFreeBulletBeforeTheLastOneGiven()
	{
		StartKanako();
		List<GameObject> pool = kanako.pooledBullets;
		Assert.Equal(300, pool.Count);
		Assert.All(pool, b => Assert.False(b.activeSelf));
		// Each call returns the bullets in pool order. Once all 300 are out with none deactivated,
		// the next call returns null.
		for (int i = 0; i < pool.Count; i++) Assert.Same(pool[i], kanako.GetPooledObject());
		Assert.Null(kanako.GetPooledObject());
		// Deactivating a bullet makes it the one handed out next, first pool[0] twice and then
		// pool[5].
		pool[0].SetActive(false);
		Assert.Same(pool[0], kanako.GetPooledObject());
		pool[0].SetActive(false);
		Assert.Same(pool[0], kanako.GetPooledObject());
		pool[5].SetActive(false);
		Assert.Same(pool[5], kanako.GetPooledObject());
	}

	[Fact]
	public void KanakoSendsAPlayerWhoFallsBeforeTheFightBackToMoriyasEntrance()
	{
		Run.Start(BuildKanako);
		// The stored position puts the player below the path, which sends them back to
		// MoriyaLevel's entrance.
		GameFlow.playerpos = new Vector2(1824, 500);
		GameFlow.Instance.LoadScene("MoriyaLevel");
		Engine.StepUntil(() => kanako != null, 600);
		Kanako first = kanako;
		// A different Kanako instance shows the scene was loaded again.
		Assert.True(Engine.StepUntil(() => kanako != first && kanako != null, 600));
		Run.Frames(1);
		// The player's local position must be within 1 unit of 1824,714, at full health and with
		// no dialogue.
		Assert.True(((Vector2)GameFlow.Instance.player.localPosition - new Vector2(1824, 714)).magnitude < 1);
		Assert.Equal(3, Run.Player.getHealth());
		Assert.Null(Obj.FindObjectOfType<Dialogue>());
	}

	/// <summary>A boss whose quest is done is met beaten when its level is loaded from the save.</summary>
	[Fact]
	public void BeatenBossesStayBeaten()
	{
		Run.Start();
		// Quests 12, 20, 21 and 27 are marked done and saved, then the game restarts from that
		// save.
		foreach (int q in new[] { 12, 20, 21, 27 }) GameFlow.quests[q].one = 1;
		GameFlow.Instance.SaveAll();
		// Tewi, Nitori and Sanae are built together in the first level and Kanako in MoriyaLevel.
		// BuildPastSanae's Shift parents the player there too, while Put still sets world
		// positions.
		Run.Start(l => { if (l == "MoriyaLevel") BuildKanako(l); else { BuildTewi(l); BuildNitori(l); BuildPastSanae(l); } },
			File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerData.dat")));
		// Standing where each fight's dialogue would open, five frames must pass without one.
		foreach (Vector3 near in new[] { new Vector3(920, 640, 0), new Vector3(1620, 1546, 0), new Vector3(-680, 644, 0) })
		{
			Put(near);
			Run.Frames(5);
			Assert.Null(Obj.FindObjectOfType<Dialogue>());
		}
		Assert.Equal("Dead", tewi.state);
		Assert.True(tewi.GetComponent<NPC>().enabled);
		Assert.False(tewi.GetComponent<Enemy>().takeDamage);
		Assert.Equal("NitoriDead", nitori.sprite.GetComponent<Animator>().state);
		Assert.False(nitori.GetComponent<BoxCollider2D>().enabled);
		Assert.False(nitori.wall3.GetComponent<BoxCollider2D>().enabled);
		Assert.True(sanae.introCutscene == null);
		Assert.False(sanae.sprite.GetComponent<SpriteRenderer>().enabled);

		GameFlow.Instance.LoadScene("MoriyaLevel");
		Engine.StepUntil(() => kanako != null && !ScreenFader.IsFading, 600);
		Assert.True(kanako.moriyaback.gameObject.activeSelf);
		Assert.True(kanako.GetComponent<NPC>().enabled);
		Assert.Equal("day", kanako.bg.GetComponent<SpriteRenderer>().sprite.name);
		Assert.Equal(Bullet.bullet_type.NEUTRAL, kanako.hitbox.GetComponent<Bullet>().type);
		// A beaten Kanako waits within 1 unit of 4765,1023 by the shrine.
		Assert.True(((Vector2)kanako.transform.position - new Vector2(4765, 1023)).magnitude < 1);
		NoExceptions();
	}
}
