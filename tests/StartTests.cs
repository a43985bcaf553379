/*
 * Boots a new Game and checks that the printed lines pass booting, launching, title and mainMenu
 * in order, that the title sound plays, and that a location name and tower time are shown.
 */
using Xunit;

public class StartTests
{
	[Fact]
	public void bootsThroughTheTitleToTheMainMenuWithASiteShown()
	{
		var game = new Game();
		string printed = string.Join("\n", game.lines) + "\n" + game.run("wait 6", "show");
		int at = -1;
		foreach (var state in new[] { "booting", "launching", "title", "mainMenu" })
		{
			// Each search starts after the previous match, so the states must appear in this
			// order.
			int next = printed.IndexOf("state " + state, at + 1);
			Assert.True(next > at, state + " in\n" + printed);
			at = next;
		}
		Assert.Contains("sound 19 title", printed);
		Assert.NotEqual(string.Empty, UIManager.Inst.locationNameText.text);
		Assert.Matches(@"^\d+:\d\d$", UIManager.Inst.towerTimeText.text);
		Assert.Contains("locationName: " + MapManager.Inst.currentName, printed);
		Assert.Contains("tile 0 ring 0/0: none available", printed);
	}
}
