/*
 * Drives the game through its states from one scene object: each frame Update compares gameState
 * with the state seen last frame, runs switchGameStates once for every change, then runs
 * checkGameStates to test whether the current state may advance. Booting waits until every manager
 * singleton exists, launching waits until each reports launched, and making waits for the
 * environment, the player and a free UI transition. Entering a state sets pendingState and side
 * effects such as screen sleep and an audio reset.
 */
#pragma warning disable CS0414

using UnityEngine;

public class GameFlowManager : MonoBehaviour {

	public static GameFlowManager Inst;

	//GAME
	public bool freeMode;
	public enum gameStates 
	{none,booting, launching, title, mainMenu, making, playing, paused, winning, reset}
	public gameStates gameState;
	public gameStates pendingState;
	public gameStates pauseState;
	public bool skipMenus;
	public bool erasePrefs;
	public bool useAds;

	[Header("GAME")]
	public int towerHeight;
	public int maxWinTime;
	public int winTimeRange;
	public int timeOverride;
	public float endAnimTimeSpeed;
	public int firstFreeAttempts;

	[Header("PLATFORMS")]
	public int fillColumnPer;
	public float bonusDistance;
	public int heightStaggering;
	public int numAlternates;
	public int alternatePercent;
	public int alternateSpread;
	public int alternateHeight;
	public int numClusters;
	public int clusterPercent;
	public int clusterSpread;
	public int clusterHeight;

	[Header("LEVELS")]
	public float oxygenTime;
	public float oxygenDistFromTop;

	gameStates lastGameState;

	void Awake () 
	{
		// Inst holds whichever instance woke last; InputManager waits for it to be non-null before
		// it does anything.
		Inst = this;
		if(erasePrefs)
			PlayerPrefs.DeleteAll();
		Application.targetFrameRate = 30;
		
		//GAME
		gameState = gameStates.booting;
		// none never equals booting, so the first Update sees a change and runs the booting entry
		// step.
		lastGameState = gameStates.none;
	}

	void OnApplicationPause()
	{
		// Only the playing state is paused, so a second call while already paused leaves
		// pauseState holding playing rather than paused.
		if(gameState == gameStates.playing)
		{
			// The state is kept so unpausing returns to it, as the pause button does.
			pauseState = gameState;
			gameState = gameStates.paused;
		}
	}

	bool checkInsts()
	{
		// Every singleton is checked with no early return, and the result is true only when all
		// nine are non-null.
		bool value = true;

		if(CameraManager.Inst == null)
			value = false;
		if(EnvMaker.Inst == null)
			value = false;
		if(InputManager.Inst == null)
			value = false;
		if(PlayerManager.Inst == null)
			value = false;
		if(UIManager.Inst == null)
			value = false;
		if(ButtonManager.Inst == null)
			value = false;
		if(AudioManager.Inst == null)
			value = false;
		if(MapManager.Inst == null)
			value = false;
		if(StatsManager.Inst == null)
			value = false;

		return value;
	}

	bool checkShared()
	{
		bool value = true;

		// Each Inst is dereferenced without a null check, so this must run only after checkInsts
		// has passed, which the booting-to-launching order ensures.
		if(!CameraManager.Inst.launched)
			value = false;
		if(!EnvMaker.Inst.launched)
			value = false;
		if(!InputManager.Inst.launched)
			value = false;
		if(!PlayerManager.Inst.launched)
			value = false;
		if(!UIManager.Inst.launched)
			value = false;
		if(!ButtonManager.Inst.launched)
			value = false;
		if(!AudioManager.Inst.launched)
			value = false;
		if(!MapManager.Inst.launched)
			value = false;
		if(!StatsManager.Inst.launched)
			value = false;

		return value;
	}

	void switchGameStates()
	{
		//BOOTING
		if(gameState == gameStates.booting)
			pendingState = gameStates.launching;
		//LAUNCHING
		else if(gameState == gameStates.launching)
			pendingState = gameStates.title;
		//TITLE
		else if(gameState == gameStates.title)
		{
			AudioManager.Inst.playPrioritySound(19);
			pendingState = gameStates.mainMenu;
		}
		//MAIN MENU
		else if(gameState == gameStates.mainMenu)
		{
			// Entering the main menu restores normal screen dimming, while playing and winning
			// keep the screen awake.
			Screen.sleepTimeout = SleepTimeout.SystemSetting;

			AudioManager.Inst.resetAudio();
			MapManager.Inst.zoomCam = false;
			// Clearing envMade makes the making state wait for the environment to be built again.
			EnvMaker.Inst.envMade = false;
			pendingState = gameStates.making;
		}
		//MAKING
		else if(gameState == gameStates.making)
		{
			// Cleared so the making state also waits for the player to report ready again.
			PlayerManager.Inst.playerReady = false;
			pendingState = gameStates.playing;
		}
		//PLAYING
		else if(gameState == gameStates.playing)
		{
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			pendingState = gameStates.mainMenu;
		}
		//PAUSED
		else if(gameState == gameStates.paused)
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		//WINNING
		else if(gameState == gameStates.winning)
		{
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			pendingState = gameStates.mainMenu;
		}
		//RESETTING
		else if(gameState == gameStates.reset)
		{

		}

		// Recording the state here limits each entry step to one run per change.
		lastGameState = gameState;
	}

	void checkGameStates()
	{
			//BOOTING
		if(gameState == gameStates.booting)
		{
			if(checkInsts())
				gameState = gameStates.launching;
		}
		//LAUNCHING
		else if(gameState == gameStates.launching)
		{
			if(checkShared())
			{
				if(skipMenus)
					gameState = gameStates.making;
				else
					gameState = gameStates.title;
			}
		}
		//TITLE
		else if(gameState == gameStates.title)
		{

		}
		//MAIN MENU
		else if(gameState == gameStates.mainMenu)
		{

		}
		//MAKING
		else if(gameState == gameStates.making)
		{
			// The transitionON test keeps doTransition from starting again while one is running;
			// nothing here moves gameState out of making.
			if(UIManager.Inst.transitionON == false && EnvMaker.Inst.envMade == true && PlayerManager.Inst.playerReady == true)
			{
				UIManager.Inst.doTransition();
			}
		}
		//PLAYING
		else if(gameState == gameStates.playing)
		{

		}
		//PAUSED
		else if(gameState == gameStates.paused)
		{

		}
		//RESETTING
		else if(gameState == gameStates.reset)
		{
			// Reset goes straight to playing with mainMenu as the pending state, without running
			// the making entry step.
			if(PlayerManager.Inst.playerReady == true)
			{
				pendingState = gameStates.mainMenu;
				gameState = gameStates.playing;
			}
		}
	}

	void Update () 
	{
		// The comparison runs first, so a state set by checkGameStates in this frame gets its
		// entry step on the next frame.
		if(lastGameState != gameState)
		{
			//CHANGE STATE
			switchGameStates();
		}
		
		checkGameStates();
	}
}
