using System;
using System.Collections.Generic;
using System.Linq;
using Play;
using UnityEngine;
using Xunit;

/// <summary>Bosses II (jobs 38-43): each fight run through the start's level builder with its scene objects.</summary>
public class BossTests2
{
	// ---- scene helpers ----

	/// <summary>A boss body as its scene holds it: Rigidbody2D, BoxCollider2D, Enemy with an "EnemySprite" child (Animator, SpriteRenderer).</summary>
	static GameObject Body(string name, Vector3 pos, int w = 32, int h = 32, bool prefab = false)
	{
		var go = prefab ? Scenes.Prefab(name) : Scenes.Make(name, null, pos);
		go.AddComponent<Rigidbody2D>().mass = 1000;
		Scenes.Box(go, w, h);
		var sprite = Scenes.Make("EnemySprite", go.transform);
		sprite.AddComponent<Animator>();
		Scenes.Sprite(sprite, w, h);
		var enemy = go.AddComponent<Enemy>();
		enemy.sprite = sprite.transform;
		enemy.destroyOnDeath = prefab;
		enemy.knockback = new Vector2(0.01f, 0);
		return go;
	}

	/// <summary>A prefab with a sprite and the given components.</summary>
	static Transform P(string name, params Type[] parts)
	{
		var go = Scenes.Prefab(name);
		Scenes.Sprite(go, 8, 8);
		foreach (Type t in parts) go.AddComponent(t);
		return go.transform;
	}

	/// <summary>A Solid block whose top edge is at y, spanning x0..x1.</summary>
	static Transform Floor(float x0, float x1, float top, Transform parent = null)
	{
		var go = Scenes.Make("Floor", parent, new Vector3((x0 + x1) / 2, top - 200, 0));
		go.layer = Scenes.Solid;
		Scenes.Box(go, x1 - x0, 400);
		return go.transform;
	}

	static Transform Wall(string name, float x, float y, bool active)
	{
		var go = Scenes.Make(name, null, new Vector3(x, y, 0));
		go.layer = Scenes.Solid;
		Scenes.Box(go, 16, 200);
		go.SetActive(active);
		return go.transform;
	}

	static readonly AnimationCurve Curve = new AnimationCurve(new Keyframe(0, 10), new Keyframe(1, 10));

	static void Put(Vector3 world) { GameFlow.Instance.player.position = world; }

	/// <summary>Puts the player beside the target and strikes it with the umbrella, aimed at it with the mouse.</summary>
	static void Strike(Transform target)
	{
		Put(target.position + new Vector3(-25, 0, 0));
		Input.mousePosition = GameFlow.Instance.camera.GetComponent<Camera>().WorldToScreenPoint(target.position + new Vector3(30, 0, 0));
		Run.Hold("mouse0", 1);
		Run.Frames(25);
	}

	/// <summary>Clicks through whatever dialogue is open.</summary>
	static void Talk(int max = 40)
	{
		Input.mousePosition = new Vector3(640, 360, 0);
		for (int i = 0; i < max && UnityEngine.Object.FindObjectOfType<Dialogue>() != null; i++) Run.Hold("mouse0", 2);
		Run.Frames(2);
	}

	static void NoExceptions() { Assert.DoesNotContain(Debug.Logged, l => l.Contains("Exception")); }

	// ---- Tewi (job 43) ----

	static Tewi tewi;

	static void BuildTewi(string level)
	{
		var go = Body("Tewi", new Vector3(1000, 640, 0));
		go.GetComponent<Rigidbody2D>().gravityScale = 40;
		go.GetComponent<Enemy>().startingHealth = 20;
		go.AddComponent<NPC>().enabled = false;
		tewi = go.AddComponent<Tewi>();
		tewi.sprite = go.transform.Find("EnemySprite");
		tewi.streak = P("Streak");
		tewi.Wall1 = Wall("Wall1", 870, 700, false);
		tewi.Wall2 = Wall("Wall2", 860, 700, true);
		Transform Mob(string name) { return Body(name, Vector3.zero, 16, 16, true).transform; }
		tewi.Bunny = Mob("Bunny");
		tewi.GunBunny = Mob("GunBunny");
		tewi.FlyingBunny = Mob("FlyingBunny");
		tewi.WarriorBunny = Mob("WarriorBunny");
		tewi.bunnies = Scenes.Make("Bunnies").transform;
		tewi.DistanceVersusSpeed = Curve;
		tewi.bossbg = Scenes.Clip("tewi", 60);
		Floor(860, 1280, 624);
		Wall("Wall3", 1270, 700, true);
	}

	[Fact]
	public void TewiFight()
	{
		Run.Start(BuildTewi);
		Enemy enemy = tewi.GetComponent<Enemy>();
		Put(new Vector3(920, 640, 0));
		Run.Frames(2);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<Dialogue>());
		Talk();
		Assert.True(tewi.Wall1.gameObject.activeSelf);
		Assert.Equal("tewi", PersistentDataManager.Instance.GetComponent<AudioSource>().clip.name);

		float top = 0;
		for (int i = 0; i < 720; i++) { Run.Frames(1); top = Mathf.Max(top, tewi.transform.position.y); Run.Player.invincibleTimer = 1; }
		Assert.True(top > 780, "BigJump rose to " + top);
		Assert.True(tewi.bunnies.childCount > 0);
		Engine.StepUntil(() => tewi.state == "Idle", 300);

		Strike(tewi.transform);
		Assert.Equal(19, enemy.GetHealth());
		enemy.SetHealth(1);
		List<Vector3> mobs = tewi.bunnies.Cast<Transform>().Select(t => t.position).ToList();
		Strike(tewi.transform);
		Assert.Equal("Dead", tewi.state);
		Assert.Equal(0, tewi.bunnies.childCount);
		// Each bunny's pixel burst is at that bunny, not at Tewi.
		var bursts = UnityEngine.Object.FindObjectsOfType<Destroyer>().Where(d => d.name.StartsWith("PixelDeath") && d.transform.childCount > 0).Select(d => d.transform.position).ToList();
		foreach (Vector3 m in mobs) Assert.Contains(bursts, b => (b - m).magnitude < 60);
		Talk();
		Run.Frames(90);
		Assert.Equal(1, GameFlow.quests[27].one);
		Assert.True(tewi.GetComponent<NPC>().enabled);
		Assert.Equal(new List<string> { "Didya like my prank?" }, tewi.GetComponent<NPC>().talkings);
		Assert.False(enemy.takeDamage);
		Assert.False(tewi.Wall1.gameObject.activeSelf);
		NoExceptions();
	}
}
