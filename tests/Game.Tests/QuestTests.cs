/*
 * Drives quest NPC scripts end to end. Each test passes Run.Start a callback that adds the
 * component under test to the level's "NPC" object or builds extra talkables. It then walks the
 * player over with held keys, clicks until no Dialogue is left, and checks GameFlow.quests, the
 * NPC's talkings and the save file. Each Run.Start points Application.persistentDataPath at a new
 * temporary folder, so Saved() only sees what the current run wrote. Some tests set quest entries
 * directly after Run.Start to reach later branches without playing the earlier ones.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Quest NPCs: the player walks up to an NPC, clicks to talk and clicks through the dialogue.</summary>
public class QuestTests
{
	/// <summary>Gives the level's NPC (at x 112) the component under test, as a quest giver in a level carries it.</summary>
	static T OnNpc<T>() where T : Component
	{
		// AddComponent puts the script under test on the object that already carries the level's
		// NPC component, which the tests read back through Level.
		return GameObject.Find("NPC").AddComponent<T>();
	}

	/// <summary>Another talkable object on the floor, with a narrow reach so it does not overlap the level's NPC.</summary>
	static T Npc<T>(float x, params string[] talk) where T : Component
	{
		// y 40 is the floor height the Rock helper also uses. The object is named after T, so a
		// Crop object is named "Crop".
		var go = Scenes.Make(typeof(T).Name, null, new Vector3(x, 40));
		Scenes.Sprite(go, 16, 16);
		var npc = go.AddComponent<NPC>();
		npc.talkings = talk.ToList();
		// An xwidth of 8 keeps the reach narrow. The helpers place these objects 30 apart from x
		// 170, and the nearest sits 58 from the level NPC at 112, so a click beside one reaches no
		// other.
		npc.xwidth = 8;
		// Returned so the callback can set fields such as cropid or questid while the level is
		// being built.
		return go.AddComponent<T>();
	}

	/// <summary>
	/// Looked up by name on every read rather than cached. First throws if no NPC is named "NPC".
	/// </summary>
	static NPC Level { get { return Object.FindObjectsOfType<NPC>().First(n => n.name == "NPC"); } }

	static void WalkTo(float x)
	{
		// Holds "d" when the player is left of x and "a" otherwise, one frame at a time, until
		// within 4 units. The loop stops after 300 steps even if x is never reached.
		for (int i = 0; i < 300 && Mathf.Abs(Run.PlayerPos.x - x) > 4; i++) Run.Hold(Run.PlayerPos.x < x ? "d" : "a", 1);
	}

	/// <summary>Walks up to the NPC at x, clicks to talk and clicks until every dialogue has closed.</summary>
	static void Talk(float x = 100)
	{
		// The default of 100 stands 12 short of the level NPC at 112, inside its reach.
		WalkTo(x);
		// One mouse0 press opens the conversation; ClickThrough then closes it.
		Run.Hold("mouse0", 1);
		ClickThrough();
	}

	static void ClickThrough()
	{
		// Each round waits 20 frames and then clicks once. It repeats until no Dialogue exists,
		// for at most 40 rounds, so a dialogue that never closes ends the loop instead of hanging.
		for (int i = 0; i < 40 && Object.FindObjectOfType<Dialogue>() != null; i++)
		{
			Run.Frames(20);
			Run.Hold("mouse0", 1);
		}
		// The trailing 30 frames let the game act on the closed dialogue before the caller
		// asserts.
		Run.Frames(30);
	}

	static PersistentDataManager.Save Saved()
	{
		// File.ReadAllText throws if nothing has been saved in this run's folder yet.
		return JsonUtility.FromJson<PersistentDataManager.Save>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerData.dat")));
	}

	/// <summary>The quest-complete sign came up, and a second later the save holds the quest entry.</summary>
	static void CompletedAndSaved(int quest, int one)
	{
		// The QuestComplete object must already exist when the dialogue has just closed. After
		// that, 65 frames pass before the save is read.
		Assert.NotNull(Object.FindObjectOfType<QuestComplete>());
		Run.Frames(65);
		Assert.Equal(one, Saved().questsone[quest]);
	}

	static void NoException()
	{
		// Only lines that begin with "Exception" fail here. The boss tests' NoExceptions matches
		// the word anywhere in a line.
		Assert.DoesNotContain(Debug.Logged, l => l.StartsWith("Exception"));
	}

	static Transform Solid(string name, float x, float y)
	{
		var go = Scenes.Make(name, null, new Vector3(x, y));
		// The 2x2 collider starts disabled, so the wall blocks nothing until the script under test
		// enables it; the tests assert on that flag.
		Scenes.Box(go, 2, 2).enabled = false;
		return go.transform;
	}

	[Fact]
	public void Keine()
	{
		// Filled inside the level callback and read after Run.Start returns.
		var bunnies = new List<Enemy>();
		Run.Start(level =>
		{
			OnNpc<Keine>();
			for (int i = 0; i < 3; i++)
			{
				var bunny = Scenes.Make("FlyingBunny", null, new Vector3(500 + 40 * i, 200));
				// A gravity scale of 0 keeps each bunny at y 200 instead of dropping it to the
				// floor.
				bunny.AddComponent<Rigidbody2D>().gravityScale = 0;
				var enemy = bunny.AddComponent<Enemy>();
				enemy.sprite = Scenes.Make("Sprite", bunny.transform).transform;
				Scenes.Sprite(enemy.sprite.gameObject);
				// One health point, so a single Damage(1) kills each bunny.
				enemy.startingHealth = 1;
				enemy.takeDamage = true;
				bunny.AddComponent<FlyingBunny>();
				bunnies.Add(enemy);
			}
		});

		// The first talk starts quest 0. The second, while the bunnies live, only gives the
		// reminder line.
		Talk();
		Assert.Equal(1, GameFlow.quests[0].one);
		Talk();
		Assert.Equal(new[] { "bamboo_keine_8" }, Level.talkings);

		// Killing the three bunnies raises quest 0's second counter to 3. The next talk hands the
		// quest in, setting one to 2.
		foreach (Enemy bunny in bunnies) bunny.Damage(1);
		Assert.Equal(3, GameFlow.quests[0].two);
		Talk();
		Assert.Equal(new[] { "bamboo_keine_5", "bamboo_keine_6", "bamboo_keine_7" }, Level.talkings);
		Assert.Equal(2, GameFlow.quests[0].one);
		CompletedAndSaved(0, 2);
		// After completion, talking gives the closing line only.
		Talk();
		Assert.Equal(new[] { "bamboo_keine_9" }, Level.talkings);
		NoException();
	}

	[Fact]
	public void HarvesterAndCrop()
	{
		Harvester harvester = null;
		Crop[] crops = new Crop[3];
		Run.Start(level =>
		{
			harvester = OnNpc<Harvester>();
			harvester.dark = Scenes.Make("Dark").transform;
			// The dark overlay starts fully transparent. Then 120 frames after the hand-in, its
			// alpha must sit between 0.5 and 0.51.
			Scenes.Sprite(harvester.dark.gameObject).color = new Color(0, 0, 0, 0);
			harvester.campfire = Scenes.Make("Campfire").transform;
			// The campfire starts inactive, and the hand-in must activate it.
			harvester.campfire.gameObject.SetActive(false);
			var aki = Scenes.Make("Aki", null, new Vector3(300, 40));
			var enemy = aki.AddComponent<Enemy>();
			enemy.sprite = Scenes.Make("Sprite", aki.transform).transform;
			Scenes.Sprite(enemy.sprite.gameObject);
			enemy.sprite.gameObject.AddComponent<Animator>();
			var boss = aki.AddComponent<Aki>();
			// Aki's walls are built with disabled colliders; the hand-in must enable wall1.
			boss.wall1 = Solid("Wall1", 0, 300);
			boss.wall2 = Solid("Wall2", 600, 300);
			// Aki starts inactive and must be active 120 frames after the hand-in.
			aki.SetActive(false);
			harvester.aki = aki.transform;
			for (int i = 0; i < 3; i++)
			{
				// Crops sit at x 170, 200 and 230, each with cropid i. Picking crop i sets quest
				// entry 2 + i.
				crops[i] = Npc<Crop>(170 + 30 * i, "*A ripe crop.");
				crops[i].cropid = i;
			}
		});

		Talk();
		Assert.Equal(1, GameFlow.quests[1].one);
		for (int i = 0; i < 3; i++)
		{
			// Picking a crop appends "farmland_crop" to its lines, sets its quest entry to 1, and
			// disables both its NPC and its sprite.
			Talk(crops[i].transform.position.x);
			Assert.Equal(new[] { "*A ripe crop.", "farmland_crop" }, crops[i].GetComponent<NPC>().talkings);
			Assert.Equal(1, GameFlow.quests[2 + i].one);
			Assert.False(crops[i].GetComponent<NPC>().enabled);
			Assert.False(crops[i].GetComponent<SpriteRenderer>().enabled);
		}

		// With all three crops picked, the hand-in sets quest 1 to 3, lights the campfire, enables
		// Aki's wall1 and sets the camera's maxY to 1888.
		Talk();
		Assert.Equal(new[] { "farmland_npc4_5", "farmland_npc4_6", "farmland_npc4_7" }, Level.talkings);
		Assert.Equal(3, GameFlow.quests[1].one);
		Assert.True(harvester.campfire.gameObject.activeSelf);
		Assert.True(harvester.aki.GetComponent<Aki>().wall1.GetComponent<BoxCollider2D>().enabled);
		Assert.Equal(1888, GameFlow.Instance.cameraHandler.GetComponent<CameraHandler>().maxY);
		Run.Frames(120);
		Assert.True(harvester.aki.gameObject.activeSelf);
		Assert.InRange(harvester.dark.GetComponent<SpriteRenderer>().color.a, 0.5f, 0.51f);
		NoException();
	}

	[Fact]
	public void ApeKingAndMiniFrog()
	{
		MiniFrog frog = null;
		Run.Start(level =>
		{
			// questid is set here: 14 for ApeKing and 13 for the frog. The asserts then read those
			// same quest slots.
			OnNpc<ApeKing>().questid = 14;
			frog = Npc<MiniFrog>(170, "*Ribbit!");
			frog.questid = 13;
		});

		// ApeKing completes on the first talk and saves at once. Talking again gives "Wee ha.".
		Talk();
		Assert.Equal(1, GameFlow.quests[14].one);
		CompletedAndSaved(14, 1);
		Talk();
		Assert.Equal(new[] { "Wee ha." }, Level.talkings);

		// Talking to the frog at 170 completes quest 13 and hides it the same way a picked crop is
		// hidden.
		Talk(170);
		Assert.Equal(1, GameFlow.quests[13].one);
		Assert.False(frog.GetComponent<NPC>().enabled);
		Assert.False(frog.GetComponent<SpriteRenderer>().enabled);
		CompletedAndSaved(13, 1);
		NoException();
	}

	static Transform BombPrefab()
	{
		var bomb = Scenes.Prefab("Bomb");
		Scenes.Sprite(bomb);
		// The bomb prefab carries its outline as a child.
		bomb.AddComponent<Bomb>().bomboutline = Scenes.Make("Outline", bomb.transform).transform;
		return bomb.transform;
	}

	static GameObject Rock(float x)
	{
		var rock = Scenes.Make("Rock", null, new Vector3(x, 40));
		// Both rocks carry the "Loose" tag. Only the rock at 140 is expected to go when the bomb
		// is used; the one at 300 stays.
		rock.tag = "Loose";
		return rock;
	}

	[Fact]
	public void BombchanToolboxAndBomb()
	{
		Toolbox toolbox = null;
		GameObject near = null, far = null;
		Run.Start(level =>
		{
			OnNpc<Bombchan>().bombprefab = BombPrefab();
			toolbox = Npc<Toolbox>(170, "*A toolbox.");
			near = Rock(140);
			far = Rock(300);
		});

		// The first talk starts quest 5, and the second gives only the reminder line.
		Talk();
		Assert.Equal(1, GameFlow.quests[5].one);
		Talk();
		Assert.Equal(new[] { "kappa_npc_4_8" }, Level.talkings);
		// The toolbox sets quest 6, ends its lines with "kappa_toolbox_2" and hides itself.
		Talk(170);
		Assert.Equal(1, GameFlow.quests[6].one);
		Assert.Equal("kappa_toolbox_2", toolbox.GetComponent<NPC>().talkings.Last());
		Assert.False(toolbox.GetComponent<NPC>().enabled);
		Assert.False(toolbox.GetComponent<SpriteRenderer>().enabled);

		// Handing in sets quest 5 to 3 and gives talking back. It also spawns a Bomb whose y is 30
		// above the player's.
		Talk();
		Assert.Equal(new[] { "kappa_npc_4_6", "kappa_npc_4_7" }, Level.talkings);
		Assert.Equal(3, GameFlow.quests[5].one);
		Assert.True(GameFlow.Instance.canTalk);
		Bomb bomb = Object.FindObjectOfType<Bomb>();
		Assert.NotNull(bomb);
		Assert.Equal(Run.PlayerPos.y + 30, bomb.transform.position.y, 0);
		CompletedAndSaved(5, 3);

		// A right click uses the bomb. Unity's overloaded == makes destroyed objects compare equal
		// to null, which is how the bomb and the near rock are seen to be gone.
		Run.Hold("mouse1", 1);
		Assert.True(bomb == null);
		Assert.True(near == null);
		Assert.True(far != null);

		// After completion, each talk gives the closing line and a fresh Bomb.
		Talk();
		Assert.Equal(new[] { "kappa_npc_4_9" }, Level.talkings);
		Assert.NotNull(Object.FindObjectOfType<Bomb>());
		NoException();
	}

	[Fact]
	public void Bombchan2HandsOutABombOnEveryTalk()
	{
		Run.Start(level => OnNpc<Bombchan2>().bombprefab = BombPrefab());

		// Two talks must leave two Bombs, one per talk.
		Talk();
		Talk();
		Assert.Equal(new[] { "kappa_npc_5_2" }, Level.talkings);
		Assert.Equal(2, Object.FindObjectsOfType<Bomb>().Length);
		NoException();
	}

	[Fact]
	public void FarseerAndFarseerQuest()
	{
		// Farseer goes on the level NPC and FarseerQuest on a separate talkable at 170.
		Run.Start(level => { OnNpc<Farseer>(); Npc<FarseerQuest>(170, "*..."); });

		Talk();
		// With no quests done, Farseer gives the three-line intro, the "..." line and two
		// foretellings.
		Assert.Equal(new[] { "Young one, you look lost.", "This old lady has a knack for seeing destinies.", "Let me see your hand.", "...",
			"A certain crow has taken interest at you $deep in the mountain caves%.", "A challenger awaits among the stones of the $southeastern valley%." }, Level.talkings);

		Talk(170);
		// FarseerQuest gives five lines. The fourth is "..." and the fifth carries a "$" marker.
		List<string> told = Object.FindObjectOfType<FarseerQuest>().GetComponent<NPC>().talkings;
		Assert.Equal(5, told.Count);
		Assert.Equal("...", told[3]);
		Assert.Contains("$", told[4]);
		// With quests left, QUESTS_DONE must not be among the achievements.
		Assert.DoesNotContain("QUESTS_DONE", Steamworks.SteamUserStats.Achievements);
		NoException();
	}

	[Fact]
	public void FarseerForetellsTheNextStepByTheQuestsDone()
	{
		Run.Start(level => OnNpc<Farseer>());
		// Quests 19 and 22 are marked done directly. The last of the five lines must then name the
		// next step.
		GameFlow.quests[19].one = 1;
		GameFlow.quests[22].one = 1;
		Talk();
		Assert.Equal("A young girl in green stands among the autumn leaves of a $grand shrine%.", Level.talkings.Last());
		Assert.Equal(5, Level.talkings.Count);

		// Marking quest 20 switches the last line to the final-moments foretelling.
		GameFlow.quests[20].one = 1;
		Talk();
		Assert.StartsWith("Hm.. your final moments", Level.talkings.Last());

		// With quest 21 also done, two relief lines come first and the foretellings are gone.
		GameFlow.quests[21].one = 1;
		Talk();
		Assert.Equal(new[] { "Young one, the look of relief is written on your face.", "Take some time and enjoy the land!",
			"Young one, you look lost.", "This old lady has a knack for seeing destinies.", "Let me see your hand.", "..." }, Level.talkings);
	}

	[Fact]
	public void FarseerQuestAwardsQuestsDoneWhenNothingIsLeft()
	{
		Run.Start(level => OnNpc<FarseerQuest>());
		// Marks done every quest the check reads: 0 at 3, 1 at 4, 5 at 3, and eight single-step
		// quests at 1.
		GameFlow.quests[0].one = 3;
		GameFlow.quests[1].one = 4;
		GameFlow.quests[5].one = 3;
		foreach (int q in new[] { 13, 14, 15, 16, 17, 18, 24, 27 }) GameFlow.quests[q].one = 1;

		Talk();
		// Skip(4) passes over the opening lines.
		Assert.Equal(new[] { "...all is sound in the world!", "Take some time and enjoy the scenery." }, Level.talkings.Skip(4));
		// The award is read from Stored, not Achievements.
		Assert.Contains("QUESTS_DONE", Steamworks.SteamUserStats.Stored);
	}

	static CameraHandler Camera { get { return GameFlow.Instance.cameraHandler.GetComponent<CameraHandler>(); } }

	/// <summary>The juggling game: walls, scoreboard and a ball that falls with the given gravity scale.</summary>
	static JuggleGuy Juggler(float gravity)
	{
		var guy = OnNpc<JuggleGuy>();
		// Walls at x 100 and 600, both starting with disabled colliders.
		guy.wall = Solid("Wall", 100, 300);
		guy.wall2 = Solid("Wall2", 600, 300);
		guy.time = Scenes.Make("Time").AddComponent<Text>();
		guy.scoreboard = Scenes.Make("Scoreboard").AddComponent<Canvas>();
		// The scoreboard starts hidden, and starting the game must show it.
		guy.scoreboard.enabled = false;
		var ball = Scenes.Prefab("Ball");
		// The gravity scale decides the outcome. At 0.25 the ball falls slowly enough to last; at
		// 100 the loss dialogue is expected within 120 frames.
		ball.AddComponent<Rigidbody2D>().gravityScale = gravity;
		Scenes.Box(ball, 8, 8);
		ball.AddComponent<JuggleBall>();
		guy.ball = ball.transform;
		return guy;
	}

	[Fact]
	public void JuggleGuyAndJuggleBall()
	{
		JuggleGuy guy = null;
		// A ball kept up for ten seconds: the player's juggling, as a slow fall.
		Run.Start(level => guy = Juggler(0.25f));

		// Talking starts the game: the scoreboard shows, a wall collider turns on, the camera's
		// maxY becomes 2000 and a ball appears at x 300.
		Talk();
		Assert.True(guy.scoreboard.enabled);
		Assert.True(guy.wall.GetComponent<BoxCollider2D>().enabled);
		Assert.Equal(2000, Camera.maxY);
		JuggleBall ball = Object.FindObjectOfType<JuggleBall>();
		Assert.Equal(300, ball.transform.position.x);

		// Steps up to 900 frames for the result dialogue. By then the ball must be destroyed.
		Assert.True(Engine.StepUntil(() => Object.FindObjectOfType<Dialogue>() != null, 900));
		Assert.True(ball == null);
		ClickThrough();
		// Winning sets quest 18 and hides the scoreboard. It disables the walls and returns the
		// camera's maxY to 600.
		Assert.Equal(1, GameFlow.quests[18].one);
		Assert.False(guy.scoreboard.enabled);
		Assert.False(guy.wall2.GetComponent<BoxCollider2D>().enabled);
		Assert.Equal(600, Camera.maxY);
		CompletedAndSaved(18, 1);
		// The level NPC is enabled again after the game.
		Assert.True(Level.enabled);
		NoException();
	}

	[Fact]
	public void JuggleGuyLosesWhenTheBallLandsBeforeTenSeconds()
	{
		JuggleGuy guy = null;
		Run.Start(level => guy = Juggler(100));

		Talk();
		// With gravity 100 the result dialogue appears within 120 frames. Then 60 more frames pass
		// before its text is compared.
		Assert.True(Engine.StepUntil(() => Object.FindObjectOfType<Dialogue>() != null, 120));
		Run.Frames(60);
		Assert.Equal("Aw, you'll get it next time!", Object.FindObjectOfType<Dialogue>().text.GetComponent<Text>().text);
		ClickThrough();
		// Losing leaves quest 18 at 0 and shows no QuestComplete, but still restores the walls,
		// camera and NPC.
		Assert.Equal(0, GameFlow.quests[18].one);
		Assert.False(guy.wall.GetComponent<BoxCollider2D>().enabled);
		Assert.Equal(600, Camera.maxY);
		Assert.True(Level.enabled);
		Assert.Null(Object.FindObjectOfType<QuestComplete>());
		NoException();
	}

	/// <summary>Suika's drinking game; barrels fall at the given angle, caught by a wide catch box.</summary>
	static DrinkMonster Drinker(float direction)
	{
		var suika = OnNpc<DrinkMonster>();
		// A child named "sprite" carrying an Animator.
		Scenes.Make("sprite", suika.transform).AddComponent<Animator>();
		suika.wall = Solid("Wall", 500, 300);
		suika.wall2 = Solid("Wall2", -300, 300);
		suika.wall3 = Solid("Wall3", 100, 400);
		suika.score = Scenes.Make("Score").AddComponent<Text>();
		suika.time = Scenes.Make("Time").AddComponent<Text>();
		suika.scoreboard = Scenes.Make("Scoreboard").AddComponent<Canvas>();
		var barrel = Scenes.Prefab("Barrel");
		// The 1000-wide box is the wide catch box the summary names, so barrels reach the player
		// wherever they stand.
		Scenes.Box(barrel, 1000, 8, true);
		var bullet = barrel.AddComponent<Bullet>();
		// The winning test passes -90 and expects at least 15 catches. The losing test passes 90
		// and expects fewer.
		bullet.direction = direction;
		bullet.type = Bullet.bullet_type.NEUTRAL;
		barrel.AddComponent<Barrel>().good = true;
		barrel.AddComponent<ShrinkOut>().enabled = false;
		// The same prefab serves as both the good and the bad barrel, with good set to true.
		suika.barrel = suika.badbarrel = barrel.transform;
		return suika;
	}

	[Fact]
	public void DrinkMonsterAndBarrel()
	{
		DrinkMonster suika = null;
		Run.Start(level => suika = Drinker(-90));

		Talk();
		Assert.True(suika.scoreboard.enabled);
		// Starting the game shows the scoreboard and sets the camera's maxY to 1750.
		Assert.Equal(1750, Camera.maxY);
		// Waits up to 900 frames for the player's miniscore to reach 15, then up to 900 more for
		// the result dialogue.
		Assert.True(Engine.StepUntil(() => Run.Player.miniscore >= 15, 900));
		Assert.True(Engine.StepUntil(() => Object.FindObjectOfType<Dialogue>() != null, 900));
		ClickThrough();
		Assert.Equal(1, GameFlow.quests[17].one);
		Assert.False(suika.wall3.GetComponent<BoxCollider2D>().enabled);
		Assert.Equal(600, Camera.maxY);
		CompletedAndSaved(17, 1);
		Assert.True(Level.enabled);
		NoException();
	}

	[Fact]
	public void DrinkMonsterLosesWhenFewerThanFifteenAreCaught()
	{
		DrinkMonster suika = null;
		Run.Start(level => suika = Drinker(90));

		Talk();
		Assert.True(Engine.StepUntil(() => Object.FindObjectOfType<Dialogue>() != null, 1200));
		Run.Frames(60);
		// The rich-text color tag is part of the expected string.
		Assert.Equal("You couldn't even catch <color=#65C6BBff>15</color>? Lame...", Object.FindObjectOfType<Dialogue>().text.GetComponent<Text>().text);
		ClickThrough();
		Assert.Equal(0, GameFlow.quests[17].one);
		Assert.False(suika.scoreboard.enabled);
		Assert.False(suika.wall.GetComponent<BoxCollider2D>().enabled);
		Assert.True(Level.enabled);
		Assert.Null(Object.FindObjectOfType<QuestComplete>());
		NoException();
	}

	static AyaNPC Aya(string level)
	{
		// Returns null in any other scene, so AyaNPC is only added to BambooForestLevel.
		if (level != "BambooForestLevel") return null;
		var aya = OnNpc<AyaNPC>();
		aya.gameObject.AddComponent<Rigidbody2D>();
		Scenes.Box(aya.gameObject, 16, 32);
		aya.wings = Scenes.Make("Wings", aya.transform).transform;
		aya.wings.gameObject.AddComponent<Animator>();
		aya.confirmBox = Scenes.Make("ConfirmBox").transform;
		// The confirm box stays inactive until Aya asks, and the test expects it shown after the
		// talk.
		aya.confirmBox.gameObject.SetActive(false);
		return aya;
	}

	static void Arrive(string scene)
	{
		// Waits up to 600 frames for both the scene name and the end of the fade.
		Assert.True(Engine.StepUntil(() => SceneManager.GetActiveScene().name == scene && !ScreenFader.IsFading, 600));
	}

	[Fact]
	public void AyaNPCFliesToHerFightBeforeItIsWon()
	{
		Run.Start(level => Aya(level));

		// Before quest 19 is done, talking disables the NPC and carries the player to AyaFight at
		// x 37.
		Talk();
		Assert.False(Level.enabled);
		Arrive("AyaFight");
		Assert.Equal(37, Run.PlayerPos.x);
		NoException();
	}

	[Fact]
	public void AyaNPCOffersTheHotSpringsOnceHerFightIsWon()
	{
		AyaNPC aya = null;
		// If the callback runs again for another scene, Aya returns null there, and ?? keeps the
		// first AyaNPC.
		Run.Start(level => aya = aya ?? Aya(level));
		// With quest 19 done, talking shows the confirm box and blocks further talk.
		GameFlow.quests[19].one = 1;

		Talk();
		Assert.Equal(new[] { "Hey, hey, little shrine maiden!" }, Level.talkings);
		Assert.True(aya.confirmBox.gameObject.activeSelf);
		Assert.False(GameFlow.Instance.canTalk);
		aya.Callback1(); // the confirm box's yes button
		Arrive("HotSprings");
		// HotSprings places the player at x 1848 and gives talking back.
		Assert.Equal(1848, Run.PlayerPos.x);
		Assert.True(GameFlow.Instance.canTalk);
		NoException();
	}

	[Fact]
	public void HarvesterNamesOnlyTheCropsStillMissing()
	{
		Run.Start(level => OnNpc<Harvester>());
		// Quest 1 is started and crop 1, quest 3, is already picked.
		GameFlow.quests[1].one = 1;
		GameFlow.quests[3].one = 1;

		Talk();
		Locale l = Locale.Instance;
		// The expected line is the translations of keys 8, 9 and 11 joined, with the last
		// character replaced by a period.
		string line = l.Translate("farmland_npc4_8") + l.Translate("farmland_npc4_9") + l.Translate("farmland_npc4_11");
		Assert.Equal(new[] { line.Substring(0, line.Length - 1) + "." }, Level.talkings);
		// Talking with crops still missing leaves quest 1 at 1.
		Assert.Equal(1, GameFlow.quests[1].one);
	}

	[Fact]
	public void PickedCropsFrogsAndTheToolboxStayGoneOnLoad()
	{
		var gone = new List<Component>();
		Run.Start(level =>
		{
			// The quest values are set inside the callback, so they are in place while the objects
			// are being built.
			GameFlow.quests[3].one = 1;
			GameFlow.quests[13].one = 1;
			// The toolbox is expected hidden with quest 5 at 2, while quest 6 stays unset.
			GameFlow.quests[5].one = 2;
			var crop = Npc<Crop>(170);
			crop.cropid = 1;
			var frog = Npc<MiniFrog>(200);
			frog.questid = 13;
			// These objects get no dialogue lines, since only their hidden state is checked.
			gone.AddRange(new Component[] { crop, frog, Npc<Toolbox>(230) });
		});

		foreach (Component c in gone)
		{
			Assert.False(c.GetComponent<NPC>().enabled);
			Assert.False(c.GetComponent<SpriteRenderer>().enabled);
		}
	}
}
