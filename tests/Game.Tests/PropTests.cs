/*
 * Runs platforms, a damaging pit, footsteps, a pool and visual effects in a live level, reusing
 * the HazardTests helpers through a static import. Each test builds its objects in the Run.Start
 * callback, then spawns or tweaks copies. It steps frames and checks timing windows, where a pair
 * of frame counts brackets each moment a component should act. Timers, fades and growth are read
 * with one frame as a sixtieth of a second, and every test ends with Clean.
 */
using System.Linq;
using Play;
using UnityEngine;
using Xunit;
using static HazardTests;

/// <summary>Platforms and effects, placed in the level beside the player and run over frames.</summary>
public class PropTests
{
	[Fact]
	public void DieOnHitHurtsTheFallingPlayerRespawnsItAndResetsPlatforms()
	{
		Transform platform = null;
		Run.Start(level => {
			// A platform shuttles 200 to the right of x 200, and a damaging pit trigger sits at x
			// 368, below the floor.
			platform = Scenes.Make("MovingPlatform", null, new Vector3(200, 120, 0)).transform;
			Scenes.Sprite(platform.gameObject, 32, 8);
			platform.gameObject.AddComponent<MovingPlatform>().localNodes = new[] { Vector3.zero, new Vector3(200, 0, 0) };
			var pit = Scenes.Make("PitDeath", null, new Vector3(368, -8, 0));
			Scenes.Box(pit, 48, 16, true);
			pit.AddComponent<DieOnHit>().dmg = true;
		});

		Input.SetKey("d", true);
		// The player walks right until it falls below y 20. By then the platform has moved past x
		// 250.
		Assert.True(Engine.StepUntil(() => Run.PlayerPos.y < 20, 400));
		Input.SetKey("d", false);
		Assert.True(platform.position.x > 250);
		// Within 60 frames the player is back above y 30 near x 320 to 350, and the platform is
		// reset to its start. Five frames later one health has been lost.
		Assert.True(Engine.StepUntil(() => Run.PlayerPos.y > 30, 60));
		Assert.InRange(Run.PlayerPos.x, 320f, 350f);
		Assert.InRange(platform.position.x, 200f, 202f);
		Run.Frames(5);
		Assert.Equal(2, Run.Player.getHealth());
		Clean();
	}

