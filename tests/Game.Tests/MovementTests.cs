/*
 * Drives the player with simulated keys and measures where it goes. Each test builds the level,
 * steps past its opening frames, holds keys for counts of frames, then checks positions and the
 * controller's contact flags. Top and Moved sample the player's position around those steps. The
 * expected ranges take one frame as a sixtieth of a second, with the player standing at y 36 on
 * the ground.
 */
using System;
using System.Linq;
using Play;
using UnityEngine;
using Xunit;

public class MovementTests
{
	/// <summary>
	/// Read fresh from the current player on every use.
	/// </summary>
	static CharacterController2D Ctl { get { return Run.Player.GetComponent<CharacterController2D>(); } }

	/// <summary>A BoxCollider2D block on a layer, placed in the level.</summary>
	public static GameObject Block(string name, int layer, float x, float y, float w, float h, bool trigger = false)
	{
		var go = Scenes.Make(name, null, new Vector3(x, y, 0));
		go.layer = layer;
		Scenes.Box(go, w, h, trigger);
		return go;
	}

	/// <summary>Steps the frames and returns the highest y the player reached.</summary>
	static float Top(int frames)
	{
		// Starts from the current y, so height gained before the call also counts.
		float top = Run.PlayerPos.y;
		for (int i = 0; i < frames; i++) { Run.Frames(1); top = Math.Max(top, Run.PlayerPos.y); }
		return top;
	}

	static float Moved(string keys, int frames)
	{
		float x = Run.PlayerPos.x;
		Run.Hold(keys, frames);
		return Run.PlayerPos.x - x;
	}

	/// <summary>The level, past the second of lost control that entering it gives.</summary>
	static void Start(Action<string> extraLevelObjects = null)
	{
		Run.Start(extraLevelObjects);
		Run.Frames(5);
	}

	static void NoExceptions() { Assert.DoesNotContain(Debug.Logged, l => l.Contains("Exception")); }

	[Fact]
	public void Movement()
	{
		Start();
		Assert.True(Ctl.IsGrounded);

		// Worked: 150 units a second over 30 frames is at most 75. The lower bound allows one
		// frame of start-up: 150 × 29 / 60 = 72.5.
		Assert.InRange(Moved("d", 30), 150f * 29 / 60, 150f * 30 / 60);
		Assert.InRange(Moved("a", 30), -150f * 30 / 60, -150f * 29 / 60);

		Input.SetKey("w", true);
		// A one-frame press gives the tap jump. Holding for 20 frames must climb over 30 higher,
		// so jump height depends on how long w is held.
		float tap = Top(1);
		Input.SetKey("w", false);
		tap = Math.Max(tap, Top(60));
		Assert.True(Ctl.IsGrounded);
		Input.SetKey("w", true);
		float held = Top(20);
		Input.SetKey("w", false);
		held = Math.Max(held, Top(60));

		Assert.InRange(tap - 36, 25, 45);
		Assert.True(held > tap + 30, "held " + held + " tap " + tap);
		Assert.Equal(36f, Run.PlayerPos.y, 1);
		Assert.True(Ctl.IsGrounded);
		Assert.Equal("Grass", Ctl.GroundedBy);
		NoExceptions();
	}

	[Fact]
	public void MovementStopsUnderACeilingAndAtAWall()
	{
		Start(level =>
		{
			// The ceiling's centre of 84 less its half-height of 12 puts its underside at 72. The
			// wall's centre of 220 less its half-width of 8 puts its face at 212. The player stops
			// 12 below the first and 5 left of the second.
			Block("Ceiling", Scenes.Solid, 48, 84, 40, 24);
			Block("Wall", Scenes.Solid, 220, 64, 16, 80);
		});

		bool ceilinged = false;
		Input.SetKey("w", true);
		float top = Run.PlayerPos.y;
		for (int i = 0; i < 20; i++) { Run.Frames(1); top = Math.Max(top, Run.PlayerPos.y); ceilinged |= Ctl.IsCeilinged; }
		Input.SetKey("w", false);
		Run.Frames(40);
		Assert.True(ceilinged);
		Assert.Equal(72f - 12, top, 0.5f);
		Assert.True(Ctl.IsGrounded);

		Run.Hold("d", 120);
		Assert.Equal(212f - 5, Run.PlayerPos.x, 0.5f);
		Assert.True(Ctl.IsGrounded);
		NoExceptions();
	}

