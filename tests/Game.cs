using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The example's scene in a fresh data folder, with everything it prints kept. Tests share the
/// managers' static state, so they run one at a time.
/// </summary>
public class Game
{
	public readonly string data;
	public readonly List<string> lines = new List<string>();
	public Host host;

	public Game(string data = null)
	{
		this.data = data ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Advertisement.testResult = null;
		UnityEngine.Random.InitState(1);
		host = new Host(this.data, lines.Add);
	}

	/// <summary>
	/// The same data folder, as after a restart of the program.
	/// </summary>
	public Game restart()
	{
		return new Game(data);
	}

	/// <summary>
	/// Runs commands and returns what they printed.
	/// </summary>
	public string run(params string[] commands)
	{
		int from = lines.Count;
		foreach (var c in commands)
			Assert.True(host.run(c), c);
		return string.Join("\n", lines.Skip(from));
	}

	public Game toMenu()
	{
		run("wait 6");
		Assert.Equal(GameFlowManager.gameStates.mainMenu, GameFlowManager.Inst.gameState);
		return this;
	}

	/// <summary>
	/// The pelvis meets the first jump boost (not the prime one) of the level.
	/// </summary>
	public static string boost()
	{
		return "touch 0 bonus " + EnvMaker.Inst.inGameBonuses.FindIndex(b => !b.prime);
	}

	public static GameFlowManager.gameStates state { get { return GameFlowManager.Inst.gameState; } }
}
