/*
 * Each test builds one enemy with Foe inside Run.Start's setup and adds the components a level
 * would give it, such as TowardsPlayer, Velocity, HorizMovement and the enemy's own script. It
 * wires in any prefab the enemy fires, then steps the engine and checks animation state, facing,
 * movement, when the enemy can take or deal damage, and the player's health reaching 2 on a hit.
 * Until steps frame by frame up to a limit, and every wait is asserted, so a slow behaviour fails
 * instead of stalling. Kill and Strike end enemies by direct damage or by a mouse click, and Clean
 * checks the log.
 */
using System.Linq;
using Play;
using UnityEngine;
using Xunit;

/// <summary>Each enemy in the start's level with the player near it (player at x 48, floor top at y 24).</summary>
public class EnemyTests
{
	/// <summary>An enemy as a level holds one: Enemy and a box on the root (a body when mass is given), and an
	/// "EnemySprite" child with SpriteRenderer, Animator and a trigger hurtbox a little wider than the box.</summary>
	static Enemy Foe(string name, float x, float y, int health = 1, float mass = 0, bool prefab = false)
	{
		// A prefab gets no position; it is used for enemies that another enemy spawns, such as the
		// quadcopter. Otherwise the object is placed at (x, y).
		var go = prefab ? Scenes.Prefab(name) : Scenes.Make(name, null, new Vector3(x, y, 0));
		// A mass of 0 means no Rigidbody2D at all.
		if (mass > 0) go.AddComponent<Rigidbody2D>().mass = mass;
		Scenes.Box(go, 12, 16);
		var sprite = Scenes.Make("EnemySprite", go.transform);
		Scenes.Sprite(sprite);
		sprite.AddComponent<Animator>();
		// The sprite's trigger box is 16 wide against the root's 12. It is the collider the
		// WarriorBunny test later sees resized to 60 by 30.
		Scenes.Box(sprite, 16, 16, true);
		var e = go.AddComponent<Enemy>();
		e.sprite = sprite.transform;
		e.startingHealth = health;
		// takeDamage starts true; tests for enemies that guard themselves clear it here or expect
		// the enemy's script to.
		e.takeDamage = true;
		return e;
	}

	/// <summary>A projectile prefab: an ENEMY Bullet with a trigger box; a body of that mass when it is thrown by force.</summary>
	static Transform Shot(string name, float mass = 0)
	{
		var go = Scenes.Prefab(name);
		Scenes.Sprite(go, 4, 4);
		Scenes.Box(go, 4, 4, true);
		var bullet = go.AddComponent<Bullet>();
		// With a mass, speed is zeroed and a gravity-free body is added, so the shooter has to
		// move the shot by force instead of through Bullet's speed.
		if (mass > 0)
		{
			bullet.speed = 0;
			var rb = go.AddComponent<Rigidbody2D>();
			rb.mass = mass;
			rb.gravityScale = 0;
		}
		return go.transform;
	}

	/// <summary>
	/// An afterimage prefab that DestroyAfter removes after 1 second; tests count its "(Clone)"
	/// copies.
	/// </summary>
	static Transform Streak()
	{
		var go = Scenes.Prefab("Streak");
		Scenes.Sprite(go);
		go.AddComponent<Destroyer>();
		go.AddComponent<DestroyAfter>().time = 1f;
		return go.transform;
	}

	static string Anim(Enemy e) { return e.sprite.GetComponent<Animator>().state; }
	/// <summary>
	/// Matches exact names, so only instances with the "(Clone)" suffix count, never the prefab
	/// object itself.
	/// </summary>
	static int Count(string name) { return Object.FindObjectsOfType<Transform>().Count(t => t.name == name); }
	static Bullet[] Shots() { return Object.FindObjectsOfType<Bullet>(); }
	static bool Until(System.Func<bool> done, int frames) { return Engine.StepUntil(done, frames); }

	/// <summary>The player's left click toward a point of the world.</summary>
	static void Strike(Vector3 at)
	{
		// The click's screen point is derived from the world point through the main camera, so the
		// click lands on that world point.
		Input.mousePosition = Camera.main.WorldToScreenPoint(at);
		Run.Hold("mouse0", 2);
	}

