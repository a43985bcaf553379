using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 4: leaping, contacts, the HUD, winning, losing and the lifetime stats.
/// </summary>
public class ClimbTests
{
	static PlayerManager player => PlayerManager.Inst;
	static StatsManager stats => StatsManager.Inst;
	static UIManager ui => UIManager.Inst;
	const string leap = "swipe 360 300 380 900";

	static Game play(params string[] options) => launch(new Game(), options);

	/// <summary>
	/// The first frame of play on the centre site, new-user help off, with options tapped first
	/// (a mode change's message has a second to show, or it would replace the run's messages).
	/// </summary>
	static Game launch(Game game, params string[] options)
	{
		game.toMenu().run("tap options", "tap newuser");
		foreach (var o in options)
			game.run("tap " + o);
		game.run("tap options", "wait 1", "tap launch", "wait 5");
		Assert.Equal(GameFlowManager.gameStates.playing, Game.state);
		return game;
	}

	static Vector3 grip(int hold) => EnvMaker.Inst.existingHandholds[hold].transform.GetChild(0).position;

	static int nearestHold()
	{
		var at = player.followJoint.position;
		return Enumerable.Range(0, EnvMaker.Inst.existingHandholds.Count).OrderBy(i => (grip(i) - at).sqrMagnitude).First();
	}

	/// <summary>
	/// Leaps and grabs the nearest handhold, about 6 units a go, until above height or stopped.
	/// </summary>
	static void climb(Game game, float height)
	{
		for (int i = 0; i < 60 && player.followJoint.position.y < height && !player.unconscious && !player.timeEnd; i++)
			game.run("swipe 360 100 360 1200", "wait 0.7", "touch 6 handhold " + nearestHold());
	}

	static string clock()
	{
		var d = ui.timerImgs.Select(i => i.sprite.name.Substring(5)).ToArray();
		return d[1] + ":" + d[2] + d[3] + "." + d[4];
	}

	/// <summary>
	/// Each line the ticker shows in the seconds, as name|value.
	/// </summary>
	static List<string> ticker(Game game, float seconds)
	{
		var seen = new List<string>();
		for (int i = 0; i < seconds * 10; i++)
		{
			game.run("wait 0.1");
			seen.Add(ui.statNameTs[0].text + "|" + ui.statValueTs[0].text.Trim());
		}
		return seen;
	}

	static void inOrder(Game game, params string[] lines)
	{
		string all = string.Join("\n", game.lines);
		int at = -1;
		foreach (var line in lines)
			Assert.True((at = all.IndexOf(line, at + 1)) >= 0, line + " in order in\n" + all);
	}

	// --- 1. Leap ---

	[Fact]
	public void aSwipeLeapsTheClimberDrawsItAndStartsTheClock()
	{
		var game = play("swipe");
		float camera = CameraManager.Inst.cameraHeight.position.y;
		Assert.Contains("sound 4 leap", game.run(leap, "wait 0.5"));
		Assert.Equal(600f / 1280f * 20f, InputManager.Inst.distY, 3);
		Assert.True(ui.swipeAnim.IsPlaying("swipeFade"));
		Assert.True(player.ragdollON && player.inMotion && !player.firstJump);
		Assert.Equal(0, player.jumps);
		Assert.InRange(player.followJoint.position.y, 4f, 6f);
		Assert.All(new[] { 6, 9, 12, 15 }, j => Assert.True(player.joints[j].airParticles.emitting));
		Assert.True(CameraManager.Inst.cameraHeight.position.y > camera + 3f);
		Assert.Matches(@"^1:5\d\.\d$", clock());
	}

	[Fact]
	public void aShortSwipeOrOneWithNoJumpsLeftDoesNothing()
	{
		var game = play();
		Assert.DoesNotContain("sound 4", game.run("swipe 360 300 365 320", "wait 0.3"));
		Assert.True(player.firstJump);
		game.run(leap, "wait 0.2");
		float rising = player.joints[0].jointRB.velocity.y;
		game.run(leap);
		Assert.True(player.joints[0].jointRB.velocity.y < rising);
	}

