using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the engine's part: runs frames of the scene at the target frame rate and turns typed
/// commands into the input and events the engine would deliver.
/// </summary>
public class Host
{
	public readonly Scene scene;
	readonly Action<string> print;
	GameFlowManager.gameStates lastState = GameFlowManager.gameStates.none;
	string lastLine;
	int repeats;

	static readonly Dictionary<string, Action> menuButtons = new Dictionary<string, Action> {
		{ "launch", () => ButtonManager.Inst.pressMapLaunch() },
		{ "options", () => ButtonManager.Inst.pressOptions() },
		{ "free", () => ButtonManager.Inst.pressFreeMode() },
		{ "challenge", () => ButtonManager.Inst.pressChallengeMode() },
		{ "primary", () => ButtonManager.Inst.pressSuitPrimary() },
		{ "secondary", () => ButtonManager.Inst.pressSuitSecondary() },
		{ "flesh", () => ButtonManager.Inst.pressFlesh() },
		{ "defaults", () => ButtonManager.Inst.pressDefaultColours() },
		{ "swipe", () => ButtonManager.Inst.pressShowSwipe() },
		{ "newuser", () => ButtonManager.Inst.pressNewUser() },
		{ "link", () => ButtonManager.Inst.oboPressed() } };

	static readonly Dictionary<string, Action> pauseButtons = new Dictionary<string, Action> {
		{ "pause", () => ButtonManager.Inst.pauseButtonRelease() },
		{ "resume", () => ButtonManager.Inst.unPauseButtonRelease() },
		{ "snapshot", () => ButtonManager.Inst.snapshotButtonRelease() },
		{ "exit", () => ButtonManager.Inst.exitButtonRelease() } };

	static readonly Dictionary<string, Action> sliderReleases = new Dictionary<string, Action> {
		{ "hue", () => ButtonManager.Inst.releaseHueSlider() },
		{ "saturation", () => ButtonManager.Inst.releaseSaturationSlider() },
		{ "value", () => ButtonManager.Inst.releaseValueSlider() } };

	/// <summary>
	/// Builds the scene with its data (preferences, screenshots) in dataFolder and wakes it.
	/// </summary>
	public Host(string dataFolder, Action<string> print)
	{
		this.print = print;
		Application.persistentDataPath = dataFolder;
		scene = Scene.build();
		EngineHost.report = emit;
		EngineHost.start();
		lastState = GameFlowManager.Inst.gameState;
		emit("state " + lastState);
	}

