/*
 * Runs hazard and projectile behaviours in a live level and checks them frame by frame. Each test
 * builds a prefab or object inside the Run.Start callback, then spawns copies next to the player
 * or tweaks their fields after the call returns. It then advances frames and asserts positions,
 * scales, sounds and removal. The expected values work out with one frame as a sixtieth of a
 * second. Every test ends with Clean, and PropTests reuses the static helpers through a static
 * import.
 */
using System.Linq;
using Play;
using UnityEngine;
using Xunit;

/// <summary>Hazards and projectiles, placed in the level beside the player and run over frames.</summary>
public class HazardTests
{
	/// <summary>A prefab with a sprite, made in the level builder; Spawn puts a copy in the level, as the bosses do.</summary>
	internal static GameObject Prefab(string name, int w = 16, int h = 16)
	{
		// The sprite goes on the prefab's root object, so every copy made from it carries a w by h
		// sprite there too.
		var p = Scenes.Prefab(name);
		Scenes.Sprite(p, w, h);
		return p;
	}

	/// <summary>
	/// Places a copy at (x, y) on the z = 0 plane, turned about z by angle degrees. From then on
	/// the engine updates it each frame.
	/// </summary>
	internal static GameObject Spawn(GameObject prefab, float x, float y, float angle = 0)
	{
		return Object.Instantiate(prefab, new Vector3(x, y, 0), Quaternion.Euler(0, 0, angle));
	}

	/// <summary>A kinematic body with a box, so the level's blocks send it contact messages.</summary>
	internal static BoxCollider2D Body(GameObject go, float w, float h, bool trigger = true)
	{
		// Kinematic, so the object is moved only by its own components and not pulled by gravity,
		// yet it still gets contact messages. The box defaults to a trigger.
		go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
		return Scenes.Box(go, w, h, trigger);
	}

	/// <summary>
	/// True when any AudioSource on the shared SoundEffects object holds a clip of that name. It
	/// shows that a sound was started, not that it is still playing; sources with no clip are
	/// skipped.
	/// </summary>
	internal static bool Sounded(string clip)
	{
		return SoundEffects.Instance.GetComponents<AudioSource>().Any(s => s.clip != null && s.clip.name == clip);
	}

	/// <summary>
	/// Fails the test when any logged line contains the text Exception. It is called last so that
	/// errors logged during all the stepped frames are caught.
	/// </summary>
	internal static void Clean()
	{
		Assert.DoesNotContain(Debug.Logged, l => l.Contains("Exception"));
	}

	[Fact]
	public void PresserDropsWhenThePlayerPassesBelowAndRisesBack()
	{
		// The near presser at x 150 lies on the player's path. The far one at x 400 is never
		// reached and must not move.
		Transform near = null, far = null;
		Run.Start(level => {
			foreach (float x in new[] { 150f, 400f })
			{
				// Each presser is the child of its own rig placed at height 120, so its world y
				// starts at 120.
				var go = Scenes.Make("Presser", Scenes.Make("PresserRig", null, new Vector3(x, 120, 0)).transform);
				Scenes.Sprite(go, 32, 32);
				go.AddComponent<Velocity>();
				go.AddComponent<Presser>();
				if (x < 200) near = go.transform; else far = go.transform;
			}
		});
		Assert.Equal(120f, near.position.y);

		Input.SetKey("d", true);
		// Walks right until the player is past x 130, under the near presser, and fails if that
		// takes more than 300 frames.
		Assert.True(Engine.StepUntil(() => Run.PlayerPos.x > 130, 300));
		Input.SetKey("d", false);
		Run.Frames(10);
		// Exactly one presser sound shows that only the near presser fired.
		Assert.Single(SoundEffects.Instance.GetComponents<AudioSource>(), s => s.clip != null && s.clip.name == "presser");
		Run.Frames(50);
		// 60 frames after the walk, the near presser is down in the 66 to 78 band. 170 frames
		// later it is back at 120, within 2.
		Assert.InRange(near.position.y, 66f, 78f);
		Run.Frames(170);
		Assert.InRange(near.position.y, 118f, 122f);
		Assert.Equal(new Vector3(400, 120, 0), far.position);
		Clean();
	}