	[Theory]
	[InlineData(100, 1200, 10f)]
	[InlineData(1200, 100, -5f)]
	public void swipeStrengthIsCappedUpAtMaxSwipeAndDownAtAFraction(int fromY, int toY, float distY)
	{
		play().run("swipe 360 " + fromY + " 360 " + toY, "wait 0.1");
		Assert.Equal(distY, InputManager.Inst.distY);
		Assert.False(player.firstJump);
	}

	// --- 2. Contacts ---

	[Fact]
	public void aHandGrabsAHandholdABoostAddsJumpsAndAHardHitShakes()
	{
		var game = play();
		game.run(leap, "wait 0.5");
		int hold = nearestHold();
		Assert.Contains("sound 5 grab", game.run("touch 6 handhold " + hold));
		Vector3 hand = player.grabbedLeftHand;
		Assert.Equal(player.grabRadius, new Vector2(hand.x, hand.z).magnitude, 3);
		Assert.Equal(hand, player.joints[6].jointRB.position);
		Assert.Equal((false, 1, 1), (player.inMotion, player.jumps, player.platformGrabs[hold]));
		Assert.Contains(hold, EnvMaker.Inst.grabbedPlatforms);
		Assert.False(player.joints[0].jointRB.useGravity);
		game.run("wait 1.1");
		Assert.True(player.joints[0].jointRB.useGravity && !player.joints[6].jointRB.useGravity);
		int boosts = EnvMaker.Inst.inGameBonuses.Count;
		game.run(Game.boost());
		Assert.Equal((1, 2, boosts - 1), (player.bonusJumps, player.jumps, EnvMaker.Inst.inGameBonuses.Count));
		Assert.Contains("sound 6 impact", game.run("wait 0.9", "touch 0 handhold " + hold));
		Assert.True(CameraManager.Inst.shakingCam);
	}

	[Theory]
	[InlineData(6, 9, true)]
	[InlineData(12, 15, false)]
	public void aSecondGrabIsPulledWithinReachOfTheFirstAndHandsSnapToTheGrabRadius(int first, int second, bool hands)
	{
		var game = play();
		game.run(leap, "wait 0.5");
		int a = nearestHold();
		int b = Enumerable.Range(0, EnvMaker.Inst.existingHandholds.Count).First(i => (grip(i) - grip(a)).magnitude > 3f);
		game.run("touch " + first + " handhold " + a, "touch " + second + " handhold " + b);
		Vector3 held = player.joints[first].jointRB.position;
		Assert.Equal(hands ? player.grabRadius : new Vector2(grip(a).x, grip(a).z).magnitude, new Vector2(held.x, held.z).magnitude, 3);
		float apart = (held - grip(b)).magnitude;
		Vector3 pulled = grip(b) + (held - grip(b)).normalized * Mathf.Sqrt(apart * apart - player.armExtension);
		Assert.True((held - pulled).magnitude <= Mathf.Sqrt(player.armExtension));
		Vector3 snapped = new Vector3(pulled.x, 0f, pulled.z).normalized * player.grabRadius + new Vector3(0f, pulled.y, 0f);
		Assert.True((player.joints[second].jointRB.position - (hands ? snapped : pulled)).magnitude < 0.001f);
	}

	// --- 3. HUD ---