	float frameTime { get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30); } }

	void emit(string line)
	{
		if (line == lastLine)
		{
			repeats++;
			return;
		}
		flush();
		lastLine = line;
		repeats = 1;
	}

	/// <summary>
	/// Prints what is held back, a run of the same line as one line with its count.
	/// </summary>
	public void flush()
	{
		if (lastLine != null)
			print(repeats > 1 ? lastLine + " (x" + repeats + ")" : lastLine);
		lastLine = null;
		repeats = 0;
	}

	public void frame()
	{
		EngineHost.frame(frameTime);
		if (GameFlowManager.Inst.gameState != lastState)
		{
			lastState = GameFlowManager.Inst.gameState;
			emit("state " + lastState);
		}
	}

	public void wait(float seconds)
	{
		int frames = Mathf.CeilToInt(seconds / frameTime - 0.001f);
		for (int i = 0; i < frames; i++)
			frame();
	}

	static float number(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Runs one typed command; false when it is not understood.
	/// </summary>
	public bool run(string line)
	{
		string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0)
			return true;
		try
		{
			switch (w[0])
			{
				case "wait": wait(number(w[1])); break;
				case "click": click(new Vector3(number(w[1]), number(w[2]), 0f)); break;
				case "swipe": swipe(new Vector3(number(w[1]), number(w[2]), 0f), new Vector3(number(w[3]), number(w[4]), 0f)); break;
				case "tap": tap(w[1]); break;
				case "drag": drag(w[1], number(w[2])); break;
				case "key": Input.pressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); frame(); break;
				case "touch": touch((int)number(w[1]), w[2], w.Length > 3 ? (int)number(w[3]) : 0); break;
				case "background": EngineHost.applicationPause(true); frame(); break;
				case "show": flush(); show(); break;
				default: return false;
			}
		}
		catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is KeyNotFoundException || e is ArgumentException)
		{
			return false;
		}
		flush();
		return true;
	}

	public void click(Vector3 point)
	{
		Input.setMouse(point, true);
		frame();
		Input.setMouse(point, false);
		frame();
	}

	/// <summary>
	/// Presses at the first point, moves to the second over several frames, and releases there.
	/// </summary>
	public void swipe(Vector3 from, Vector3 to)
	{
		Input.setMouse(from, true);
		frame();
		for (int i = 1; i <= 6; i++)
		{
			Input.setMouse(Vector3.Lerp(from, to, i / 6f), true);
			frame();
		}
		Input.setMouse(to, false);
		frame();
	}

	/// <summary>
	/// The pointer comes over the button for a frame. A menu button then calls its press handler;
	/// a pause-screen button is pressed, released and let go, as the scene's event triggers would.
	/// </summary>
	public void tap(string name)
	{
		var button = scene.buttons[name];
		Input.setMouse(button.transform.position, false);
		frame();
		if (!reaches(button))
			emit(name + " is covered");
		else if (menuButtons.TryGetValue(name, out var press))
			press();
		else
		{
			ButtonManager.Inst.getButtonPress(button);
			frame();
			pauseButtons[name]();
			ButtonManager.Inst.noButtonPress();
		}
		frame();
	}

	/// <summary>
	/// Presses a colour bar, holds the pointer at screen x for a frame, and releases it.
	/// </summary>
	public void drag(string bar, float x)
	{
		var go = scene.bars[bar];
		if (!reaches(go))
		{
			emit(bar + " is covered");
			return;
		}
		Input.setMouse(new Vector3(x, go.transform.position.y, 0f), false);
		ButtonManager.Inst.getButtonPress(go);
		frame();
		frame();
		sliderReleases[bar]();
		ButtonManager.Inst.noButtonPress();
		frame();
	}

	/// <summary>
	/// A contact the physics would report for the joint: a handhold's grip as a collision, or a
	/// boost, a handhold's reach volume or the win volume as a trigger.
	/// </summary>
	public void touch(int jointId, string target, int index)
	{
		var joint = PlayerManager.Inst.joints[jointId];
		if (target == "handhold")
		{
			var grip = EnvMaker.Inst.existingHandholds[index].transform.GetChild(0).gameObject;
			var contact = new Collision {
				gameObject = grip, collider = grip.GetComponent<Collider>(), relativeVelocity = -joint.jointRB.velocity,
				contacts = new[] { new ContactPoint { point = grip.transform.position } } };
			EngineHost.sendMessage(joint.gameObject, "OnCollisionEnter", contact);
		}
		else
		{
			Collider other = scene.winCollider;
			if (target == "bonus")
				other = EnvMaker.Inst.inGameBonuses[index].obj.transform.GetChild(0).GetComponent<Collider>();
			else if (target == "reach")
				other = EnvMaker.Inst.existingHandholds[index].transform.GetChild(1).GetComponent<Collider>();
			else if (target != "win")
				throw new ArgumentException(target);
			EngineHost.sendMessage(joint.gameObject, "OnTriggerEnter", other);
		}
		frame();
	}

	/// <summary>
	/// As the engine's UI raycast: a press at the element's centre goes to the topmost visible
	/// image there, the last drawn of the enabled canvases in their order.
	/// </summary>
	bool reaches(GameObject element)
	{
		Vector3 point = element.transform.position;
		Image top = null;
		foreach (var canvas in scene.canvases.Where(c => c.enabled))
			foreach (var img in canvas.GetComponentsInChildren<Image>())
				if (visible(img) && ((RectTransform)img.transform).rect.Contains(img.transform.InverseTransformPoint(point)))
					top = img;
		for (Transform t = top == null ? null : top.transform; t != null; t = t.parent)
			if (t.gameObject == element)
				return true;
		return false;
	}

	static bool visible(Behaviour b)
	{
		return b.enabled && b.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// The screen as text: each enabled canvas with its visible images and texts, the map tiles
	/// while the map camera is on, and the climber and the level while playing.
	/// </summary>
	public void show()
	{
		print("state " + GameFlowManager.Inst.gameState + (GameFlowManager.Inst.freeMode ? " (free mode)" : " (challenge mode)"));
		foreach (var canvas in scene.canvases)
		{
			if (!canvas.enabled)
				continue;
			var images = canvas.GetComponentsInChildren<Image>().Where(visible).Select(i => i.sprite != null && i.sprite.name != i.name ? i.name + "=" + i.sprite.name : i.name);
			print("[" + canvas.name + "] " + string.Join(" ", images));
			foreach (var t in canvas.GetComponentsInChildren<Text>().Where(t => visible(t) && t.text.Trim().Length > 0))
				print("  " + t.name + ": " + t.text.TrimEnd());
		}
		var map = MapManager.Inst;
		if (map.mapCamera.enabled)
			for (int i = 0; i < map.hexes.Length; i++)
			{
				var hex = map.hexes[i];
				int colour = Array.FindIndex(map.tileColours, c => c == hex.cols[0]);
				Vector3 at = map.mapCamera.WorldToScreenPoint(hex.centre);
				bool onScreen = at.z > 0f && at.x >= 0f && at.x <= Screen.width && at.y >= 0f && at.y <= Screen.height;
				print(string.Format(CultureInfo.InvariantCulture, "tile {0} ring {1}/{2}: {3}{4}, colour {5}{6}", i, hex.radialLoc, hex.inLinePos, hex.state,
					hex.available ? " available" : string.Empty, colour >= 0 ? colour.ToString() : "changing",
					onScreen ? string.Format(CultureInfo.InvariantCulture, ", click {0:0} {1:0}", at.x, at.y) : ", off screen"));
			}
		var state = GameFlowManager.Inst.gameState;
		if (state == GameFlowManager.gameStates.playing || state == GameFlowManager.gameStates.paused || state == GameFlowManager.gameStates.winning)
		{
			var player = PlayerManager.Inst;
			Vector3 pelvis = player.followJoint.position;
			print(string.Format(CultureInfo.InvariantCulture, "climber height {0:0.00}, jumps {1}, unconscious {2}", pelvis.y, player.jumps, player.unconscious));
			var near = EnvMaker.Inst.existingHandholds.Select((h, i) => (i, d: (h.transform.GetChild(0).position - pelvis).magnitude, y: h.transform.GetChild(0).position.y))
				.OrderBy(p => p.d).Take(3).Select(p => string.Format(CultureInfo.InvariantCulture, "{0} (height {1:0}, {2:0.0} away)", p.i, p.y, p.d));
			print("nearest handholds: " + string.Join(", ", near));
		}
		if (EnvMaker.Inst.envMade)
			print("level: " + EnvMaker.Inst.envType + ", " + EnvMaker.Inst.existingHandholds.Count + " handholds, " + EnvMaker.Inst.inGameBonuses.Count + " boosts");
	}
}
