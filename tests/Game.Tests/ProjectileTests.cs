/*
 * Checks shots from a plant, neutral and bouncing bullets, and a moving platform in a running
 * level. Shot builds a bullet prefab with a sprite and a trigger box, which a component fires or a
 * test instantiates and aims by setting direction and speed. Each test waits for an event with
 * Engine.StepUntil under a frame limit, then checks positions, directions and the player's health.
 */
using System.Collections.Generic;
using System.Linq;
using Play;
using UnityEngine;
using Xunit;

public class ProjectileTests
{
	static void Start(System.Action<string> extraLevelObjects)
	{
		Run.Start(extraLevelObjects);
		Run.Frames(5);
	}

	/// <summary>A shot prefab: a Bullet with its sprite and a trigger box.</summary>
	static Transform Shot(string name)
	{
		var b = Scenes.Prefab(name);
		Scenes.Sprite(b, 8, 8);
		Scenes.Box(b, 8, 8, true);
		b.AddComponent<Bullet>();
		return b.transform;
	}

	static void NoExceptions() { Assert.DoesNotContain(Debug.Logged, l => l.Contains("Exception")); }

	[Fact]
	public void Projectiles()
	{
		Start(level =>
		{
			var plant = Scenes.Make("Plant", null, new Vector3(150, 36, 0));
			Scenes.Sprite(Scenes.Make("EnemySprite", plant.transform), 16, 16);
			// The plant's bullet field takes the Seed prefab, and its copies are found by the name
			// Seed(Clone).
			plant.AddComponent<Plant>().bullet = Shot("Seed");
		});

		Assert.True(Engine.StepUntil(() => GameObject.Find("Seed(Clone)") != null, 300));
		Bullet seed = GameObject.Find("Seed(Clone)").GetComponent<Bullet>();
		Assert.Equal(180f, seed.direction, 1);
		Assert.Equal(60f, seed.speed);
		Vector3 from = seed.transform.position;
		Run.Frames(30);
		// Worked: direction 180 at 60 units a second moves 30 left in 30 frames, with no vertical
		// drift.
		Assert.Equal(-30f, seed.transform.position.x - from.x, 0.5f);
		Assert.Equal(0f, seed.transform.position.y - from.y, 0.5f);

		// The seed reaching the player costs exactly one of its 3 health.
		Assert.True(Engine.StepUntil(() => Run.Player.getHealth() < 3, 120));
		Assert.Equal(2, Run.Player.getHealth());
		NoExceptions();
	}

	[Fact]
	public void ProjectilesNeutralShotsHurtNoOneAndHarvestBounceTurnsAtASolid()
	{
		Transform shot = null, wheat = null;
		Start(level =>
		{
			shot = Shot("Water");
			wheat = Shot("Wheat");
			wheat.gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
			wheat.gameObject.AddComponent<HarvestBounce>();
		});

		// Placed 40 to the right of the player and sent left through it.
		Bullet water = Object.Instantiate(shot, Run.PlayerPos + new Vector3(40, 0, 0), Quaternion.identity).GetComponent<Bullet>();
		water.type = Bullet.bullet_type.NEUTRAL;
		water.direction = 180;
		water.speed = 120;
		Run.Frames(60);
		Assert.True(water.transform.position.x < Run.PlayerPos.x - 20);
		Run.Frames(10);
		Assert.Equal(3, Run.Player.getHealth());

		// Aimed to meet the floor within one 16-wide tile: touching two tiles at once turns it twice.
		Bullet bounce = Object.Instantiate(wheat, new Vector3(211, 50, 0), Quaternion.identity).GetComponent<Bullet>();
		// Worked: 300 degrees is down and to the right. Meeting the floor turns it to 60, up and
		// to the right, which is 360 - 300.
		bounce.direction = 300;
		bounce.speed = 60;
		Assert.True(Engine.StepUntil(() => bounce.direction != 300, 120));
		Assert.Equal(60f, bounce.direction, 0.1f);
		float y = bounce.transform.position.y;
		Run.Frames(20);
		Assert.True(bounce.transform.position.y > y + 5);
		NoExceptions();
	}

	[Fact]
	public void PlatformsMovingPlatformReachesItsNodeComesBackAndResets()
	{
		MovingPlatform platform = null;
		Start(level =>
		{
			var go = Scenes.Make("MovingPlatform", null, new Vector3(300, 100, 0));
			go.layer = Scenes.Solid;
			Scenes.Box(go, 48, 8);
			platform = go.AddComponent<MovingPlatform>();
			// Nodes are offsets from the start, so the platform runs between x 300 and 400 at y
			// 100.
			platform.localNodes = new[] { Vector3.zero, new Vector3(100, 0, 0) };
		});

		Assert.True(Engine.StepUntil(() => platform.transform.position.x >= 400, 230));
		Assert.Equal(100f, platform.transform.position.y);
		Assert.True(Engine.StepUntil(() => platform.transform.position.x <= 300, 230));
		Run.Frames(60);
		Assert.Equal(330f, platform.transform.position.x, 1);
		// After returning and running 60 more frames, the platform is at 330. ResetPlatform snaps
		// it back to its start, and the same 60 frames bring it to 330 again, so the reset
		// restarts its run.
		platform.ResetPlatform();
		Assert.Equal(new Vector3(300, 100, 0), platform.transform.position);
		Run.Frames(60);
		Assert.Equal(330f, platform.transform.position.x, 1);
		NoExceptions();
	}
}