	[Fact]
	public void FlyingPlatformSmallFlashesNearItsEndThenFliesOut()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Scenes.Prefab("FlyingPlatformSmall");
			Body(prefab, 48, 8, false);
			var sprite = Scenes.Make("Sprite", prefab.transform);
			Scenes.Sprite(sprite, 48, 8);
			Scenes.Make("RockChunks", sprite.transform).AddComponent<ParticleSystem>();
			prefab.AddComponent<FlyingPlatformSmall>().sprite = sprite.transform;
		});
		// Two copies: plat lives 4 s, while kept is permanent and must outlast it.
		GameObject plat = Spawn(prefab, 200, 100), kept = Spawn(prefab, 100, 100);
		plat.GetComponent<FlyingPlatformSmall>().lifeTime = 4;
		kept.GetComponent<FlyingPlatformSmall>().permanent = true;
		ParticleSystem rocks = plat.transform.Find("Sprite/RockChunks").GetComponent<ParticleSystem>();

		// The rock chunks start emitting at 10 between frames 55 and 65, along with a white flash
		// colour. By frame 275 plat has been removed.
		Run.Frames(55);
		Assert.Equal(0f, rocks.emission.rate.constant);
		Run.Frames(10);
		Assert.Equal(10f, rocks.emission.rate.constant);
		Assert.Equal(Color.white, plat.transform.Find("Sprite").GetComponent<SpriteRenderer>().material.GetColor("_FlashColor"));
		Run.Frames(210);
		Assert.True(plat == null);
		Assert.True(kept != null);
		Clean();
	}

	[Fact]
	public void KanakoPlatformFlashesFadesAndGoesAtTheEndOfItsLife()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Scenes.Prefab("KanakoPlatform");
			var plat = prefab.AddComponent<KanakoPlatform>();
			plat.sprite = Scenes.Make("Sprite", prefab.transform).transform;
			Scenes.Sprite(plat.sprite.gameObject, 64, 16);
			plat.rocks = Scenes.Make("Rocks", prefab.transform).transform;
			plat.rocks.gameObject.AddComponent<ParticleSystem>();
			plat.lifeTime = 3;
		});
		// With lifeTime 3, Flash is logged and the rocks emit at 10 between frames 55 and 65. The
		// sprite is fading by frame 155 and the object is gone by 175.
		GameObject kanako = Spawn(prefab, 200, 100);
		SpriteRenderer sr = kanako.transform.Find("Sprite").GetComponent<SpriteRenderer>();

		Run.Frames(55);
		Assert.DoesNotContain("Flash", Debug.Logged);
		Run.Frames(10);
		Assert.Contains("Flash", Debug.Logged);
		Assert.Equal(10f, kanako.transform.Find("Rocks").GetComponent<ParticleSystem>().emission.rate.constant);
		Assert.Equal(1f, sr.material.GetFloat("_FlashAmount"));
		Run.Frames(90);
		Assert.True(sr.color.a < 1);
		Run.Frames(20);
		Assert.True(kanako == null);
		Clean();
	}

	[Fact]
	public void PlatformCatcherCarriesThePlayerItHoldsOnly()
	{
		PlatformCatcher catcher = null;
		Run.Start(level => {
			// The catcher box at (48, 28) overlaps the player where the level starts it, so the
			// player counts as caught at once.
			var go = Scenes.Make("Sprite", null, new Vector3(48, 28, 0));
			Scenes.Box(go, 40, 12, true);
			catcher = go.AddComponent<PlatformCatcher>();
		});
		Assert.True(catcher.playercaught);

		// Worked: a 10-unit push moves the player from 48 to 58. After the player walks off, the
		// same push leaves it in place.
		catcher.MoveCaughtObjects(new Vector2(10, 0));
		Assert.Equal(58f, Run.PlayerPos.x, 2);
		Run.Hold("d", 30);
		Assert.False(catcher.playercaught);
		float x = Run.PlayerPos.x;
		catcher.MoveCaughtObjects(new Vector2(10, 0));
		Assert.Equal(x, Run.PlayerPos.x);
		Clean();
	}

	[Fact]
	public void DestroyerRemovesOrDeactivatesAtOnceOrAfterItsTime()
	{
		Destroyer now = null, later = null, deep = null, child = null;
		Run.Start(level => {
			// Each Destroyer sits on a sprite at (100, 60), and onlyDeactivate turns removal into
			// deactivation.
			Destroyer Make(string name, Transform parent = null)
			{
				var go = Scenes.Make(name, parent, new Vector3(100, 60, 0));
				Scenes.Sprite(go);
				return go.AddComponent<Destroyer>();
			}
			now = Make("Now");
			later = Make("Later");
			later.onlyDeactivate = true;
			deep = Make("Deep");
			deep.onlyDeactivate = true;
			child = Make("Child", Scenes.Make("Parent").transform);
		});
		Transform parent = child.transform.parent;
		SpriteRenderer deepSprite = deep.GetComponent<SpriteRenderer>();

		// Destroy(0) and DestroyParent act by the next frame. DestroyDeep(0.2) removes its object
		// within 25 frames, with its sprite cleared. Destroy(0.5) with onlyDeactivate only
		// deactivates, between frames 25 and 33.
		now.Destroy(0);
		later.Destroy(0.5f);
		deep.DestroyDeep(0.2f);
		child.DestroyParent();
		Run.Frames(1);
		Assert.True(now == null);
		Assert.True(parent == null);
		Run.Frames(24);
		Assert.True(later.gameObject.activeSelf);
		Assert.True(deep == null);
		Assert.Null(deepSprite.sprite);
		Run.Frames(8);
		Assert.False(later.gameObject.activeSelf);
		Assert.True(later != null);
		Clean();
	}

	[Fact]
	public void DisableScriptAfterStopsItsScriptOnTime()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Prefab("Fan");
			var after = prefab.AddComponent<DisableScriptAfter>();
			after.time = 0.5f;
			after.script = prefab.AddComponent<Rotator>();
		});
		GameObject fan = Spawn(prefab, 100, 60);

		// A time of 0.5 is 30 frames: Rotator is still on at 27 and off by 33. After that the
		// angle no longer changes.
		Run.Frames(27);
		Assert.True(fan.GetComponent<Rotator>().enabled);
		Run.Frames(6);
		Assert.False(fan.GetComponent<Rotator>().enabled);
		float z = fan.transform.eulerAngles.z;
		Run.Frames(10);
		Assert.Equal(z, fan.transform.eulerAngles.z);
		Clean();
	}

	[Fact]
	public void FadeInRaisesItsSpriteAlphaToOpaqueThenStops()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Scenes.Prefab("Ghost");
			var fade = prefab.AddComponent<FadeIn>();
			fade.sprite = Scenes.Make("Sprite", prefab.transform).transform;
			Scenes.Sprite(fade.sprite.gameObject);
		});
		GameObject ghost = Spawn(prefab, 100, 60);
		SpriteRenderer sr = ghost.transform.Find("Sprite").GetComponent<SpriteRenderer>();
		Assert.Equal(0f, sr.color.a);

		// Worked: an alpha of 0.25 after 15 frames means a one-second fade. By frame 62 the alpha
		// is 1 and FadeIn has disabled itself.
		Run.Frames(15);
		Assert.Equal(0.25f, sr.color.a, 2);
		Run.Frames(47);
		Assert.Equal(1f, sr.color.a);
		Assert.False(ghost.GetComponent<FadeIn>().enabled);
		Clean();
	}

	[Fact]
	public void FadeOutLowersAlphaAfterItsDelayThenRemovesOrDeactivates()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Scenes.Prefab("Smoke");
			var fade = prefab.AddComponent<FadeOut>();
			fade.delay = 0.5f;
			fade.time = 1;
			fade.sprite = Scenes.Make("Sprite", prefab.transform).transform;
			Scenes.Sprite(fade.sprite.gameObject);
		});
		GameObject gone = Spawn(prefab, 100, 60), kept = Spawn(prefab, 140, 60);
		// gone is removed when its fade ends, while kept has deactivate set and is only switched
		// off.
		kept.GetComponent<FadeOut>().deactivate = true;
		SpriteRenderer sr = gone.transform.Find("Sprite").GetComponent<SpriteRenderer>();

		// Worked: the 0.5 s delay holds alpha at 1 through 25 frames. At 60 frames the 1 s fade is
		// half done, at 0.5. At 92 frames it is past its end.
		Run.Frames(25);
		Assert.Equal(1f, sr.color.a);
		Run.Frames(35);
		Assert.Equal(0.5f, sr.color.a, 2);
		Run.Frames(32);
		Assert.True(gone == null);
		Assert.True(kept != null);
		Assert.False(kept.activeSelf);
		Clean();
	}

	[Fact]
	public void GlowPulsesScaleAndLightRangeWhileItsCentreDrifts()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Prefab("Glow");
			var glow = prefab.AddComponent<Glow>();
			glow.glowCenter = Scenes.Make("Center", prefab.transform).transform;
			glow.glowCenter.gameObject.AddComponent<Light>();
		});
		GameObject glowing = Spawn(prefab, 100, 60);
		Transform center = glowing.transform.Find("Center");

		// After 60 frames the scale is 0.1, and the light range follows it as scale × 80 / 0.3,
		// about 26.7. The centre has drifted to y -60. At 120 frames the scale is 0.2.
		Run.Frames(60);
		Assert.Equal(0.1f, glowing.transform.localScale.x, 3);
		Assert.Equal(0.1f * 80 / 0.3f, center.GetComponent<Light>().range, 1);
		Assert.Equal(-60f, center.localPosition.y, 1);
		Run.Frames(60);
		Assert.Equal(0.2f, glowing.transform.localScale.y, 3);
		Clean();
	}

	[Fact]
	public void PulserSwingsItsScaleAlongASineOnlyWhenDynamic()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Prefab("Orb");
			prefab.AddComponent<Pulser>();
		});
		GameObject pulsing = Spawn(prefab, 100, 60), still = Spawn(prefab, 140, 60);
		// Only pulsing is dynamic, so still keeps its scale.
		pulsing.GetComponent<Pulser>().dynamic = true;

		Run.Frames(1);
		float a = pulsing.transform.localScale.x, b = still.transform.localScale.x;
		Assert.InRange(a, 0.7f, 1.3f);
		Assert.Equal(a, pulsing.transform.localScale.y);
		// 72 frames after the first sample, the swing is mirrored about 1, as a sine is after half
		// its period. x and y move together.
		Run.Frames(72);
		Assert.Equal(1 - (a - 1), pulsing.transform.localScale.x, 3);
		Assert.Equal(b, still.transform.localScale.x);
		Clean();
	}

	[Fact]
	public void RotatorSpinsAtItsSpeedOrFollowsItsBodysMotion()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Prefab("Spinner");
			// Both copies fall at 50 units a second, and the Rotator speed is 90 degrees a second.
			prefab.AddComponent<Rigidbody2D>().velocity = new Vector2(0, -50);
			prefab.AddComponent<Rotator>().speed = 90;
		});
		GameObject spin = Spawn(prefab, 100, 60), follow = Spawn(prefab, 140, 60);
		follow.GetComponent<Rotator>().followphysics = true;

		// Worked: spin turns 90 degrees in 60 frames. follow points along its velocity of (0,
		// -50), straight down, which is 270 degrees.
		Run.Frames(60);
		Assert.Equal(90f, spin.transform.eulerAngles.z, 1);
		Assert.Equal(270f, follow.transform.eulerAngles.z, 1);
		Clean();
	}

	[Fact]
	public void AnimationStaggerStartsItsStateAtARandomPoint()
	{
		Animator one = null, two = null;
		Run.Start(level => {
			Animator Leaf(float x)
			{
				var go = Scenes.Make("Leaf", null, new Vector3(x, 60, 0));
				var animator = go.AddComponent<Animator>();
				go.AddComponent<AnimationStagger>().name = "leafSway";
				return animator;
			}
			one = Leaf(100);
			two = Leaf(140);
		});

		// Both leaves play the leafSway state but from different normalized times, so each start
		// point is random.
		Assert.True(one.GetCurrentAnimatorStateInfo(0).IsName("leafSway"));
		Assert.True(two.GetCurrentAnimatorStateInfo(0).IsName("leafSway"));
		Assert.NotEqual(one.normalizedTime, two.normalizedTime);
		Clean();
	}

	[Fact]
	public void FootstepSoundsByTheGroundAndHealsOnWaterStone()
	{
		Run.Start(level => {
			// Three solid grounds, each named as Footstep tells them apart, to the right of the
			// starting grass.
			foreach (var (name, x) in new[] { ("Stone", 220f), ("WaterStone", 260f), ("Wood", 300f) })
			{
				var go = Scenes.Make(name, null, new Vector3(x, 100, 0));
				go.layer = Scenes.Solid;
				Scenes.Box(go, 24, 16);
			}
		});
		Player player = Run.Player;
		player.sprite.gameObject.AddComponent<Footstep>();
		// Teleports the player above x and waits until it stands on the named ground. It then
		// sends PlayFootstep and returns the clip of any AudioSource that call added, or null if
		// none was added.
		string Step(string ground, float x)
		{
			player.GetComponent<CharacterController2D>().Teleport(new Vector2(x, 130));
			Assert.True(Engine.StepUntil(() => player.GroundedBy() == ground, 60));
			int before = SoundEffects.Instance.GetComponents<AudioSource>().Length;
			player.sprite.gameObject.SendMessage("PlayFootstep");
			AudioSource[] sources = SoundEffects.Instance.GetComponents<AudioSource>();
			return sources.Length == before ? null : sources.Last().clip.name;
		}

		Assert.Equal("FootstepGrass", Step("Grass", 48));
		Assert.Equal("FootstepStone", Step("Stone", 220));
		// Health is set to 1 first, which shows that stepping on WaterStone heals by one.
		player.setHealth(1);
		Assert.Equal("FootstepWater", Step("WaterStone", 260));
		Assert.Equal(2, player.getHealth());
		// Wood gives no footstep sound.
		Assert.Null(Step("Wood", 300));
		Clean();
	}

	[Fact]
	public void PixelDeathPoolHandsOutIdleCopiesUntilNoneIsLeft()
	{
		PixelDeathPool pool = null;
		Run.Start(level => {
			// Three inactive copies are made when the level is built, and the pool registers
			// itself as SharedInstance.
			pool = Scenes.Make("PixelDeathPool").AddComponent<PixelDeathPool>();
			pool.objectToPool = Prefab("Pixel", 1, 1).transform;
			pool.amountToPool = 3;
		});
		Assert.Same(pool, PixelDeathPool.SharedInstance);
		Assert.Equal(3, pool.pooledObjects.Count);
		Assert.All(pool.pooledObjects, p => Assert.False(p.activeSelf));

		// Each call hands out the next inactive copy in list order and activates it. Once all are
		// active the call returns null, and deactivating one makes it available again.
		GameObject[] got = { pool.GetPooledObject(), pool.GetPooledObject(), pool.GetPooledObject() };
		Assert.Equal(pool.pooledObjects, got);
		Assert.All(got, p => Assert.True(p.activeSelf));
		Assert.Null(pool.GetPooledObject());
		got[1].SetActive(false);
		Assert.Same(got[1], pool.GetPooledObject());
		Clean();
	}
}