	[Fact]
	public void MovementPassesUpThroughAOneWayPlatformAndLandsOnIt()
	{
		Start();
		Run.Hold("d", 45);
		float x = Run.PlayerPos.x;
		Assert.InRange(x, 130, 190);

		Input.SetKey("w", true);
		// The jump must rise above 104, past the platform, then settle at 84 standing on Wood.
		float top = Top(20);
		Input.SetKey("w", false);
		Run.Frames(60);

		Assert.True(top > 84 + 20, "top " + top);
		Assert.Equal(72f + 12, Run.PlayerPos.y, 0.5f);
		Assert.True(Ctl.IsGrounded);
		Assert.Equal("Wood", Ctl.GroundedBy);
		NoExceptions();
	}

	/// <summary>A tap jump's and a double jump's tops, a dash's distance, the height after clinging to a wall and the drop while sliding down it.</summary>
	static float[] Abilities(bool unlocked)
	{
		Start(level =>
		{
			Block("Wall", Scenes.Solid, 220, 64, 16, 80);
			// Quest slots 9, 11 and 23 are marked done while the level is built, before any
			// ability is tried.
			if (unlocked) foreach (int q in new[] { 9, 11, 23 }) GameFlow.quests[q].one = 1;
		});
		// Two one-frame presses 15 frames apart. The second adds height only when double jump is
		// unlocked.
		Run.Hold("w", 1);
		float single = Top(60);
		Run.Hold("w", 1);
		Run.Frames(14);
		Run.Hold("w", 1);
		float twice = Top(60);

		// mouse1 held for 10 frames dashes, and the 30 frames after let the player settle.
		float dash = Moved("mouse1", 10);
		Run.Frames(30);

		// Holds into the wall and jumps while still pressing toward it. hang is the y 90 frames
		// later, and slide is how far the player drops over 15 frames with s held.
		Run.Hold("d", 120);
		Input.SetKey("d", true);
		Run.Hold("w", 12);
		Run.Frames(90);
		float hang = Run.PlayerPos.y;
		Input.SetKey("s", true);
		Run.Frames(15);
		Input.SetKey("s", false);
		Input.SetKey("d", false);
		float slide = hang - Run.PlayerPos.y;
		NoExceptions();
		return new[] { single, twice, dash, hang, slide };
	}

	[Fact]
	public void MovementDoubleJumpDashAndWallHangAndSlideComeWithQuests9_11And23()
	{
		float[] locked = Abilities(false);
		Assert.Equal(locked[0], locked[1], 2f);
		Assert.Equal(0f, locked[2], 0.5f);
		Assert.Equal(36f, locked[3], 0.5f);
		Assert.Equal(0f, locked[4], 0.5f);

		float[] open = Abilities(true);
		Assert.True(open[1] > open[0] + 8, "double " + open[1] + " single " + open[0]);
		Assert.InRange(open[2], 60, 90);
		Assert.True(open[3] > 70, "hang " + open[3]);
		// Worked: sliding at 80 units a second for 13 to 16 frames drops between about 17.3 and
		// 21.3.
		Assert.InRange(open[4], 80f * 13 / 60, 80f * 16 / 60);
		Assert.True(Run.Player.canDoubleJump && Run.Player.canDash && Run.Player.canWallClimb);
	}

	[Fact]
	public void MovementConveyorsPushThePlayerByTheirNames()
	{
		GameObject belt = null;
		// A trigger belt on layer 0. s is held so the player is not steering, and the push comes
		// from the belt's name alone.
		Start(level => belt = Block("Belt", 0, 48, 24, 96, 8, true));
		Assert.Equal(0f, Moved("s", 20), 0.1f);

		belt.name = "Conveyor(Clone)";
		// Worked: 120 units a second over 20 frames is 40. The bounds allow one frame either way,
		// from 38 to 42.
		Assert.InRange(Moved("s", 20), -120f * 21 / 60, -120f * 19 / 60);
		belt.name = "ConveyorReverse(Clone)";
		Assert.InRange(Moved("s", 20), 120f * 19 / 60, 120f * 21 / 60);
		belt.name = "ConveyorReverseEndLeft(Clone)";
		Assert.InRange(Moved("s", 20), 120f * 19 / 60, 120f * 21 / 60);
		NoExceptions();
	}
}