	[Fact]
	public void theHudShowsBoostsHeightOxygenAndTheClockCountingDown()
	{
		var game = play();
		game.run(Game.boost(), "wait 0.1");
		Assert.True(ui.jumpBonusImgs[0].enabled && !ui.jumpBonusImgs[1].enabled);
		Assert.True(ui.jumpBonusAnims[0].IsPlaying("bonusAcquire"));
		game.run("wait 0.5", leap, "wait 0.1");
		Assert.True(ui.jumpBonusAnims[0].IsPlaying("bonusWobble"));
		Assert.False(ui.oxygenGrp.activeSelf);
		climb(game, 95f);
		int pips = Mathf.FloorToInt(player.followJoint.position.y / (3f * 40f) * 10f);
		Assert.Equal(pips, ui.progressImgs.Count(i => i.sprite.name == "pipOn"));
		Assert.True(ui.oxygenGrp.activeSelf);
		inOrder(game, "sound 14 oxygen");
		Assert.Matches(@"^1:[0-4]\d\.\d$", clock());
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void emptyOxygenKnocksOutForGoodInChallengeButFreeModeWakesBelowTheLine(bool free)
	{
		var game = free ? play("free") : play();
		GameFlowManager.Inst.oxygenTime = 1f;
		climb(game, 1000f);
		Assert.True(player.unconscious && ui.unconsciousTitle.enabled);
		inOrder(game, "sound 14", "sound 15", "sound 16", "sound 8 blackout");
		for (int i = 0; i < 300 && player.followJoint.position.y > 85f; i++)
			game.run("wait 0.1");
		Assert.Equal((!free, !free), (player.unconscious, ui.oxygenGrp.activeSelf));
	}

	[Fact]
	public void theChallengeCountdownEndsTheTimeAndTheFallLosesTheRun()
	{
		var game = new Game();
		GameFlowManager.Inst.timeOverride = 4;
		launch(game);
		Assert.Equal("0:04.0", clock());
		climb(game, 15f);
		game.run("wait 1.5");
		Assert.True(player.timeEnd);
		Assert.Equal("0:00.0", clock());
		inOrder(game, "sound 27 count 3", "sound 28 count 2", "sound 29 count 1", "sound 30 count 0");
		game.run("wait 10");
		Assert.Equal(GameFlowManager.gameStates.mainMenu, Game.state);
		Assert.Equal((1, 1, true), (stats.gamesLost, stats.gamesLostEndTime, stats.runTimeEnd));
	}

	// --- 4. Win ---

	[Fact]
	public void reachingTheTopPunchesWinsTheSiteAndOpensItsNeighbours()
	{
		var game = play();
		string site = MapManager.Inst.currentName;
		game.run(leap, "wait 0.5", "touch 6 handhold " + nearestHold(), "tap pause", "tap resume", leap, "wait 0.3", "touch 0 win");
		Assert.Equal((GameFlowManager.gameStates.winning, 1), (Game.state, stats.gamesWon));
		game.run("wait 1.5");
		Assert.True(player.punchPrepped && player.punchDone);
		Assert.Contains(EnvMaker.Inst.removeableTeeth, t => !t.enabled);
		var seen = ticker(game, 14);
		inOrder(game, "sound 34", "sound 35", "sound 36", "state mainMenu", "sound 25 tile won");
		// The burst ring ran out after the punch, though a pause had stopped the world before.
		Assert.False(EnvMaker.Inst.burstRing.enabled);
		string shown = game.run("show");
		Assert.Contains("tile 0 ring 0/0: won available", shown);
		Assert.Contains("tile 1 ring 1/0: none available", shown);
		Assert.Equal("0 0", PlayerPrefs.GetString("won"));
		Assert.Equal(Mathf.RoundToInt(stats.runTime * 10f).ToString(), PlayerPrefs.GetString("times"));
		Assert.Contains("Block liberated!|", seen);
		Assert.Contains(site + " is free|", seen);
		Assert.Equal(("100%", "1"), (ui.statValueTs[3].text.Trim(), ui.statValueTs[4].text.Trim()));
	}

	[Fact]
	public void aFreeModeWinKeepsTheSitesBestTime()
	{
		var game = play("free");
		game.run(leap, "wait 0.5", "touch 0 win");
		var seen = ticker(game, 11);
		Assert.Equal(Mathf.RoundToInt(stats.runTime * 10f) + " 0 0 0", PlayerPrefs.GetString("freeTimes"));
		Assert.Contains("New best time|", seen);
		Assert.False(PlayerPrefs.HasKey("won"));
	}

	// --- 5. Lose ---

	[Fact]
	public void fallingBelowTheTowerLosesTheSite()
	{
		var game = play();
		string site = MapManager.Inst.currentName;
		game.run(leap);
		var seen = ticker(game, 14);
		inOrder(game, "sound 4 leap", "sound 33 scream", "state mainMenu");
		Assert.False(MapManager.Inst.pendingLoss);
		Assert.Contains("tile 0 ring 0/0: lost available", game.run("show"));
		Assert.Equal("0 0", PlayerPrefs.GetString("lost"));
		Assert.Contains("Climber down|", seen);
		Assert.Contains(site + " still stands|", seen);
	}

	[Fact]
	public void theCentreLostThreeTimesOpensItsNeighbours()
	{
		var game = new Game();
		for (int i = 0; i < 3; i++)
		{
			Assert.DoesNotContain("tile 1 ring 1/0: none available", game.run("show"));
			if (i == 0)
				launch(game);
			else
				game.run("tap launch", "wait 5");
			game.run(leap, "wait 10");
		}
		Assert.Contains("tile 1 ring 1/0: none available", game.run("wait 2", "show"));
	}

	// --- 6. Lifetime stats ---

	[Fact]
	public void aRunFoldsIntoTheLifetimeStatsWhichARestartReadsBack()
	{
		var game = play();
		game.run(leap, "wait 8");
		var s = stats;
		Assert.Equal((1, 1, 1, 0, 1, 1), (s.gamesPlayed, s.gamesLost, s.gamesFinished, s.gamesAbandoned, s.jumps, s.gamesLostFalling));
		Assert.Equal(stats.runTime, stats.quickestLossTime);
		game = game.restart().toMenu();
		Assert.Equal((1, 1, 1), (stats.gamesPlayed, stats.gamesLost, stats.jumps));
		Assert.Contains("tile 0 ring 0/0: lost available", game.run("show"));
		Assert.Contains(ticker(game, 5), t => Regex.IsMatch(t, @"^[A-Z][A-Za-z ]+\|\S+$"));
		inOrder(game, "sound 20 type");
		Assert.Equal(("Blocks Attempted", "1"), (ui.statNameTs[4].text, ui.statValueTs[4].text.Trim()));
	}

	[Fact]
	public void jumpAveragesKeepTheMeanAndOnlyALossCountsAsLostToUnconsciousness()
	{
		new Game().toMenu();
		foreach (int jumps in new[] { 1, 2, 3 })
		{
			(stats.runJumps, stats.runUnconTime, stats.runTime) = (jumps, 1f, 10f);
			stats.gameWrapup(0);
			stats.gameWrapup(1);
		}
		Assert.Equal((2, 2), (stats.avgJumpsWin, stats.avgJumpsLoss));
		Assert.Equal((3, 6), (stats.gamesLostUnconscious, stats.unconsciousness));
	}

	// The stats line up to firstTileAttempts; the three help flags and bonusJumps follow.
	static readonly string[] lineFields = ("gamesStarted gamesPlayed gamesFinished gamesAbandoned gamesWon gamesLost redos launches "
		+ "playedTime grabs heavyImpacts jumps unconsciousness bonusCollected bonusUsed grabbedPlatforms ungrabbedPlatforms "
		+ "totalUnconsciousTime distanceClimbed distanceFallen distanceHorizontal distanceLeft distanceRight numRights numLefts "
		+ "leastJumpsWin mostJumpsWin avgJumpsWin smallestWinMargin largestWinMargin averageWinMargin leastOxygenWin mostOxygenWin "
		+ "longestFallWin shortestFallWin averageFallWin totalWinTime timeEndWins avgLossTime quickestLossTime leastJumpsLoss "
		+ "mostJumpsLoss avgJumpsLoss longestFallLoss totalLossTime gamesLostFalling gamesLostUnconscious gamesLostEndTime "
		+ "mostSinglePlatform highestLeap longestAirTime longestOrbitalLeap mostBonusUsedInOneJump mostBonusCollected mostBonusUsed "
		+ "longestFall longestUnconsciousTime shortestUnconsciousTime mostDistanceClimbed avgDistanceClimbed mostDistanceFallen "
		+ "avgDistanceFallen mostDistanceHorizontal avgDistanceHorizontal longestIdleTime averageIdleTime averageSingleIdleTime "
		+ "averageAirTime averageSingleAirTime firstTileAttempts").Split(' ');

	static FieldInfo stat(int i) => typeof(StatsManager).GetField(lineFields[i]);
	static object value(int i) => stat(i).FieldType == typeof(int) ? (object)(i + 1) : i + 1.5f;

	static string[] save(Game game)
	{
		stats.overwrite = true;
		game.run("wait 0.1");
		return PlayerPrefs.GetString("stats").Split(' ');
	}

	[Fact]
	public void theStatsLineIsWrittenAndReadBackFieldForField()
	{
		var game = new Game().toMenu();
		for (int i = 0; i < lineFields.Length; i++)
			stat(i).SetValue(stats, value(i));
		(stats.firstGo, stats.firstBonus, stats.firstOxygen, player.bonusJumps) = (true, false, true, 7);
		string[] line = save(game);
		Assert.Equal(74, line.Length);
		for (int i = 0; i < lineFields.Length; i++)
			Assert.True((value(i) is int ? i + 1 : 10 * i + 15) == int.Parse(line[i]), lineFields[i] + " written as " + line[i]);
		Assert.Equal("1 0 1 7", string.Join(" ", line.Skip(70)));
		game.restart().toMenu();
		for (int i = 0; i < lineFields.Length; i++)
			Assert.True(value(i).Equals(stat(i).GetValue(stats)), lineFields[i] + " read as " + stat(i).GetValue(stats));
		Assert.Equal((true, false, true, 7), (stats.firstGo, stats.firstBonus, stats.firstOxygen, player.bonusJumps));
	}

	[Fact]
	public void recordsNeverSetStayUnsetAndAShortOldLineIsPaddedAndSavedWhole()
	{
		var game = new Game().toMenu();
		(stats.gamesWon, stats.gamesLost) = (1, 1);
		int[] records = { 25, 26, 28, 29, 31, 32, 33, 34, 39, 40, 41, 43, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 58, 60, 62, 64 };
		var unset = records.Select(i => stat(i).GetValue(stats)).ToArray();
		string[] line = save(game);
		Assert.All(records, i => Assert.Equal("-1", line[i]));
		game = game.restart().toMenu();
		Assert.Equal(unset, records.Select(i => stat(i).GetValue(stats)));
		line[12] = "1";
		PlayerPrefs.SetString("stats", string.Join(" ", line.Take(56)));
		game = game.restart().toMenu();
		Assert.Equal((1, 1, 1, 0), (stats.gamesWon, stats.gamesLost, stats.unconsciousness, player.bonusJumps));
		Assert.Equal(unset, records.Select(i => stat(i).GetValue(stats)));
		line = save(game);
		Assert.Equal(74, line.Length);
		Assert.Equal(new[] { "-1", "-1" }, line.Skip(56).Take(2));
	}

	[Theory]
	[InlineData(37254, "1h02m05.4s")]
	[InlineData(653, "1m05.3s")]
	[InlineData(57, "5.7s")]
	public void timesShowHoursMinutesSecondsAndTenths(int tenths, string shown)
	{
		new Game();
		(stats.blocksWon, stats.bestWinTime) = (1, tenths);
		Assert.Equal(new[] { "Best Time", shown }, stats.getTopStat(1));
	}

	[Fact]
	public void distancesLoseDecimalsAsTheyGrowAndLongNumbersAreGrouped()
	{
		new Game();
		stats.totalBlocks = 1234567;
		Assert.Equal("1,234,567", stats.getTopStat(4)[1]);
		var methods = typeof(StatsManager).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance);
		Func<string, object, string> call = (name, arg) => (string)methods.First(m => m.Name == name).Invoke(stats, new[] { arg });
		Assert.Equal(new[] { "12.35M", "1,234.6M", "12,346M" },
			new[] { 12.3456f, 1234.56f, 12345.6f }.Select(d => call("addNumSeperator", call("convertDist", d))));
	}

	[Fact]
	public void theTickerDrawsEachStatOncePerCycleSkippingRecordsNeverSet()
	{
		new Game();
		stats.gamesStarted = 1;
		var drawn = Enumerable.Range(0, 18).Select(i => stats.getDisplayStat()).ToList();
		Assert.Equal(18, drawn.Select(d => d[0]).Distinct().Count());
		Assert.All(drawn, d => Assert.False(d[1].StartsWith("-"), d[0] + " " + d[1]));
		stats.highestLeap = 3.8f;
		Assert.Contains("Highest Single Leap 3.8M", Enumerable.Range(0, 19).Select(i => string.Join(" ", stats.getDisplayStat())));
	}
}