	/// <summary>Hits the enemy as the Sword does until it dies, then checks it is gone in a burst of pixels.</summary>
	static void Kill(Enemy e)
	{
		// Damages one point at a time, at most 100 times, so an enemy that ignores damage ends the
		// loop instead of spinning. One frame then lets the removal take place.
		for (int i = 0; i < 100 && e.GetHealth() > 0; i++) e.Damage(1);
		Run.Frames(1);
		// Compared with == so a destroyed enemy counts as null.
		Assert.True(e == null);
		Assert.True(Count("PixelDeath(Clone)") > 10);
	}

	/// <summary>
	/// Fails on any log line that contains "Exception" anywhere.
	/// </summary>
	static void Clean() { Assert.DoesNotContain(Debug.Logged, l => l.Contains("Exception")); }

	[Fact]
	public void AncientApeThrowsAtThePlayer()
	{
		Enemy e = null;
		Run.Start(_ =>
		{
			e = Foe("AncientApe", -60, 56);
			e.gameObject.AddComponent<TowardsPlayer>();
			e.gameObject.AddComponent<AncientApe>().bunnybullet = Shot("BunnyBullet", 1500);
		});
		// Starting at x -60, the ape throws within 120 frames, playing AncientApeThrow with x
		// scale -1. Its shot moves more than 10 units right in 10 frames, toward the player at 48.
		Assert.True(Until(() => Shots().Length == 1, 120));
		Assert.Equal("AncientApeThrow", Anim(e));
		Assert.Equal(-1, e.transform.localScale.x);
		Transform shot = Shots()[0].transform;
		float x = shot.position.x;
		Run.Frames(10);
		Assert.True(shot.position.x > x + 10);
		Assert.True(Until(() => Run.Player.getHealth() == 2, 90));
		Clean();
	}

	[Fact]
	public void FlyingBunnyFlapsTowardThePlayerAndCountsForItsQuest()
	{
		Enemy e = null;
		Run.Start(_ =>
		{
			e = Foe("FlyingBunny", 150, 80, 2, 1000);
			e.gameObject.AddComponent<FlyingBunny>();
		});
		// Set after setup. Quest 0's second value, read beforehand, must then grow by exactly one
		// when this 2-health bunny dies.
		GameFlow.quests[0].one = 1;
		int killed = GameFlow.quests[0].two;
		Run.Frames(70);
		// Within 70 frames the bunny, starting at 150, must be left of 140, heading toward the
		// player.
		Assert.True(e.transform.position.x < 140);
		Kill(e);
		Assert.Equal(killed + 1, GameFlow.quests[0].two);
		Clean();
	}

	[Fact]
	public void FlyingMobFliesAboveThePlayerAndIsStruckDown()
	{
		Enemy e = null;
		Run.Start(_ =>
		{
			e = Foe("FlyingMob", -100, 100);
			e.gameObject.AddComponent<Velocity>();
			e.gameObject.AddComponent<FlyingMob>().speed = 80;
		});
		Assert.Equal(-1, e.transform.localScale.x);
		// Within 180 frames it must hover within 6 units of a point 30 above the player. One click
		// on it then destroys it in a burst of pixels.
		Vector3 above = Run.PlayerPos + new Vector3(0, 30, 0);
		Assert.True(Until(() => Vector3.Distance(e.transform.position, above) < 6, 180));
		Strike(e.transform.position);
		Assert.True(e == null);
		Assert.True(Count("PixelDeath(Clone)") > 10);
		Clean();
	}

