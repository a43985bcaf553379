/*
 * Drives a Game through scripted taps, drags, waits and key presses, then checks the manager
 * singletons, saved PlayerPrefs, printed output and screenshot files. It covers pause, resume and
 * exit, the first-time help, the options screen and screenshots. Most tests start from launched or
 * options, which build a fresh Game on the main menu. until advances frames for conditions that
 * take time to arrive. Tests read shared static state through UIManager.Inst and the other
 * managers, and restart carries the saved settings into a new Game.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 5: pause, resume and exit; the first-time help; the options screen; screenshots.
/// </summary>
public class OptionsTests
{
	const GameFlowManager.gameStates menu = GameFlowManager.gameStates.mainMenu;
	const GameFlowManager.gameStates playing = GameFlowManager.gameStates.playing;
	const GameFlowManager.gameStates paused = GameFlowManager.gameStates.paused;

	static UIManager ui { get { return UIManager.Inst; } }

	/// <summary>
	/// Runs frames until the condition holds (at most 10 s).
	/// </summary>
	static void until(Game game, Func<bool> done)
	{
		// The loop stops as soon as done holds, or after 300 frames. The closing Assert turns a
		// timeout into a failure here, instead of letting the caller go on in the wrong state.
		for (int i = 0; i < 300 && !done(); i++)
			game.host.frame();
		game.host.flush();
		Assert.True(done());
	}

	/// <summary>
	/// A launched run (challenge mode unless free), in play once the fade is over; the first-time
	/// help is switched off first unless it is wanted, and then the run waits on its first pause.
	/// </summary>
	static Game launched(bool help = false, bool free = false)
	{
		var game = new Game().toMenu();
		if (!help)
			game.run("tap options", "tap newuser", free ? "tap free" : string.Empty, "tap options");
		game.run("tap launch");
		// With help on, the run pauses itself at the start, so the wait is for paused. Otherwise
		// it waits for playing with the fade over, because a pause tap during the fade is refused.
		until(game, () => help ? Game.state == paused : Game.state == playing && !ui.transitionON);
		return game;
	}

	static Game options()
	{
		var game = new Game().toMenu();
		game.run("tap options");
		return game;
	}

	static void near(Color want, Color got)
	{
		// Compares red, green and blue within 0.002 each and ignores alpha, which absorbs rounding
		// through the colour sliders; the message shows both colours.
		Assert.True(Mathf.Abs(want.r - got.r) < 0.002f && Mathf.Abs(want.g - got.g) < 0.002f && Mathf.Abs(want.b - got.b) < 0.002f, want + " != " + got);
	}

	static void near(float want, float got)
	{
		Assert.True(Mathf.Abs(want - got) < 0.002f, want + " != " + got);
	}

	// --- job 1: pause, resume, exit ---

	[Fact]
	public void job1_pauseFreezesTheRunResumeGoesOnAndExitAbandonsIt()
	{
		var game = launched();
		// Boosting, swiping and waiting 0.2 s leaves the climber moving upward, so the pause has a
		// velocity to freeze and later put back.
		game.run(Game.boost(), "swipe 360 300 380 900", "wait 0.2");
		var pelvis = PlayerManager.Inst.joints[0].jointRB;
		string printed = game.run("tap pause");
		Assert.Contains("sound 11 pause", printed);
		Assert.Equal(paused, Game.state);
		// pauseState keeps the state the pause interrupted, here playing.
		Assert.Equal(playing, GameFlowManager.Inst.pauseState);
		Vector3 at = pelvis.position, moving = pelvis.velocity;
		Assert.True(moving.y > 1f, moving.ToString());
		printed = game.run("wait 2", "show");
		Assert.Contains("[pauseUI] pauseBackdrop resumeButton snapshotButton exitButton", printed);
		Assert.Equal(at, pelvis.position);
		Assert.Equal(0f, PlayerManager.Inst.playerAnim.speed);
		Assert.Equal(0f, ui.jumpBonusAnims[0]["bonusAcquire"].speed);
		var clip11 = AudioManager.Inst.prioritySounds[11].clip;
		// Every mixer source must be stopped except the ones whose clip is the pause sound, which
		// is still allowed to play.
		Assert.All(AudioManager.Inst.audioMix.Where(m => m.source.clip != clip11), m => Assert.False(m.source.isPlaying));
		// The engine keeps no velocity on a kinematic body; the game must put back its own.
		foreach (var joint in PlayerManager.Inst.joints)
			joint.jointRB.velocity = Vector3.zero;

		printed = game.run("tap resume");
		Assert.Contains("sound 12 unpause", printed);
		// Only what the pause paused goes on: the pause sound is not started again.
		Assert.DoesNotContain("sound 11 pause", printed);
		Assert.Equal(playing, Game.state);
		// After resume the pelvis must rise past where it froze, with vertical speed within 1 of
		// the value read at the pause. This holds only if the game stored and restored the
		// velocities itself.
		Assert.True(pelvis.position.y > at.y && Mathf.Abs(pelvis.velocity.y - moving.y) < 1f, pelvis.velocity.ToString());
		Assert.Equal(1f, ui.jumpBonusAnims[0]["bonusAcquire"].speed);
		Assert.False(ui.pauseUI.enabled);

		int played = StatsManager.Inst.gamesPlayed;
		printed = game.run("tap pause", "tap exit", "wait 5", "show");
		Assert.Contains("sound 13 exit", printed);
		Assert.Equal(menu, Game.state);
		// Exiting after a leap counts one more game played and puts Climb abandoned on the ticker.
		Assert.Equal(played + 1, StatsManager.Inst.gamesPlayed);
		Assert.Contains("tickerName: Climb abandoned", printed);
	}

	/// <summary>
	/// Rows: a challenge run with a leap gets abandon messages and counts 1; a free run with a leap
	/// counts 1 without them; a challenge run with no leap gets the messages but counts 0.
	/// </summary>
	[Theory]
	[InlineData(false, true, true, 1)]
	[InlineData(true, true, false, 1)]
	[InlineData(false, false, true, 0)]
	public void exitEndsTheRunByModeAndCountsStatsOnlyAfterALeap(bool free, bool leap, bool abandonMessages, int counted)
	{
		var game = launched(free: free);
		if (leap)
			game.run("swipe 360 300 380 900", "wait 0.3");
		int played = StatsManager.Inst.gamesPlayed;
		game.run("tap pause", "tap exit");
		Assert.Equal(abandonMessages, ui.useAbandonMessage);
		Assert.Equal(played + counted, StatsManager.Inst.gamesPlayed);
		game.run("wait 3");
		Assert.Equal(menu, Game.state);
	}

	[Fact]
	public void pauseIsRefusedDuringTheFadeAndBackgroundPausesOnlyAPlayingRun()
	{
		var game = new Game().toMenu();
		// Going to the background at the main menu must not pause anything.
		game.run("background");
		Assert.Equal(menu, Game.state);
		game.run("tap options", "tap newuser", "tap options", "tap launch");
		until(game, () => Game.state == playing);
		// Playing while transitionON still holds is the window in which a pause tap must do
		// nothing, shown by the missing pause sound.
		Assert.True(ui.transitionON);
		Assert.DoesNotContain("sound 11", game.run("tap pause"));
		Assert.Equal(playing, Game.state);

		// One second later the fade is over, and going to the background pauses the run; resume
		// then ends the pause.
		game.run("wait 1", "background");
		Assert.Equal(paused, Game.state);
		game.run("wait 0.5", "tap resume");
		Assert.Equal(playing, Game.state);
	}

	// --- job 2: first-time help ---

	[Fact]
	public void job2_firstTimeHelpPausesAtTheStartTheFirstBoostAndTheOxygenLine()
	{
		var game = launched(help: true);
		// The start help is already up and has cleared both the newUser setting and doNUF.
		Assert.True(ui.beginNUF.enabled && ui.NUFOn);
		Assert.Equal(0, PlayerPrefs.GetInt("newUser"));
		Assert.False(ui.doNUF);
		// While the help covers the screen, resume, exit and pause are all answered with pause is
		// covered.
		Assert.Contains("pause is covered", game.run("tap resume", "tap exit", "tap pause"));
		Assert.Equal(paused, Game.state);
		// beginHelp joins the usual pause screen list.
		Assert.Contains("[pauseUI] pauseBackdrop resumeButton snapshotButton exitButton beginHelp", game.run("show"));
		game.run("wait 1.5", "tap resume");
		Assert.Equal(playing, Game.state);
		Assert.False(ui.beginNUF.enabled);

		// The first boost pauses for the bonus help, with the exit image hidden; tapping exit
		// after 1.6 s still returns to play.
		game.run(Game.boost(), "wait 0.1");
		Assert.Equal(paused, Game.state);
		Assert.True(ui.bonusNUF.enabled && !ui.exitImg.enabled);
		game.run("wait 1.6", "tap exit");
		Assert.Equal(playing, Game.state);

		// The stand-in has no solver to carry the climber up: lift it above the oxygen line.
		var pelvis = PlayerManager.Inst.followJoint;
		pelvis.position = new Vector3(pelvis.position.x, 100f, pelvis.position.z);
		game.run("wait 0.1");
		// Crossing the oxygen line pauses for the third help.
		Assert.Equal(paused, Game.state);
		Assert.True(ui.oxygenNUF.enabled);

		// After a restart the help stays off, and the options toggle shows it as off.
		game = game.restart().toMenu();
		Assert.False(ui.doNUF);
		Assert.True(ui.newUserOff.enabled);
	}

	// --- job 3: options ---

	[Fact]
	public void job3_optionsSwitchModeAndColourAndBothSurviveARestart()
	{
		var game = options();
		// Opening options swaps the map camera for the menu player camera; closing it swaps them
		// back.
		Assert.True(ui.optionsUI.enabled && MapManager.Inst.menuPlayerCamera.enabled);
		Assert.False(MapManager.Inst.mapCamera.enabled);
		string printed = game.run("tap free", "tap flesh", "drag hue 300");
		// Only the two taps play the option sound; the hue drag plays none.
		Assert.Equal("sound 18 option\nsound 18 option", printed);
		Assert.True(GameFlowManager.Inst.freeMode);
		Assert.False(ui.tokensGrp.activeSelf);
		Assert.Equal(1, PlayerPrefs.GetInt("setMode"));
		Assert.Equal(2, ui.activeColour);
		// Once flesh is active, the unselected marker of swatch 0 is parented under swatch 0's
		// transform.
		Assert.Equal(ui.swatchXforms[0], ui.swatchUnselected[0].parent);
		var flesh = new Color(0.6f, 0.95f, 0.74f);
		// x 300 is (300 - 60) / 600 = 0.4 along the bar, hue 144 degrees. Green is highest at 0.95
		// and red lowest at 0.6, while blue is 0.4 of the way between them, 0.74.
		near(flesh, ui.swatchColours[2]);
		near(flesh, ui.swatchImgs[2].color);
		near(flesh, PlayerManager.Inst.fleshMats[1].GetColor("_Color"));
		// Saved as the three channels separated by spaces.
		Assert.Equal("0.6 0.95 0.74", PlayerPrefs.GetString("fleshColour"));

		printed = game.run("tap options", "wait 1", "show");
		Assert.False(ui.optionsUI.enabled);
		Assert.True(MapManager.Inst.mapCamera.enabled);
		// Closing options after a mode change shows Mode changed, and in free mode no top stats
		// appear.
		Assert.Contains("tickerName: Mode changed", printed);
		Assert.DoesNotContain("topStat1Name", printed);

		game = game.restart().toMenu();
		Assert.True(GameFlowManager.Inst.freeMode);
		near(flesh, ui.swatchColours[2]);
	}

	[Fact]
	public void modeSwitchesOnlyOnARealChangeAndLaunchClosesOptions()
	{
		var game = options();
		// Tapping the mode that is already set plays nothing, so two taps on free give one sound.
		Assert.DoesNotContain("sound 18", game.run("tap challenge"));
		Assert.Equal("sound 18 option", game.run("tap free", "tap free"));
		// In free mode the current location is the free one.
		Assert.Equal(MapManager.Inst.currentFreeLoc.rLoc, MapManager.Inst.currentLoc.rLoc);
		game.run("tap options", "wait 1");
		Assert.False(ui.topStatActive);

		game.run("tap options", "tap challenge");
		Assert.Equal(0, PlayerPrefs.GetInt("setMode"));
		Assert.True(ui.tokensGrp.activeSelf);
		// Launching from options closes them and plays launch press, then menu flick. The game
		// stays on the main menu, where challenge mode brings the top stats back, led by Best
		// Time.
		string printed = game.run("tap launch", "wait 1.5", "show");
		Assert.Contains("sound 9 launch press\nsound 17 menu flick", printed);
		Assert.Equal(menu, Game.state);
		Assert.False(ui.optionsON);
		Assert.True(ui.topStatActive);
		Assert.Contains("topStat1Name: Best Time", printed);
	}

	[Fact]
	public void slidersGiveTheColourOfEachHueSectorAndTheColourGivesTheSlidersBack()
	{
		// The primary default (0.9, 0.3, 0.1) has saturation 8/9 and value 0.9: channels 0.9,
		// 0.1 and, in the middle of each 60 degree sector, 0.5.
		var game = options();
		// The hue bar maps x 60..660 to hue 0..1, so x 110 is 1/12, or 30 degrees. That gives red
		// 0.9, blue 0.1 and green halfway at 0.5; each further 100 moves one 60 degree sector.
		var sectors = new (float x, Color colour)[] {
			(110, new Color(0.9f, 0.5f, 0.1f)), (210, new Color(0.5f, 0.9f, 0.1f)), (310, new Color(0.1f, 0.9f, 0.5f)),
			(410, new Color(0.1f, 0.5f, 0.9f)), (510, new Color(0.5f, 0.1f, 0.9f)), (610, new Color(0.9f, 0.1f, 0.5f)),
			(660, new Color(0.9f, 0.1f, 0.1f)) };
		foreach (var (x, colour) in sectors)
		{
			game.run("drag hue " + x);
			near(colour, ui.swatchColours[0]);
			// Switching to secondary and back makes the sliders read the stored colour again.
			game.run("tap secondary", "tap primary");
			// x 660 is hue 360, the same red as hue 0, so it reads back as 0.
			near(x == 660 ? 0f : (x - 60) / 600f, ui.sliderX[0]);
			near(8f / 9f, ui.sliderX[1]);
			near(0.9f, ui.sliderX[2]);
		}

		// Saturation at the left end gives grey 0.9; a grey has no hue, so hue reads back as 0.
		game.run("drag saturation 60");
		near(new Color(0.9f, 0.9f, 0.9f), ui.swatchColours[0]);
		game.run("tap secondary", "tap primary");
		Assert.Equal(new[] { 0f, 0f, 0.9f }, ui.sliderX);

		// Value at the left end gives black, and every slider reads back as 0.
		game.run("drag value 60");
		Assert.Equal(Color.black, ui.swatchColours[0]);
		game.run("tap secondary", "tap primary");
		Assert.Equal(new[] { 0f, 0f, 0f }, ui.sliderX);
	}

	[Fact]
	public void theSliderFollowsThePointerAcrossTheBarWidenedAtItsEnds()
	{
		// The bars span x 60..660; a press up to xExtension (20) beyond an end still counts.
		var game = options();
		// 210 is (210 - 60) / 600 = 0.25. 50 lies 10 beyond the left end, inside the widening, and
		// gives 0. 30 and 700 lie outside it and leave the slider at 0.5. 670 is clamped to 1.
		var drags = new (string bar, float x, int slider, float value)[] {
			("hue", 210, 0, 0.25f), ("hue", 50, 0, 0f), ("hue", 360, 0, 0.5f), ("hue", 30, 0, 0.5f),
			("hue", 700, 0, 0.5f), ("hue", 670, 0, 1f), ("saturation", 510, 1, 0.75f), ("value", 210, 2, 0.25f) };
		foreach (var (bar, x, slider, value) in drags)
		{
			game.run("drag " + bar + " " + x);
			near(value, ui.sliderX[slider]);
		}
	}

	[Fact]
	public void aSavedColourIsReadBackWithItsTrailAndDefaultsRestoreOnlyAChangedOne()
	{
		var game = options();
		// With nothing changed, defaults plays no sound.
		Assert.Equal(string.Empty, game.run("tap defaults"));
		game.run("tap secondary", "drag value 60", "tap primary", "drag value 60");
		// A changed primary swaps in suitPlayerTex, and the secondary material's colour is white.
		Assert.Equal(PlayerManager.Inst.suitPlayerTex, PlayerManager.Inst.suitPriMat.GetTexture("_MainTex"));
		Assert.Equal(Color.white, PlayerManager.Inst.suitSecMat.GetColor("_Color"));
		Assert.Equal("0 0 0", PlayerPrefs.GetString("priColour"));

		game = game.restart().toMenu();
		// After a restart both black colours are read back, and the secondary material also uses
		// suitPlayerTex.
		Assert.Equal(Color.black, ui.swatchColours[0]);
		Assert.Equal(Color.black, ui.swatchImgs[1].color);
		Assert.Equal(PlayerManager.Inst.suitPlayerTex, PlayerManager.Inst.suitSecMat.GetTexture("_MainTex"));
		// A trail keeps the hue, takes saturation times value and the value airTrailValue (0.8).
		near(new Color(0.8f, 0.8f, 0.8f), PlayerManager.Inst.trailCols[0]);
		near(new Color(0.8f, 0.64f, 0.52f), PlayerManager.Inst.trailCols[2]);

		game.run("tap options");
		// Once a colour has changed, defaults plays the option sound, restores all three swatches
		// and the base texture, and saves the default primary.
		Assert.Equal("sound 18 option", game.run("tap defaults"));
		for (int i = 0; i < 3; i++)
			near(ui.defaultSwatchColours[i], ui.swatchColours[i]);
		Assert.Equal(PlayerManager.Inst.basePlayerTex, PlayerManager.Inst.suitPriMat.GetTexture("_MainTex"));
		Assert.Equal("0.9 0.3 0.1", PlayerPrefs.GetString("priColour"));
	}

	[Fact]
	public void theHelpAndSwipeTogglesAreSavedAndTheLinkOpensOnlyInOptions()
	{
		var game = new Game().toMenu();
		// Outside options, the swipe and link taps do nothing.
		Assert.DoesNotContain("open", game.run("tap swipe", "tap link"));
		Assert.False(ui.showSwipe);
		// In options, swipe turns on and newuser turns off, clearing doNUF and all three
		// first-time flags.
		game.run("tap options", "tap swipe", "tap newuser");
		Assert.True(ui.showSwipe);
		Assert.False(ui.drawSwipeOff.enabled);
		Assert.False(ui.doNUF || StatsManager.Inst.firstGo || StatsManager.Inst.firstBonus || StatsManager.Inst.firstOxygen);
		// The link prints an open command only from within options.
		Assert.Contains("open https://", game.run("tap link"));

		game = game.restart().toMenu();
		Assert.True(ui.showSwipe);
		Assert.False(ui.doNUF);
		// After a restart, toggling both back sets all the flags again and saves newUser 1 and
		// showSwipe 0.
		game.run("tap options", "tap newuser", "tap swipe");
		Assert.True(ui.doNUF && StatsManager.Inst.firstGo && StatsManager.Inst.firstBonus && StatsManager.Inst.firstOxygen);
		Assert.Equal(1, PlayerPrefs.GetInt("newUser"));
		Assert.Equal(0, PlayerPrefs.GetInt("showSwipe"));
	}

	// --- job 4: screenshots ---

	[Fact]
	public void job4_theSnapshotButtonHidesThePauseScreenForTheCaptureAndSaysItWasSaved()
	{
		var game = launched();
		game.run("tap pause");
		// The snapshot tap prints a screenshot line and writes one file ending _1.png into
		// game.data.
		Assert.Contains("screenshot ", game.run("tap snapshot"));
		Assert.Single(Directory.GetFiles(game.data, "*_1.png"));
		// During the capture every disableForSS object is inactive; 0.1 s later all are active
		// again and the saved message plays.
		Assert.All(ui.disableForSS, go => Assert.False(go.activeSelf));
		game.run("wait 0.1");
		Assert.All(ui.disableForSS, go => Assert.True(go.activeSelf));
		Assert.Equal("Screenshot saved", ui.sSText.text);
		Assert.True(ui.sSAnim.isPlaying);
	}

	[Fact]
	public void keyJTakesTheFirstUnusedNumberAndNeverOverwrites()
	{
		var game = new Game();
		// Key J takes a shot straight after boot, with no run launched.
		game.run("wait 1", "key J");
		// The game's own file name, taken from the first shot: NAME_1.png.
		string first = Directory.GetFiles(game.data, "*_1.png").Single();
		// The last five characters of the first name are 1.png, so name(n) keeps the NAME_ prefix
		// and appends n and .png.
		string name(int n) => first.Substring(0, first.Length - 5) + n + ".png";
		File.WriteAllText(name(3), "kept");
		// With 3 taken by hand, the shots go to 2 and then skip to 4. File 3 keeps its text,
		// leaving four PNGs: 1, 2, 3 and 4.
		Assert.Contains("screenshot " + Path.GetFileName(name(2)), game.run("key J"));
		Assert.Contains("screenshot " + Path.GetFileName(name(4)), game.run("key J"));
		Assert.Equal("kept", File.ReadAllText(name(3)));
		Assert.Equal(4, Directory.GetFiles(game.data, "*.png").Length);
	}
}
