/*
 * Turns single-pointer presses into swipes while the game is playing: a press on screen and off UI
 * starts recording positions, held movement adds samples spaced beyond a threshold, and release or
 * leaving the screen ends the gesture. A long enough gesture is scaled and clamped into distY and
 * diffX, reported to UIManager, and flags PlayerManager to push. Update also sets launched during
 * the launching state, which GameFlowManager waits on.
 */
#pragma warning disable CS0414

using UnityEngine;
using System.Collections.Generic;

public class InputManager : MonoBehaviour {

	public static InputManager Inst;

	public bool launched;
	public bool onUI;
	public float recordMagSq;
	public float stillTimeMax;
	public float minLengthToSwipe;
	public float maxSwipe;
	public float swipeFactorInc;
	public float downReduction;

	public Vector2 touchPosition;
	public float length;
	public float distY;
	public float diffX;

	bool instActive;
	bool getSwipe;
	bool forceSwipeEnd;
	float stillTime;

	List<Vector2>touchPoints;

	void Awake () 
	{
		Inst = this;
		touchPoints= new List<Vector2>();
	}

	void getGameInput()
	{

		if(Input.GetMouseButtonDown(0) && !onUI)
		{		
			// Dividing by screen size maps the screen to 0 to 1 on each axis at any resolution.
			touchPosition = new Vector2(Input.mousePosition.x/(float)Screen.width, Input.mousePosition.y/(float)Screen.height);

			if(touchPosition.y <= 1.0f && touchPosition.y >= 0f && touchPosition.x <= 1.0f && touchPosition.x >= 0f)
			{
				getSwipe = true;
				touchPoints.Clear();
				touchPoints.Add(touchPosition);
				UIManager.Inst.startSwipe(touchPosition);
				stillTime = 0f;
			}
		}
		else if(Input.GetMouseButton(0) && !forceSwipeEnd)
		{		
			// Once forceSwipeEnd is set, this branch is skipped, so the next frame falls through
			// to the final branch and finishes the swipe while the button is still down.
			if(getSwipe == true)
			{
				touchPosition = new Vector2(Input.mousePosition.x/(float)Screen.width, Input.mousePosition.y/(float)Screen.height);

				//if off the screen= done
				if(touchPosition.x < 0f || touchPosition.x > 1.0f || touchPosition.y < 0f || touchPosition.y > 1.0f || onUI)
					forceSwipeEnd = true;

				else
				{
					//if it is a good distance from last point=
					if((touchPosition - touchPoints[touchPoints.Count -1]).sqrMagnitude > recordMagSq)
					{
						// recordMagSq is compared with a squared distance, so it is the square of
						// the minimum spacing between recorded points.
						touchPoints.Add(touchPosition);
						stillTime = 0f;
					}
					//if not
					else
					{
						// Stillness counts only after the gesture has moved once, so pressing and
						// waiting never times out; past stillTimeMax getSwipe clears and the
						// release yields no swipe.
						if(touchPoints.Count > 1)
						{
							stillTime += Time.deltaTime;
							
							//if held still past limit= done
							if(stillTime > stillTimeMax)
							{
								getSwipe = false;
							}
						}
					}
				}
			}	
		}
		
		//CURRENT TOUCH IS LIFTED= DONE
		else if(Input.GetMouseButtonUp(0) || forceSwipeEnd)
		{
			if(getSwipe == true)
			{
				//getcurrent position (just to be sure of it)
				touchPosition = new Vector2(Input.mousePosition.x/(float)Screen.width, Input.mousePosition.y/(float)Screen.height);

				if(touchPosition.y <= 1.0f && touchPosition.y >= 0f && touchPosition.x <= 1.0f && touchPosition.x >= 0f)
				{
					touchPoints.Add(touchPosition);
				}

				getSwipe = false;
				forceSwipeEnd = false;

				//if it was a swipe
				if((touchPoints[touchPoints.Count -1] - touchPoints[0]).sqrMagnitude > minLengthToSwipe)
				{
					// Both length and the minLengthToSwipe test use squared distance.
					length = (touchPoints[touchPoints.Count -1] - touchPoints[0]).sqrMagnitude;
					distY = (touchPoints[touchPoints.Count -1].y - touchPoints[0].y) * swipeFactorInc;

					// Example: maxSwipe 2 and downReduction 4 clamp distY to between -0.5 and 2,
					// so a vertical move of 0.3 with swipeFactorInc 10 gives 3, clamped to 2.
					if(distY > maxSwipe)
						distY = maxSwipe;
					else if(distY < -maxSwipe/downReduction)
						distY = -maxSwipe/downReduction;

					diffX = touchPoints[touchPoints.Count -1].x - touchPoints[0].x;
					// UIManager receives the raw vertical change, not the scaled and clamped
					// distY.
					UIManager.Inst.endSwipe(touchPoints[touchPoints.Count -1].y - touchPoints[0].y,diffX);
					PlayerManager.Inst.forcePush = true;
				}
			}
		}	
	}
	
	void Update () 
	{
		if(instActive == false && GameFlowManager.Inst != null)
		{
			instActive = true;		
		}

		if(instActive == true && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.launching)
		{
			// Set during launching, because GameFlowManager's checkShared waits for it.
			launched = true;
		}
		else if(instActive == true && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing)
		{
			getGameInput();
		}
	}
}
