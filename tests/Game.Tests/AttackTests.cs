/*
 * These tests check the player's melee attack, contact damage and the DrinkMonster barrel game by
 * building enemies in code and then driving input frame by frame. Each test passes Run.Start a
 * lambda that creates its objects and stores them in locals, so the test can read and change those
 * objects after start-up. Strike aims the mouse from the player's current position, so the sign of
 * dx alone decides which side is hit. Every test ends with NoExceptions, which fails if any logged
 * line contains "Exception".
 */
using System.Linq;
using Play;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AttackTests
{
	/// <summary>An enemy as a level holds one: Enemy with its "sprite" child, a kinematic body and a trigger box.</summary>
	public static Enemy MakeEnemy(string name, float x, float y, int health = 2)
	{
		// The root carries the body, the collider and the Enemy, while the visual sits on a child
		// that the Enemy finds through its sprite field.
		var go = Scenes.Make(name, null, new Vector3(x, y, 0));
		Scenes.Sprite(Scenes.Make("sprite", go.transform), 16, 16);
		go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
		Scenes.Box(go, 16, 16, true);
		var enemy = go.AddComponent<Enemy>();
		// The child must be named "sprite" exactly, because Find looks it up by that name and a
		// miss would leave the field null.
		enemy.sprite = go.transform.Find("sprite");
		enemy.startingHealth = health;
		enemy.takeDamage = true;
		return enemy;
	}

	static void Start(System.Action<string> extraLevelObjects)
	{
		Run.Start(extraLevelObjects);
		// Five frames pass before the test acts, so every test begins from the same settled scene.
		Run.Frames(5);
	}

	/// <summary>A left click with the mouse dx units beside the player, then the strike's time and the attack's cooldown.</summary>
	static void Strike(float dx)
	{
		// The target is converted from world to screen space because Input.mousePosition is read
		// in screen pixels.
		Input.mousePosition = GameFlow.Instance.camera.GetComponent<Camera>().WorldToScreenPoint(Run.PlayerPos + new Vector3(dx, 0, 0));
		Run.Hold("mouse0", 1);
		// Twenty frames cover the swing and the cooldown, so the next Strike is not swallowed by
		// an attack that is still running.
		Run.Frames(20);
	}

	static void NoExceptions() { Assert.DoesNotContain(Debug.Logged, l => l.Contains("Exception")); }

	[Fact]
	public void Attack()
	{
		Enemy enemy = null;
		Start(level =>
		{
			enemy = MakeEnemy("FlyingBunny", 78, 36);
			enemy.gameObject.AddComponent<FlyingBunny>();
			GameFlow.quests[0].one = 1;
		});

		// The enemy at x 78 is not hit by a strike 100 units to the left, so its health stays at
		// 2.
		Strike(-100);
		Assert.Equal(2, enemy.GetHealth());
		Strike(100);
		// A hit on the correct side costs one point: 2 becomes 1. The player's health of 3 shows
		// the enemy never touched the player.
		Assert.Equal(1, enemy.GetHealth());
		Assert.Equal(3, Run.Player.getHealth());
		Strike(100);
		// The second hit takes the health from 1 to 0. The Unity null check passes once the object
		// has been destroyed, and the quest counter and the PixelDeath effect record the kill.
		Assert.True(enemy == null);
		Assert.Equal(1, GameFlow.quests[0].two);
		Assert.Contains(Object.FindObjectsOfType<SpriteRenderer>(), s => s.name == "PixelDeath(Clone)" && s.transform.parent != null);
		NoExceptions();
	}

	[Fact]
	public void AttackSkipsEnemiesNotTakingDamageOrShieldedAndPassesSurrogateHitsOn()
	{
		Enemy bunny = null, nitori = null;
		Shield shield = null;
		Start(level =>
		{
			bunny = MakeEnemy("WarriorBunny", 78, 36);
			// The shield is a child box placed 12 units from the bunny's centre, so the strike
			// meets it before it meets the bunny.
			var guard = Scenes.Make("Shield", bunny.transform, new Vector3(-12, 0, 0));
			Scenes.Box(guard, 4, 24, true);
			shield = guard.AddComponent<Shield>();
			nitori = MakeEnemy("Nitori", 500, 100, 5);
		});

		bunny.takeDamage = false;
		shield.working = false;
		// Each of the three blocking cases is tested alone: takeDamage off with no shield, then a
		// working shield with damage on, and only the third strike, with both cleared, takes 2
		// down to 1.
		Strike(100);
		Assert.Equal(2, bunny.GetHealth());
		bunny.takeDamage = true;
		shield.working = true;
		Strike(100);
		Assert.Equal(2, bunny.GetHealth());
		shield.working = false;
		Strike(100);
		Assert.Equal(1, bunny.GetHealth());

		// The bunny is moved far away so a left strike cannot reach it. The BigHands box 30 units
		// to the player's left is then the only thing that strike can hit.
		bunny.transform.position = new Vector3(-300, 0, 0);
		var hands = Scenes.Make("BigHands", null, Run.PlayerPos - new Vector3(30, 0, 0));
		Scenes.Box(hands, 30, 30, true);
		hands.AddComponent<SurrogateEnemy>().real = nitori.transform;
		Strike(-100);
		// The hit on the surrogate is passed to its real target, Nitori, whose health drops from 5
		// to 4 even though Nitori is at x 500.
		Assert.Equal(4, nitori.GetHealth());
		Assert.Equal(1, bunny.GetHealth());
		NoExceptions();
	}

	[Fact]
	public void AttackByContactHurtsThePlayerOnlyWhileDoesDamageIsOnAndThePlayerIsNotInvincible()
	{
		Enemy enemy = null;
		Start(level => enemy = MakeEnemy("Frog", 300, 36));
		void Touch()
		{
			// The enemy is laid on the player for ten frames and then moved back, which gives a
			// single contact the test can repeat.
			enemy.transform.position = Run.PlayerPos;
			Run.Frames(10);
			enemy.transform.position = new Vector3(300, 36, 0);
			Run.Frames(2);
		}

		enemy.doesDamage = false;
		Touch();
		Assert.Equal(3, Run.Player.getHealth());
		enemy.doesDamage = true;
		// With the invincibility timer set, a damaging contact still leaves the player at 3.
		Run.Player.invincibleTimer = 1;
		Touch();
		Assert.Equal(3, Run.Player.getHealth());
		// Sixty frames later the timer no longer protects the player, so the third touch takes
		// health from 3 to 2.
		Run.Frames(60);
		Touch();
		Assert.Equal(2, Run.Player.getHealth());
		NoExceptions();
	}

	/// <summary>A barrel as DrinkMonster throws it: a falling NEUTRAL Bullet, a Barrel, an Enemy and a ShrinkOut turned on when caught.</summary>
	static Transform Barrel(string name, bool good)
	{
		// Prefab returns an object whose thrown copies appear as "Name(Clone)", the Unity naming
		// that the test later searches for.
		var b = Scenes.Prefab(name);
		Scenes.Sprite(Scenes.Make("sprite", b.transform), 16, 16);
		Scenes.Box(b, 16, 16, true);
		var bullet = b.AddComponent<Bullet>();
		bullet.direction = 270;
		bullet.type = Bullet.bullet_type.NEUTRAL;
		b.AddComponent<Barrel>().good = good;
		var enemy = b.AddComponent<Enemy>();
		enemy.sprite = b.transform.Find("sprite");
		enemy.startingHealth = 1;
		enemy.doesDamage = false;
		// The ShrinkOut is added disabled, so only catching the barrel can turn it on.
		b.AddComponent<ShrinkOut>().enabled = false;
		return b.transform;
	}

	[Fact]
	public void AttackDrinkMonsterScoresAGoodBarrelAndABadOneKnocksThePlayerBack()
	{
		DrinkMonster suika = null;
		Transform bad = null;
		Start(level =>
		{
			var go = Scenes.Make("DrinkMonster", null, new Vector3(48, 150, 0));
			Scenes.Make("sprite", go.transform).AddComponent<Animator>();
			go.AddComponent<NPC>().talkings = new System.Collections.Generic.List<string> { "Drink up!" };
			suika = go.AddComponent<DrinkMonster>();
			// The first barrel falls midway between the walls' inner sides, 50 to the right: on the player.
			suika.wall = Scenes.Make("Wall", null, new Vector3(300, 300, 0)).transform;
			suika.wall2 = Scenes.Make("Wall2", null, new Vector3(-304, 300, 0)).transform;
			suika.wall3 = Scenes.Make("Wall3", null, new Vector3(0, 400, 0)).transform;
			// The wall colliders start disabled, so the check at 171 proves the game turned the
			// wall on.
			foreach (Transform w in new[] { suika.wall, suika.wall2, suika.wall3 }) Scenes.Box(w.gameObject, 16, 200).enabled = false;
			var board = Scenes.Make("Scoreboard", go.transform);
			suika.scoreboard = board.AddComponent<Canvas>();
			suika.score = Scenes.Make("Score", board.transform).AddComponent<Text>();
			suika.time = Scenes.Make("Time", board.transform).AddComponent<Text>();
			// Setting both fields to the good barrel means that whichever one the monster picks,
			// it throws a good one.
			suika.barrel = suika.badbarrel = Barrel("Barrel", true);
			bad = Barrel("BadBarrel", false);
		});
		// NPCDone starts the game here, the same way an elevator is started in CoreClassTests.
		suika.SendMessage("NPCDone");

		Assert.True(Engine.StepUntil(() => Run.Player.miniscore > 0, 300));
		Run.Frames(1);
		// One extra frame lets the score text catch up with the miniscore that ended the wait.
		Assert.Equal("Score: " + Run.Player.miniscore, suika.score.text);
		Assert.True(suika.wall.GetComponent<BoxCollider2D>().enabled);

		suika.barrel = suika.badbarrel = bad;
		Assert.True(Engine.StepUntil(() => GameObject.Find("BadBarrel(Clone)") != null, 60));
		// Good barrels still falling are destroyed so that only the bad barrel can reach the
		// player.
		foreach (Barrel thrown in Object.FindObjectsOfType<Barrel>().Where(b => b.good)) Object.Destroy(thrown.gameObject);
		int score = Run.Player.miniscore;
		Vector3 before = Run.PlayerPos;
		// The bad barrel is put 20 units above the player, so contact comes within the next ten
		// frames.
		GameObject.Find("BadBarrel(Clone)").transform.position = before + new Vector3(0, 20, 0);
		Run.Frames(10);
		// A knockback must move the player more than 20 units up and more than 20 units sideways,
		// while health, score and the barrel itself are checked separately.
		Assert.True(Run.PlayerPos.y > before.y + 20, "y " + Run.PlayerPos.y);
		Assert.True(Mathf.Abs(Run.PlayerPos.x - before.x) > 20, "x " + Run.PlayerPos.x);
		Assert.Equal(3, Run.Player.getHealth());
		Assert.Equal(score, Run.Player.miniscore);
		Assert.Null(GameObject.Find("BadBarrel(Clone)"));
		NoExceptions();
	}
}
