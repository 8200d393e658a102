using System.IO;
using System.Linq;
using Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Core jobs 4-8: taking damage and dying, the pause menu, menus, save and load, music.</summary>
public class CoreJobsTests
{
	/// <summary>An enemy bullet flying left along the player's height.</summary>
	static GameObject Bullet(float x, float speed = 100f)
	{
		var go = Scenes.Make("Bullet", null, new Vector3(x, 36, 0));
		Scenes.Sprite(go, 6, 6);
		Scenes.Box(go, 6, 6, true);
		var b = go.AddComponent<Bullet>();
		b.direction = 180;
		b.speed = speed;
		b.destroy_on_hit = true;
		return go;
	}

	static void NoExceptions() { Assert.DoesNotContain(Debug.Logged, l => l.Contains("Exception")); }

	[Fact]
	public void TakingDamageAndDyingBurstsThePlayerAndReloadsTheLevel()
	{
		Run.Start(level => { for (int k = 0; k < 4; k++) Bullet(230 + k * 130); });
		Player first = Run.Player;

		Run.Frames(60);
		Assert.Equal(2, first.getHealth());
		Assert.Equal("ph2", GUIHelper.Instance.playerhealth.GetComponent<SpriteRenderer>().sprite.name);
		Assert.True(Engine.StepUntil(() => first.getHealth() < 0, 300));
		Run.Frames(5);
		Assert.False(first.sprite.GetComponent<SpriteRenderer>().enabled);
		Assert.True(Object.FindObjectsOfType<Destroyer>().Count(d => d.name.StartsWith("PixelDeath")) > 500);

		Assert.True(Engine.StepUntil(() => first == null && !ScreenFader.IsFading, 600));
		Assert.Equal("BambooForestLevel", SceneManager.GetActiveScene().name);
		Assert.Equal(3, Run.Player.getHealth());
		Assert.Equal(48, Run.PlayerPos.x, 0);
		Assert.Equal(1, PersistentDataManager.save.playerDeaths);
		Assert.Contains("Player died.", Debug.Logged);
		NoExceptions();
	}

	[Fact]
	public void DeathsAreCountedInTheSaveWhileASaveFileExists()
	{
		Run.Start();
		GameFlow.Instance.SaveAll();
		for (int i = 0; i < 2; i++)
		{
			Player p = Run.Player;
			GameFlow.Instance.playerDead();
			Assert.True(Engine.StepUntil(() => p == null && !ScreenFader.IsFading, 600));
		}
		GameFlow.Instance.SaveAll();

		Assert.Equal(2, JsonUtility.FromJson<PersistentDataManager.Save>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerData.dat"))).playerDeaths);
	}

	[Fact]
	public void InvincibilityAfterAHitLetsAClosePairOfBulletsCostOneHealth()
	{
		Run.Start(level => { Bullet(230); Bullet(260); });

		Run.Frames(120);
		Assert.Equal(2, Run.Player.getHealth());
		Assert.Empty(Object.FindObjectsOfType<Bullet>());
	}

	static void Pit(bool dmg)
	{
		var pit = Scenes.Make("Pit", null, new Vector3(368, -30, 0));
		Scenes.Box(pit, 48, 16, true);
		pit.AddComponent<DieOnHit>().dmg = dmg;
	}

	[Fact]
	public void PitsRespawnThePlayerAtTheSafeSpotItPassed()
	{
		Run.Start(level =>
		{
			Pit(false);
			var safe = Scenes.Make("SafeSpot", null, new Vector3(200, 32, 0));
			Scenes.Box(safe, 16, 16, true);
			safe.AddComponent<SafeSpot>();
		});

		Run.Hold("d", 130);
		Run.Frames(60);
		Assert.Equal(200, Run.PlayerPos.x, 0);
		Assert.Equal(36, Run.PlayerPos.y, 0);
		Assert.Equal(3, Run.Player.getHealth());
		Run.Hold("d", 20);
		Assert.True(Run.PlayerPos.x > 220);
		NoExceptions();
	}

	[Fact]
	public void AHurtingPitWithoutSafeSpotCostsHealthAndRespawnsAtTheLastGround()
	{
		Run.Start(level => Pit(true));

		Run.Hold("d", 130);
		Run.Frames(60);
		Assert.InRange(Run.PlayerPos.x, 320f, 352f);
		Assert.Equal(36, Run.PlayerPos.y, 0);
		Assert.Equal(2, Run.Player.getHealth());
	}

	[Fact]
	public void StickyPlatformHoldsThePlayerWhileTouchingIt()
	{
		GameObject sticky = null;
		Run.Start(level =>
		{
			sticky = Scenes.Make("Sticky", null, new Vector3(150, 36, 0));
			Scenes.Box(sticky, 20, 30, true);
			sticky.AddComponent<StickyPlatform>();
		});

		Run.Hold("d", 60);
		float caught = Run.PlayerPos.x;
		Assert.InRange(caught, 130f, 170f);
		Run.Hold("d", 60);
		Assert.Equal(caught, Run.PlayerPos.x, 0);

		Object.Destroy(sticky);
		Run.Frames(40);
		Run.Hold("d", 30);
		Assert.True(Run.PlayerPos.x > caught + 40);
	}
}