	[Fact]
	public void FrogFallsThroughAfterItsThirdLandingAndIsRemovedBelow800()
	{
		GameObject frog = null;
		Run.Start(_ =>
		{
			var ledge = Scenes.Make("Ledge", null, new Vector3(200, 900, 0));
			ledge.layer = Scenes.Solid;
			Scenes.Box(ledge, 64, 16);
			frog = Scenes.Make("Frog", null, new Vector3(200, 940, 0));
			frog.AddComponent<Rigidbody2D>().gravityScale = 50;
			frog.AddComponent<CircleCollider2D>().radius = 8;
			frog.AddComponent<Frog>();
		});
		var body = frog.GetComponent<Rigidbody2D>();
		// Each pass waits until the frog is moving down below y 917, just above the ledge at 900,
		// then throws it up at 300 to force another landing.
		for (int i = 0; i < 3; i++)
		{
			Assert.True(frog.GetComponent<CircleCollider2D>().enabled);
			// After three landings its collider is off, so it falls through the ledge and must be
			// removed within 120 frames.
			Assert.True(Until(() => body.velocity.y <= 0 && frog.transform.position.y < 917, 120));
			body.velocity = new Vector2(0, 300);
		}
		Assert.False(frog.GetComponent<CircleCollider2D>().enabled);
		Assert.True(Until(() => frog == null, 120));
		Clean();
	}

	[Fact]
	public void GunBunnyShootsThePlayerAndCanOnlyBeHurtWhileFiring()
	{
		Enemy e = null;
		Run.Start(_ =>
		{
			e = Foe("GunBunny", 16, 32);
			e.takeDamage = false;
			e.gameObject.AddComponent<TowardsPlayer>();
			e.gameObject.AddComponent<GunBunny>().bunnybullet = Shot("BunnyBullet", 1500);
		});
		// Damage while takeDamage is false leaves health at 1. The script turns takeDamage on as
		// it starts firing, and by the time the single shot exists it is off again.
		e.Damage(1);
		Assert.Equal(1, e.GetHealth());
		Assert.True(Until(() => e.takeDamage, 180));
		Assert.Equal("GunBunny", Anim(e));
		Assert.Equal(-1, e.transform.localScale.x);
		Assert.True(Until(() => Shots().Length == 1, 30));
		Assert.False(e.takeDamage);
		Transform shot = Shots()[0].transform;
		float x = shot.position.x;
		Run.Frames(3);
		Assert.True(shot.position.x > x);
		Assert.True(Until(() => Run.Player.getHealth() == 2, 60));
		Assert.True(Until(() => e.takeDamage, 180));
		Kill(e);
		Clean();
	}

	[Fact]
	public void HoeLungesAtThePlayerLeavingAfterimages()
	{
		// The Hoe's afterimage prefab is wired through the setter the shared pattern takes.
		Lunges<Hoe>("HoeJump", (h, streak) => h.streak = streak);
	}

	/// <summary>Hoe and Scythe share one pattern: the attack plays, a lunge at the player after a wait, four afterimages, a hit.</summary>
	static void Lunges<T>(string attack, System.Action<T, Transform> setStreak) where T : MonoBehaviour
	{
		Enemy e = null;
		Run.Start(_ =>
		{
			e = Foe(typeof(T).Name, 110, 32, 1, 5000);
			e.GetComponent<Rigidbody2D>().gravityScale = 100;
			e.gameObject.AddComponent<TowardsPlayer>();
			setStreak(e.gameObject.AddComponent<T>(), Streak());
		});
		// At x 110 the attack animation plays at once, before any movement. Within 60 frames four
		// afterimages exist and the enemy has passed left of x 100.
		Assert.Equal(attack, Anim(e));
		Assert.Equal(110, e.transform.position.x, 1);
		Assert.True(Until(() => Count("Streak(Clone)") == 4, 60));
		Assert.True(e.transform.position.x < 100);
		Assert.True(Until(() => Run.Player.getHealth() == 2, 60));
		Clean();
	}

	[Fact]
	public void KamaitachiBobsSlashesAndIsStruckDown()
	{
		Enemy e = null;
		Run.Start(_ =>
		{
			// With height 20, the enemy starts at y 36 and must rise above 56 (36 + 20) within 90
			// frames, flip its y scale to -1 within 2 more frames, then drop below 36.
			e = Foe("Kamaitachi", 70, 36);
			var k = e.gameObject.AddComponent<Kamaitachi>();
			k.sprite = e.sprite;
			k.height = 20;
		});
		Assert.Equal("KamaitachiSlash", Anim(e));
		Assert.True(Until(() => e.transform.position.y > 56, 90));
		Assert.True(Until(() => e.transform.localScale.y == -1, 2));
		Assert.True(Until(() => e.transform.position.y < 36, 60));
		Strike(e.transform.position);
		Assert.True(e == null);
		Clean();
	}

