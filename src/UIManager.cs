/*
 * Drives the game's UI canvases from a per-frame switch on GameFlowManager's game state: launch
 * setup, title timing, main menu, level making, in-game HUD, winning and pause. In the menu it
 * types stats into a ticker and top-stat slots from StatsManager, runs an HSV colour editor whose
 * swatches persist in PlayerPrefs and tint PlayerManager's materials, and keeps the redo-token
 * count stored through a seeded random draw. In play it runs the timer, countdown, progress,
 * oxygen and jump-bonus pips, and draws a swipe quad. Fades swap GameFlowManager to its pending
 * state midway, and screenshots are captured in LateUpdate.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using System.IO;
using System;

public class UIManager : MonoBehaviour {
	/// <summary>
	/// Assigned in Awake, so the last UIManager to wake is the one other scripts reach through this
	/// handle.
	/// </summary>
	public static UIManager Inst;
	
	public int screenshotSuperSize;
	/// <summary>
	/// Set at the end of launchState so its setup runs once, even though the launching state is
	/// polled every frame.
	/// </summary>
	public bool launched;
	
	/// <summary>
	/// doNUF arms the first-time help at the next game start and comes from the "newUser" pref.
	/// NUFOn is true while a help image is up and the game is paused for it. NUFdone turns true
	/// once NUFTime seconds of that pause have passed.
	/// </summary>
	public bool doNUF;
	public bool NUFOn;
	public float NUFTime;
	public bool NUFdone;
	
	public Canvas titleUI;
	public Canvas mainUI;
	public Canvas optionsUI;
	public Canvas inGameUI;
	public Canvas pauseUI;
	public Canvas makingCanvas;
	public Canvas transitionCanvas;
	
	public float titleTime;
	
	public Animation titleAnim;
	public CanvasGroup titleCG;
	public Animation titleBGAnim;
	
	/// <summary>
	/// Both are set when a fade starts and cleared by checkTransition once both fade clips have
	/// stopped. While transitionON is set, mainMenuState leaves the map overlays as they are.
	/// </summary>
	public bool transitionON;
	public bool endTransitionON;
	public Image transitionImg;
	public Animation fadeAnim;
	public float fadeSpeed;
	
	[Header("MainUI")]
	public bool redoSite;
	public bool lockedSite;
	/// <summary>
	/// Count from 0 to 3. changeTokens shows one token image per token and saves the count in an
	/// encoded form that Awake reads back.
	/// </summary>
	public int redoTokens;
	public GameObject tokensGrp;
	public Image optionsButton;
	public Color selectedColour;
	public Image screenOverlay;
	public Color mapOvrColor;
	public Color optionsOvrColor;
	public Image screenBG;
	public Image screenFlick;
	public float flickTime;
	public Image redoAdImg;
	public Image redoTokenImg;
	public Image redoFreeImg;
	public Image unlockImg;
	public Image blankImg;
	public Image[] tokenImgs;
	public Text locationNameText;
	public RectTransform towerTimeXform;
	public Text towerTimeText;
	public bool hasBonus;
	public Image hasBonusImg;
	public float towerTimeOffsetY;
	
	public bool hasStats;
	public GameObject statsDisplay;
	public bool statsSound;
	/// <summary>
	/// Index into whichever message array scrollStats is reading. It returns to 0 when a sequence
	/// ends.
	/// </summary>
	public int messageCnt;
	public bool useMessageInterupt;
	public string messageInterupt;
	public string[] welcomeMessage;
	public bool useWinMessage;
	public string[] winMessage;
	public bool useLossMessage;
	public string[] lossMessage;
	public bool useAbandonMessage;
	public string[] abandonMessage;
	public bool useFreeFinishMessage;
	public string[] freeFinishMessage;
	public bool useFreeBestMessage;
	public string[] freeBestMessage;
	public bool useFreeFallMessage;
	public string[] freeFallMessage;
	public float statCharTime;
	public float statEndTime;
	public Image topStatBG;
	public bool topStatActive;
	public Color topStatActiveCol;
	public Color topStatInactiveCol;
	public RectTransform[] topStats;
	public Animation[] statsAnims;
	public Text[] statNameTs;
	public Text[] statValueTs;
	/// <summary>
	/// Per stat slot, true once printTopStat has finished typing that slot. mainMenuState then
	/// stops calling it until leaving options resets the flag.
	/// </summary>
	public bool[] printedStat;
	public Image topLight;
	public float topLightTime;
	public Sprite[] topLightOnOff;

	[Header("OptionsUI")]
	public bool optionsON;
	public Image optionsOvrImg;
	public RectTransform leftBG;
	public Image saturationBar;
	public Image saturationOverlay;
	/// <summary>
	/// Index of the swatch being edited: 0 primary suit, 1 secondary suit, 2 flesh, matching the
	/// pref names in setSwatchColour.
	/// </summary>
	public int activeColour;
	public Color[] swatchColours;
	public float airTrailValue;
	public Color[] defaultSwatchColours;
	public Image[] swatchImgs;
	public RectTransform[] swatchXforms;
	public RectTransform[] swatchUnselected;
	public int sliderSize;
	public RectTransform[] colourSliders;
	/// <summary>
	/// Hue, saturation and value of the active swatch, each a 0 to 1 fraction that changeColours
	/// maps onto a slider position.
	/// </summary>
	public float[] sliderX;
	public float sliderRange;
	public Image drawSwipeOff;
	public Image newUserOff;
	public Color HLColour;
	public Image challengeHL;
	public Image freeHL;

	[Header("InGameUI")]
	public bool timerCountDown;
	/// <summary>
	/// Holds tenths of a second: one digit from 0 to 9 shown in the last timer image and carried
	/// into seconds once it passes 9.
	/// </summary>
	public int milliseconds;
	public int seconds;
	public int minutes;
	public float scanStart;
	public float scanEnd;
	public float scanSpeed;
	public Image briefcase;
	public Material scanlineMat;
	public GameObject goScroll;
	public Sprite[] timerNums;
	public Sprite[] progressPips;
	public Sprite[] oxygenPips;
	public Image[] timerImgs;
	public Image[] progressImgs;
	public GameObject oxygenGrp;
	public Image[] oxygenImgs;
	public Image unconsciousTitle;
	public Animation unconAnim;
	public Image oxygenTitle;
	public Image[] jumpBonusImgs;
	public Animation[] jumpBonusAnims;
	public Image countdownImg;
	public CanvasGroup countdownCG;
	public Animation countdownAnim;
	public Sprite[] countdownNums;
	/// <summary>
	/// Pip counts for the HUD. jumpBonuses is written from outside this class and clamped in
	/// jumpBonusesLevel.
	/// </summary>
	public int progress;
	public int oxygen;
	public int jumpBonuses;
	public Text sSText;
	public Animation sSAnim;
	public GameObject[] disableForSS;
	public bool useUnswippable;
	public GameObject unswippable;
	public bool showSwipe;
	public GameObject swipeObj;
	public float swipeWidth;
	public float swipeYOffset;
	public Material swipeMat;
	public Animation swipeAnim;
	public Image beginNUF;
	public Image bonusNUF;
	public Image oxygenNUF;
	public Image exitImg;
	
	/// <summary>
	/// Becomes true on the first frame GameFlowManager.Inst exists. State handling starts on the
	/// frame after that.
	/// </summary>
	private bool instActive;
	private bool doneTitle;
	private bool swipeClear;
	private bool takeScreenshot;
	private bool afterScreenshot;
	private bool countdown3;
	private bool countdown2;
	private bool countdown1;
	private bool countdown0;
	private bool faded;
	private bool timeEnd;
	private bool timeTopped;
	private bool oxygenON;
	private bool pauseON;
	/// <summary>
	/// Set on every frame of the making state and consumed by the first playing frame, which runs
	/// the per-game setup once.
	/// </summary>
	private bool startGame;
	private bool statsON;
	/// <summary>
	/// Set in the main menu so playingState hides the go banner once, after its animation ends.
	/// </summary>
	private bool goON;
	
	private int endType;
	private int screenshotNum;
	private int lastProgess;
	private int lastOxygen;
	private int lastJumpBonuses;
	private int lastTokens;
	private int lastActiveColour;
	/// <summary>
	/// Copies of the authored swipe mesh data, taken in Awake. drawSwipe overwrites the four
	/// vertices and reuses the triangles and UVs.
	/// </summary>
	private int[] swipeMeshTris;
	/// <summary>
	/// Per slot, the number of characters still hidden. -1 means that part is done. A value count
	/// that starts at -1 means no value is typed.
	/// </summary>
	private int[] statNameCnt;
	private int[] statValueCnt;
	
	private float halfSliderSize;
	private float currentScan;
	private float oxygenTimer;
	private float oxygenHeight;
	private float fullHeight;
	private float millisecondTimer;
	/// <summary>
	/// Playback time of the swipe fade saved on pausing. 0 means there is nothing to resume.
	/// </summary>
	private float resumeSwipe;
	private float[] lastSliderX;
	private float NUFTimer;
	private float topLightTimer;
	private float drawTimer;
	private float titleTimer;
	private float flickTimer;
	/// <summary>
	/// Per slot, time gathered toward the next typed character (statCharTime) or, between messages,
	/// toward statEndTime.
	/// </summary>
	private float[] statDisplayTimer;
	
	/// <summary>
	/// True while a slot's fade-out clip runs. The next message is loaded only when this is set and
	/// the clip has stopped.
	/// </summary>
	private bool[] statFading;
	private bool[] gotStat;
	
	private Vector3 swipeStart;
	private Vector3 swipeEnd;
	private Vector2[] swipeMeshUVs;
	private Vector3[] swipeMeshVerts;
	private Vector3[] swipeMeshNormals;
	
	private string saveName;
	private string[] statNames;
	private string[] statValues;
	private Animation goImgAnim;
	private CanvasGroup[] statCGs;
	
	private Transform progressJoint;
	private RectTransform UIXform;
	
	private Mesh swipeMesh;
	private CanvasRenderer swipeCR;
	
	
	// Use this for initialization
	void Awake () {
		Inst = this;
		titleCG.alpha = 0;
		titleUI.enabled = true;
		
		// A player with none of the "won", "lost" or "stats" prefs starts with three redo tokens.
		if (!PlayerPrefs.HasKey("won") && !PlayerPrefs.HasKey("lost") && !PlayerPrefs.HasKey("stats")) {
			redoTokens = 3;
		} else {
			redoTokens = 0;
			
			// The count is not stored directly. "snekts" holds the random draw at position count
			// from a generator seeded with "domo". Making four draws, for i from 0 to 3, and
			// matching them recovers the count. With no match it stays 0, and if two draws are
			// equal the later index wins. For example, draws 100, 7, 900 and 42 with a stored 900
			// give 2 tokens.
			int seed = PlayerPrefs.GetInt("domo");
			System.Random myRandom = new System.Random(seed);
			int redoTokenIndex = PlayerPrefs.GetInt("snekts");
			for (int i = 0; i < 4; i++) {
				int r = myRandom.Next(0, 65536);
				if (r == redoTokenIndex) {
					redoTokens = i;
				}
			}
			
			// A fresh seed is saved at once. changeTokens, called from launchState, re-stores the
			// count under this new seed, so the count survives the next start.
			int randomSeed = UnityEngine.Random.Range(0, 65536);
			PlayerPrefs.SetInt("domo", randomSeed);
		}
		
		// Three swatches, each edited through three HSV sliders.
		swatchColours = new Color[3];
		sliderX = new float[3];
		screenFlick.enabled = false;
		
		UIXform = inGameUI.GetComponent<RectTransform>();
		// Reading .mesh gives this filter its own mesh instance. drawSwipe rebuilds that instance
		// on every swipe, starting from the authored vertices, triangles, normals and UVs cached
		// here.
		swipeMesh = swipeObj.GetComponent<MeshFilter>().mesh;
		swipeCR = swipeObj.GetComponent<CanvasRenderer>();
		swipeObj.GetComponent<MeshFilter>().sharedMesh = swipeMesh;
		swipeMeshVerts = swipeMesh.vertices;
		swipeMeshTris = swipeMesh.triangles;
		swipeMeshNormals = swipeMesh.normals;
		swipeMeshUVs = swipeMesh.uv;
		
		// Every per-slot stat array is sized from statNameTs, so statValueTs and statsAnims (each
		// with a CanvasGroup) need at least as many entries. Slot 0 is the scrolling ticker. Slots
		// 1 to 4 are the top stats filled by printTopStat.
		int statsL = statNameTs.Length;
		statCGs = new CanvasGroup[statsL];
		statNames = new string[statsL];
		statValues = new string[statsL];
		gotStat = new bool[statsL];
		printedStat = new bool[statsL];
		statDisplayTimer = new float[statsL];
		statNameCnt = new int[statsL];
		statValueCnt = new int[statsL];
		statFading = new bool[statsL];
		
		for (int i = 0; i < statNameTs.Length; i++) {
			statNameTs[i].text = string.Empty;
			statValueTs[i].text = string.Empty;
			statCGs[i] = statsAnims[i].GetComponent<CanvasGroup>();
			printedStat[i] = false;
			gotStat[i] = false;
			statFading[i] = false;
			statDisplayTimer[i] = 0;
		}
		
		towerTimeText.text = string.Empty;
		hasBonusImg.enabled = false;
		
		messageCnt = 0;
		
		// Neither mode is highlighted until getPrefs picks one.
		challengeHL.color = Color.black;
		freeHL.color = Color.black;
		
		goScroll.SetActive(false);
		goImgAnim = goScroll.GetComponent<Animation>();
		topStatBG.color = topStatActiveCol;
		topStatActive = true;
		
		locationNameText.text = string.Empty;
	}
	
	/// <summary>
	/// Starts the mid-game fade. Both clips are rewound so that checkTransition's time thresholds
	/// start fresh, transitionFade plays at fadeSpeed, and every stat slot is cleared. Setting
	/// statDisplayTimer to statEndTime makes the ticker start its next message as soon as menu
	/// updates resume.
	/// </summary>
	public void doTransition() {
		transitionCanvas.enabled = true;
		fadeAnim.enabled = true;
		fadeAnim["transitionEndFade"].time = 0;
		fadeAnim["transitionFade"].time = 0;
		fadeAnim["transitionFade"].speed = fadeSpeed;
		fadeAnim.Play("transitionFade");
		transitionON = true;
		
		for (int i = 0; i < statNameTs.Length; i++) {
			statNameTs[i].text = string.Empty;
			statValueTs[i].text = string.Empty;
			gotStat[i] = false;
			statDisplayTimer[i] = statEndTime;
		}
		
		// Cleared so checkTransition applies the pending state once for this fade.
		faded = false;
	}
	
	/// <summary>
	/// Same reset as doTransition, but it plays transitionEndFade at normal speed. checkTransition
	/// hands over the state later in this clip (after 2.5 s instead of 0.5 s).
	/// </summary>
	public void doEndTransition() {
		transitionCanvas.enabled = true;
		fadeAnim.enabled = true;
		fadeAnim["transitionFade"].time = 0;
		fadeAnim["transitionEndFade"].time = 0;
		fadeAnim["transitionEndFade"].speed = 1;
		fadeAnim.Play("transitionEndFade");
		endTransitionON = true;
		
		for (int i = 0; i < statNameTs.Length; i++) {
			statNameTs[i].text = string.Empty;
			statValueTs[i].text = string.Empty;
			gotStat[i] = false;
			statDisplayTimer[i] = statEndTime;
		}
		
		faded = false;
	}
	
	void checkTransition() {
		// During an end fade, 1.5 s into the clip, a slowed time scale is raised to twice
		// PlayerManager's punchAnimSpeed, capped at 1. For example, punchAnimSpeed 0.2 gives 0.4.
		// Setting transitionON stops this step from repeating.
		if (!transitionON && fadeAnim["transitionEndFade"].time > 1.5f) {
			if (Time.timeScale != 1) {
				Time.timeScale = Mathf.Min(1, PlayerManager.Inst.punchAnimSpeed * 2f);
			}
			transitionON = true;
		}
			
		if (!faded) {
			// At the fade's midpoint the ragdoll is turned off, time returns to normal and
			// GameFlowManager moves to pendingState. The faded flag limits this to once per
			// transition.
			if (fadeAnim["transitionFade"].time > 0.5f || fadeAnim["transitionEndFade"].time > 2.5f) {
				PlayerManager.Inst.ragdollON = false;
				Time.timeScale = 1;
				faded = true;
				GameFlowManager.Inst.gameState = GameFlowManager.Inst.pendingState;
			}
		}
			
			
		// Once neither clip plays, the canvas is hidden and both flags are cleared, so Update
		// stops calling this.
		if (!fadeAnim.IsPlaying("transitionFade") && !fadeAnim.IsPlaying("transitionEndFade")) {
			transitionCanvas.enabled = false;
			transitionImg.color = Color.black;
			fadeAnim.Stop();
			fadeAnim.enabled = false;
			endTransitionON = false;
			transitionON = false;
		}
	}
	
	/// <summary>
	/// Drives ticker slot 0. An interrupt message goes first and replaces whatever is shown after a
	/// fade. Otherwise a stored message is typed out. Once typing ends and statEndTime passes, the
	/// next message is chosen: a StatsManager stat when hasStats is set and no message sequence is
	/// pending, else the next line of the active win, loss, abandon or free-mode sequence, else the
	/// looping welcome lines.
	/// </summary>
	void scrollStats() {
		//scroll welcome messages
		if (useMessageInterupt) {
			if (!statFading[0] && !statsAnims[0].IsPlaying("statsFade")) {
				statsAnims[0].Play();
				statFading[0] = true;
			}
			else if (statFading[0] && !statsAnims[0].IsPlaying("statsFade")) {
				// The interrupt is shown as a name-only line and cancels every pending message
				// sequence.
				statNames[0] = messageInterupt;
				useMessageInterupt = false;
				statNameCnt[0] = statNames[0].Length;
				statValueCnt[0] = -1;
				statNameTs[0].text = string.Empty;
				statValueTs[0].text = string.Empty;
				statCGs[0].alpha = 1;
				statDisplayTimer[0] = 0;
				statFading[0] = false;
				gotStat[0] = true;
				
				useMessageInterupt = false;
				useWinMessage = false;
				useLossMessage = false;
				useAbandonMessage = false;
				useFreeBestMessage = false;
				useFreeFinishMessage = false;
				useFreeFallMessage = false;
			}
		}
		
		if (gotStat[0]) { //the stat is stored, just needs printing
			statDisplayTimer[0] += Time.deltaTime;
			// Each time statCharTime passes, one more character appears. The shown prefix has
			// Length minus count characters, so the first tick, with count at Length, shows
			// nothing, and the part ends when count reaches -1. A 4-letter name takes 5 ticks,
			// then the value types the same way. Subtracting instead of zeroing keeps leftover
			// time.
			if (statDisplayTimer[0] > statCharTime) {
				if (statsSound) {
					AudioManager.Inst.playPrioritySound(20);
				}
				
				statDisplayTimer[0] -= statCharTime;
				if (statNameCnt[0] >= 0) {
					string display = string.Empty;
					for (int i = 0; i < statNames[0].Length - statNameCnt[0]; i++) {
						display = display + statNames[0][i];
					}
					statNameTs[0].text = display;
					statNameCnt[0] -= 1;
				}
				else if (statValueCnt[0] >= 0) {
					string display = string.Empty;
					for (int i = 0; i < statValues[0].Length - statValueCnt[0]; i++) {
						display = display + statValues[0][i];
					}
					// The value is padded with spaces to its full length, so the text length stays
					// fixed while characters appear. For example, "123" with count 1 shows "12 ".
					for (int i = statValues[0].Length - statValueCnt[0]; i < statValues[0].Length; i++) {
						display = display + " ";
					}
					statValueTs[0].text = display;
					statValueCnt[0] -= 1;
				}
				else {
					// Typing is done. The timer keeps running from here toward statEndTime in the
					// branches below.
					gotStat[0] = false;
				}
			}
		}
		else if (hasStats && !useMessageInterupt && !useWinMessage && !useLossMessage && !useAbandonMessage && !useFreeBestMessage && !useFreeFinishMessage && !useFreeFallMessage) {
			statDisplayTimer[0] += Time.deltaTime;
			if (statDisplayTimer[0] > statEndTime) { //the time between messages has passed
				// Two-step handoff: the first frame past statEndTime plays the fade clip, and a
				// later frame, once the clip has stopped, loads the new text.
				if (!statFading[0] && !statsAnims[0].IsPlaying("statsFade")) {
					statsAnims[0].Play();
					statFading[0] = true;
				}
				else if (statFading[0] && !statsAnims[0].IsPlaying("statsFade")) {//fade anim has finished, start printing a new message
					// getDisplayStat gives the name at index 0 and the value at index 1.
					string[] newStat = StatsManager.Inst.getDisplayStat();
					statNames[0] = newStat[0];
					statValues[0] = newStat[1];
					statNameCnt[0] = statNames[0].Length;
					statValueCnt[0] = statValues[0].Length;
					statNameTs[0].text = string.Empty;
					statValueTs[0].text = string.Empty;
					statCGs[0].alpha = 1;
					statDisplayTimer[0] = 0;
					statFading[0] = false;
					gotStat[0] = true;
				}
			}
		}
		else { //show nonstat messages
			statDisplayTimer[0] += Time.deltaTime;
			if (statDisplayTimer[0] > statEndTime) { //the time between messages has passed
				if (!statFading[0] && !statsAnims[0].IsPlaying("statsFade")) {
					statsAnims[0].Play();
					statFading[0] = true;
				}
				else if (statFading[0] && !statsAnims[0].IsPlaying("statsFade")) {//fade anim has finished, start printing a new message
					if (useWinMessage) {
						statNames[0] = winMessage[messageCnt];
						if (messageCnt == 1) {
							statNames[0] = MapManager.Inst.currentName + winMessage[messageCnt];
						}
						messageCnt++;
						if (messageCnt >= winMessage.Length) { 
							useWinMessage = false;
							messageCnt = 0;
						}
					}
					else if (useLossMessage) {
						statNames[0] = lossMessage[messageCnt];
						if (messageCnt == 1) {
							statNames[0] = MapManager.Inst.currentName + lossMessage[messageCnt];
						}
						messageCnt++;
						// && binds before ||, so the loss and abandon sequences end one line early
						// when the first map tile is not open, which skips their last line. For
						// example, 4 loss lines with openFirstTile false end after indices 0 to 2.
						if (!MapManager.Inst.openFirstTile && messageCnt >= lossMessage.Length - 1 || messageCnt >= lossMessage.Length) {
							useLossMessage = false;
							messageCnt = 0;
						}
					}
					else if (useAbandonMessage) {
						statNames[0] = abandonMessage[messageCnt];
						messageCnt++;
						if (!MapManager.Inst.openFirstTile && messageCnt >= abandonMessage.Length - 1 || messageCnt >= abandonMessage.Length) {
							useAbandonMessage = false;
							messageCnt = 0;
						}
					}
					else if (useFreeBestMessage) {
						statNames[0] = freeBestMessage[messageCnt];
						if (messageCnt == 1) {
							statNames[0] = MapManager.Inst.currentName + freeBestMessage[messageCnt];
						}
						messageCnt++;
						if (messageCnt >= freeBestMessage.Length) {
							useFreeBestMessage = false;
							messageCnt = 0;
						}
					}
					else if (useFreeFinishMessage) {
						statNames[0] = freeFinishMessage[messageCnt];
						if (messageCnt == 1) {
							statNames[0] = MapManager.Inst.currentName + freeFinishMessage[messageCnt];
						}
						messageCnt++;
						if (messageCnt >= freeFinishMessage.Length) {
							useFreeFinishMessage = false;
							messageCnt = 0;
						}
					}
					else if (useFreeFallMessage) {
						statNames[0] = freeFallMessage[messageCnt];
						if (messageCnt == 1) {
							statNames[0] = MapManager.Inst.currentName + freeFallMessage[messageCnt];
						}
						messageCnt++;
						if (messageCnt >= freeFallMessage.Length) {
							useFreeFallMessage = false;
							messageCnt = 0;
						}
					}
					else {
						// Welcome lines loop forever, with messageCnt wrapping back to 0.
						statNames[0] = welcomeMessage[messageCnt];
						messageCnt++;
						if (messageCnt >= welcomeMessage.Length) {
							messageCnt = 0;
						}
					}
					statNameCnt[0] = statNames[0].Length;
					// -1 marks these messages as having no value part.
					statValueCnt[0] = -1;
					statNameTs[0].text = string.Empty;
					statValueTs[0].text = string.Empty;
					statCGs[0].alpha = 1;
					statDisplayTimer[0] = 0;
					statFading[0] = false;
					gotStat[0] = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Runs the same fade, load and type cycle as the ticker, but for a fixed top slot filled from
	/// StatsManager.getTopStat. Instead of scheduling another message it ends by setting
	/// printedStat, after which mainMenuState stops calling it for that slot.
	/// </summary>
	void printTopStat(int thisBest) {
		if (!gotStat[thisBest]) {
			if (!statFading[thisBest] && !statsAnims[thisBest].IsPlaying("statsFade")) {
				statsAnims[thisBest].Play();
				statFading[thisBest] = true;
			}
			else if (statFading[thisBest] && !statsAnims[thisBest].IsPlaying("statsFade")) {//fade anim has finished, start printing a new message
				string[] newStat = StatsManager.Inst.getTopStat(thisBest);
				statNames[thisBest] = newStat[0];
				statValues[thisBest] = newStat[1];
				statNameCnt[thisBest] = statNames[thisBest].Length;
				statValueCnt[thisBest] = statValues[thisBest].Length;
				statNameTs[thisBest].text = string.Empty;
				statValueTs[thisBest].text = string.Empty;
				statCGs[thisBest].alpha = 1;
				statDisplayTimer[thisBest] = 0;
				statFading[thisBest] = false;
				gotStat[thisBest] = true;
			}
		}
		else { //the stat is stored, just needs printing
			statDisplayTimer[thisBest] += Time.deltaTime;
			if (statDisplayTimer[thisBest] > statCharTime) {
				if (statsSound) {
					AudioManager.Inst.playPrioritySound(20);
				}
				
				statDisplayTimer[thisBest] -= statCharTime;
				if (statNameCnt[thisBest] >= 0) {
					string display = string.Empty;
					for (int i = 0; i < statNames[thisBest].Length - statNameCnt[thisBest]; i++) {
						display = display + statNames[thisBest][i];
					}
					statNameTs[thisBest].text = display;
					statNameCnt[thisBest] -= 1;
				}
				else if (statValueCnt[thisBest] >= 0) {
					string display = string.Empty;
					for (int i = 0; i < statValues[thisBest].Length - statValueCnt[thisBest]; i++) {
						display = display + statValues[thisBest][i];
					}
					for (int i = statValues[thisBest].Length - statValueCnt[thisBest]; i < statValues[thisBest].Length; i++) {
						display = display + " ";
					}
					statValueTs[thisBest].text = display;
					statValueCnt[thisBest] -= 1;
				}
				else {
					printedStat[thisBest] = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Shows one token image per token, then re-stores the count for Awake: the same four draws are
	/// made from the "domo" seed and the one at position redoTokens is saved to "snekts". A count
	/// outside 0 to 3 leaves the images unchanged and stores 0. lastTokens lets mainMenuState call
	/// this only when the count changes.
	/// </summary>
	void changeTokens() {
		lastTokens = redoTokens;
		switch(redoTokens) {
			case 0:
				tokenImgs[0].enabled = false;
				tokenImgs[1].enabled = false;
				tokenImgs[2].enabled = false;
				break;
			case 1:
				tokenImgs[0].enabled = true;
				tokenImgs[1].enabled = false;
				tokenImgs[2].enabled = false;
				break;
			case 2:
				tokenImgs[0].enabled = true;
				tokenImgs[1].enabled = true;
				tokenImgs[2].enabled = false;
				break;
			case 3:
				tokenImgs[0].enabled = true;
				tokenImgs[1].enabled = true;
				tokenImgs[2].enabled = true;
				break;
		}
		
		int seed = PlayerPrefs.GetInt("domo");
		System.Random myRandom = new System.Random(seed);
		int redoTokenIndex = 0;
		for (int i = 0; i < 4; i++) {
			int r = myRandom.Next(0, 65536);
			if (i == redoTokens) {
				redoTokenIndex = r;
			}
		}
		PlayerPrefs.SetInt("snekts", redoTokenIndex);
	}
	
	/// <summary>
	/// Converts hue, saturation and value (x, y, z, each 0 to 1) to an opaque colour. Hue is scaled
	/// to degrees and split into 60° sectors, in each of which one channel is at max, one at min
	/// and one ramps between them. For example, (0.5, 1, 1) gives h 180, which falls in the sector
	/// below 240: r 0, g 1, b 1. Zero saturation gives grey at the value level. A hue above 1 gives
	/// black.
	/// </summary>
	Color convert2RGB(Vector3 hsv) {
		float r = hsv.z;
		float g = hsv.z;
		float b = hsv.z;
		if(hsv.y != 0)
		{
			float max = hsv.z;
			float dif = hsv.z * hsv.y;
			float min = hsv.z - dif;

			float h = hsv.x * 360;

			if(h < 60) {
				r = max;
				g = h * dif/60 + min;
				b = min;
			}
			else if(h < 120) {
				r = -(h - 120) * dif/60 + min;
				g = max;
				b = min;
			}
			else if(h < 180) {
				r = min;
				g = max;
				b = (h - 120) * dif/60 + min;
			}
			else if(h < 240) {
				r = min;
				g = -(h - 240) * dif/60 + min;
				b = max;
			}
			else if(h < 300) {
				r = (h - 240) * dif/60 + min;
				g = min;
				b = max;
			}
			else if(h <= 360) {
				r = max;
				g = min;
				b = -(h - 360) * dif/60 + min;
			}
			else {
				r = 0;
				g = 0;
				b = 0;
			}
		}

		return new Color(Mathf.Clamp01(r), Mathf.Clamp01(g), Mathf.Clamp01(b), 1);
	}
	
	/// <summary>
	/// The inverse of convert2RGB, returning hue, saturation and value as 0 to 1 fractions. Black
	/// returns zero early, which avoids dividing by max. Greys keep hue 0 and saturation 0. For
	/// example, (1, 0.5, 0) has max 1 and min 0; red is max and blue is not above green, so h is
	/// 0.5 × 60 = 30°, which is 0.083, with s 1 and v 1.
	/// </summary>
	Vector3 convert2HSV(Color rgb) {
		float h = 0;
		float s = 0;
		float v = 0;

		float r = rgb.r;
		float g = rgb.g;
		float b = rgb.b;
		float max = Mathf.Max(r, Mathf.Max(g, b));
		if (max <= 0) {
			return Vector3.zero;
		}
		float min = Mathf.Min(r, Mathf.Min(g, b));
		float dif = max - min;
		if (max > min) {
			if (g == max) {
				h = (b - r) / dif * 60 + 120;
			}
			else if (b == max) {
				h = (r - g) / dif * 60 + 240;
			}
			else if (b > g) {
				h = (g - b) / dif * 60 + 360;
			}
			else {
				h = (g - b) / dif * 60;
			}
			if (h < 0) {
				h = h + 360;
			}
		}
		else {
			h = 0;
		}
		h *= 1f/360f;

		s = dif/max * 1;

		v = max;

		return new Vector3(h, s, v);
	}
	
	/// <summary>
	/// Loads one swatch from its pref, stored by setSwatchColour as "r g b" separated by spaces, or
	/// else from its default, and shows it. The swatch then becomes active and setSwatchColour
	/// re-saves it and updates its trail colour. That is why launchState sets activeColour back to
	/// 0 after loading all three.
	/// </summary>
	void getSwatchColour(string thisPref, int swatchNum) {
		string[] colSplitT = new string[0];
		if (PlayerPrefs.HasKey(thisPref)) {
			colSplitT = PlayerPrefs.GetString(thisPref).Split(' ');
			float r = float.Parse(colSplitT[0]);
			float g = float.Parse(colSplitT[1]);
			float b = float.Parse(colSplitT[2]);
			
			swatchColours[swatchNum] = new Color(r,g,b,1);
		}
		else {
			swatchColours[swatchNum] = defaultSwatchColours[swatchNum];
		}
		swatchImgs[swatchNum].color = swatchColours[swatchNum];
		activeColour = swatchNum;
		setSwatchColour();
	}
	
	/// <summary>
	/// Saves the active swatch under its pref name and derives its air-trail colour. Saturation is
	/// multiplied by value, then value is replaced with airTrailValue. For example, HSV (0.2, 0.8,
	/// 0.5) becomes (0.2, 0.4, airTrailValue). An activeColour outside 0 to 2 saves nothing.
	/// </summary>
	public void setSwatchColour() {
		//save colour for next playthrough
		string setPref = string.Empty;
		switch(activeColour) {
			case 0:
				setPref = "priColour";
				break;
			case 1:
				setPref = "secColour";
				break;
			case 2:
				setPref = "fleshColour";
				break;
		}
		
		if (setPref != string.Empty) {
			string setCol = swatchColours[activeColour].r + " " + swatchColours[activeColour].g + " " + swatchColours[activeColour].b;
			PlayerPrefs.SetString(setPref, setCol);
			
			Vector3 setHSV = convert2HSV(swatchColours[activeColour]);
			setHSV.y *= setHSV.z;
			setHSV.z = airTrailValue;
			PlayerManager.Inst.trailCols[activeColour] = convert2RGB(setHSV);
		}
	}
	
	/// <summary>
	/// Runs every frame the options screen is on. Switching swatch loads its HSV into sliderX and
	/// moves the two unselected markers onto the other two swatches. When any slider differs from
	/// its last value, the handles move, the saturation bar takes the pure hue, the overlay turns
	/// grey at the value level, and the swatch is rebuilt and applied to the flesh materials or the
	/// suit.
	/// </summary>
	void changeColours() {
		if (lastActiveColour != activeColour) {
			Vector3 setHSV = convert2HSV(swatchColours[activeColour]);
			sliderX[0] = setHSV.x;
			sliderX[1] = setHSV.y;
			sliderX[2] = setHSV.z;
			switch(activeColour) {
				case 0:
					swatchUnselected[0].SetParent(swatchXforms[1],false);
					swatchUnselected[1].SetParent(swatchXforms[2],false);
					break;
				case 1:
					swatchUnselected[0].SetParent(swatchXforms[0],false);
					swatchUnselected[1].SetParent(swatchXforms[2],false);
					break;
				case 2:
					swatchUnselected[0].SetParent(swatchXforms[0],false);
					swatchUnselected[1].SetParent(swatchXforms[1],false);
					break;
			}
			
			lastActiveColour = activeColour;
		}
		
		if (sliderX[0] != lastSliderX[0] || sliderX[1] != lastSliderX[1] || sliderX[2] != lastSliderX[2]) {
			float HSliderX = sliderX[0] * sliderRange;
			float SSliderX = sliderX[1] * sliderRange;
			float VSliderX = sliderX[2] * sliderRange;
			// Each handle is a box sliderSize wide centred at fraction × sliderRange. For example,
			// a sliderRange of 600 and hue 0.5 put it at 300, and with halfSliderSize 12 it spans
			// 288 to 312.
			colourSliders[0].offsetMax = new Vector2(halfSliderSize + HSliderX, halfSliderSize);
			colourSliders[0].offsetMin = new Vector2(-halfSliderSize + HSliderX, -halfSliderSize);
			colourSliders[1].offsetMax = new Vector2(halfSliderSize + SSliderX, halfSliderSize);
			colourSliders[1].offsetMin = new Vector2(-halfSliderSize + SSliderX, -halfSliderSize);
			colourSliders[2].offsetMax = new Vector2(halfSliderSize + VSliderX, halfSliderSize);
			colourSliders[2].offsetMin = new Vector2(-halfSliderSize + VSliderX, -halfSliderSize);
			
			Color newSatCol = convert2RGB(new Vector3(sliderX[0],1,1));
			saturationBar.color = newSatCol;
			saturationOverlay.color = new Color(sliderX[2],sliderX[2],sliderX[2]);
			if (VSliderX == 0) {
				swatchColours[activeColour] = Color.black;
			}
			else {
				swatchColours[activeColour] = convert2RGB(new Vector3(sliderX[0],sliderX[1],sliderX[2]));
			}
			swatchImgs[activeColour].color = swatchColours[activeColour];
			lastSliderX[0] = sliderX[0];
			lastSliderX[1] = sliderX[1];
			lastSliderX[2] = sliderX[2];
			
			if (activeColour == 2) {
				PlayerManager.Inst.fleshMats[0].SetColor("_Color",swatchColours[activeColour]);
				PlayerManager.Inst.fleshMats[1].SetColor("_Color",swatchColours[activeColour]);
			}
			else {
				checkForSuit();
			}
		}
	}
	
	/// <summary>
	/// Restores the default swatches, applies them to the suit and flesh materials, syncs the
	/// sliders to the active swatch, saves all three prefs and rebuilds all three trail colours
	/// with the same formula as setSwatchColour. checkForSuit runs last, so two black defaults
	/// would still switch to the suit texture.
	/// </summary>
	public void resetColours() {
		swatchColours[0] = defaultSwatchColours[0];
		swatchColours[1] = defaultSwatchColours[1];
		swatchColours[2] = defaultSwatchColours[2];
		
		swatchImgs[0].color = swatchColours[0];
		swatchImgs[1].color = swatchColours[1];
		swatchImgs[2].color = swatchColours[2];
		
		PlayerManager.Inst.suitPriMat.SetColor("_Color",swatchColours[0]);
		PlayerManager.Inst.suitPriMat.SetColor("_SpecTint",swatchColours[0]);
		PlayerManager.Inst.suitSecMat.SetColor("_Color",swatchColours[1]);
		PlayerManager.Inst.suitSecMat.SetColor("_SpecTint",swatchColours[1]);
		PlayerManager.Inst.fleshMats[0].SetColor("_Color",swatchColours[2]);
		PlayerManager.Inst.fleshMats[1].SetColor("_Color",swatchColours[2]);
			
		Vector3 setHSV = convert2HSV(swatchColours[activeColour]);
		sliderX[0] = setHSV.x;
		sliderX[1] = setHSV.y;
		sliderX[2] = setHSV.z;
		
		string setCol;
		string setPref = "priColour";
		setCol = swatchColours[0].r + " " + swatchColours[0].g + " " + swatchColours[0].b;
		PlayerPrefs.SetString(setPref, setCol);
		setPref = "secColour";
		setCol = swatchColours[1].r + " " + swatchColours[1].g + " " + swatchColours[1].b;
		PlayerPrefs.SetString(setPref, setCol);
		setPref = "fleshColour";
		setCol = swatchColours[2].r + " " + swatchColours[2].g + " " + swatchColours[2].b;
		PlayerPrefs.SetString(setPref, setCol);
		
		Vector3 setHSVT = convert2HSV(swatchColours[0]);
		setHSVT.y *= setHSVT.z;
		setHSVT.z = airTrailValue;
		PlayerManager.Inst.trailCols[0] = convert2RGB(setHSVT);
		setHSVT = convert2HSV(swatchColours[1]);
		setHSVT.y *= setHSVT.z;
		setHSVT.z = airTrailValue;
		PlayerManager.Inst.trailCols[1] = convert2RGB(setHSVT);
		setHSVT = convert2HSV(swatchColours[2]);
		setHSVT.y *= setHSVT.z;
		setHSVT.z = airTrailValue;
		PlayerManager.Inst.trailCols[2] = convert2RGB(setHSVT);
		
		checkForSuit();
	}
	
	void checkForSuit() { //if both suit colours are black, use the custom suit texture
		// The texture is swapped only when either material differs, and the colours are set every
		// call. The second condition is the exact negation of the first, so one of the two
		// branches always runs.
		if (swatchColours[0] == Color.black && swatchColours[1] == Color.black) {
			if (PlayerManager.Inst.suitPriMat.GetTexture("_MainTex") != PlayerManager.Inst.suitPlayerTex || 
				PlayerManager.Inst.suitSecMat.GetTexture("_MainTex") != PlayerManager.Inst.suitPlayerTex) {
				PlayerManager.Inst.suitPriMat.SetTexture("_MainTex", PlayerManager.Inst.suitPlayerTex);
				PlayerManager.Inst.suitSecMat.SetTexture("_MainTex", PlayerManager.Inst.suitPlayerTex);
			}
			PlayerManager.Inst.suitPriMat.SetColor("_Color",Color.white);
			PlayerManager.Inst.suitPriMat.SetColor("_SpecTint",Color.black);
			PlayerManager.Inst.suitSecMat.SetColor("_Color",Color.white);
			PlayerManager.Inst.suitSecMat.SetColor("_SpecTint",Color.black);
		}
		else if (swatchColours[0] != Color.black || swatchColours[1] != Color.black) {
			if (PlayerManager.Inst.suitPriMat.GetTexture("_MainTex") != PlayerManager.Inst.basePlayerTex || 
				PlayerManager.Inst.suitSecMat.GetTexture("_MainTex") != PlayerManager.Inst.basePlayerTex) {
				PlayerManager.Inst.suitPriMat.SetTexture("_MainTex", PlayerManager.Inst.basePlayerTex);
				PlayerManager.Inst.suitSecMat.SetTexture("_MainTex", PlayerManager.Inst.basePlayerTex);
			}
			PlayerManager.Inst.suitPriMat.SetColor("_Color",swatchColours[0]);
			PlayerManager.Inst.suitPriMat.SetColor("_SpecTint",swatchColours[0]);
			PlayerManager.Inst.suitSecMat.SetColor("_Color",swatchColours[1]);
			PlayerManager.Inst.suitSecMat.SetColor("_SpecTint",swatchColours[1]);
		}
	}

	/// <summary>
	/// Advances the HUD timer in tenths of a second. deltaTime × 10 builds up, and once it passes 1
	/// the rounded tenths are added to milliseconds and carried into seconds, by counting down in
	/// challenge mode or up in free mode. For example, a 0.12 s frame adds 1.2, giving 1 tenth and
	/// leaving 0.2. Nothing advances once timeTopped is set.
	/// </summary>
	void timerAction() {
		millisecondTimer += Time.deltaTime * 10;
		if (millisecondTimer > 1 && !timeTopped) {
			int roundM = Mathf.RoundToInt(millisecondTimer);
			milliseconds += roundM;
			millisecondTimer -= roundM;
			
			// The loop ends because each call takes off 10, or, once time ends, sets milliseconds
			// to 0 or 9 and sets timeEnd.
			while (milliseconds > 9 && !timeEnd) {
				if (timerCountDown) {
					removeFromTimer();
				}
				else {
					addToTimer();
				}
			}
			if (!GameFlowManager.Inst.freeMode) { //check countdown in challenge mode
				countdownAction();
			}
			
			if (timerCountDown) {
				// Counting down, the tenths digit shows 9 minus the elapsed tenths.
				timerImgs[4].sprite = timerNums[9 - milliseconds];
			}
			else if (!timeTopped) {
				timerImgs[4].sprite = timerNums[milliseconds];
			}
			if (timeEnd) {
				PlayerManager.Inst.timeEnd = true;
			}
		}
	}
	
	/// <summary>
	/// Counts up one second. At 600 s in total it holds at 9:59.9 and sets timeTopped, which stops
	/// timerAction. Minute and second digits are split into tens and units for their images.
	/// </summary>
	void addToTimer() {
		seconds++;
		if (minutes * 60 + seconds >= 600) {
			minutes = 9;
			seconds = 59;
			milliseconds = 9;
			timerImgs[4].sprite = timerNums[milliseconds];
			timeTopped = true;
		}
		if (minutes * 60 + seconds == MapManager.Inst.currentWinTime && !GameFlowManager.Inst.freeMode) {
			timeEnd = true;
		}
		
		if (seconds > 59) {
			minutes++;
			// Integer division already floors, so 12 minutes gives tens 1 and units 2.
			int minuteT = Mathf.FloorToInt(minutes/10);
			int minuteB = minutes - minuteT * 10;
			timerImgs[0].sprite = timerNums[minuteT];
			timerImgs[1].sprite = timerNums[minuteB];
			seconds = 0;
			if (timeEnd) {
				seconds = 99;
			}
		}
		int secondT = Mathf.FloorToInt(seconds/10);
		int secondB = seconds - secondT * 10;
		timerImgs[2].sprite = timerNums[secondT];
		timerImgs[3].sprite = timerNums[secondB];
		
		milliseconds -= 10;
		if (timeEnd) {
			milliseconds = 0;
		}
	}
	
	/// <summary>
	/// Counts down one second and borrows a minute below 0. Going below 0:00 clamps to 0:00 and
	/// sets timeEnd. Milliseconds is set to 9 so the display shows 9 - 9 = 0 tenths.
	/// </summary>
	void removeFromTimer() {
		seconds--;
		if (seconds < 0) {
			minutes--;
			if (minutes < 0) {
				minutes = 0;
				timeEnd = true;
			}
			int minuteT = Mathf.FloorToInt(minutes/10);
			int minuteB = minutes - minuteT * 10;
			timerImgs[0].sprite = timerNums[minuteT];
			timerImgs[1].sprite = timerNums[minuteB];
			seconds = 59;
			if (timeEnd) {
				seconds = 0;
			}
		}
		int secondT = Mathf.FloorToInt(seconds/10);
		int secondB = seconds - secondT * 10;
		timerImgs[2].sprite = timerNums[secondT];
		timerImgs[3].sprite = timerNums[secondB];
		
		milliseconds -= 10;
		if (timeEnd) { //lose if time runs out
			milliseconds = 9;
		}
	}
	
	/// <summary>
	/// Countdown mode starts from currentWinTime. For example, 95 becomes 1 min 35 s, shown as 0,
	/// 1, 3, 5 with tenths 9 - 9 = 0. Count-up starts at zero. The first minute digit is hidden in
	/// both modes.
	/// </summary>
	void resetTimer() {
		timeEnd = false;
		if (timerCountDown) {
			int counter = MapManager.Inst.currentWinTime;
			
			minutes = Mathf.FloorToInt(counter/60);
			seconds = counter - minutes * 60;
			milliseconds = 9;
			int minuteT = Mathf.FloorToInt(minutes/10);
			int minuteB = minutes - minuteT * 10;
			timerImgs[0].enabled = false;
			timerImgs[0].sprite = timerNums[minuteT];
			timerImgs[1].sprite = timerNums[minuteB];
			int secondT = Mathf.FloorToInt(seconds/10);
			int secondB = seconds - secondT * 10;
			timerImgs[2].sprite = timerNums[secondT];
			timerImgs[3].sprite = timerNums[secondB];
			
			timerImgs[4].sprite = timerNums[9 - milliseconds];
		}
		else {
			minutes = 0;
			seconds = 0;
			milliseconds = 0;
			timerImgs[0].enabled = false;
			timerImgs[0].sprite = timerNums[0];
			timerImgs[1].sprite = timerNums[0];
			timerImgs[2].sprite = timerNums[0];
			timerImgs[3].sprite = timerNums[0];
			timerImgs[4].sprite = timerNums[0];
		}
	}
	
	void countdownAction() {
		// Shows 3, 2, 1 and 0 with a sound over the last seconds: in countdown mode at 3 to 0
		// remaining, and in count-up mode at currentWinTime minus 4 to minus 1 elapsed. A flag per
		// number makes each play once, even though this runs every tenth. Each step first stops
		// and hides the previous number. Showing 3 clears the later flags so the sequence can run
		// again.
		if ((timerCountDown && (minutes * 60 + seconds) == 3) || (!timerCountDown && (minutes * 60 + seconds) == MapManager.Inst.currentWinTime - 4)) {
			if (!countdown3) {
				countdown2 = false;
				countdown1 = false;
				countdown0 = false;
				countdownImg.enabled = true;
				countdownImg.sprite = countdownNums[3];
				countdownAnim.Play("countdown");
				countdown3 = true;
				AudioManager.Inst.playPrioritySound(27);
			}
		}
		if ((timerCountDown && (minutes * 60 + seconds) == 2) || (!timerCountDown && (minutes * 60 + seconds) == MapManager.Inst.currentWinTime - 3)) {
			if (countdown3) {
				countdownAnim.Stop();
				countdownCG.alpha = 0;
				countdown3 = false;
			}
			if (!countdown2) {
				countdownImg.sprite = countdownNums[2];
				countdownAnim.Play("countdown");
				countdown2 = true;
				AudioManager.Inst.playPrioritySound(28);
			}
		}
		else if ((timerCountDown && (minutes * 60 + seconds) == 1) || (!timerCountDown && (minutes * 60 + seconds) == MapManager.Inst.currentWinTime - 2)) {
			if (countdown2) {
				countdownAnim.Stop();
				countdownCG.alpha = 0;
				countdown2 = false;
			}
			if (!countdown1) {
				countdownImg.sprite = countdownNums[1];
				countdownAnim.Play("countdown");
				countdown1 = true;
				AudioManager.Inst.playPrioritySound(29);
			}
		}
		else if ((timerCountDown && (minutes * 60 + seconds) == 0) || (!timerCountDown && (minutes * 60 + seconds) == MapManager.Inst.currentWinTime - 1)) {
			if (countdown1) {
				countdownAnim.Stop();
				countdownCG.alpha = 0;
				countdown1 = false;
			}
			if (!countdown0) {
				countdownImg.sprite = countdownNums[0];
				countdownAnim.Play("countdown");
				countdown0 = true;
				AudioManager.Inst.playPrioritySound(30);
			}
		}
	}

	void progressLevel() {
		// Lit pips are floor(height / fullHeight × pip count). For example, fullHeight 100, 10
		// pips and y 47 light 4.
		progress = Mathf.FloorToInt(progressJoint.position.y / fullHeight * progressImgs.Length);
		if (!oxygenON) {
			if (progressJoint.position.y > oxygenHeight) {
				activateOxygen();
			}
		}
		if (oxygenON) {
			// Dropping back below the oxygen line turns the meter off, unless unconsciousness is
			// permanent and the player is unconscious.
			if (progressJoint.position.y <= oxygenHeight) {
				if (!PlayerManager.Inst.permanentUncon || (PlayerManager.Inst.permanentUncon && !PlayerManager.Inst.unconscious)) {
					deactivateOxygen();
					if (PlayerManager.Inst.unconscious) {
						PlayerManager.Inst.unconscious = false;
					}
					AudioManager.Inst.noIncoming = false;
				}
			}
		}
		if (progress != lastProgess) {
			for (int i = 0; i < progressImgs.Length; i++) {
				if (i >= progress) {
					progressImgs[i].sprite = progressPips[0];
				}
				else {
					progressImgs[i].sprite = progressPips[1];
				}
			}
			lastProgess = progress;
		}
	}
	
	public void resetProgress() {
		// fullHeight is section height times section count, and the oxygen zone starts
		// oxygenDistFromTop below the top. This must run before progressLevel divides by
		// fullHeight.
		fullHeight = EnvMaker.Inst.towerSectionHeight * GameFlowManager.Inst.towerHeight;
		oxygenHeight = fullHeight - GameFlowManager.Inst.oxygenDistFromTop;
		progress = 0;
		for (int i = 0; i < progressImgs.Length; i++) {
			progressImgs[i].sprite = progressPips[0];
		}
	}
	
	/// <summary>
	/// Takes one pip each oxygenTime seconds. Reaching 0 makes the player unconscious and swaps in
	/// the unconscious title. Each change plays one of three warning sounds and redraws the pips:
	/// empty above the count, and full pips change sprite at 6 or fewer and again at 2 or fewer.
	/// </summary>
	void oxygenLevel() {
		oxygenTimer += Time.deltaTime;
		float oxygenTime = GameFlowManager.Inst.oxygenTime;
		if (oxygenTimer > oxygenTime) {
			oxygenTimer -= oxygenTime;
			oxygen--;
			if (oxygen <= 0) {
				oxygen = 0;
				PlayerManager.Inst.unconscious = true;
				oxygenTitle.enabled = false;
				unconsciousTitle.enabled = true;
				unconAnim.enabled = true;
				unconAnim.Play();
			}
		}
		if (oxygen != lastOxygen) {
			if (oxygen <= 2) {
				AudioManager.Inst.playPrioritySound(16);
			}
			else if (oxygen <= 6) {
				AudioManager.Inst.playPrioritySound(15);
			}
			else {
				AudioManager.Inst.playPrioritySound(14);
			}
			for (int i = 0; i < oxygenImgs.Length; i++) {
				if (i >= oxygen) {
					oxygenImgs[i].sprite = oxygenPips[0];
				}
				else if (i < oxygen) {
					oxygenImgs[i].sprite = oxygenPips[1];
					if (oxygen <= 6) {
						oxygenImgs[i].sprite = oxygenPips[2];
					}
					if (oxygen <= 2) {
						oxygenImgs[i].sprite = oxygenPips[3];
					}
				}
			}
			lastOxygen = oxygen;
		}
	}
	
	void activateOxygen() { //turn on
		resetOxygen();
		oxygenGrp.SetActive(true);
		oxygenON = true;
		
		// Only the first time, as set by StatsManager.firstOxygen, the help image shows and the
		// game pauses, with the current state saved in pauseState for resuming.
		if (StatsManager.Inst.firstOxygen) {
			StatsManager.Inst.firstOxygen = false;
			oxygenNUF.enabled = true;
			NUFOn = true;
			ButtonManager.Inst.pauseAnim.Play();
			GameFlowManager.Inst.pauseState = GameFlowManager.Inst.gameState;
			GameFlowManager.Inst.gameState = GameFlowManager.gameStates.paused;
		}
	}
	
	void deactivateOxygen() { //turn off	
		if (PlayerManager.Inst.unconscious) {
			PlayerManager.Inst.unconscious = false;
		}
		resetOxygen();
		oxygenON = false;
	}
	
	void resetOxygen() {//full and off
		unconAnim.Stop();
		unconAnim.enabled = false;
		unconsciousTitle.enabled = false;
		oxygenTitle.enabled = true;
		oxygenGrp.SetActive(false);
		// A full meter has one unit per pip image.
		oxygen = oxygenImgs.Length;
		for (int i = 0; i < oxygenImgs.Length; i++) {
			oxygenImgs[i].sprite = oxygenPips[1];
		}
		oxygenTimer = 0;
	}
	
	/// <summary>
	/// When the count changes it is clamped to the image count. A gain enables every image up to
	/// the count and plays the acquire clip on the newest. A loss plays the used clip on the one
	/// just lost. Each frame the newest bonus wobbles while the player moves and stops when still,
	/// lower ones stop wobbling, and images above the count hide only after their clip ends, so the
	/// used clip plays out.
	/// </summary>
	void jumpBonusesLevel() {
		if (jumpBonuses != lastJumpBonuses) {
			if (jumpBonuses > jumpBonusImgs.Length) {
				jumpBonuses = jumpBonusImgs.Length;
			} 
			if (jumpBonuses < 0) {
				jumpBonuses = 0;
			}
			if (jumpBonuses > lastJumpBonuses) { //acquire new bonus
				for (int i = 0; i < jumpBonuses; i++) {
					jumpBonusImgs[i].enabled = true;
				}
				jumpBonusAnims[jumpBonuses - 1].Play("bonusAcquire");
			}
			else if (lastJumpBonuses > 0 && jumpBonuses < lastJumpBonuses) { //use bonus
				jumpBonusImgs[lastJumpBonuses - 1].transform.localEulerAngles = Vector3.zero;
				jumpBonusAnims[lastJumpBonuses - 1].Play("bonusUsed");
			}
			
			// The first change of the count, gain or loss, shows the bonus help once, unless
			// another help image is already up.
			if (StatsManager.Inst.firstBonus && !NUFOn) {
				StatsManager.Inst.firstBonus = false;
				bonusNUF.enabled = true;
				NUFOn = true;
				ButtonManager.Inst.pauseAnim.Play();
				GameFlowManager.Inst.pauseState = GameFlowManager.Inst.gameState;
				GameFlowManager.Inst.gameState = GameFlowManager.gameStates.paused;
			}
			
			lastJumpBonuses = jumpBonuses;
		}
		
		if (jumpBonuses > 0 && PlayerManager.Inst.inMotion && !jumpBonusAnims[jumpBonuses - 1].isPlaying) {
			jumpBonusAnims[jumpBonuses - 1].Play("bonusWobble");
		}
		else if (jumpBonuses > 0 && !PlayerManager.Inst.inMotion && jumpBonusAnims[jumpBonuses - 1].IsPlaying("bonusWobble")) {
			jumpBonusAnims[jumpBonuses - 1].Stop();
			jumpBonusImgs[jumpBonuses - 1].transform.localEulerAngles = Vector3.zero;
		}
		
		for (int i = 0; i < jumpBonusImgs.Length; i++) {
			if (i < jumpBonuses - 1 && jumpBonusAnims[i].IsPlaying("bonusWobble")) {
				jumpBonusAnims[i].Stop();
				jumpBonusImgs[i].transform.localEulerAngles = Vector3.zero;
			}
			else if (i >= jumpBonuses && !jumpBonusAnims[i].isPlaying) {
				jumpBonusImgs[i].enabled = false;
			}
		}
	}
	
	void resetJumpBonuses() {
		for (int i = 0; i < jumpBonusImgs.Length; i++) {
			jumpBonusImgs[i].enabled = false;
			jumpBonusAnims[i].Stop();
		}
		lastJumpBonuses = 0;
	}
	
	public void resetInGameUI() {
		briefcase.enabled = false;
		resetProgress();
		resetOxygen();
		resetJumpBonuses();
	}
	
	/// <summary>
	/// Capture happens in LateUpdate on this frame, and the hidden objects come back on the next.
	/// </summary>
	public void screenshot() {
		for (int i = 0; i < disableForSS.Length; i++) {
			disableForSS[i].SetActive(false);
		}
		takeScreenshot = true;
	}
	
	
	public void startSwipe(Vector2 startPos) {
		swipeStart = new Vector3(startPos.x,startPos.y);
	}
	
	/// <summary>
	/// The end is the start plus the swipe deltas, then both points are shifted down by
	/// swipeYOffset and multiplied by the in-game canvas size, so the inputs are treated as
	/// fractions of it. For example, on a 720×1280 canvas a start of (0.5, 0.3) with offset 0.1
	/// maps to (360, 256).
	/// </summary>
	public void endSwipe(float distY, float diffX) {
		swipeEnd = swipeStart + new Vector3(diffX, distY,0);
		swipeStart = new Vector3(swipeStart.x  * UIXform.sizeDelta.x,(swipeStart.y - swipeYOffset) * UIXform.sizeDelta.y,0);
		swipeEnd = new Vector3(swipeEnd.x * UIXform.sizeDelta.x,(swipeEnd.y - swipeYOffset) * UIXform.sizeDelta.y,0);
	}
	
	/// <summary>
	/// Builds a quad from vertices either side of the start and end, offset by swipeWidth along x
	/// only. A vertical swipe becomes a band 2 × swipeWidth wide, while a purely horizontal one has
	/// no area. The mesh goes to the CanvasRenderer and the fade restarts. swipeClear lets the main
	/// menu clear it later.
	/// </summary>
	void drawSwipe() {
		swipeMeshVerts[0] = swipeStart + new Vector3(swipeWidth,0,0);
		swipeMeshVerts[1] = swipeStart - new Vector3(swipeWidth,0,0);
		swipeMeshVerts[2] = swipeEnd - new Vector3(swipeWidth,0,0);
		swipeMeshVerts[3] = swipeEnd + new Vector3(swipeWidth,0,0);
		swipeMeshNormals[0] = new Vector3(0,0,-1);
		swipeMeshNormals[1] = new Vector3(0,0,-1);
		swipeMeshNormals[2] = new Vector3(0,0,-1);
		swipeMeshNormals[3] = new Vector3(0,0,-1);
		
		swipeMesh.Clear();
		swipeMesh.vertices = swipeMeshVerts;
		swipeMesh.normals = swipeMeshNormals;
		swipeMesh.triangles = swipeMeshTris;
		swipeMesh.uv = swipeMeshUVs;
		swipeMesh.RecalculateNormals();
		swipeMesh.RecalculateBounds();
		
		swipeCR.Clear();
		swipeCR.SetMaterial(swipeMat,null);
		swipeCR.SetMesh(swipeMesh);
		
		swipeAnim["swipeFade"].time = 0;
		swipeAnim.Play();
		swipeClear = true;
	}
	
	/// <summary>
	/// Reads three options and writes defaults when they are missing. setMode 0 is challenge and
	/// any other value is free; the default is challenge, and the token group shows only in
	/// challenge. showSwipe defaults to off. newUser defaults to on.
	/// </summary>
	void getPrefs() {
		useUnswippable = false;
		unswippable.SetActive(false);
		timerCountDown = false;
		
		if (PlayerPrefs.HasKey("setMode")) {
			int setMode = PlayerPrefs.GetInt("setMode");
			if (setMode == 0) { //challenge
				GameFlowManager.Inst.freeMode = false;
				challengeHL.color = HLColour;
				freeHL.color = Color.black;
				tokensGrp.SetActive(true);
			}
			else { //free
				GameFlowManager.Inst.freeMode = true;
				freeHL.color = HLColour;
				challengeHL.color = Color.black;
				tokensGrp.SetActive(false);
			}
		}
		else {
			GameFlowManager.Inst.freeMode = false;
			challengeHL.color = HLColour;
			freeHL.color = Color.black;
			tokensGrp.SetActive(true);
			PlayerPrefs.SetInt("setMode", 0);
		}
		if (PlayerPrefs.HasKey("showSwipe")) {
			int setShowSwipe = PlayerPrefs.GetInt("showSwipe");
			if (setShowSwipe == 0) { //dont show swipe
				drawSwipeOff.enabled = true;
				showSwipe = false;
			}
			else { //show swipe
				drawSwipeOff.enabled = false;
				showSwipe = true;
			}
		}
		else {
			drawSwipeOff.enabled = true;
			showSwipe = false;
			PlayerPrefs.SetInt("showSwipe", 0);
		}
		
		if (PlayerPrefs.HasKey("newUser")) {
			int setNewUser = PlayerPrefs.GetInt("newUser");
			if (setNewUser == 0) { //dont show new user help
				newUserOff.enabled = true;
				doNUF = false;
			}
			else { //show new user help
				newUserOff.enabled = false;
				doNUF = true;
			}
		}
		else {
			newUserOff.enabled = false;
			doNUF = true;
			PlayerPrefs.SetInt("newUser", 1);
		}
	}
	
	/// <summary>
	/// Setup for the launching state: prefs, swatches, tokens, layout sized from the canvas width,
	/// every canvas hidden except title and main, title animations started and the top-stat panel
	/// coloured by mode.
	/// </summary>
	void launchState() {
		if (!launched) {
			getPrefs();
			titleUI.enabled = true;
			mainUI.enabled = true;
			// The sliders get the screen width in canvas units minus 120, and the top stats are
			// split into two halves of that width.
			float canvasWidth = Screen.width/mainUI.scaleFactor;
			// For example, Screen.width 1080 at scaleFactor 1.5 gives 720, so sliderRange is 600
			// and each half is 360.
			float halfCanvasWidth = canvasWidth/2;
			// Integer division, so a sliderSize of 25 gives 12.
			halfSliderSize = sliderSize/2;
			lastSliderX = new float[]{-1,-1,-1};
			getSwatchColour("priColour",0);
			getSwatchColour("secColour",1);
			getSwatchColour("fleshColour",2);
			activeColour = 0;
			changeTokens();
			sSText.text = string.Empty;
			// -1 here, with lastSliderX at -1, forces changeColours to load the active swatch and
			// redraw the sliders on its first options frame.
			lastActiveColour = -1;
			progressJoint = PlayerManager.Inst.followJoint;
			sliderRange = canvasWidth - (120);
			
			leftBG.offsetMax = new Vector2(-canvasWidth * 0.39f,390);
			leftBG.offsetMin = new Vector2(0,-40);
			topStats[0].sizeDelta = new Vector2(halfCanvasWidth,0);
			topStats[1].sizeDelta = new Vector2(halfCanvasWidth,0);
			topStats[2].offsetMax = new Vector2(canvasWidth,topStats[2].offsetMax.y);
			topStats[2].offsetMin = new Vector2(halfCanvasWidth,topStats[2].offsetMin.y);
			topStats[3].offsetMax = new Vector2(canvasWidth,topStats[3].offsetMax.y);
			topStats[3].offsetMin = new Vector2(halfCanvasWidth,topStats[3].offsetMin.y);
			
			optionsUI.enabled = false;
			statsDisplay.SetActive(true);
			makingCanvas.enabled = false;
			screenOverlay.color = mapOvrColor;
			screenOverlay.enabled = false;
			redoAdImg.enabled = false;
			redoTokenImg.enabled = false;
			redoFreeImg.enabled = false;
			unlockImg.enabled = false;
			blankImg.enabled = true;
			optionsOvrImg.enabled = false;
			screenBG.enabled = true;
			screenFlick.enabled = false;
			inGameUI.enabled = false;
			pauseUI.enabled = false;
			transitionCanvas.enabled = false;
			beginNUF.enabled = false;
			bonusNUF.enabled = false;
			
			checkForSuit();
			PlayerManager.Inst.fleshMats[0].SetColor("_Color",swatchColours[2]);
			PlayerManager.Inst.fleshMats[1].SetColor("_Color",swatchColours[2]);
			
			titleTimer = 0;
			doneTitle = false;
			titleAnim.Play();
			titleBGAnim.Play();
			topLight.sprite = topLightOnOff[0];
			if (GameFlowManager.Inst.freeMode) {
				topStatBG.color = topStatInactiveCol;
				topStatActive = false;
			}
			else {
				topStatBG.color = topStatActiveCol;
				topStatActive = true;
			}
			launched = true;
		}
	}
	
	/// <summary>
	/// Per-frame menu work: a randomly flickering top light, the screen-flick timeout, clearing a
	/// leftover swipe, refreshing tokens, canvas visibility, redo and unlock buttons, the tower
	/// time label, typing the stats, the open and close edges of options, and the colour editor.
	/// </summary>
	void mainMenuState() {
		if (blankImg.enabled) {
			blankImg.enabled = false;
		}
		
		
		topLightTimer += Time.deltaTime;
		// Every topLightTime the light is redrawn on or off with even odds.
		if (topLightTimer > topLightTime) {
			int roll = UnityEngine.Random.Range(0,100);
			if (roll < 50) {
				topLight.sprite = topLightOnOff[0];
			}
			else {
				topLight.sprite = topLightOnOff[1];
			}
			topLightTimer -= topLightTime;
		}
		if (screenFlick.enabled) {
			flickTimer += Time.deltaTime;
			if (flickTimer > flickTime) {
				screenFlick.enabled = false;
				flickTimer = 0;
			}
		}
		
		if (swipeClear) {
			swipeAnim.Stop();
			swipeMesh.Clear();
			swipeCR.Clear();
			swipeClear = false;
		}
		
		if (lastTokens != redoTokens) {
			changeTokens();
		}
		
		if (!mainUI.enabled) {
			mainUI.enabled = true;
		}
		if (titleUI.enabled) {
			titleUI.enabled = false;
		}
		if (screenBG.enabled) {
			screenBG.enabled = false;
		}
		if (inGameUI.enabled) {
			inGameUI.enabled = false;
		}
		if (pauseUI.enabled) {
			pauseUI.enabled = false;
		}
		if (countdownImg.enabled) {
			countdownImg.enabled = false;
		}
		if (!optionsON && !screenOverlay.enabled) {
			screenOverlay.enabled = true;
		}
		if (!goON) {
			goON = true;
		}
		
		// Redo buttons show only in challenge mode on a redo site. The token button needs tokens,
		// and the free button shows only while the first tile is not open. None of them change
		// during a transition.
		if (!GameFlowManager.Inst.freeMode && redoSite && !transitionON) {
			if (!redoAdImg.enabled) {
				redoAdImg.enabled = true;
			}
			if (redoTokens == 0 && redoTokenImg.enabled) {
				redoTokenImg.enabled = false;
			}
			else if (redoTokens > 0 && !redoTokenImg.enabled) {
				redoTokenImg.enabled = true;
			}
			if (!redoFreeImg.enabled && !MapManager.Inst.openFirstTile) {
				redoFreeImg.enabled = true;
			}
			else if (redoFreeImg.enabled && MapManager.Inst.openFirstTile) {
				redoFreeImg.enabled = false;
			}
		}
		else if (!redoSite || GameFlowManager.Inst.freeMode) {
			if (!transitionON && redoAdImg.enabled){
				redoAdImg.enabled = false;
				redoTokenImg.enabled = false;
				redoFreeImg.enabled = false;
			}
		}
		
		if (GameFlowManager.Inst.freeMode && lockedSite && !transitionON && !unlockImg.enabled) {
			unlockImg.enabled = true;
		}
		else if (!lockedSite || !GameFlowManager.Inst.freeMode) {
			if (!transitionON && unlockImg.enabled) {
				unlockImg.enabled = false;
			}
		}
		
		if (!transitionON) {
			// The label follows hex 0's centre as projected by the map camera, raised by a
			// fraction of the screen height.
			Vector3 towerTimePos = MapManager.Inst.mapCamera.WorldToScreenPoint(MapManager.Inst.hexes[0].centre);
			towerTimePos = new Vector3(towerTimePos.x, towerTimePos.y + towerTimeOffsetY * Screen.height,0);
			towerTimeXform.position = towerTimePos;
			if (!optionsON) {
				if (hasBonus) {
					hasBonusImg.enabled = true;
				}
				else {
					hasBonusImg.enabled = false;
				}
				//update top display
				if (topStatActive && !MapManager.Inst.pendingWin && !MapManager.Inst.pendingLoss) {
					if (!printedStat[1]) {
						printTopStat(1);
					}
					if (!printedStat[2]) {
						printTopStat(2);
					}
					if (!printedStat[3]) {
						printTopStat(3);
					}
					if (!printedStat[4]) {
						printTopStat(4);
					}
				}
				scrollStats();
			}
		}
		
		// optionsON is set from outside this class. Comparing it with optionsUI.enabled finds the
		// frame it changes, so each block runs once per open or close.
		if(optionsON && !optionsUI.enabled) {
			screenOverlay.enabled = false;
			screenFlick.enabled = true;
			towerTimeText.enabled = false;
			hasBonusImg.enabled = false;
			statsDisplay.SetActive(false);
			screenOverlay.color = optionsOvrColor;
			optionsButton.color = selectedColour;
			optionsUI.enabled = true;
			optionsOvrImg.enabled = true;
			checkForSuit();
			PlayerManager.Inst.fleshMats[0].SetColor("_Color",swatchColours[2]);
			PlayerManager.Inst.fleshMats[1].SetColor("_Color",swatchColours[2]);
		}
		else if (!optionsON && optionsUI.enabled) {
			screenFlick.enabled = true;
			towerTimeText.enabled = true;
			if (hasBonus) {
				hasBonusImg.enabled = true;
			}
			statsDisplay.SetActive(true);
			screenOverlay.color = mapOvrColor;
			optionsButton.color = Color.white;
			optionsOvrImg.enabled = false;
			optionsUI.enabled = false;
			
			// The mode may have changed in options. Free mode blanks and greys the top stats.
			// Challenge mode clears them and resets slot state so printTopStat types them fresh.
			if (GameFlowManager.Inst.freeMode && topStatActive) {
				topStatBG.color = topStatInactiveCol;
				for (int i = 1; i < statNameTs.Length; i++) {
					statNameTs[i].text = string.Empty;
					statValueTs[i].text = string.Empty;
				}
				topStatActive = false;
			}
			else if (!GameFlowManager.Inst.freeMode && !topStatActive) {
				topStatBG.color = topStatActiveCol;
				for (int i = 1; i < statNameTs.Length; i++) {
					statNameTs[i].text = string.Empty;
					statValueTs[i].text = string.Empty;
					printedStat[i] = false;
					gotStat[i] = false;
					statFading[i] = false;
					statDisplayTimer[i] = 0;
				}
				topStatActive = true;
			}
		}
		if (optionsON) {
			changeColours(); //for changing and updating colours in menu
		}
	}
	
	void playingState() {
		// First playing frame after making: challenge mode counts down and makes unconsciousness
		// permanent, and free mode counts up. doNUF arms the three help flags once and saves
		// newUser as 0, so the help shows on this run only.
		if (startGame) {
			if (GameFlowManager.Inst.freeMode) {
				PlayerManager.Inst.permanentUncon = false;
				timerCountDown = false;
			}
			else {
				PlayerManager.Inst.permanentUncon = true;
				timerCountDown = true;
			}
			timeTopped = false;
			resetTimer();
			makingCanvas.enabled = false;
			currentScan = scanStart;
			pauseUI.enabled = false;
			inGameUI.enabled = true;
			startGame = false;
			
			useWinMessage = false;
			useLossMessage = false;
			useAbandonMessage = false;
			
			goScroll.SetActive(true);
			goImgAnim.Play();
			AudioManager.Inst.playPrioritySound(31);
			
			if (doNUF) {
				StatsManager.Inst.firstGo = true;
				StatsManager.Inst.firstBonus = true;
				StatsManager.Inst.firstOxygen = true;
				newUserOff.enabled = true;
				doNUF = false;
				PlayerPrefs.SetInt("newUser", 0);
			}
		}
		if (goON && !goImgAnim.isPlaying) {
			goScroll.SetActive(false);
			goON = false;
		}
		if (!transitionON) {
			// pauseON still being set means the game is coming out of pause. This clears help
			// images, restores the clip speeds pausedState froze and restarts the swipe fade at
			// its saved time.
			if (pauseON) {
				if (NUFOn) {
					if (beginNUF.enabled) {
						beginNUF.enabled = false;
					}
					if (bonusNUF.enabled) {
						bonusNUF.enabled = false;
					}
					if (oxygenNUF.enabled) {
						oxygenNUF.enabled = false;
					}
					NUFOn = false;
				}
				if (unconAnim.enabled) {
					unconAnim.Play();
				}
				for (int i = 0; i < jumpBonusAnims.Length; i ++) {
					jumpBonusAnims[i]["bonusAcquire"].speed = 1;
					jumpBonusAnims[i]["bonusUsed"].speed = 1;
					jumpBonusAnims[i]["bonusWobble"].speed = 1;
				}
				if (resumeSwipe != 0) {
					swipeAnim["swipeFade"].time = resumeSwipe;
					swipeAnim.Play();
				}
				pauseUI.enabled = false;
				pauseON = false;
			}
			
			progressLevel();
			if (showSwipe && PlayerManager.Inst.underForce) {
				drawSwipe();
				PlayerManager.Inst.underForce = false;
			}
			
			jumpBonusesLevel();
			
			// The timer and oxygen start only after the player's first jump and stop once time
			// ends. When time ends or the player is unconscious, the wobble is stopped instead.
			if (!timeEnd && !PlayerManager.Inst.firstJump) {
				timerAction();
				if (oxygenON) {
					oxygenLevel();
				}
			}
			else if (timeEnd || PlayerManager.Inst.unconscious) {
				if (jumpBonuses > 0 && jumpBonusAnims[jumpBonuses - 1].IsPlaying("bonusWobble")) {
					jumpBonusAnims[jumpBonuses - 1].Stop();
					jumpBonusImgs[jumpBonuses - 1].transform.localEulerAngles = Vector3.zero;
				}
			}
			
			// The scanline offset scrolls from scanStart down to scanEnd and wraps.
			currentScan -= Time.deltaTime * scanSpeed;
			if (currentScan < scanEnd) {
				currentScan = scanStart;
			}
			scanlineMat.SetFloat("_ScanOffsetY",currentScan);

			// The first-go help pauses the game after this playing frame, saving the state to
			// resume.
			if (StatsManager.Inst.firstGo) {
				beginNUF.enabled = true;
				NUFOn = true;
				StatsManager.Inst.firstGo = false;
				ButtonManager.Inst.pauseAnim.Play();
				GameFlowManager.Inst.pauseState = GameFlowManager.Inst.gameState;
				GameFlowManager.Inst.gameState = GameFlowManager.gameStates.paused;
			}
		}
	}
	
	/// <summary>
	/// On the first paused frame, animations are frozen: the unconscious clip stops, bonus clip
	/// speeds go to 0, the swipe fade time is saved and the end fade is frozen. For a help pause
	/// the exit image hides and NUFTimer runs until NUFdone. playingState, or the winning branch of
	/// Update, undoes this.
	/// </summary>
	void pausedState() {
		if (!pauseON) {
			if (unconAnim.enabled) {
				unconAnim.Stop();
			}
			for (int i = 0; i < jumpBonusAnims.Length; i ++) {
				jumpBonusAnims[i]["bonusAcquire"].speed = 0;
				jumpBonusAnims[i]["bonusUsed"].speed = 0;
				jumpBonusAnims[i]["bonusWobble"].speed = 0;
			}
			if (swipeAnim.IsPlaying("swipeFade")) {
				resumeSwipe = swipeAnim["swipeFade"].time;
				swipeAnim.Stop();
			}
			else {
				resumeSwipe = 0;
			}
			if (fadeAnim.IsPlaying("transitionEndFade")) {
				fadeAnim["transitionEndFade"].speed = 0;
			}
			if (NUFOn) {
				exitImg.enabled = false;
				NUFdone = false;
				NUFTimer = 0;
			}
			else if (!exitImg.enabled) {
				exitImg.enabled = true;
			}
			pauseUI.enabled = true;
			
			pauseON = true;
		}
		if (NUFOn && !NUFdone) {
			NUFTimer += Time.deltaTime;
			if (NUFTimer > NUFTime) {
				NUFdone = true;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Fades are checked before the state handling below, so a midpoint state change takes
		// effect this frame.
		if (transitionON || endTransitionON) {
			checkTransition();
		}
		
		if (Input.GetKeyDown(KeyCode.J)) {
			takeScreenshot = true;
		}
		
		// Each branch tests instActive first, so GameFlowManager.Inst is not read before the frame
		// it is found non-null.
		if (!instActive && GameFlowManager.Inst != null) {
			instActive = true;
		}
		else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.launching) {
			launchState();
		}
		else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.title) {
			// The title shows for titleTime seconds, then a screen flick leads to the main menu.
			if (!doneTitle) {
				titleTimer += Time.deltaTime;
				if (titleTimer >= titleTime) {
					titleUI.enabled = false;
					screenFlick.enabled = true;
					screenBG.enabled = false;
					AudioManager.Inst.playPrioritySound(17);
					doneTitle = true;
					GameFlowManager.Inst.gameState = GameFlowManager.gameStates.mainMenu;
				}
			}
		}
		else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.mainMenu) {
			mainMenuState();
		}
		else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.making) {
			// While a level is being made, menus hide and startGame is armed for the first playing
			// frame.
			if (!makingCanvas.enabled) {
				makingCanvas.enabled = true;
			}
			if (mainUI.enabled) {
				mainUI.enabled = false;
			}
			if (optionsUI.enabled) {
				optionsUI.enabled = false;
			}
			if (titleUI.enabled) {
				titleUI.enabled = false;				
			}
			if (!startGame) {
				startGame = true;
			}
		}
		else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing) {
			playingState();
		}
		else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.winning) {
			// Winning keeps the scanline moving and undoes a pause, restoring the end fade to
			// normal speed.
			if (jumpBonuses > 0 && jumpBonusAnims[jumpBonuses - 1].IsPlaying("bonusWobble")) {
				jumpBonusAnims[jumpBonuses - 1].Stop();
				jumpBonusImgs[jumpBonuses - 1].transform.localEulerAngles = Vector3.zero;
			}
			
			currentScan -= Time.deltaTime * scanSpeed;
			if (currentScan < scanEnd) {
				currentScan = scanStart;
			}
			scanlineMat.SetFloat("_ScanOffsetY",currentScan);
			
			if (pauseON) {
				if (resumeSwipe != 0) {
					swipeAnim["swipeFade"].time = resumeSwipe;
					swipeAnim.Play();
				}
				if (fadeAnim.IsPlaying("transitionEndFade")) {
					fadeAnim["transitionEndFade"].speed = 1;
				}
				pauseUI.enabled = false;
				pauseON = false;
			}
		}
		else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.paused) {
			pausedState();
		}
		else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.reset) {
			pauseUI.enabled = false;
			
		}
	}
	
	void LateUpdate() {
		// The hidden objects come back on the frame after the capture, with the saved notice.
		if (afterScreenshot) {
			for (int i = 0; i < disableForSS.Length; i++) {
				disableForSS[i].SetActive(true);
			}
			sSText.text = "Screenshot saved";
			sSAnim.Play();
			afterScreenshot = false;
		}
		// Picks the first unused numbered file in persistentDataPath, starting at 1. The restore
		// block above runs first, so objects hidden for this capture come back only in the next
		// frame's LateUpdate. The J key sets takeScreenshot without hiding them.
		if (takeScreenshot) {
			screenshotNum = 1;
			saveName = Application.persistentDataPath + "/highriser_" + screenshotNum + ".png";
			while (File.Exists(saveName)) {
				screenshotNum += 1;
				saveName = Application.persistentDataPath + "/highriser_" + screenshotNum + ".png";
			}
			Application.CaptureScreenshot(saveName, screenshotSuperSize);
			takeScreenshot = false;
			afterScreenshot = true;
		}
	}
}