	[Fact]
	public void BigHandsStopOnTheFloorLoseTheirHitboxThenRiseAway()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Prefab("BigHands", 32, 32);
			// Gravity is off, so the downward velocity of 200 set through Velocity is the only
			// motion.
			prefab.AddComponent<Rigidbody2D>().gravityScale = 0;
			Scenes.Box(prefab, 32, 32);
			prefab.AddComponent<Velocity>().velocity = new Vector2(0, -200);
			prefab.AddComponent<Animator>().enabled = false;
			prefab.AddComponent<BigHands>();
			// The child is named Hitbox because the test looks it up by that name to check that
			// landing removes it.
			Scenes.Box(Scenes.Make("Hitbox", prefab.transform), 30, 30, true);
		});
		GameObject hands = Spawn(prefab, 230, 100);

		// Worked: from y 100 at 200 units a second, the 60-unit drop to about y 40 takes 0.3 s,
		// about 18 frames. At frame 30 the hands rest there with the hitbox gone, the animator on
		// and the impact sound started.
		Run.Frames(30);
		Assert.InRange(hands.transform.position.y, 39f, 41f);
		Assert.Null(hands.transform.Find("Hitbox"));
		Assert.True(hands.GetComponent<Animator>().enabled);
		Assert.True(Sounded("robotimpact"));
		// By frame 100 the hands have risen above 45, and by frame 280 they are destroyed.
		Run.Frames(70);
		Assert.True(hands.transform.position.y > 45f);
		Run.Frames(180);
		// Unity's overloaded == makes a destroyed object compare equal to null, which is how
		// removal is checked here and in the later tests.
		Assert.True(hands == null);
		Clean();
	}

	[Fact]
	public void FallingRobotStopsOnTheFloorAndLosesItsHitbox()
	{
		GameObject prefab = null;
		Run.Start(level => {
			// Built like BigHands but on a kinematic trigger body. Unlike BigHands, the robot
			// stays put after landing: the y read at frame 30 is unchanged 30 frames later.
			prefab = Prefab("FallingRobot", 32, 32);
			Body(prefab, 32, 32);
			prefab.AddComponent<Velocity>().velocity = new Vector2(0, -200);
			prefab.AddComponent<Animator>().enabled = false;
			prefab.AddComponent<FallingRobot>();
			Scenes.Box(Scenes.Make("Hitbox", prefab.transform), 30, 30, true);
		});
		GameObject robot = Spawn(prefab, 230, 100);

		Run.Frames(30);
		float y = robot.transform.position.y;
		Assert.InRange(y, 30f, 41f);
		Assert.Null(robot.transform.Find("Hitbox"));
		Assert.True(robot.GetComponent<Animator>().enabled);
		Assert.True(Sounded("robotimpact"));
		Run.Frames(30);
		Assert.Equal(y, robot.transform.position.y);
		Clean();
	}

	[Fact]
	public void PillarRisesAlongItsAngleAndIsRemovedOffViewOrOnSolid()
	{
		GameObject prefab = null;
		Run.Start(level => {
			// On the prefab, direction 90 is straight up and the speed is 120 units a second.
			prefab = Prefab("Pillar", 8, 8);
			Body(prefab, 8, 8);
			var pillar = prefab.AddComponent<Pillar>();
			pillar.direction = 90;
			pillar.speed = 120;
		});
		GameObject up = Spawn(prefab, 100, 40);
		// The second copy is turned to 270 through setDirection and set to be removed on touching
		// solid. It starts 60 units up.
		GameObject down = Spawn(prefab, 200, 60);
		down.GetComponent<Pillar>().setDirection(270);
		down.GetComponent<Pillar>().destroy_on_solid = true;

		Run.Frames(30);
		// Worked: 30 frames at 120 units a second is 60 units, so y goes from 40 to about 100
		// while x stays at 100.
		Assert.InRange(up.transform.position.y, 98f, 102f);
		Assert.Equal(100f, up.transform.position.x, 3);
		// The downward copy has met solid within 30 frames and is gone. The upward one is removed
		// once it leaves the view, by frame 90.
		Assert.True(down == null);
		Run.Frames(60);
		Assert.True(up == null);
		Clean();
	}

	[Fact]
	public void PillarTurnsBackAfterTwentyGameplaySeconds()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Prefab("Pillar", 8, 8);
			// Speed 5 with the default direction. There is no body here, so nothing solid stops
			// the pillar.
			prefab.AddComponent<Pillar>().speed = 5;
		});
		GameObject pillar = Spawn(prefab, 60, 100);
		// timeScale 5 makes the 240 frames that follow (4 s) count as 20 gameplay seconds.
		GameFlow.Instance.timeScale = 5;

		Run.Frames(240);
		// Worked: 5 units a gameplay second for 20 gameplay seconds moves x from 60 to 160. The
		// next 60 frames are 5 gameplay seconds going back, so 160 - 25 = 135.
		Assert.InRange(pillar.transform.position.x, 158f, 162f);
		Run.Frames(60);
		Assert.InRange(pillar.transform.position.x, 133f, 137f);
		Clean();
	}

	[Fact]
	public void BigPillarTurnsSolidWhereItLandsThenSinks()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Prefab("BigPillar", 16, 48);
			Body(prefab, 16, 48);
			prefab.AddComponent<Animator>();
			// A Bullet carries the big pillar downward at 200, and BigPillar acts when it lands.
			var bullet = prefab.AddComponent<Bullet>();
			bullet.direction = 270;
			bullet.speed = 200;
			prefab.AddComponent<BigPillar>();
		});
		GameObject pillar = Spawn(prefab, 200, 100);

		Run.Frames(20);
		// The pillar sound has started within 20 frames.
		Assert.True(Sounded("pillar"));
		Run.Frames(16);
		var bullet = pillar.GetComponent<Bullet>();
		// By frame 36 the pillar has stopped and turned neutral. It is on the Solid layer, its box
		// is no longer a trigger and its animator is off.
		Assert.Equal(0f, bullet.speed);
		Assert.Equal(Bullet.bullet_type.NEUTRAL, bullet.type);
		Assert.Equal(Scenes.Solid, pillar.layer);
		Assert.False(pillar.GetComponent<BoxCollider2D>().isTrigger);
		Assert.False(pillar.GetComponent<Animator>().enabled);
		float y = pillar.transform.position.y;
		// After 60 more frames the bullet speed is 90 and the pillar has sunk more than 20 below
		// where it stopped.
		Run.Frames(60);
		Assert.Equal(90f, bullet.speed);
		Assert.True(pillar.transform.position.y < y - 20);
		Clean();
	}

	[Fact]
	public void PillarPerspectiveSlidesLeftOnlyOnceTheCameraIsNear()
	{
		// Only the one at x 200 is near enough to the camera to slide, moving 200 units left
		// within 30 frames. The one at x 400 stays where it is.
		Transform near = null, far = null;
		Run.Start(level => {
			near = Scenes.Make("PillarNear", null, new Vector3(200, 100, 0)).transform;
			near.gameObject.AddComponent<PillarPerspective>();
			far = Scenes.Make("PillarFar", null, new Vector3(400, 100, 0)).transform;
			far.gameObject.AddComponent<PillarPerspective>();
		});
		float x = near.position.x;

		Run.Frames(30);
		Assert.Equal(x - 200, near.position.x, 1);
		Assert.Equal(400f, far.position.x);
		Clean();
	}

	[Fact]
	public void WheatGrowsWideHoldsThenShrinksAndGoes()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Prefab("Wheat");
			prefab.AddComponent<Wheat>();
		});
		GameObject wheat = Spawn(prefab, 100, 40);

		// Worked: the x scale is about half at frame 31, near full at 181 and back to half at 271.
		// By frame 311 the object is gone.
		Run.Frames(31);
		Assert.InRange(wheat.transform.localScale.x, 0.45f, 0.55f);
		Run.Frames(150);
		Assert.InRange(wheat.transform.localScale.x, 0.95f, 1f);
		Run.Frames(90);
		Assert.InRange(wheat.transform.localScale.x, 0.45f, 0.55f);
		Run.Frames(40);
		Assert.True(wheat == null);
		Clean();
	}

	[Fact]
	public void WrenchAimsAtThePlayerFlashesThenFliesAndStopsOnSolid()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Prefab("Wrench", 8, 8);
			Body(prefab, 8, 8);
			prefab.AddComponent<Velocity>();
			prefab.AddComponent<Animator>().enabled = false;
			prefab.AddComponent<Wrench>();
		});
		// Spawned up and to the right. After one frame it has turned to 225 degrees, pointing down
		// and left toward the player.
		GameObject wrench = Spawn(prefab, 148, 136);
		Vector3 start = wrench.transform.position;

		Run.Frames(1);
		Assert.Equal(225f, wrench.transform.eulerAngles.z, 1);
		// Through frame 51 it holds its place, and its sprite material's _FlashAmount is 0.1.
		Run.Frames(50);
		Assert.Equal(start, wrench.transform.position);
		Assert.Equal(0.1f, wrench.GetComponent<SpriteRenderer>().material.GetFloat("_FlashAmount"), 3);
		// By frame 111 it has flown down and left into the x 25 to 50, y 20 to 32 box. There it
		// has stopped, reset its angle to 0 and started its animator.
		Run.Frames(60);
		Vector3 end = wrench.transform.position;
		Assert.InRange(end.x, 25f, 50f);
		Assert.InRange(end.y, 20f, 32f);
		Assert.Equal(Vector2.zero, wrench.GetComponent<Velocity>().velocity);
		Assert.Equal(0f, wrench.transform.eulerAngles.z);
		Assert.True(wrench.GetComponent<Animator>().enabled);
		Clean();
	}

	[Fact]
	public void WaterbeamDelayFiresItsBeamAfterTheDelayAtItsAngle()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Scenes.Prefab("WaterbeamDelay");
			// The beam prefab is made with Prefab, and its copies are found by the "(Clone)"
			// suffix that Instantiate adds to their names.
			prefab.AddComponent<WaterbeamDelay>().waterbeam = Prefab("Waterbeam", 8, 64).transform;
		});
		Spawn(prefab, 100, 50, 30);
		System.Func<Transform[]> beams = () => Object.FindObjectsOfType<Transform>().Where(t => t.name == "Waterbeam(Clone)").ToArray();

		// No beam exists at 36 frames and one exists at 48, so the delay ends between 0.6 and 0.8
		// s after the 30-degree spawn.
		Run.Frames(36);
		Assert.Empty(beams());
		Run.Frames(12);
		Transform beam = Assert.Single(beams());
		// The beam appears at the spawner's x and y with z at -0.1, keeping the spawner's
		// 30-degree angle.
		Assert.Equal(new Vector3(100, 50, -0.1f), beam.position);
		Assert.Equal(30f, beam.eulerAngles.z, 2);
		Clean();
	}

	[Fact]
	public void CameraBulletShrinksThenFlashesAndHurtsThePlayerUnderIt()
	{
		GameObject prefab = null;
		// Kept so it can be compared by reference with the sprite the shot shows when it flashes.
		Sprite flash = Scenes.Blank();
		Run.Start(level => {
			prefab = Scenes.Prefab("CameraBullet");
			// The box starts disabled and Bullet is off at speed 0, so nothing moves or hits until
			// CameraBullet acts.
			Body(prefab, 60, 60).enabled = false;
			var bullet = prefab.AddComponent<Bullet>();
			bullet.speed = 0;
			bullet.enabled = false;
			var cam = prefab.AddComponent<CameraBullet>();
			cam.spr = Scenes.Make("Sprite", prefab.transform).transform;
			Scenes.Sprite(cam.spr.gameObject, 60, 60);
			cam.flash = flash;
		});
		// Spawned right on the player, so the flash overlaps it.
		GameObject shot = Spawn(prefab, Run.PlayerPos.x, Run.PlayerPos.y);
		SpriteRenderer sr = shot.transform.Find("Sprite").GetComponent<SpriteRenderer>();

		Run.Frames(30);
		// At frame 30 the shot has shrunk to about 0.42, shows no flash and has done no harm.
		Assert.InRange(shot.transform.localScale.x, 0.42f, 0.43f);
		Assert.NotSame(flash, sr.sprite);
		Assert.Equal(3, Run.Player.getHealth());
		Run.Frames(30);
		// By frame 60 the flash sprite shows and is fading, the player has lost one health and the
		// box is off. By frame 110 the shot is gone.
		Assert.Same(flash, sr.sprite);
		Assert.True(sr.color.a < 1);
		Assert.Equal(2, Run.Player.getHealth());
		Assert.False(shot.GetComponent<BoxCollider2D>().enabled);
		Run.Frames(50);
		Assert.True(shot == null);
		Clean();
	}

	[Fact]
	public void ShrinkOutShrinksAfterItsDelayKeepingItsMirrorThenGoes()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Prefab("Leaf");
			// A negative x scale mirrors the leaf, and the shrink must keep that sign.
			prefab.transform.localScale = new Vector3(-1, 1, 1);
			var shrink = prefab.AddComponent<ShrinkOut>();
			shrink.delay = 0.5f;
			shrink.time = 1;
		});
		GameObject leaf = Spawn(prefab, 100, 60);

		// Worked: the 0.5 s delay is 30 frames, so at frame 25 the scale is untouched. At 60 it is
		// half way through the 1 s shrink, about -0.5 by 0.5. By 92 the leaf is gone.
		Run.Frames(25);
		Assert.Equal(new Vector3(-1, 1, 1), leaf.transform.localScale);
		Run.Frames(35);
		Assert.InRange(leaf.transform.localScale.x, -0.55f, -0.45f);
		Assert.InRange(leaf.transform.localScale.y, 0.45f, 0.55f);
		Run.Frames(32);
		Assert.True(leaf == null);
		Clean();
	}

	[Fact]
	public void ShrinkOutFadesOnSolidAndDeactivatesOrParksAsItsFlagsSay()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Scenes.Prefab("Drop");
			Scenes.Sprite(Scenes.Make("Sprite", prefab.transform), 8, 8);
			Body(prefab, 8, 8);
			var bullet = prefab.AddComponent<Bullet>();
			bullet.direction = 270;
			bullet.speed = 100;
			// GrowIn takes 0.1 s. The 10 s shrink delay is never reached, so only touching solid
			// starts the shrink, through fade_on_solid.
			prefab.AddComponent<GrowIn>().time = 0.1f;
			var shrink = prefab.AddComponent<ShrinkOut>();
			shrink.delay = 10;
			shrink.time = 0.5f;
			shrink.fade_on_solid = true;
		});
		GameObject off = Spawn(prefab, 100, 60), parked = Spawn(prefab, 200, 60);
		// off only deactivates. parked also sets soft_deactivate: it stays active but is moved to
		// (-5000, -5000) with its scripts turned off.
		off.GetComponent<ShrinkOut>().deactivate = true;
		parked.GetComponent<ShrinkOut>().soft_deactivate = true;
		parked.GetComponent<ShrinkOut>().deactivate = true;

		Run.Frames(40);
		// Falling at 100 from y 60, each drop reaches solid within 40 frames, its bullet stops and
		// it starts shrinking. By frame 80 both have finished as their flags say.
		Assert.Equal(0f, off.GetComponent<Bullet>().speed);
		Assert.True(off.transform.localScale.y < 1);
		Run.Frames(40);
		Assert.True(off != null);
		Assert.False(off.activeSelf);
		Assert.True(parked.activeSelf);
		Assert.Equal(new Vector3(-5000, -5000, 0), parked.transform.position);
		Assert.False(parked.GetComponent<ShrinkOut>().enabled);
		Assert.False(parked.GetComponent<Bullet>().enabled);
		Assert.False(parked.GetComponent<GrowIn>().enabled);
		Clean();
	}

	[Fact]
	public void GrowInGrowsToItsRatioKeepingItsMirrorThenStops()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Prefab("Sprout");
			// Mirrored like the shrinking leaf, and GrowIn must keep the negative x.
			prefab.transform.localScale = new Vector3(-1, 1, 1);
			var grow = prefab.AddComponent<GrowIn>();
			grow.time = 1;
			grow.ratio = 2;
		});
		GameObject sprout = Spawn(prefab, 100, 60);
		Assert.Equal(0f, sprout.transform.localScale.y);

		// Worked: a 1 s grow to ratio 2 gives a magnitude of about 1 after 30 frames. At 62 frames
		// the scale is exactly (-2, 2, 1) and GrowIn has disabled itself.
		Run.Frames(30);
		Assert.InRange(sprout.transform.localScale.x, -1.05f, -0.95f);
		Assert.InRange(sprout.transform.localScale.y, 0.95f, 1.05f);
		Run.Frames(32);
		Assert.Equal(new Vector3(-2, 2, 1), sprout.transform.localScale);
		Assert.False(sprout.GetComponent<GrowIn>().enabled);
		Clean();
	}

	[Fact]
	public void BulletIsRemovedLeavingTheViewAndOnSolidOnlyWhenItsFlagSaysSo()
	{
		GameObject prefab = null;
		Run.Start(level => {
			prefab = Prefab("Shot", 8, 8);
			Body(prefab, 8, 8);
			// NEUTRAL, so the shots do not hurt the player.
			prefab.AddComponent<Bullet>().type = Bullet.bullet_type.NEUTRAL;
		});
		// away moves at 600 in the default direction and must be removed on leaving the view.
		// solid and through fall at 200, and only solid has destroy_on_solid set.
		GameObject away = Spawn(prefab, 100, 60), solid = Spawn(prefab, 200, 60), through = Spawn(prefab, 240, 60);
		away.GetComponent<Bullet>().speed = 600;
		foreach (GameObject down in new[] { solid, through })
		{
			down.GetComponent<Bullet>().direction = 270;
			down.GetComponent<Bullet>().speed = 200;
		}
		solid.GetComponent<Bullet>().destroy_on_solid = true;

		// away still exists at frame 12 and is gone by 26. solid is gone too, while through has
		// passed the floor to below y 10.
		Run.Frames(12);
		Assert.True(away != null);
		Run.Frames(14);
		Assert.True(away == null);
		Assert.True(solid == null);
		Assert.True(through != null);
		Assert.True(through.transform.position.y < 10);
		Clean();
	}
}