	[Fact]
	public void KodamaWalksFadesAndHurtsOnlyWhileSeenButCannotBeStruck()
	{
		Enemy e = null;
		Run.Start(_ =>
		{
			e = Foe("Kodama", 100, 32, 1, 1);
			e.gameObject.AddComponent<HorizMovement>();
			e.gameObject.AddComponent<Velocity>().onlyX = true;
			e.gameObject.AddComponent<TowardsPlayer>();
			e.gameObject.AddComponent<Kodama>().sprite = e.sprite;
		});
		// It walks left from 100 toward the player and hurts on contact, yet a click leaves its
		// health at 1. Within 300 frames it stops dealing damage and its sprite alpha falls below
		// 0.5.
		Run.Frames(20);
		Assert.True(e.transform.position.x < 95);
		Assert.True(Until(() => Run.Player.getHealth() == 2, 60));
		Strike(e.transform.position);
		Assert.Equal(1, e.GetHealth());
		Assert.True(Until(() => !e.doesDamage, 300));
		Assert.True(e.sprite.GetComponent<SpriteRenderer>().color.a < 0.5f);
		Clean();
	}

	[Fact]
	public void ScytheLungesAtThePlayerLeavingAfterimages()
	{
		Lunges<Scythe>("ScytheAttack", (s, streak) => s.streak = streak);
	}

	[Fact]
	public void StoneTurtleOpensWhenThePlayerComesAndWalksAtThem()
	{
		Enemy e = null;
		Run.Start(_ =>
		{
			e = Foe("StoneTurtle", 220, 32, 2, 1);
			e.gameObject.AddComponent<Velocity>().onlyX = true;
			e.gameObject.AddComponent<TowardsPlayer>();
			e.gameObject.AddComponent<StoneTurtle>();
		});
		// While closed it deals no damage, and a hit leaves it at 2 health. After 40 frames of
		// holding right it shows StoneTurtleUp and can hurt and be hurt.
		Run.Frames(10);
		Assert.False(e.doesDamage);
		e.Damage(1);
		Assert.Equal(2, e.GetHealth());
		Run.Hold("d", 40);
		Assert.Equal("StoneTurtleUp", Anim(e));
		Assert.True(e.takeDamage && e.doesDamage);
		e.Damage(1);
		Assert.Equal(1, e.GetHealth());
		float x = e.transform.position.x;
		Assert.True(Until(() => Run.Player.getHealth() == 2, 120));
		Assert.True(e.transform.position.x < x - 10);
		Assert.True(Until(() => Anim(e) == "StoneTurtleDown", 150));
		Assert.False(e.takeDamage || e.doesDamage);
		Clean();
	}

	[Fact]
	public void TenguFaceSwoopsAtThePlayer()
	{
		Enemy e = null;
		Run.Start(_ =>
		{
			e = Foe("TenguFace", 350, 150);
			e.gameObject.AddComponent<Velocity>();
			e.gameObject.AddComponent<TowardsPlayer>();
			e.gameObject.AddComponent<TenguFace>();
		});
		// From (350, 150) it closes more than 60 units of distance in 30 frames while tilted.
		// After hitting the player its sprite's x scale is -1.
		float far = Vector3.Distance(e.transform.position, Run.PlayerPos);
		Run.Frames(30);
		Assert.True(Vector3.Distance(e.transform.position, Run.PlayerPos) < far - 60);
		Assert.NotEqual(0, e.transform.eulerAngles.z);
		Assert.True(Until(() => Run.Player.getHealth() == 2, 240));
		Assert.Equal(-1, e.sprite.localScale.x);
		Clean();
	}

