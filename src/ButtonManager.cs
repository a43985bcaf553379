/*
 * Turns UI press and release events into game actions. A press records the pressed object, and
 * Update then hit-tests the pointer against it every frame. Each button release handler acts only
 * if its button is still the pressed one and the pointer is still inside it. The actions set state
 * on GameFlowManager, UIManager, MapManager and StatsManager, and most of them play a priority
 * sound through AudioManager. The colour sliders follow the pointer on the main menu and write the
 * swatch only on release.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class ButtonManager : MonoBehaviour
{
	public static ButtonManager Inst;

	public bool launched;

	/// <summary>
	/// The object from the latest press, or null when nothing is held; release handlers compare
	/// against it.
	/// </summary>
	public GameObject pressedButton;
	/// <summary>
	/// Refreshed by checkInButton on each frame while a press is held.
	/// </summary>
	public bool inButton;

	public float xExtension;

	//pauze
	public GameObject pauseButton;
	public GameObject[] unPauseButtons;
	/// <summary>
	/// Set when the press landed on any of unPauseButtons, so the pointer counts as inside over any
	/// of them.
	/// </summary>
	bool unpauseArray;
	public Animation pauseAnim;

	public GameObject pauseSnapshotButton;
	public GameObject pauseExitButton;
	/// <summary>
	/// Set for the three colour bars, whose hit area is widened by xExtension.
	/// </summary>
	bool horizontalExtension;

	public GameObject hueBar;
	public RectTransform hueBarXForm;

	public GameObject saturationBar;
	public RectTransform saturationBarXForm;

	public GameObject valueBar;
	public RectTransform valueBarXForm;

	
	//launch button

	public Animation launchButtonAnim;

	bool instActive;

	void Awake()
	{
		Inst = this;
	}

	//global checks for press and depress
	public void getButtonPress(GameObject thisButton)
	{
		pressedButton = thisButton;
		//mutes joy-sticks by stating mouse is on a UI element
		InputManager.Inst.onUI = true;

		//used for properties of pause buttons
		unpauseArray = false;
		// Both flags are recomputed on every press, so nothing carries over from an earlier
		// button.
		for (int i = 0; i < unPauseButtons.Length; i++)
		{
			if(thisButton == unPauseButtons[i])
			{
				unpauseArray = true;
			}
		}

		//used for properties of extended buttons
		horizontalExtension = false;
		if(thisButton == hueBar || thisButton == saturationBar || thisButton == valueBar)
		{
			horizontalExtension = true;
		}
	}

	void checkInButton()
	{
		if(unpauseArray)
		{
			bool hasRight = false;
			// Stops testing after the first button that contains the pointer.
			for (int i = 0; i < unPauseButtons.Length; i++)
			{
				if(!hasRight)
				{
					Vector2 unityMouse = unPauseButtons[i].transform.InverseTransformPoint(Input.mousePosition);
					hasRight = unPauseButtons[i].transform.GetComponent<RectTransform>().rect.Contains(unityMouse);
				}
			}
			inButton = (hasRight);
		}
		else if(horizontalExtension)
		{
			Vector2 unityMouse = pressedButton.transform.InverseTransformPoint(Input.mousePosition);

			// The pointer counts when the rect shifted either way by xExtension contains it. A
			// rect from -100 to 100 with an xExtension of 20 covers -120 to 120. An extension over
			// half the width leaves a gap in the middle.
			bool leftSide = pressedButton.transform.GetComponent<RectTransform>().rect.Contains(unityMouse - new Vector2(xExtension, 0f));
			bool rightSide = pressedButton.transform.GetComponent<RectTransform>().rect.Contains(unityMouse + new Vector2(xExtension, 0f));

			if(leftSide || rightSide)
			{
				inButton = true;
			}
			else
			{
				inButton = false;
			}

		}
		else
		{
			Vector2 unityMouse = pressedButton.transform.InverseTransformPoint(Input.mousePosition);
			inButton = pressedButton.transform.GetComponent<RectTransform>().rect.Contains(unityMouse);
		}
	}

	public void noButtonPress()
	{
		//since screen no longer enforces press, release and press are pretty much the same
		pressedButton = null;
		inButton = false;

		//unmutes the joy-sticks
		InputManager.Inst.onUI = false;
	}

	//global interactions
	public void pauseButtonRelease()
	{
		// Stores the running state in pauseState, so unpause and exit can return to it. Priority
		// sound 11, started here, is the one clip AudioManager leaves playing while paused.
		if(pressedButton == pauseButton && inButton && !UIManager.Inst.transitionON)
		{
			AudioManager.Inst.playPrioritySound(11);
			GameFlowManager.Inst.pauseState = GameFlowManager.Inst.gameState;
			GameFlowManager.Inst.gameState = GameFlowManager.gameStates.paused;
			pauseAnim.Play();

			pressedButton = null;
			inButton = false;
		}
	}

	public void unPauseButtonRelease()
	{
		for (int i = 0; i < unPauseButtons.Length; i++)
		{
			if(pressedButton == unPauseButtons[i] && inButton)
			{
			
				// While the new-user flow is on, unpausing waits until it reports done.
				if(!UIManager.Inst.NUFOn || (UIManager.Inst.NUFOn && UIManager.Inst.NUFdone))
				{
					AudioManager.Inst.playPrioritySound(12);
					GameFlowManager.Inst.gameState = GameFlowManager.Inst.pauseState;

					pressedButton = null;
					inButton = false;
				}
			}
		}
	}

	public void snapshotButtonRelease()
	{
		if(pressedButton == pauseSnapshotButton && inButton)
		{
			UIManager.Inst.screenshot();

			pressedButton = null;
			inButton = false;
		}
	}

	//one button, different menus => different transitions
	public void exitButtonRelease()
	{
		//from pause to main
		if(pressedButton == pauseExitButton && inButton && !UIManager.Inst.NUFOn)
		{
			// Leaving a game in progress ends it through PlayerManager, with code 3 in free mode
			// and 2 otherwise. When the pause came from any other state, exit only plays a sound
			// and runs the transition to the main menu.
			if(GameFlowManager.Inst.pauseState == GameFlowManager.gameStates.playing)
			{
				//reset
				AudioManager.Inst.playPrioritySound(13);
				GameFlowManager.Inst.pendingState = GameFlowManager.gameStates.mainMenu;
				pressedButton = null;
				inButton = false;	
				if(GameFlowManager.Inst.freeMode)
				{
					PlayerManager.Inst.gameEnd(3);
				}
				else
				{
					PlayerManager.Inst.gameEnd(2);
				}
			}
			else if(GameFlowManager.Inst.pauseState != GameFlowManager.gameStates.playing)
			{
				//just pause
				AudioManager.Inst.playPrioritySound(12);
				GameFlowManager.Inst.pendingState = GameFlowManager.gameStates.mainMenu;
				pressedButton = null;
				inButton = false;
				UIManager.Inst.doTransition();	
			}
		}
		else if(pressedButton == pauseExitButton && inButton && UIManager.Inst.NUFOn && UIManager.Inst.NUFdone)
		{
			// With the new-user flow on and done, exit resumes the paused state instead of
			// leaving. While the flow is not done, exit does nothing.
			AudioManager.Inst.playPrioritySound(12);
			GameFlowManager.Inst.gameState = GameFlowManager.Inst.pauseState;

			pressedButton = null;
			inButton = false;
		}
	}
	
	//main menu
	public void pressMapLaunch()
	{
		// Ignored outside the main menu, while a win or loss is pending, or during a transition.
		if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.mainMenu && !MapManager.Inst.pendingWin && !MapManager.Inst.pendingLoss && !UIManager.Inst.transitionON)
		{
			AudioManager.Inst.playPrioritySound(9);
			launchButtonAnim.Play();

			// With options open, a launch press only closes them.
			if(UIManager.Inst.optionsON)
			{
				AudioManager.Inst.playPrioritySound(17);
				UIManager.Inst.optionsON = false;
			}
			else if(!GameFlowManager.Inst.freeMode && UIManager.Inst.redoSite && MapManager.Inst.openFirstTile)
			{
				// Redoing a site in challenge mode costs one token. With none left, a finished ad,
				// or an instant refill when ads are off, restores three tokens, and that press
				// launches nothing.
				if(UIManager.Inst.redoTokens>0)
				{
					AudioManager.Inst.playPrioritySound(32);
					UIManager.Inst.redoTokens--;
					// The level seed is the text District followed by the first hex's locSeed.
					EnvMaker.Inst.seed = "District" + MapManager.Inst.hexes[0].locSeed;
					GameFlowManager.Inst.pendingState = GameFlowManager.gameStates.making;

					MapManager.Inst.zoomCam = true;
					StatsManager.Inst.redos++;
					StatsManager.Inst.gamesStarted++;
					StatsManager.Inst.gamesAbandoned++;
					UIManager.Inst.doTransition();
				}
				else if(GameFlowManager.Inst.useAds)
				{
					ShowAd();
				}
				else
				{
					UIManager.Inst.redoTokens = 3;
				}
			}
			else if(GameFlowManager.Inst.freeMode && UIManager.Inst.lockedSite)
			{
				// A locked site in free mode is unlocked by a finished ad, or at once when ads are
				// off.
				if(GameFlowManager.Inst.useAds)
				{
					ShowAd();
				}
				else
				{
					MapManager.Inst.pendingUnlock = true;
				}
			}
			else
			{
				AudioManager.Inst.playPrioritySound(32);
				EnvMaker.Inst.seed = "District" + MapManager.Inst.hexes[0].locSeed;
				GameFlowManager.Inst.pendingState = GameFlowManager.gameStates.making;

				MapManager.Inst.zoomCam = true;
				// A launch before the first tile is open counts as a redo and a first-tile
				// attempt; otherwise it counts as a launch.
				if(!MapManager.Inst.openFirstTile)
				{
					StatsManager.Inst.redos++;
					StatsManager.Inst.firstTileAttempts++;
				}
				else
				{
					StatsManager.Inst.launches++;
				}
				StatsManager.Inst.gamesStarted++;
				StatsManager.Inst.gamesAbandoned++;
				UIManager.Inst.doTransition();
			}
		}
	}

	public void pressOptions()
	{
		if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.mainMenu && !MapManager.Inst.pendingWin && !MapManager.Inst.pendingLoss && !UIManager.Inst.transitionON)
		{
			AudioManager.Inst.playPrioritySound(17);
			if(UIManager.Inst.optionsON)
			{
				UIManager.Inst.optionsON = false;
			}
			else
			{
				UIManager.Inst.optionsON = true;
			}
		}
	}

	//options menu
	public void pressFreeMode()
	{
		if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.mainMenu && UIManager.Inst.optionsON && !UIManager.Inst.transitionON && !GameFlowManager.Inst.freeMode)
		{
			// Acts only when switching from challenge to free mode. The choice persists under
			// setMode as 1, and pressChallengeMode stores 0.
			GameFlowManager.Inst.freeMode = true;
			// Each mode keeps its own current location, swapped in here.
			MapManager.Inst.currentLoc = MapManager.Inst.currentFreeLoc; 

			UIManager.Inst.freeHL.color = UIManager.Inst.HLColour;
			UIManager.Inst.challengeHL.color = Color.black;
			UIManager.Inst.tokensGrp.SetActive(false);

			UIManager.Inst.useMessageInterupt = true;

			AudioManager.Inst.playPrioritySound(18);

			//setting
			PlayerPrefs.SetInt("setMode", 1);
		}
	}

	public void pressChallengeMode()
	{
		if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.mainMenu && UIManager.Inst.optionsON && !UIManager.Inst.transitionON && GameFlowManager.Inst.freeMode)
		{
			GameFlowManager.Inst.freeMode = false;
			MapManager.Inst.currentLoc = MapManager.Inst.currentChallLoc; 

			UIManager.Inst.freeHL.color = Color.black;
			UIManager.Inst.challengeHL.color = UIManager.Inst.HLColour;
			UIManager.Inst.tokensGrp.SetActive(true);

			UIManager.Inst.useMessageInterupt = true;

			AudioManager.Inst.playPrioritySound(18);

			//setting
			PlayerPrefs.SetInt("setMode", 0);
		}
	}

	public void pressSuitPrimary()
	{
		// activeColour picks which swatch the sliders edit: 0, 1 or 2. The sound plays only on an
		// actual change.
		if(UIManager.Inst.optionsON && UIManager.Inst.activeColour != 0)
		{
			AudioManager.Inst.playPrioritySound(18);
			UIManager.Inst.activeColour = 0;
		}
	}

	public void pressSuitSecondary()
	{
		if(UIManager.Inst.optionsON && UIManager.Inst.activeColour != 1)
		{
			AudioManager.Inst.playPrioritySound(18);
			UIManager.Inst.activeColour = 1;
		}
	}

	public void pressFlesh()
	{
		if(UIManager.Inst.optionsON && UIManager.Inst.activeColour != 2)
		{
			AudioManager.Inst.playPrioritySound(18);
			UIManager.Inst.activeColour = 2;
		}
	}

	public void pressDefaultColours()
	{
		if(UIManager.Inst.optionsON)
		{
			// Resets, with a sound, only if any of the three swatches differs from its default.
			if(UIManager.Inst.swatchColours[0] != UIManager.Inst.defaultSwatchColours[0] || UIManager.Inst.swatchColours[1] != UIManager.Inst.defaultSwatchColours[1] || UIManager.Inst.swatchColours[2] != UIManager.Inst.defaultSwatchColours[2])
			{
				AudioManager.Inst.playPrioritySound(18);
				UIManager.Inst.resetColours();
			}
		}
	}

	public void pressShowSwipe()
	{
		if(UIManager.Inst.optionsON)
		{
			AudioManager.Inst.playPrioritySound(18);
			if(UIManager.Inst.showSwipe)
			{
				UIManager.Inst.showSwipe = false;
				// drawSwipeOff is enabled exactly when the swipe is hidden, and the choice
				// persists under showSwipe.
				UIManager.Inst.drawSwipeOff.enabled = true;

				//setting
				PlayerPrefs.SetInt("showSwipe", 0);
			}
			else
			{
				UIManager.Inst.showSwipe = true;
				UIManager.Inst.drawSwipeOff.enabled = false;

				//setting
				PlayerPrefs.SetInt("showSwipe", 1);
			}
		}
	}

	public void pressNewUser()
	{
		if(UIManager.Inst.optionsON)
		{
			AudioManager.Inst.playPrioritySound(18);
			// Toggles the new-user flow together with the three tutorial first-time flags, and
			// persists it under newUser.
			if(UIManager.Inst.doNUF)
			{
				UIManager.Inst.doNUF = false;

				//tutorial stuff
				StatsManager.Inst.firstGo = false;
				StatsManager.Inst.firstBonus = false;
				StatsManager.Inst.firstOxygen = false;
				UIManager.Inst.newUserOff.enabled = true;

				//setting setting
				PlayerPrefs.SetInt("newUser", 0);
			}
			else
			{
				UIManager.Inst.doNUF = true;

				//tutorial stuff
				StatsManager.Inst.firstGo = true;
				StatsManager.Inst.firstBonus = true;
				StatsManager.Inst.firstOxygen = true;
				UIManager.Inst.newUserOff.enabled = false;

				//setting
				PlayerPrefs.SetInt("newUser", 1);
			}
		}
	}

	void hueSlider()
	{
		Vector2 thisMouse = Input.mousePosition;
		Vector2 localPoint;

		if(RectTransformUtility.ScreenPointToLocalPointInRectangle(hueBarXForm, thisMouse, null, out localPoint))
		{
			// localPoint is measured from the rect's pivot, so adding half the width gives the
			// distance from the left edge when the pivot is centred. With a width of 200, a
			// sliderRange of 200 and a local x of -50, the value is 50/200 = 0.25. Clamp01 keeps
			// the value in 0 to 1.
			float localToSlider = localPoint.x + (hueBarXForm.rect.width/2f);
			
			UIManager.Inst.sliderX[0] = Mathf.Clamp01(localToSlider/UIManager.Inst.sliderRange);
			
		}
	}

	public void releaseHueSlider()
	{
		// The swatch colour is written once, on release, from the slider values gathered while
		// dragging.
		pressedButton = null;
		inButton = false;

		UIManager.Inst.setSwatchColour();
	}

	void saturationSlider()
	{
		Vector2 thisMouse = Input.mousePosition;
		Vector2 localPoint;

		if(RectTransformUtility.ScreenPointToLocalPointInRectangle(saturationBarXForm, thisMouse, null, out localPoint))
		{
			float localToSlider = localPoint.x + (saturationBarXForm.rect.width/2f);
			
			UIManager.Inst.sliderX[1] = Mathf.Clamp01(localToSlider/UIManager.Inst.sliderRange);
		}
	}

	public void releaseSaturationSlider()
	{
		pressedButton = null;
		inButton = false;

		UIManager.Inst.setSwatchColour();
	}

	void valueSlider()
	{
		Vector2 thisMouse = Input.mousePosition;
		Vector2 localPoint;

		if(RectTransformUtility.ScreenPointToLocalPointInRectangle(valueBarXForm, thisMouse, null, out localPoint))
		{
			float localToSlider = localPoint.x + (valueBarXForm.rect.width/2f);
			UIManager.Inst.sliderX[2] = Mathf.Clamp01(localToSlider/UIManager.Inst.sliderRange);
		}
	}

	public void releaseValueSlider()
	{
		pressedButton = null;
		inButton = false;

		UIManager.Inst.setSwatchColour();
	}

	//shameless plug press
	public void oboPressed()
	{
		// Opens the external store page only from the main menu with options open.
		if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.mainMenu && UIManager.Inst.optionsON)
		{
			Application.OpenURL("https://play.google.com/store/apps/details?id=com.WELVOLOR.outbreakout");
		}
	}

	void ShowAd()
	{
		ShowOptions options = new ShowOptions();
		options.resultCallback = AdCallbackhandler;
			
		// If no ad is ready, nothing happens and no reward is given.
		if (Advertisement.IsReady())
		{
			Advertisement.Show(null,options);
			
		}
		
	}
	void AdCallbackhandler(ShowResult result)
	{
		switch (result)
		{
			// Only a finished ad grants the reward: an unlock in free mode, otherwise three redo
			// tokens. Skipped and failed ads give nothing.
			case ShowResult.Finished:
				if(GameFlowManager.Inst.freeMode)
				{
					MapManager.Inst.pendingUnlock = true;
				}
				else
				{
					UIManager.Inst.redoTokens = 3;
				}
				
				break;
			case ShowResult.Skipped:
				break;
			case ShowResult.Failed:
				break;
		}
	}
	
	void Update()
	{
		// Hit-testing runs before the slider code below, so a slider moves only while the pointer
		// stays within its widened area.
		if(pressedButton != null)
		{
			checkInButton();
		}

		if(!instActive)
		{
			if(GameFlowManager.Inst != null)
			{
				instActive = true;
			}
		}
		else if(instActive)
		{

			if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.launching)
			{
				launched = true;
			}
			else if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.mainMenu)
			{
				//main menu
				if(pressedButton == hueBar && inButton)
				{
					// Sliders follow the pointer only on the main menu.
					hueSlider();
				}

				if(pressedButton == saturationBar && inButton)
				{
					saturationSlider();
				}

				if(pressedButton == valueBar && inButton)
				{
					valueSlider();
				}
			}
		}
	}
}
