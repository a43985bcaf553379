/*
 * Builds the game's whole scene in code, in place of a loaded scene, and returns a Scene that
 * keeps name-keyed handles for a driver to press, drag and touch. build resets the engine host,
 * fixes the screen at 720 by 1280 and makes the two shared meshes. It then creates the flow, input
 * and stats managers and calls the build steps for audio, camera, climber, tower, district map and
 * user interface, in that order. Each step makes a manager component, fills its fields with fresh
 * GameObjects, materials and numbers, and records buttons, bars, canvases, the win collider and
 * the map camera on this instance. All user-interface positions are screen pixels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds in code the scene the engine would load: each manager on its own object with the
/// objects and values its fields need. Meshes are blank placeholders (a quad, a box).
/// </summary>
public class Scene
{
	/// <summary>
	/// Layer numbers. Objects receive them directly as GameObject.layer, while joints and the map
	/// receive bit masks built from them, e.g. holdLayer 9 becomes 1 &lt;&lt; 9 = 512. Climber
	/// joints use layer 13 and tower sections layer 14 as literals, not constants.
	/// </summary>
	public const int mapLayer = 8;
	public const int holdLayer = 9;
	public const int winLayer = 10;
	public const int bonusLayer = 11;
	public const int reachLayer = 12;

	/// <summary>
	/// Keyed by the short label given to button(), e.g. "launch" for launchButton, not by object
	/// name; a repeated label overwrites the earlier entry. Host.tap looks names up here.
	/// </summary>
	public readonly Dictionary<string, GameObject> buttons = new Dictionary<string, GameObject>();
	/// <summary>
	/// Keyed "hue", "saturation" and "value"; these keys also match Host's slider-release table.
	/// </summary>
	public readonly Dictionary<string, GameObject> bars = new Dictionary<string, GameObject>();
	/// <summary>
	/// Filled by canvas() in creation order: titleUI, mainUI, optionsUI, inGameUI, pauseUI,
	/// makingCanvas, transitionCanvas. Host.reaches treats a later canvas as drawn over an earlier
	/// one.
	/// </summary>
	public readonly List<Canvas> canvases = new List<Canvas>();
	/// <summary>
	/// The MeshCollider of the win volume, which Host.touch sends as the trigger for the "win"
	/// target.
	/// </summary>
	public Collider winCollider;

	/// <summary>
	/// Static and rebuilt on every build; solid(), the climber joints, the trail template,
	/// handholds, hex tile and swipe object all read them, so build must assign them before any
	/// build step runs.
	/// </summary>
	static Mesh quadMesh;
	static Mesh boxMesh;

	public static Scene build()
	{
		EngineHost.reset();
		// Set before any canvas or element is made, because canvas() and buildUI read Screen.width
		// and Screen.height; with 720 by 1280 the launch button, for instance, lands centred at
		// (360, 300).
		Screen.width = 720;
		Screen.height = 1280;
		quadMesh = makeQuad();
		boxMesh = makeBox();
		var scene = new Scene();
		// Managers are made in a fixed order: flow, input, stats, then the build steps. Each step
		// reads only the shared meshes, the screen size and objects it made itself.
		var flow = add<GameFlowManager>(new GameObject("GameFlowManager"));
		flow.useAds = true;
		flow.towerHeight = 40;
		flow.maxWinTime = 120;
		flow.winTimeRange = 40;
		flow.endAnimTimeSpeed = 0.8f;
		flow.firstFreeAttempts = 3;
		flow.fillColumnPer = 4;
		flow.bonusDistance = 16f;
		flow.heightStaggering = 10;
		flow.numAlternates = 1;
		flow.alternatePercent = 30;
		flow.alternateSpread = 2;
		flow.alternateHeight = 2;
		flow.numClusters = 1;
		flow.clusterPercent = 40;
		flow.clusterSpread = 1;
		flow.clusterHeight = 1;
		flow.oxygenTime = 3f;
		flow.oxygenDistFromTop = 30f;

		var input = add<InputManager>(new GameObject("InputManager"));
		input.recordMagSq = 0.0004f;
		input.stillTimeMax = 0.5f;
		input.minLengthToSwipe = 0.0025f;
		input.maxSwipe = 10f;
		input.swipeFactorInc = 20f;
		input.downReduction = 2f;

		var stats = add<StatsManager>(new GameObject("StatsManager"));
		stats.timeRounding = 10f;
		stats.distanceRounding = 10f;
		stats.seperator = ",";
		scene.buildAudio();
		scene.buildCamera();
		scene.buildPlayer();
		scene.buildEnvironment();
		scene.buildMap();
		scene.buildUI();
		return scene;
	}

	// --- helpers ---

	static T add<T>(GameObject go) where T : Component
	{
		return go.AddComponent<T>();
	}

	/// <summary>
	/// Parents with worldPositionStays false and then sets localPosition, so local is an offset
	/// from the parent's origin, not a world position.
	/// </summary>
	static GameObject child(string name, Transform parent, Vector3 local)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = local;
		return go;
	}

	/// <summary>
	/// The box mesh serves both for drawing and as the MeshCollider shape, so the collider is the
	/// same unit box the renderer shows. The layer is what the joints' masks test against. Callers
	/// pass a null material for volumes that should not show, and then disable the renderer.
	/// </summary>
	static GameObject solid(string name, Transform parent, Vector3 local, int layer, Material mat)
	{
		var go = child(name, parent, local);
		go.layer = layer;
		add<MeshFilter>(go).sharedMesh = boxMesh;
		add<Renderer>(go).sharedMaterial = mat;
		add<MeshCollider>(go).sharedMesh = boxMesh;
		return go;
	}

	/// <summary>
	/// Adds an Animation and registers each named state with its length in seconds, e.g. anim(go,
	/// ("statsFade", 0.3f)).
	/// </summary>
	static Animation anim(GameObject go, params (string name, float length)[] states)
	{
		var a = add<Animation>(go);
		foreach (var s in states)
			a.addState(s.name, s.length);
		return a;
	}

	/// <summary>
	/// The sprite's name is what Host.show prints after "=" when it differs from the image's name.
	/// </summary>
	static Sprite sprite(string name)
	{
		return new Sprite { name = name };
	}

	/// <summary>
	/// Makes count sprites named prefix plus index, e.g. sprites("digit", 10) gives digit0 to
	/// digit9.
	/// </summary>
	static Sprite[] sprites(string prefix, int count)
	{
		var list = new Sprite[count];
		for (int i = 0; i < count; i++)
			list[i] = sprite(prefix + i);
		return list;
	}

	static Material material(string name)
	{
		return new Material { name = name };
	}

	static Texture texture(string name)
	{
		return new Texture { name = name };
	}

	/// <summary>
	/// Makes count empty children at the parent's origin, named prefix plus index.
	/// </summary>
	static Transform[] transforms(string prefix, Transform parent, int count)
	{
		var list = new Transform[count];
		for (int i = 0; i < count; i++)
			list[i] = child(prefix + i, parent, Vector3.zero).transform;
		return list;
	}

	/// <summary>
	/// A unit square in the XY plane centred on the origin, with normals along -Z. The two
	/// triangles 0,2,1 and 0,3,2 split it along the diagonal from corner 0 to corner 2.
	/// </summary>
	static Mesh makeQuad()
	{
		var m = new Mesh { name = "quad" };
		m.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f) };
		m.normals = new[] { new Vector3(0, 0, -1), new Vector3(0, 0, -1), new Vector3(0, 0, -1), new Vector3(0, 0, -1) };
		m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
		m.triangles = new[] { 0, 2, 1, 0, 3, 2 };
		return m;
	}

	/// <summary>
	/// A unit cube centred on the origin whose corner i takes x, y and z from bits 0, 1 and 2 of i;
	/// e.g. i = 5 (binary 101) gives (0.5, -0.5, 0.5). The 36 indices form 12 triangles, two per
	/// face.
	/// </summary>
	static Mesh makeBox()
	{
		var m = new Mesh { name = "box" };
		var v = new Vector3[8];
		for (int i = 0; i < 8; i++)
			v[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
		m.vertices = v;
		m.uv = new Vector2[8];
		m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
		// Normals are computed from the triangles because all eight corners are shared between
		// faces and no normals are given.
		m.RecalculateNormals();
		return m;
	}

	/// <summary>
	/// A template kept out of the scene, as an asset would be: it runs no script until cloned.
	/// </summary>
	static GameObject effect(string name, params int[] sounds)
	{
		// The template carries an EffectParticles with its own ParticleSystem of one-second
		// lifetime and a list of indices into the priority sounds; e.g. toothFX passes 36, the
		// "punch hit" entry.
		var go = new GameObject(name);
		var fx = add<EffectParticles>(go);
		fx.thisParticles = add<ParticleSystem>(go);
		fx.thisParticles.startLifetime = 1f;
		fx.audioClipNum = sounds;
		return EngineHost.asAsset(go);
	}

	// --- sound ---

	static readonly string[] soundNames = {
		"ping", "chime", "hum", "clank", "leap", "grab", "impact", "fall cry", "blackout", "launch press",
		"whoosh", "pause", "unpause", "exit", "oxygen", "oxygen low", "oxygen critical", "menu flick", "option", "title",
		"type", "blip", "boop", "lock", "beam", "tile won", "time out", "count 3", "count 2", "count 1",
		"count 0", "go", "launch", "scream", "power up", "punch", "punch hit" };

	/// <summary>
	/// Ambient names; the envs' ambientAudioMix arrays index into this list, e.g. stormy's {6, 7,
	/// 10} picks rain, thunder far and storm rumble.
	/// </summary>
	static readonly string[] ambientNames = {
		"traffic", "wind", "birds", "boss siren", "crickets", "sirens far", "rain", "thunder far", "crackle", "drone",
		"storm rumble", "groan" };

	void buildAudio()
	{
		var audio = add<AudioManager>(new GameObject("AudioManager"));
		audio.menuTrack = new AudioClip("menu track", 60f);
		audio.menuVolume = 0.6f;
		audio.menuFadeTick = 0.3f;
		audio.ambientMix = new[] { 0 };
		audio.alienAudibleDist = 30f;
		audio.groanPercent = 20;
		// Eight audio sources, each on its own child of the manager. Every priority sound routes
		// to sources 0, 1, 3, 4 and 5, so the array must keep at least six entries.
		audio.audioMix = new AudioManager.audioClass[8];
		for (int i = 0; i < audio.audioMix.Length; i++)
			audio.audioMix[i] = new AudioManager.audioClass { source = add<AudioSource>(child("source" + i, audio.transform, Vector3.zero)) };
		audio.prioritySounds = new AudioManager.clipClass[soundNames.Length];
		// Each priority clip is named by its index and name, e.g. "20 type". Index 20 gets a
		// 0.05-second clip and every other index one second. The sound indices used elsewhere,
		// such as 36 for toothFX, point into soundNames, so appending names keeps them valid while
		// inserting would shift them.
		for (int i = 0; i < soundNames.Length; i++)
			audio.prioritySounds[i] = new AudioManager.clipClass {
				name = soundNames[i], clip = new AudioClip(i + " " + soundNames[i], i == 20 ? 0.05f : 1f),
				sources = new[] { 0, 1, 3, 4, 5 }, minVolume = 0.8f, maxVolume = 1f, minPitch = 0.95f, maxPitch = 1.05f };
		audio.ambientSounds = new AudioManager.clipClass[ambientNames.Length];
		// Ambient clips last 6 + i % 4 seconds, cycling 6, 7, 8, 9; e.g. i = 7 gives 9 seconds.
		// They list no sources.
		for (int i = 0; i < ambientNames.Length; i++)
			audio.ambientSounds[i] = new AudioManager.clipClass {
				name = ambientNames[i], clip = new AudioClip("ambient " + i + " " + ambientNames[i], 6f + i % 4),
				sources = new int[0], minVolume = 0.3f, maxVolume = 0.6f, minPitch = 0.9f, maxPitch = 1.1f };
	}

	// --- camera ---

	ParticleSystem rain;
	ParticleSystem droplets;

	void buildCamera()
	{
		// The camera rig is a chain in which each transform is the parent of the next: height,
		// orbit, zoom, sway, FX, and finally the game camera. Moving an outer link carries every
		// inner one.
		var cam = add<CameraManager>(new GameObject("CameraManager"));
		cam.cameraHeight = child("cameraHeight", cam.transform, Vector3.zero).transform;
		cam.cameraOrbit = child("cameraOrbit", cam.cameraHeight, Vector3.zero).transform;
		// The zoom link sits 12 units back on local z, the same distance as camZoomZ below.
		cam.cameraZoom = child("cameraZoom", cam.cameraOrbit, new Vector3(0f, 0f, -12f)).transform;
		cam.cameraSway = child("cameraSway", cam.cameraZoom, Vector3.zero).transform;
		cam.cameraFX = child("cameraFX", cam.cameraSway, Vector3.zero).transform;
		cam.gameCamera = add<Camera>(child("gameCamera", cam.cameraFX, Vector3.zero));
		// The game camera starts disabled.
		cam.gameCamera.enabled = false;
		cam.camZoomZ = 12f;
		cam.endZoomDist = 4f;
		cam.endZoomSpeed = 1f;
		cam.heightOffset = 2f;
		cam.flightOffset = 2f;
		cam.offsetChange = 2f;
		cam.finalOrbitRange = 30f;
		cam.finalOrbitSpeed = 45f;
		cam.swayXRange = 2f;
		cam.swayZRange = 2f;
		cam.swayBaseSpeed = 1f;
		cam.swaySpeedRange = 0.5f;
		cam.shakeRotLimits = new Vector3(2f, 2f, 2f);
		cam.shakeXFormIntensity = 0.3f;
		cam.shakeMotionSpeed = 0.1f;
		cam.shakeRotSpeedFactor = 20f;
		cam.shakeMotionDecay = 0.2f;
		cam.returnShakeDivision = 4f;
		// Rain and droplet systems hang under the game camera, so they follow every link of the
		// rig.
		rain = cam.rainParticles = add<ParticleSystem>(child("rain", cam.gameCamera.transform, Vector3.zero));
		droplets = cam.dropletParticles = add<ParticleSystem>(child("droplets", cam.gameCamera.transform, Vector3.zero));
	}

	// --- climber ---

	static readonly string[] jointNames = {
		"pelvis", "spine", "chest", "head", "upperArmL", "forearmL", "handL", "upperArmR", "forearmR", "handR",
		"thighL", "shinL", "footL", "thighR", "shinR", "footR" };

	/// <summary>
	/// Parallel to jointNames: entry i is the rest position of joint i relative to playerModel;
	/// e.g. index 9, handR, sits at (0.9, 1.6, 0). Both arrays hold 16 entries, matching the build
	/// loop.
	/// </summary>
	static readonly Vector3[] jointPositions = {
		new Vector3(0f, 1f, 0f), new Vector3(0f, 1.3f, 0f), new Vector3(0f, 1.6f, 0f), new Vector3(0f, 2f, 0f),
		new Vector3(-0.3f, 1.6f, 0f), new Vector3(-0.6f, 1.6f, 0f), new Vector3(-0.9f, 1.6f, 0f),
		new Vector3(0.3f, 1.6f, 0f), new Vector3(0.6f, 1.6f, 0f), new Vector3(0.9f, 1.6f, 0f),
		new Vector3(-0.15f, 0.7f, 0f), new Vector3(-0.15f, 0.4f, 0f), new Vector3(-0.15f, 0.05f, 0f),
		new Vector3(0.15f, 0.7f, 0f), new Vector3(0.15f, 0.4f, 0f), new Vector3(0.15f, 0.05f, 0f) };

	void buildPlayer()
	{
		var player = add<PlayerManager>(new GameObject("PlayerManager"));
		player.useTrails = true;
		player.pushMax = 5;
		player.sleepThreshold = 0.01f;
		player.grabRadius = 5.6f;
		player.playerOrient = child("playerOrient", player.transform, Vector3.zero).transform;
		player.reachForce = 20f;
		player.centreForce = 0.05f;
		player.towerRadius = 6.5f;
		player.gravityReleaseTime = 1f;
		player.playerModel = child("playerModel", player.transform, Vector3.zero).transform;
		player.playerAnim = add<Animator>(player.playerModel.gameObject);
		player.playerAnim.addEvent("doPunchPrep", "punchPrepFrame", 0.6f);
		player.playerAnim.addEvent("doPunch", "punchDoneFrame", 0.3f);
		add<AnimationReceiver>(player.playerModel.gameObject);
		player.ragRecoverClip = new AnimationClip { name = "recoverFromRagdoll" };
		player.punchSpeed = 8f;
		player.slowmoPercent = 20;
		player.slowmoSpeed = 0.3f;
		player.punchOffsetY = -0.5f;
		// The climber starts 6.5 units out on -Z, the same distance as towerRadius on the line
		// below.
		player.startPosition = new Vector3(0f, 0f, -6.5f);
		player.passBonus = false;
		player.deathBelow = -10f;
		player.forceStrength = new Vector3(15f, 1.1f, 0f);
		player.forceLoss = 2f;
		player.heavyImpactForce = 8f;
		player.impactFXForce = 12f;
		player.splayForce = 2f;
		player.pushOffForce = 1f;
		player.airDriftFactor = 50f;
		player.trailStartScale = 0.2f;
		player.airEndFactor = 100f;
		player.releaseTime = 0.2f;
		player.grabForceLoss = 4f;
		player.armExtension = 1f;
		player.descentVelocity = 3f;
		player.fallTimePreScreamMin = 0.5f;
		player.fallTimePreScreamMax = 1.5f;
		player.fallTimeBetweenScreamMin = 1f;
		player.fallTimeBetweenScreamMax = 2f;
		player.blinkCheck = 2f;
		player.blinkPercent = 30;
		player.blinkTime = 0.15f;
		player.fleshMats = new[] { material("flesh"), material("fleshDark") };
		player.suitPriMat = material("suitPrimary");
		player.suitSecMat = material("suitSecondary");
		player.basePlayerTex = texture("suitBase");
		player.suitPlayerTex = texture("suitPlayer");
		player.trailMats = new[] { material("trailPrimary"), material("trailSecondary"), material("trailFlesh") };
		player.trailCols = new[] { Color.white, Color.white, Color.white };
		player.grabFX = effect("grabFX");
		player.launchFX = effect("launchFX");
		player.impactFX = effect("impactFX");
		player.heavyImpactFX = effect("heavyImpactFX");
		player.bonusFX = effect("bonusFX");
		player.grabbedMat = material("grabbed");
		// Every trail shares one root group for its particles and one quad template that is kept
		// as an asset.
		var particleGrp = new GameObject("trailParticles").transform;
		var particleBase = new GameObject("trailParticle");
		add<MeshFilter>(particleBase).sharedMesh = quadMesh;
		add<Renderer>(particleBase);
		EngineHost.asAsset(particleBase);
		// Joints are made in jointNames order as the only children of playerModel, so
		// playerModel.GetChild(i) returns joint i; hands() below and the followJoint lookup depend
		// on that order.
		for (int i = 0; i < 16; i++)
		{
			var go = child(jointNames[i], player.playerModel, jointPositions[i]);
			// Layer 13 is not among the scene's named layer constants.
			go.layer = 13;
			var joint = add<JointInfo>(go);
			joint.bodyPartID = i;
			// Masks from the layer constants, e.g. grabableLayer = 1 << 9 = 512 and reachLayer = 1
			// << 12 = 4096.
			joint.grabableLayer = 1 << holdLayer;
			joint.winLayer = 1 << winLayer;
			joint.bonusLayer = 1 << bonusLayer;
			joint.reachLayer = 1 << reachLayer;
			joint.jointRB = add<Rigidbody>(go);
			// Only the pelvis, index 0, has no CharacterJoint; every other joint gets one.
			if (i != 0)
				joint.jointCJ = add<CharacterJoint>(go);
			add<MeshFilter>(go).sharedMesh = boxMesh;
			add<MeshCollider>(go).sharedMesh = boxMesh;
			// Only pelvis, spine, chest and head (indices 0 to 3) shake on impact.
			joint.shakeOnImpact = i <= 3;
			// Grab ids: handL (6) is 1, handR (9) is 2, footL (12) is 3, footR (15) is 4, and
			// every other joint is 0 and cannot grab.
			int grab = i == 6 ? 1 : i == 9 ? 2 : i == 12 ? 3 : i == 15 ? 4 : 0;
			joint.useGrab = grab != 0;
			joint.grabID = grab;
			if (grab != 0)
			{
				var trail = add<AltParticles>(go);
				trail.particleGrp = particleGrp;
				// Hands (grab ids 1 and 2) take trailPrimary; feet (3 and 4) take trailSecondary.
				trail.particleMat = player.trailMats[grab <= 2 ? 0 : 1];
				trail.maxNum = 20;
				trail.lifeTime = 0.5f;
				trail.spawnTime = 0.02f;
				trail.enlongation = 1f;
				trail.startScale = 0.2f;
				trail.endScale = 0f;
				trail.particleBase = particleBase;
				joint.airParticles = trail;
			}
		}
		// Returns playerModel's child of that index, which the loop above made joint of that
		// index, so 3 is the head, 6 handL, 9 handR and 0 the pelvis.
		Transform hands(int joint) { return player.playerModel.GetChild(joint); }
		player.blink = add<Renderer>(child("blink", hands(3), Vector3.zero));
		player.leftOpenHand = add<Renderer>(child("leftOpenHand", hands(6), Vector3.zero));
		player.leftClosedHand = add<Renderer>(child("leftClosedHand", hands(6), Vector3.zero));
		player.rightOpenHand = add<Renderer>(child("rightOpenHand", hands(9), Vector3.zero));
		player.rightClosedHand = add<Renderer>(child("rightClosedHand", hands(9), Vector3.zero));
		// The pelvis; Host.show reports its y as the climber height and ranks handholds by their
		// distance from it.
		player.followJoint = hands(0);
		player.unconParticles = add<ParticleSystem>(child("unconParticles", hands(3), Vector3.zero));
		player.punchParticles1 = add<ParticleSystem>(child("punchParticles1", hands(9), Vector3.zero));
		player.punchParticles2 = add<ParticleSystem>(child("punchParticles2", hands(9), Vector3.zero));
		player.powerUpParticles = add<ParticleSystem>(child("powerUpParticles", hands(9), Vector3.zero));
	}

	// --- tower ---

	void buildEnvironment()
	{
		var env = add<EnvMaker>(new GameObject("EnvMaker"));
		var world = env.transform;
		// Five environments, each with light, tint, sky texture and an ambient mix; e.g. daytime's
		// {0, 1, 2} picks traffic, wind and birds from ambientNames.
		env.envs = new[] {
			new EnvMaker.envData { name = "daytime", type = EnvMaker.envTypes.daytime, lightColour = new Color(1f, 0.96f, 0.9f), lightIntensity = 1.1f, lightDir = new Vector3(50f, 30f, 0f), buildingTint = new Color(0.8f, 0.8f, 0.85f), skyTexture = texture("skyDay"), ambientAudioMix = new[] { 0, 1, 2 } },
			new EnvMaker.envData { name = "sunset", type = EnvMaker.envTypes.sunset, lightColour = new Color(1f, 0.6f, 0.4f), lightIntensity = 0.9f, lightDir = new Vector3(15f, 80f, 0f), buildingTint = new Color(0.9f, 0.6f, 0.5f), skyTexture = texture("skySunset"), ambientAudioMix = new[] { 0, 1, 5 } },
			new EnvMaker.envData { name = "stormy", type = EnvMaker.envTypes.stormy, lightColour = new Color(0.6f, 0.65f, 0.75f), lightIntensity = 0.6f, lightDir = new Vector3(60f, 200f, 0f), buildingTint = new Color(0.5f, 0.55f, 0.6f), skyTexture = texture("skyStorm"), ambientAudioMix = new[] { 6, 7, 10 } },
			new EnvMaker.envData { name = "apocalypse", type = EnvMaker.envTypes.apocalypse, lightColour = new Color(1f, 0.3f, 0.2f), lightIntensity = 0.8f, lightDir = new Vector3(30f, 120f, 0f), buildingTint = new Color(0.6f, 0.3f, 0.25f), skyTexture = texture("skyApocalypse"), ambientAudioMix = new[] { 3, 8, 9 } },
			new EnvMaker.envData { name = "nighttime", type = EnvMaker.envTypes.nighttime, lightColour = new Color(0.4f, 0.45f, 0.7f), lightIntensity = 0.5f, lightDir = new Vector3(70f, 300f, 0f), buildingTint = new Color(0.35f, 0.35f, 0.5f), skyTexture = texture("skyNight"), ambientAudioMix = new[] { 4, 5, 9 } } };
		env.apocIntensRange = 0.3f;
		env.apocChangeSpeed = 1f;
		env.towerSectionHeight = 3f;
		env.winOffsetY = 1f;
		env.towerRadius = 5f;
		env.seed = string.Empty;
		env.hidePos = new Vector3(0f, -500f, 0f);
		env.shiftChance = 10;
		env.grabbedMatTime = 1f;
		env.headTurnSpeed = 30f;
		env.randomSuits = true;
		env.alienSuitColours = new[] { new Color(0.2f, 0.6f, 0.3f), new Color(0.5f, 0.2f, 0.6f), new Color(0.7f, 0.5f, 0.1f), new Color(0.2f, 0.3f, 0.7f) };
		env.alienSpecColours = new[] { Color.white, new Color(0.9f, 0.8f, 1f), new Color(1f, 0.9f, 0.6f), new Color(0.7f, 0.8f, 1f) };
		env.alienTorsoMat = material("alienTorso");
		env.toothPercent = 30;
		env.platformMat = material("platform");
		env.grabbedPlatformMat = material("platformGrabbed");
		env.baseBuildingMat = material("baseBuilding");
		env.envSkyMat = material("sky");
		// Both tower-offset materials get _Scale 0.5, the first here and the trim one just after
		// the array is built.
		var offsetMat = material("towerOffset");
		offsetMat.SetFloat("_Scale", 0.5f);
		env.towerOffsetMats = new[] { offsetMat, material("towerOffsetTrim") };
		env.towerOffsetMats[1].SetFloat("_Scale", 0.5f);
		env.grungeMats = new[] { texture("grunge0"), texture("grunge1"), texture("grunge2") };

		env.handholdsGrp = child("handholds", world, Vector3.zero).transform;
		env.towerGrp = child("tower", world, Vector3.zero).transform;
		env.bonusGrp = child("boosts", world, Vector3.zero).transform;
		var comb = child("handholdsCombined", world, Vector3.zero);
		add<MeshFilter>(comb).sharedMesh = quadMesh;
		add<Renderer>(comb).sharedMaterial = env.platformMat;
		env.handholdComb = comb.transform;
		// Three handhold masters, handholdA to handholdC. Each has the grip as child 0 on the hold
		// layer and the invisible reach volume as child 1 on the reach layer; Host.touch and
		// Host.show read existingHandholds by these same child indices.
		env.handholdMasters = new GameObject[3];
		for (int i = 0; i < 3; i++)
		{
			var hold = child("handhold" + (char)('A' + i), world, Vector3.zero);
			// The grip sits 5.5 units out on -Z; the reach box sits 6 out and half a unit lower.
			solid("grip", hold.transform, new Vector3(0f, 0f, -5.5f), holdLayer, env.platformMat);
			solid("reach", hold.transform, new Vector3(0f, -0.5f, -6f), reachLayer, null).GetComponent<Renderer>().enabled = false;
			env.handholdMasters[i] = hold;
		}
		env.bonusMaster = child("boost", world, Vector3.zero);
		// Each boost master's body is its child 0 on the bonus layer, the child Host.touch takes
		// for a "bonus" trigger.
		solid("boostBody", env.bonusMaster.transform, new Vector3(0f, 0.5f, -6f), bonusLayer, material("boost"));
		env.bonusPrimeMaster = child("briefcaseBoost", world, Vector3.zero);
		solid("briefcaseBody", env.bonusPrimeMaster.transform, new Vector3(0f, 0.5f, -6f), bonusLayer, material("briefcase"));
		// The win volume is a solid box whose renderer is turned off; its collider is kept for
		// Host's "win" touches.
		var win = solid("winVolume", world, Vector3.zero, winLayer, null);
		win.GetComponent<Renderer>().enabled = false;
		env.winVolume = win.transform;
		winCollider = win.GetComponent<MeshCollider>();
		env.towerCollision = add<CapsuleCollider>(child("towerCollision", world, Vector3.zero));
		// Four tower sections. The numbers are frequency and ignore percent, followed by the
		// no-platforms bottom, middle and top flags and notBase.
		env.towerSections = new[] {
			section(world, "plain", 3, 0, false, false, false, false),
			section(world, "windows", 2, 0, false, true, false, false),
			section(world, "vents", 2, 20, false, false, false, false),
			section(world, "antenna", 1, 0, false, false, true, true) };
		// Child 0 of the vents section is the detail object made in section(), since solid() adds
		// no children, so the spin animation goes on "vents_detail".
		anim(env.towerSections[2].obj.transform.GetChild(0).gameObject, ("ventSpin", 2f));
		env.towerTop = child("towerTop", world, Vector3.zero).transform;
		env.alienHead = child("alienHead", env.towerTop, new Vector3(0f, 3f, 0f)).transform;
		env.alienHeadAnim = add<Animator>(env.alienHead.gameObject);
		env.alienTorsoAnim = add<Animator>(child("alienTorso", env.towerTop, new Vector3(0f, 1f, 0f)));
		// Six teeth under the alien head, at x = i * 0.1 - 0.25, i.e. -0.25 to 0.25 in steps of
		// 0.1.
		env.removeableTeeth = new Renderer[6];
		for (int i = 0; i < 6; i++)
			env.removeableTeeth[i] = add<Renderer>(child("tooth" + i, env.alienHead, new Vector3(i * 0.1f - 0.25f, -0.4f, -0.8f)));
		env.toothFX = effect("toothFX", 36);
		env.burstRing = add<Renderer>(child("burstRing", env.alienHead, Vector3.zero));
		env.burstRingAnim = anim(env.burstRing.gameObject, ("burstRing", 0.8f));
		env.droolParticles = new[] { add<ParticleSystem>(child("drool", env.alienHead, Vector3.zero)) };
		env.baseBuidlings = transforms("baseBuilding", world, 4);
		// Two base layouts of four spots each, 14 units from the centre. Layout l offsets its
		// angles by l * 45 degrees; e.g. l = 1, b = 0 gives 45 degrees and a spot at about (9.9,
		// 0, 9.9).
		env.baseLayouts = new Transform[2];
		for (int l = 0; l < 2; l++)
		{
			// Each layout is made at hidePos and moved to the origin once its spots exist. Spots
			// are placed by localPosition, so their offsets from the layout are the same at either
			// place.
			env.baseLayouts[l] = child("baseLayout" + l, world, env.hidePos).transform;
			for (int b = 0; b < 4; b++)
			{
				float angle = (b * 90f + l * 45f) * Mathf.Deg2Rad;
				child("spot" + b, env.baseLayouts[l], new Vector3(Mathf.Sin(angle) * 14f, 0f, Mathf.Cos(angle) * 14f));
			}
			env.baseLayouts[l].position = Vector3.zero;
		}
		env.envLight = add<Light>(child("envLight", world, Vector3.zero));
		env.bgSky = child("bgSky", world, Vector3.zero).transform;
		env.bgSkyTop = child("bgSkyTop", world, Vector3.zero).transform;
		env.stars = child("stars", world, Vector3.zero).transform;
		env.towerLight = add<Light>(child("towerLight", world, Vector3.zero));
		env.apocLight = add<Light>(child("apocLight", world, Vector3.zero));
		// The apocalypse and storm lights start disabled, each with its own fade animation.
		env.apocLight.enabled = false;
		env.apocLightAnim = anim(env.apocLight.gameObject, ("apocLightFade", 1.5f));
		env.stormLight = add<Light>(child("stormLight", world, Vector3.zero));
		env.stormLight.enabled = false;
		env.stormLightAnim = anim(env.stormLight.gameObject, ("stormLightFade", 1f));
	}

	/// <summary>
	/// Makes a tower section as a solid on layer 14 with a fresh "tower" material and one child
	/// detail at local (0, 1.5, -5), and wraps it with its frequency, ignore percent and flags.
	/// </summary>
	EnvMaker.towerSectionClass section(Transform world, string name, int frequency, int ignore, bool bottom, bool middle, bool top, bool notBase)
	{
		var go = solid("section_" + name, world, Vector3.zero, 14, material("tower"));
		child(name + "_detail", go.transform, new Vector3(0f, 1.5f, -5f));
		return new EnvMaker.towerSectionClass { obj = go, frequency = frequency, ignorePercent = ignore, noPlatformsBottom = bottom, noPlatformsMiddle = middle, noPlatformsTop = top, notBase = notBase };
	}

	// --- district map ---

	public Camera mapCamera;

	void buildMap()
	{
		var map = add<MapManager>(new GameObject("MapManager"));
		var world = map.transform;
		map.globalSeedOffset = 0;
		map.freeSeedOffset = 1000;
		map.currentLoc = new MapManager.locCoords();
		map.currentChallLoc = new MapManager.locCoords();
		map.currentFreeLoc = new MapManager.locCoords();
		map.recordMapPrefs = true;
		// Four coordinates start unlocked: ring 0 position 0, and ring 1 positions 1, 3 and 5.
		map.beginUnlocked = new[] {
			new MapManager.locCoords { rLoc = 0, iLPos = 0 }, new MapManager.locCoords { rLoc = 1, iLPos = 1 },
			new MapManager.locCoords { rLoc = 1, iLPos = 3 }, new MapManager.locCoords { rLoc = 1, iLPos = 5 } };
		map.baseSideLength = 1f;
		map.turbulence = 0.1f;
		map.offsetHeight = 0.05f;
		map.outgrowth = 2;
		// Also kept on this Scene. The camera sits at (0, 10, -7) tilted 55 degrees down about x,
		// the same vector given as baseCameraOffset.
		mapCamera = map.mapCamera = add<Camera>(child("mapCamera", world, new Vector3(0f, 10f, -7f)));
		mapCamera.transform.localRotation = Quaternion.Euler(55f, 0f, 0f);
		map.mapCamXform = mapCamera.transform;
		map.baseCameraOffset = new Vector3(0f, 10f, -7f);
		map.cameraMoveSpeed = 4f;
		map.zoomSpeed = 3f;
		map.mapLight = add<Light>(child("mapLight", world, Vector3.zero));
		map.mapLightXform = map.mapLight.transform;
		map.lightSpinSpeed = 10f;
		var buildings = child("mapBuildings", world, Vector3.zero).transform;
		// Seven groups of seven empty building transforms under one parent, for the centre and
		// each of the six surrounding groups.
		map.centreHexBuildings = transforms("centreBuilding", buildings, 7);
		map.surround1HexBuildings = transforms("ring1Building", buildings, 7);
		map.surround2HexBuildings = transforms("ring2Building", buildings, 7);
		map.surround3HexBuildings = transforms("ring3Building", buildings, 7);
		map.surround4HexBuildings = transforms("ring4Building", buildings, 7);
		map.surround5HexBuildings = transforms("ring5Building", buildings, 7);
		map.surround6HexBuildings = transforms("ring6Building", buildings, 7);
		map.discardPos = new Vector3(0f, -100f, 0f);
		map.peopleLotsP = child("people", world, Vector3.zero);
		map.mapBuildingMat = material("mapBuilding");
		// Mask 1 << 8 = 256; the hex master object below is put on the same layer 8.
		map.mapLayer = 1 << mapLayer;
		// Six tile colours. Host.show prints the index in this array of a hex's first colour, or
		// "changing" when no entry is exactly equal.
		map.tileColours = new[] {
			new Color(0.3f, 0.8f, 0.4f), new Color(0.3f, 0.5f, 1f), new Color(0.9f, 0.25f, 0.2f),
			new Color(0.25f, 0.25f, 0.25f), new Color(0.2f, 0.3f, 0.55f), new Color(0.5f, 0.15f, 0.12f) };
		map.hexChangeSpeed = 1f;
		map.hexChangeColour = Color.white;
		// The hex master carries a quad for drawing and hits, plus a hexID component.
		map.hexMasterGO = child("hexTile", world, Vector3.zero);
		map.hexMasterGO.layer = mapLayer;
		add<MeshFilter>(map.hexMasterGO).sharedMesh = quadMesh;
		add<MeshCollider>(map.hexMasterGO).sharedMesh = quadMesh;
		add<hexID>(map.hexMasterGO);
		map.hexGrp = child("hexes", world, Vector3.zero).transform;
		map.hexSurround = child("hexSurround", world, Vector3.zero);
		add<MeshFilter>(map.hexSurround);
		map.hexSrndMat = material("hexSurround");
		map.surroundHeight = 0.3f;
		map.menuPlayerCamera = add<Camera>(child("menuPlayerCamera", world, new Vector3(0f, 1f, -3f)));
		map.menuPlayerLight = add<Light>(child("menuPlayerLight", world, Vector3.zero));
		map.menuPlayer = child("menuPlayer", world, Vector3.zero).transform;
		map.blink = add<Renderer>(child("menuPlayerBlink", map.menuPlayer, Vector3.zero));
		map.startSpin = 180f;
		map.blinkCheck = 2f;
		map.blinkPercent = 30;
		map.blinkTime = 0.15f;
		map.spinSpeed = 30f;
	}

	// --- user interface ---

	Canvas canvas(string name)
	{
		// Each canvas's root covers the whole screen, centred at (360, 640).
		var go = new GameObject(name, typeof(RectTransform));
		var rect = (RectTransform)go.transform;
		rect.sizeDelta = new Vector2(Screen.width, Screen.height);
		rect.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
		var c = add<Canvas>(go);
		// The order of canvas() calls is the draw order Host.reaches uses.
		canvases.Add(c);
		return c;
	}

	/// <summary>
	/// The position is set after parenting and in world terms, so x and y are absolute screen
	/// pixels, not offsets from the parent.
	/// </summary>
	static GameObject element(string name, Component parent, float x, float y, float w, float h)
	{
		var go = new GameObject(name, typeof(RectTransform));
		var rect = (RectTransform)go.transform;
		rect.SetParent(parent.transform, false);
		rect.position = new Vector3(x, y, 0f);
		rect.sizeDelta = new Vector2(w, h);
		return go;
	}

	static Image image(string name, Component parent, float x, float y, float w, float h, Sprite look = null)
	{
		var img = add<Image>(element(name, parent, x, y, w, h));
		// Without a look the sprite takes the image's own name, so Host.show prints just the name.
		// A shared sprite, such as digit0 on the timer images, prints as name=sprite.
		img.sprite = look ?? sprite(name);
		return img;
	}

	static Text text(string name, Component parent, float x, float y)
	{
		// Texts are fixed at 300 by 40 pixels.
		return add<Text>(element(name, parent, x, y, 300f, 40f));
	}

	Image button(string name, string label, Component parent, float x, float y, float w = 160f, float h = 80f)
	{
		var img = image(name, parent, x, y, w, h);
		// Only button() registers an element for Host.tap; a plain image or element cannot be
		// tapped by name.
		buttons[label] = img.gameObject;
		return img;
	}

	void buildUI()
	{
		var ui = add<UIManager>(new GameObject("UIManager"));
		var buttonManager = add<ButtonManager>(new GameObject("ButtonManager"));
		float w = Screen.width;
		float h = Screen.height;
		ui.screenshotSuperSize = 1;
		ui.NUFTime = 1.5f;
		ui.titleTime = 2f;
		ui.fadeSpeed = 1f;
		ui.flickTime = 0.1f;
		ui.towerTimeOffsetY = 0.05f;
		ui.statsSound = true;
		ui.statCharTime = 0.03f;
		ui.statEndTime = 3f;
		ui.topLightTime = 0.5f;
		ui.airTrailValue = 0.8f;
		ui.sliderSize = 40;
		ui.scanStart = 1f;
		ui.scanEnd = 0f;
		ui.scanSpeed = 0.5f;
		ui.swipeWidth = 10f;
		ui.swipeYOffset = 0f;
		ui.selectedColour = new Color(1f, 0.8f, 0.2f);
		ui.mapOvrColor = new Color(0f, 0f, 0f, 0.3f);
		ui.optionsOvrColor = new Color(0f, 0f, 0f, 0.7f);
		ui.topStatActiveCol = new Color(0.1f, 0.4f, 0.2f);
		ui.topStatInactiveCol = new Color(0.2f, 0.2f, 0.2f);
		ui.HLColour = new Color(1f, 0.8f, 0.2f);
		ui.defaultSwatchColours = new[] { new Color(0.9f, 0.3f, 0.1f), new Color(0.2f, 0.2f, 0.25f), new Color(0.95f, 0.75f, 0.6f) };
		ui.messageInterupt = "Mode changed";
		ui.welcomeMessage = new[] { "Welcome to the district", "Pick a block on the map", "Launch to climb its tower" };
		ui.winMessage = new[] { "Block liberated!", " is free", "Its neighbours await" };
		ui.lossMessage = new[] { "Climber down", " still stands", "Try it again", "Or spend a redo" };
		ui.abandonMessage = new[] { "Climb abandoned", "The block waits", "Or spend a redo" };
		ui.freeFinishMessage = new[] { "Climb finished", " climbed again" };
		ui.freeBestMessage = new[] { "New best time", " has a new record" };
		ui.freeFallMessage = new[] { "Fell off", " waits for you" };

		// Canvases are created in draw order, so a canvas made later covers those made earlier
		// wherever both are enabled.
		ui.titleUI = canvas("titleUI");
		var title = image("titleLogo", ui.titleUI, w / 2, h * 0.6f, 500f, 200f);
		ui.titleCG = add<CanvasGroup>(title.gameObject);
		ui.titleAnim = anim(title.gameObject, ("titleIn", 2f));
		ui.screenBG = image("screenBG", ui.titleUI, w / 2, h / 2, w, h);
		ui.titleBGAnim = anim(ui.screenBG.gameObject, ("titleBG", 2f));

		ui.mainUI = canvas("mainUI");
		ui.screenOverlay = image("screenOverlay", ui.mainUI, w / 2, h / 2, w, h);
		ui.screenFlick = image("screenFlick", ui.mainUI, w / 2, h / 2, w, h);
		ui.blankImg = image("blank", ui.mainUI, w / 2, h / 2, w, h);
		ui.topStatBG = image("topStatBG", ui.mainUI, w / 2, h - 80f, w, 160f);
		ui.topLight = image("topLight", ui.mainUI, 40f, h - 40f, 30f, 30f);
		ui.topLightOnOff = new[] { sprite("lightOn"), sprite("lightOff") };
		ui.statsDisplay = element("statsDisplay", ui.mainUI, w / 2, 200f, w, 400f);
		ui.statNameTs = new Text[5];
		ui.statValueTs = new Text[5];
		ui.statsAnims = new Animation[5];
		ui.topStats = new RectTransform[4];
		// Index 0 is the ticker under statsDisplay at (360, 120). Indices 1 to 4 are top stats on
		// mainUI: odd ones at x = w / 4, even ones at 0.75w, with 1 and 2 at y = h - 50 and 3 and
		// 4 at h - 110. E.g. i = 3 lands at (180, 1170) and becomes topStats[2].
		for (int i = 0; i < 5; i++)
		{
			var holder = i == 0 ? ui.statsDisplay.transform : ui.mainUI.transform;
			var line = element(i == 0 ? "ticker" : "topStat" + i, holder, i == 0 ? w / 2 : (i % 2 == 1 ? w / 4 : w * 0.75f), i == 0 ? 120f : (i <= 2 ? h - 50f : h - 110f), w / 2, 50f);
			add<CanvasGroup>(line);
			ui.statsAnims[i] = anim(line, ("statsFade", 0.3f));
			// Name and value texts sit at their line's position, the value 20 pixels lower.
			ui.statNameTs[i] = text(line.name + "Name", line.transform, line.transform.position.x, line.transform.position.y);
			ui.statValueTs[i] = text(line.name + "Value", line.transform, line.transform.position.x, line.transform.position.y - 20f);
			if (i > 0)
				ui.topStats[i - 1] = (RectTransform)line.transform;
		}
		ui.locationNameText = text("locationName", ui.mainUI, w / 2, h - 220f);
		var towerTime = text("towerTime", ui.mainUI, w / 2, h / 2);
		ui.towerTimeText = towerTime;
		ui.towerTimeXform = (RectTransform)towerTime.transform;
		ui.hasBonusImg = image("hasBonus", towerTime.transform, w / 2 + 60f, h / 2, 30f, 30f);
		ui.tokensGrp = element("tokens", ui.mainUI, w - 120f, h - 220f, 200f, 60f);
		ui.tokenImgs = new Image[3];
		for (int i = 0; i < 3; i++)
			ui.tokenImgs[i] = image("token" + i, ui.tokensGrp.transform, w - 180f + i * 60f, h - 220f, 50f, 50f);
		var launch = button("launchButton", "launch", ui.mainUI, w / 2, 300f, 240f, 100f);
		buttonManager.launchButtonAnim = anim(launch.gameObject, ("launchPress", 0.3f));
		// The redo and unlock images are children of the launch button. Host.reaches accepts a hit
		// on any descendant, so a press landing on the unlock image at the button's centre still
		// counts as the launch button.
		ui.redoAdImg = image("redoAd", launch.transform, w / 2 - 90f, 300f, 60f, 60f);
		ui.redoTokenImg = image("redoToken", launch.transform, w / 2 + 90f, 300f, 60f, 60f);
		ui.redoFreeImg = image("redoFree", launch.transform, w / 2, 380f, 60f, 60f);
		ui.unlockImg = image("unlock", launch.transform, w / 2, 300f, 60f, 60f);
		ui.optionsButton = button("optionsButton", "options", ui.mainUI, w - 80f, 80f, 120f, 120f);

		ui.optionsUI = canvas("optionsUI");
		// The overlay is centred at y = 840 and is 880 tall, spanning y 400 to 1280, so it does
		// not reach the launch button at y 300 or the options button at y 80.
		ui.optionsOvrImg = image("optionsOverlay", ui.optionsUI, w / 2, h / 2 + 200f, w, h - 400f);
		ui.leftBG = (RectTransform)element("leftBG", ui.optionsUI, w * 0.3f, h / 2, w * 0.6f, h * 0.6f).transform;
		ui.freeHL = button("freeMode", "free", ui.optionsUI, w * 0.3f, h - 300f);
		ui.challengeHL = button("challengeMode", "challenge", ui.optionsUI, w * 0.7f, h - 300f);
		ui.swatchImgs = new Image[3];
		ui.swatchXforms = new RectTransform[3];
		string[] swatches = { "primary", "secondary", "flesh" };
		for (int i = 0; i < 3; i++)
		{
			// The swatches sit at x 180, 360 and 540, y 800, and are registered as "primary",
			// "secondary" and "flesh".
			ui.swatchImgs[i] = button("swatch_" + swatches[i], swatches[i], ui.optionsUI, w * (0.25f + 0.25f * i), h - 480f, 120f, 120f);
			ui.swatchXforms[i] = (RectTransform)ui.swatchImgs[i].transform;
		}
		// The unselected marks are children of swatches 1 and 2, at the same spots, so presses on
		// them still reach their swatch.
		ui.swatchUnselected = new[] {
			(RectTransform)image("unselectedA", ui.swatchXforms[1], w * 0.5f, h - 480f, 120f, 120f).transform,
			(RectTransform)image("unselectedB", ui.swatchXforms[2], w * 0.75f, h - 480f, 120f, 120f).transform };
		// Each bar is 600 wide centred at x 360, spanning 60 to 660, at y 640, 530 and 420. Every
		// handle starts at x 60, the left end. Host.drag presses at a chosen x on the bar's own y.
		float barWidth = w - 120f;
		string[] barNames = { "hue", "saturation", "value" };
		var barImgs = new Image[3];
		ui.colourSliders = new RectTransform[3];
		for (int i = 0; i < 3; i++)
		{
			barImgs[i] = image(barNames[i] + "Bar", ui.optionsUI, w / 2, h - 640f - i * 110f, barWidth, 60f);
			bars[barNames[i]] = barImgs[i].gameObject;
			ui.colourSliders[i] = (RectTransform)image(barNames[i] + "Handle", barImgs[i].transform, 60f, h - 640f - i * 110f, 40f, 40f).transform;
		}
		ui.saturationBar = barImgs[1];
		// The saturation overlay is a child of the saturation bar, centred at h - 750 = 530, the
		// same y as that bar.
		ui.saturationOverlay = image("saturationOverlay", barImgs[1].transform, w / 2, h - 750f, barWidth, 60f);
		buttonManager.hueBar = barImgs[0].gameObject;
		buttonManager.hueBarXForm = (RectTransform)barImgs[0].transform;
		buttonManager.saturationBar = barImgs[1].gameObject;
		buttonManager.saturationBarXForm = (RectTransform)barImgs[1].transform;
		buttonManager.valueBar = barImgs[2].gameObject;
		buttonManager.valueBarXForm = (RectTransform)barImgs[2].transform;
		buttonManager.xExtension = 20f;
		button("defaultColours", "defaults", ui.optionsUI, w * 0.3f, 300f);
		// The "off" marks are children of their buttons at the same spot and size, so they cover
		// the button without blocking it for Host.reaches.
		ui.drawSwipeOff = image("showSwipeOff", button("showSwipe", "swipe", ui.optionsUI, w * 0.7f, 300f).transform, w * 0.7f, 300f, 160f, 80f);
		ui.newUserOff = image("newUserOff", button("newUserHelp", "newuser", ui.optionsUI, w * 0.3f, 180f).transform, w * 0.3f, 180f, 160f, 80f);
		button("linkButton", "link", ui.optionsUI, w * 0.7f, 180f);

		ui.inGameUI = canvas("inGameUI");
		ui.timerNums = sprites("digit", 10);
		ui.timerImgs = new Image[5];
		for (int i = 0; i < 5; i++)
			ui.timerImgs[i] = image("timer" + i, ui.inGameUI, w / 2 - 120f + i * 60f, h - 80f, 50f, 70f, ui.timerNums[0]);
		ui.progressPips = new[] { sprite("pipOff"), sprite("pipOn") };
		ui.progressImgs = new Image[10];
		for (int i = 0; i < 10; i++)
			ui.progressImgs[i] = image("progress" + i, ui.inGameUI, 30f, 300f + i * 60f, 30f, 50f, ui.progressPips[0]);
		ui.oxygenPips = new[] { sprite("oxygenEmpty"), sprite("oxygenFull"), sprite("oxygenLow"), sprite("oxygenCritical") };
		ui.oxygenGrp = element("oxygen", ui.inGameUI, w - 40f, h / 2, 60f, 700f);
		ui.oxygenImgs = new Image[10];
		for (int i = 0; i < 10; i++)
			ui.oxygenImgs[i] = image("oxygen" + i, ui.oxygenGrp.transform, w - 40f, 330f + i * 60f, 30f, 50f, ui.oxygenPips[1]);
		ui.oxygenTitle = image("oxygenTitle", ui.oxygenGrp.transform, w - 40f, 1000f, 80f, 30f);
		ui.unconsciousTitle = image("unconsciousTitle", ui.oxygenGrp.transform, w - 40f, 1000f, 80f, 30f);
		ui.unconAnim = anim(ui.unconsciousTitle.gameObject, ("unconsciousBlink", 1f));
		ui.jumpBonusImgs = new Image[12];
		ui.jumpBonusAnims = new Animation[12];
		// Twelve boost icons at y 80, from x 40 to 590, each with acquire, used and wobble states.
		for (int i = 0; i < 12; i++)
		{
			ui.jumpBonusImgs[i] = image("jumpBoost" + i, ui.inGameUI, 40f + i * 50f, 80f, 40f, 40f);
			ui.jumpBonusAnims[i] = anim(ui.jumpBonusImgs[i].gameObject, ("bonusAcquire", 0.5f), ("bonusUsed", 0.5f), ("bonusWobble", 0.6f));
		}
		ui.briefcase = image("briefcase", ui.inGameUI, w - 80f, 160f, 80f, 60f);
		anim(ui.briefcase.gameObject, ("briefcaseIn", 0.5f));
		ui.countdownImg = image("countdown", ui.inGameUI, w / 2, h / 2, 300f, 300f);
		ui.countdownCG = add<CanvasGroup>(ui.countdownImg.gameObject);
		ui.countdownAnim = anim(ui.countdownImg.gameObject, ("countdown", 0.9f));
		ui.countdownNums = sprites("count", 4);
		ui.goScroll = image("goScroll", ui.inGameUI, w / 2, h / 2, w, 200f).gameObject;
		anim(ui.goScroll, ("goScroll", 1.5f));
		ui.scanlineMat = material("scanlines");
		// An element with no Image; Host.reaches only considers images, so it never covers a
		// button.
		ui.unswippable = element("unswippable", ui.inGameUI, w / 2, h / 2, w, h);
		ui.swipeObj = element("swipe", ui.inGameUI, 0f, 0f, w, h);
		add<MeshFilter>(ui.swipeObj).sharedMesh = quadMesh;
		add<CanvasRenderer>(ui.swipeObj);
		ui.swipeMat = material("swipe");
		ui.swipeAnim = anim(ui.swipeObj, ("swipeFade", 0.6f));
		// The pause button, at (650, 1210), is the only button registered on the in-game canvas.
		var pause = button("pauseButton", "pause", ui.inGameUI, w - 70f, h - 70f, 100f, 100f);
		buttonManager.pauseButton = pause.gameObject;

		ui.pauseUI = canvas("pauseUI");
		buttonManager.pauseAnim = anim(ui.pauseUI.gameObject, ("pauseIn", 0.4f));
		// The backdrop fills the whole pause canvas. Because pauseUI is made after inGameUI, while
		// it is enabled every point on screen is topped by a pause-canvas image, so only its own
		// buttons can be reached.
		image("pauseBackdrop", ui.pauseUI, w / 2, h / 2, w, h);
		var pauseMenu = element("pauseMenu", ui.pauseUI, w / 2, h / 2, w, h);
		// Resume, snapshot and exit sit at y 790, 640 and 490 under pauseMenu, which itself has no
		// image.
		var resume = button("resumeButton", "resume", pauseMenu.transform, w / 2, h / 2 + 150f, 300f, 100f);
		buttonManager.unPauseButtons = new[] { resume.gameObject };
		buttonManager.pauseSnapshotButton = button("snapshotButton", "snapshot", pauseMenu.transform, w / 2, h / 2, 300f, 100f).gameObject;
		var exit = button("exitButton", "exit", pauseMenu.transform, w / 2, h / 2 - 150f, 300f, 100f);
		buttonManager.pauseExitButton = exit.gameObject;
		ui.exitImg = image("exitIcon", exit.transform, w / 2, h / 2 - 150f, 60f, 60f);
		ui.beginNUF = image("beginHelp", ui.pauseUI, w / 2, h * 0.75f, w * 0.8f, 200f);
		ui.bonusNUF = image("boostHelp", ui.pauseUI, w / 2, h * 0.75f, w * 0.8f, 200f);
		ui.oxygenNUF = image("oxygenHelp", ui.pauseUI, w / 2, h * 0.75f, w * 0.8f, 200f);
		// The three help images share one spot; only the oxygen one starts disabled.
		ui.oxygenNUF.enabled = false;
		ui.sSText = text("screenshotSaved", ui.pauseUI, w / 2, 200f);
		ui.sSAnim = anim(ui.sSText.gameObject, ("screenshotSaved", 1.5f));
		// Objects listed here are the pause menu and the in-game pause button.
		ui.disableForSS = new[] { pauseMenu, pause.gameObject };

		// The making and transition canvases come last. While either is enabled, its full-screen
		// image tops every earlier canvas, so Host.tap reports any button as covered.
		ui.makingCanvas = canvas("makingCanvas");
		image("making", ui.makingCanvas, w / 2, h / 2, w, h);
		ui.transitionCanvas = canvas("transitionCanvas");
		ui.transitionImg = image("transition", ui.transitionCanvas, w / 2, h / 2, w, h);
		ui.fadeAnim = anim(ui.transitionCanvas.gameObject, ("transitionFade", 1f), ("transitionEndFade", 3.5f));
	}
}