	[Fact]
	public void TenguStaffVanishesAboveThePlayerAndLetsBatsFly()
	{
		Enemy e = null;
		Run.Start(_ =>
		{
			e = Foe("TenguStaff", 150, 60);
			e.gameObject.AddComponent<TowardsPlayer>();
			var bat = Shot("Bat");
			Scenes.Make("Front", bat);
			e.gameObject.AddComponent<TenguStaff>().batBullet = bat;
		});
		// Once attacking it turns untouchable and harmless and sits exactly 30 above the player.
		// It then returns able to hurt and be hurt, with at least 20 bats out, the first moving
		// over 5 units in x in 2 frames.
		Assert.True(Until(() => Anim(e) == "TenguStaffAttack", 200));
		Assert.Equal(1, e.transform.localScale.x);
		Assert.True(Until(() => !e.takeDamage, 80));
		Assert.False(e.doesDamage);
		e.Damage(1);
		Assert.Equal(1, e.GetHealth());
		Assert.Equal(Run.PlayerPos + new Vector3(0, 30, 0), e.transform.position);
		Assert.True(Until(() => e.takeDamage, 60));
		Assert.True(e.doesDamage);
		Bullet[] bats = Shots();
		Assert.True(bats.Length >= 20);
		Vector3 at = bats[0].transform.position;
		Run.Frames(2);
		Assert.True(Mathf.Abs(bats[0].transform.position.x - at.x) > 5);
		Kill(e);
		Clean();
	}

