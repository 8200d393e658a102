using System.Collections.Generic;
using System.Linq;
using Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Cutscenes (jobs 24-25): the player walks to a trigger or position, then clicks through the dialogue.</summary>
public class CutsceneTests
{
	static void NoException()
	{
		Assert.DoesNotContain(Debug.Logged, l => l.StartsWith("Exception"));
	}

	static CameraHandler Camera { get { return GameFlow.Instance.cameraHandler.GetComponent<CameraHandler>(); } }

	/// <summary>A cutscene object at x on the floor, right of the level's NPC.</summary>
	static T At<T>(float x = 200, bool trigger = false) where T : Component
	{
		var go = Scenes.Make(typeof(T).Name, null, new Vector3(x, 40));
		if (trigger) Scenes.Box(go, 16, 64, true);
		return go.AddComponent<T>();
	}

	/// <summary>Walks right until a dialogue opens (or the frames run out).</summary>
	static void WalkIn()
	{
		for (int i = 0; i < 200 && Object.FindObjectOfType<Dialogue>() == null; i++) Run.Hold("d", 1);
	}

	/// <summary>Clicks through every dialogue box until none has come for half a second; each box's full text,
	/// checking gameplay time is stopped while it shows.</summary>
	static List<string> Said()
	{
		var said = new List<string>();
		for (int idle = 0, i = 0; idle < 30 && i < 4000; i++)
		{
			Dialogue d = Object.FindObjectOfType<Dialogue>();
			if (d == null) { idle++; Run.Frames(1); continue; }
			idle = 0;
			Assert.Equal(0, GameFlow.Instance.timeScale);
			Text text = d.text.GetComponent<Text>();
			string t;
			do { t = text.text; Run.Frames(2); } while (text.text != t);
			said.Add(t);
			Run.Hold("mouse0", 1);
		}
		return said;
	}

	static GameObject Art(string name, Transform parent = null, int w = 16, int h = 16)
	{
		var go = Scenes.Make(name, parent);
		Scenes.Sprite(go, w, h);
		return go;
	}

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
			GameObject.Find("Player").GetComponent<Player>().introstage = true;
			At<Intro8>();
		});
		Assert.Equal("playerSmall", Run.Player.aniPre);

		WalkIn();
		Assert.Equal(6, Said().Count);
		Assert.Equal("player", Run.Player.aniPre);
		Assert.Equal("playerIdle", Run.Player.sprite.GetComponent<Animator>().state);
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
			Art("Grass", Scenes.Make("Tuft", scene.transform, new Vector3(-300, 0)).transform);
		});
		GameFlow.Instance.LoadScene("Intro");
		Assert.True(Engine.StepUntil(() => SceneManager.GetActiveScene().name == "Intro" && !ScreenFader.IsFading, 600));
		GameFlow.Instance.player.position = new Vector3(1240, 40);

		Run.Hold("d", 20);
		SpriteRenderer grass = scene.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>();
		Assert.True(grass.color.a > 0.5f);
		Run.Frames(120);
		Assert.Equal(10, Object.FindObjectsOfType<Velocity>().Length);
		Assert.Equal("playerMiddle", Run.Player.aniPre);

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
			scene = At<IntroCutsceneFight>(0);
			Art("Near", Scenes.Make("Tuft", scene.transform, new Vector3(Scenes.PlayerStart.x + 8, 0)).transform);
			Art("Far", Scenes.Make("Tuft", scene.transform, new Vector3(Scenes.PlayerStart.x + 33, 0)).transform);
		});
		Run.Frames(1);
		Assert.Equal(0.5f, scene.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().color.a, 2);
		Assert.Equal(0.25f, scene.transform.GetChild(1).GetChild(0).GetComponent<SpriteRenderer>().color.a, 2);
		NoException();
	}
}