	[Fact]
	public void WarriorBunnyWalksSwingsAndSplitsInTwoWhenKilled()
	{
		Enemy e = null;
		Shield shield = null;
		Run.Start(_ =>
		{
			e = Foe("WarriorBunny", 160, 32, 3, 1);
			e.gameObject.AddComponent<HorizMovement>();
			e.gameObject.AddComponent<Velocity>().onlyX = true;
			e.gameObject.AddComponent<TowardsPlayer>();
			var guard = Scenes.Make("Shield", e.transform);
			Scenes.Box(guard, 6, 16, true);
			shield = guard.AddComponent<Shield>();
			var small = Scenes.Prefab("SmallBunny");
			Scenes.Sprite(small, 8, 8);
			var w = e.gameObject.AddComponent<WarriorBunny>();
			w.shield = guard.transform;
			w.smallbunny = small.transform;
		});
		Run.Frames(30);
		Assert.True(e.transform.position.x < 150);
		Assert.True(Until(() => !shield.working, 200));
		Assert.Equal("WarriorBunnyAttack", Anim(e));
		Assert.Equal(new Vector2(60, 30), e.sprite.GetComponent<BoxCollider2D>().size);
		Assert.Equal(2, Run.Player.getHealth());
		Assert.True(Until(() => shield.working, 60));
		// With 3 health it walks left past 150 and swings when its shield stops working, its
		// hurtbox growing to 60 by 30. Killing it leaves two SmallBunny copies, one exactly 16
		// above its last position and 0.01 further in z.
		Vector3 at = e.transform.position;
		Kill(e);
		Assert.Equal(2, Count("SmallBunny(Clone)"));
		Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name == "SmallBunny(Clone)" && t.position == at + new Vector3(0, 16, 0.01f));
		Clean();
	}

	[Fact]
	public void KappaEngineerSendsAQuadcopterThatBreaksOnRock()
	{
		Enemy e = null;
		GameObject rock = null;
		Run.Start(_ =>
		{
			e = Foe("KappaEngineer", 150, 32);
			e.gameObject.AddComponent<TowardsPlayer>();
			// The quadcopter prefab is itself a 3-health Foe with a kinematic body.
			var quad = Foe("Quad", 0, 0, 3, 1, true);
			quad.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
			quad.gameObject.AddComponent<Velocity>();
			quad.gameObject.AddComponent<KappaQuadcopter>();
			e.gameObject.AddComponent<KappaEngineer>().quadPrefab = quad.transform;
			rock = Scenes.Make("Rock", null, new Vector3(500, 300, 0));
			rock.layer = Scenes.Solid;
			Scenes.Box(rock, 16, 16);
		});
		// One quadcopter is launched on the first frame and rises above y 50 within 60 frames.
		// Moving the solid rock onto it destroys it in a burst of pixels, and there is one again
		// within 5 frames.
		Run.Frames(1);
		Assert.Equal("KappaEngineerLoad", Anim(e));
		Transform quad1 = Object.FindObjectsOfType<KappaQuadcopter>().Single().transform;
		Run.Frames(60);
		Assert.True(quad1.position.y > 50);
		Assert.True(Until(() => Run.Player.getHealth() == 2, 180));
		rock.transform.position = quad1.position;
		Run.Frames(2);
		Assert.True(quad1 == null);
		Assert.True(Count("PixelDeath(Clone)") > 10);
		Assert.True(Until(() => Object.FindObjectsOfType<KappaQuadcopter>().Length == 1, 5));
		Clean();
	}

	[Fact]
	public void KappaShieldChargesIntoThePlayer()
	{
		Enemy e = null;
		Run.Start(_ =>
		{
			e = Foe("KappaShield", 16, 32, 1, 1);
			e.gameObject.AddComponent<Velocity>().onlyX = true;
			e.gameObject.AddComponent<TowardsPlayer>();
			e.gameObject.AddComponent<KappaShield>().streak = Streak();
			e.gameObject.SetActive(false);
		});
		// Inactive through setup and activated afterwards. It charges right from x 16 past x 30,
		// leaves exactly 12 afterimages, and stops with zero velocity.
		e.gameObject.SetActive(true);
		Run.Frames(1);
		Assert.Equal("KappaShieldCharge", Anim(e));
		Assert.Equal(1, e.sprite.localScale.x);
		Assert.True(Until(() => Run.Player.getHealth() == 2, 60));
		Assert.True(e.transform.position.x > 30);
		Assert.True(Until(() => Anim(e) == "KappaShield", 60));
		Assert.Equal(12, Count("Streak(Clone)"));
		Assert.Equal(Vector2.zero, e.GetComponent<Velocity>().velocity);
		Clean();
	}

	[Fact]
	public void GolemSmashesBurstsRockAndTurnsToThePlayer()
	{
		Enemy e = null;
		ParticleSystem rocks = null;
		Run.Start(_ =>
		{
			e = Foe("Golem", 150, 40);
			e.gameObject.AddComponent<TowardsPlayer>();
			rocks = Scenes.Make("RockChunks", e.sprite).AddComponent<ParticleSystem>();
			e.gameObject.AddComponent<Golem>();
		});
		// The smash raises the RockChunks emission rate to 400 within 90 frames and drops it to 0
		// within 10 more. The golem faces x scale 1 and turns to -1 within 120 frames.
		Run.Frames(1);
		Assert.Equal("GolemSmash", Anim(e));
		Assert.True(Until(() => rocks.emission.rateOverTime.constant == 400, 90));
		Assert.True(Until(() => rocks.emission.rateOverTime.constant == 0, 10));
		Assert.Equal(1, e.transform.localScale.x);
		Assert.True(Until(() => e.transform.localScale.x == -1, 120));
		Clean();
	}

	[Fact]
	public void SpiderSpraysWaterAtThePlayer()
	{
		Enemy e = null;
		Run.Start(_ =>
		{
			e = Foe("Spider", 150, 40);
			e.gameObject.AddComponent<TowardsPlayer>();
			var s = e.gameObject.AddComponent<Spider>();
			s.waterbullet = Shot("Water");
			s.waterbullet2 = Shot("Water2");
		});
		// Within 40 frames 20 shots exist, 10 of them Water2, each with a direction from 180 to
		// 200.
		Assert.True(Until(() => Anim(e) == "SpiderShoot", 150));
		Assert.Equal(-1, e.sprite.localScale.x);
		Assert.True(Until(() => Shots().Length == 20, 40));
		Assert.Equal(10, Count("Water2(Clone)"));
		Assert.All(Shots(), b => Assert.InRange(b.direction, 180, 200));
		Assert.True(Until(() => Run.Player.getHealth() == 2, 60));
		Clean();
	}

	[Fact]
	public void PlantShootsFiveSeedsAtThePlayer()
	{
		Enemy e = null;
		Run.Start(_ =>
		{
			e = Foe("Plant", 150, 60);
			e.gameObject.AddComponent<Plant>().bullet = Shot("Seed");
		});
		// The first seed closes more than 8 units on the player in 10 frames, and five seeds exist
		// once the player is hit.
		Assert.True(Until(() => Shots().Length == 1, 300));
		Transform seed = Shots()[0].transform;
		float d = Vector3.Distance(seed.position, Run.PlayerPos);
		Run.Frames(10);
		Assert.True(Vector3.Distance(seed.position, Run.PlayerPos) < d - 8);
		Assert.True(Until(() => Run.Player.getHealth() == 2, 150));
		Assert.Equal(5, Count("Seed(Clone)"));
		Clean();
	}

	[Fact]
	public void UnzanClosesTheDoorsRisesAndOpensThemWhenKilled()
	{
		Enemy e = null;
		Animator door1 = null, door2 = null;
		Run.Start(_ =>
		{
			door1 = Scenes.Make("Door1").AddComponent<Animator>();
			door2 = Scenes.Make("Door2").AddComponent<Animator>();
			door1.enabled = door2.enabled = false;
			e = Foe("Unzan", 150, 100, 20);
			e.gameObject.AddComponent<Velocity>();
			e.gameObject.AddComponent<HorizMovement>().enabled = false;
			var u = e.gameObject.AddComponent<Unzan>();
			u.sprite = e.sprite;
			u.door1 = door1.transform;
			u.door2 = door2.transform;
		});
		// Both disabled door animators are enabled on the first frame. Within 150 frames the boss
		// is above y 400 and left of 140, and its death sets both doors to Dooropen.
		Run.Frames(1);
		Assert.True(door1.enabled && door2.enabled);
		Run.Frames(150);
		Assert.True(e.transform.position.y > 400);
		Assert.True(e.transform.position.x < 140);
		Kill(e);
		Assert.Equal("Dooropen", door1.state);
		Assert.Equal("Dooropen", door2.state);
		Clean();
	}

	[Fact]
	public void HorizMovementWalksTowardThePlayerOnlyOnGroundUnlessFloating()
	{
		Enemy walker = null, stuck = null, floater = null;
		Run.Start(_ =>
		{
			walker = Foe("Walker", 16, 32, 1, 1);
			stuck = Foe("Stuck", 200, 200);
			floater = Foe("Floater", 300, 200);
			foreach (Enemy e in new[] { walker, stuck, floater })
			{
				e.gameObject.AddComponent<HorizMovement>().floating = e == floater;
				e.gameObject.AddComponent<Velocity>().onlyX = true;
			}
			walker.gameObject.AddComponent<TowardsPlayer>();
		});
		// walker is on the ground; stuck and floater hang at y 200, and only floater has floating
		// set. Only walker gets TowardsPlayer.
		float x = walker.transform.position.x;
		Run.Frames(10);
		Assert.Equal(-1, walker.transform.localScale.x);
		// Worked speed: 35 units per second over 10 frames at 60 frames per second is 35 * 10 / 60
		// ≈ 5.83, so walker ends near x 21.8 from 16, checked to one decimal. stuck stays at 200
		// with Velocity disabled, and floater moves more than 35 left of 300.
		Assert.Equal(x + 35 * 10 / 60f, walker.transform.position.x, 1);
		Assert.Equal(200, stuck.transform.position.x);
		Assert.False(stuck.GetComponent<Velocity>().enabled);
		Assert.True(floater.transform.position.x < 300 - 35);
		Clean();
	}

	[Fact]
	public void ForestStatueStrikesOnceAtThePlayer()
	{
		Enemy e = null;
		Run.Start(_ =>
		{
			e = Foe("ForestStatue", 160, 32, 1, 2.5e5f);
			e.doesDamage = false;
			var s = e.gameObject.AddComponent<ForestStatue>();
			s.streak = Streak();
			s.streakSprite = Scenes.Blank();
		});
		// Starting harmless, it strikes after 20 frames of holding right, with x scale -1 and
		// damage on. It turns harmless again within 40 frames, having left 10 afterimages, and one
		// click destroys it.
		Assert.False(e.doesDamage);
		Run.Hold("d", 20);
		Assert.Equal("ForestStatueStrike", Anim(e));
		Assert.Equal(-1, e.transform.localScale.x);
		Assert.True(e.doesDamage);
		Assert.True(Until(() => Run.Player.getHealth() == 2, 30));
		Assert.True(Until(() => !e.doesDamage, 40));
		Assert.Equal(10, Count("Streak(Clone)"));
		Strike(e.transform.position);
		Assert.True(e == null);
		Clean();
	}
}
