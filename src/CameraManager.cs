using UnityEngine;
using UnityEngine.UI;
using System;

public class CameraManager : MonoBehaviour
{
	//Because this manager is a unique instance within a scene - a static camera manager object is declared
	public static CameraManager Inst;
	public bool launched;

	//For creating the height, orbit, and zoom movements attached to the camera
	public Transform cameraHeight;
	public Transform cameraOrbit;
	public Transform cameraZoom;
	//Used to simulate the external factors adding bobbing eeffects to the cam movement
	public Transform cameraSway;
	//For shake motions and any other camera transformations for FX
	public Transform cameraFX;
	public Camera gameCamera;

	//Some of these variables are initialized in the inspector, ex camZoomZ, heightOffset and others below
	public float camZoomZ;
	public float endZoomDist;
	public float endZoomSpeed;
	public float heightOffset;
	public float flightOffset;
	public float offsetChange;
	public float finalOrbitRange;
	public float finalOrbitSpeed;
	public float swayXRange;
	public float swayZRange;
	public float swayBaseSpeed;
	public float swaySpeedRange;
	//Used to initialize shake motions to cam
	public bool triggerShake;
	public Vector3 shakeRotLimits;
	public float shakeXFormIntensity;
	public float shakeMotionSpeed;
	public float shakeRotSpeedFactor;
	public float shakeMotionDecay;
	public float returnShakeDivision;
	public bool shakingCam;
	public ParticleSystem rainParticles;
	public ParticleSystem dropletParticles;

	//Control variables used when initializing the camera controller, as well as executing camera aspects in other states
	bool instActive = false;
	bool returnXForm;
	bool finalOrbit = false;
	float curShakeSpeed;
	//These store the amount of increased camera zoom and the goals for the orbit, sway, and cam transform effects
	float motionOffset = 0f;
	float swaySpeed;
	Quaternion swayGoal;
	Vector3 shakeCurPos;
	Vector3 shakeGoalPos;
	Quaternion shakeCurRot;
	Quaternion shakeGoalRot;
	Quaternion finalOrbitGoal;
	Quaternion finalOrbitReturn;
	Transform toFollow;


	//Script is unique in scene
	void Awake()
	{
		Inst = this;
	}

	//Method used to reset camera for restart of level
	//All the camera location, rotation, FX properties, sway are reset
	public void cameraReset()
	{
		motionOffset = 0f;
		// cameraReset needs toFollow already set, so it must only run after a launch has happened.
		cameraHeight.localPosition = new Vector3 (0f, toFollow.position.y + heightOffset, 0f);
		cameraOrbit.localRotation = Quaternion.identity;
		cameraZoom.localPosition = new Vector3 (0f, 0f, -camZoomZ);
		cameraSway.localRotation = Quaternion.identity;
		shakeCurPos = Vector3.zero;
		shakeCurRot = Quaternion.identity;
		cameraFX.localPosition = shakeCurPos;
		cameraFX.localRotation = shakeCurRot;
		shakingCam = false;
		triggerShake = false;
		returnXForm = false;
		finalOrbit = false;
		swayGoal = Quaternion.identity;
	}

    /***********************************************************************/
    
    private void doShakeMotion()
	{
        if (triggerShake)
        {
			curShakeSpeed = shakeMotionSpeed;
			shakingCam = true;
			returnXForm = false;
			triggerShake = false;
        }
        if (shakingCam)
        {
            if (returnXForm) //return to the original position and values
            {
                shakeGoalPos = Vector3.zero;
                shakeGoalRot = Quaternion.identity;
                curShakeSpeed = shakeMotionSpeed;
                // Shaking only stops when both position and rotation exactly reach rest. Vector3
                // and Quaternion equality are approximate, so MoveTowards and RotateTowards land
                // close enough to end the shake.
                if (shakeCurPos == Vector3.zero && shakeCurRot == Quaternion.identity)
                {
					shakingCam = false;
                }
            }
            else //keep experiencing the effect - create new random position and rotation (within limits) goals
            {
                // A new random goal is picked only after the current one is reached. Otherwise the
                // motion would jitter instead of travelling to a point.
                if (shakeCurPos == shakeGoalPos)
                {
                    shakeGoalPos = UnityEngine.Random.insideUnitSphere * shakeXFormIntensity;
                }
                if (shakeCurRot == shakeGoalRot)
                {
					float x = UnityEngine.Random.Range(-shakeRotLimits.x, shakeRotLimits.x);
					float y = UnityEngine.Random.Range(-shakeRotLimits.y, shakeRotLimits.y);
					float z = UnityEngine.Random.Range(-shakeRotLimits.z, shakeRotLimits.z);
                    shakeGoalRot = Quaternion.Euler(new Vector3(x, y, z));
                }
                curShakeSpeed -= shakeMotionDecay * Time.deltaTime;
                if (curShakeSpeed <= 0f)
                {
                    curShakeSpeed = 0f;
                }
                // Once the decaying speed falls to shakeMotionSpeed / returnShakeDivision, the
                // shake switches to easing back to rest. A divisor of 4 with speed 2 starts the
                // return at 0.5.
                if (curShakeSpeed <= shakeMotionSpeed / returnShakeDivision)
                {
                    returnXForm = true;
                }
            }
			//Move by a random amount in a 3D sphere, rotate by a random amount from cur position, both changing over time
			shakeCurPos = Vector3.MoveTowards(shakeCurPos, shakeGoalPos, curShakeSpeed);
			shakeCurRot = Quaternion.RotateTowards(shakeCurRot, shakeGoalRot, curShakeSpeed * shakeRotSpeedFactor);
        }
    }

    /***********************************************************************/

    void Update()
	{
        /********************On first frame of instantiation update this variable********************/
        //This will be used to know when player object is instantiated and can be followed
        if (!instActive && GameFlowManager.Inst != null)
        {
            instActive = true;
        }

		/***************When player launches the cannon - get the player's follow joint***************/
        else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.launching)
        {
			// The follow target is taken from the launching state. The playing and winning code
			// and cameraReset read toFollow without a null check, so launching must come first.
			toFollow = PlayerManager.Inst.followJoint;
			launched = true;
        }

		/*******If this is the instance and the game is running, perform the cam orientation tasks******/
		else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing)
		{
			//Initialize new sway properties
			if (cameraSway.localRotation == swayGoal)
			{
				float swayZVal = UnityEngine.Random.Range(-swayZRange, swayZRange);
				if (swayZVal < 0f)
				{
					// Negative angles are wrapped into 0-360. Quaternion.Euler treats -5 and 355
					// the same, so this only keeps the values positive.
					swayZVal = 360f + swayZVal;
				}
				float swayXVal = UnityEngine.Random.Range(-swayXRange, swayXRange);
				if (swayXVal < 0f)
				{
					swayXVal = 360f + swayXVal;
				}
				swayGoal = Quaternion.Euler(new Vector3(swayXVal, 0f, swayZVal));
				swaySpeed = swayBaseSpeed + UnityEngine.Random.Range(-swaySpeedRange, swaySpeedRange);
			}
			//Update sway curRotation
			if (PlayerManager.Inst.inMotion)
			{
				cameraSway.localRotation = Quaternion.RotateTowards(cameraSway.localRotation, swayGoal, swaySpeed * Time.deltaTime);
			}


			//Minimap camera is disabled while game is running, game cam is on
			if(!gameCamera.enabled)
            {
				gameCamera.enabled = true;
				if(MapManager.Inst.mapCamera.enabled)
                {
					MapManager.Inst.mapCamera.enabled = false;
                }
            }

			//If prompted - do shaking motions on virtual camera
			doShakeMotion();
			if (shakeCurPos != cameraFX.localPosition)
			{
				cameraFX.localPosition = shakeCurPos;
			}
			if (shakeCurRot != cameraFX.localRotation)
			{
				cameraFX.localRotation = shakeCurRot;
			}
		}

		/**********************************Orbit and zoom in on level win*****************************/
		else if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.winning) //rotate to look at player
		{
			//Runs once, used to get the goal for level win
			if (!finalOrbit)
			{
				// The player's height is dropped so the orbit faces the player only around the
				// vertical axis. A player standing exactly at the origin gives a zero vector here.
				Vector3 posLessHeight = toFollow.position - new Vector3(0f, toFollow.position.y, 0f);
				Vector3 normLessHeight = posLessHeight.normalized;
				// This faces from the player back toward the centre. It is kept so the orbit can
				// swing back to it after the punch is prepped, and the player is turned to it at
				// once.
				finalOrbitReturn = Quaternion.LookRotation(-normLessHeight);
				PlayerManager.Inst.playerOrient.rotation = finalOrbitReturn;
				// The win orbit goal is the current yaw plus a random offset in +/-
				// finalOrbitRange. With yaw 90 and range 30 it lands between 60 and 120 degrees.
				finalOrbitGoal = Quaternion.Euler(new Vector3(0f, cameraOrbit.localEulerAngles.y + UnityEngine.Random.Range(-finalOrbitRange, finalOrbitRange), 0f));
				finalOrbit = true;
			}
			//While the player has not activated the punch - adjust to hit the player from the current pos
			//If the player HAS activated the punch - adjust to get the player to be oriented outwards
			if (!PlayerManager.Inst.punchPrepped)
			{
				cameraOrbit.rotation = Quaternion.RotateTowards(cameraOrbit.rotation, finalOrbitGoal, finalOrbitSpeed * Time.deltaTime);
			}
			else
			{
				cameraOrbit.rotation = Quaternion.RotateTowards(cameraOrbit.rotation, finalOrbitReturn, finalOrbitSpeed * Time.deltaTime);
				//Zoom the cam in towards the player
				if (-cameraZoom.localPosition.z > endZoomDist)
				{
					// Lerp with a per-frame factor eases out, so the zoom slows as it nears
					// endZoomDist. A factor above 1 in a frame would overshoot, and the > check
					// would then stop further zooming.
					float newZoomDist = Mathf.Lerp(-cameraZoom.localPosition.z, endZoomDist, endZoomSpeed * Time.deltaTime);
					cameraZoom.localPosition = new Vector3(0f, 0f, -newZoomDist);
				}
				//Do camera shake to indicate the punch impact
				doShakeMotion();
				if (shakeCurPos != cameraFX.localPosition)
				{
					cameraFX.localPosition = shakeCurPos;
				}
				if (shakeCurRot != cameraFX.localRotation)
				{
					cameraFX.localRotation = shakeCurRot;
				}
			}
		}
	}
		
	/***********************************************************************/

	void FixedUpdate()
	{
		//Non-relevant for main menu state - only in play state - also not relevant if player not instantiated
		if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing)
		{
			//Determines a goal offset for zooming the camera depending on player motion
			if (PlayerManager.Inst.inMotion) //with motion - move towards specific offset value
			{
				motionOffset = Mathf.MoveTowards(motionOffset, flightOffset, offsetChange * Time.fixedDeltaTime);
			}
			else //when not in motion - move towards a 0 offset value
			{
				motionOffset = Mathf.MoveTowards(motionOffset, 0f, offsetChange * Time.fixedDeltaTime);
			}
			//Update the height of the cam based on the player's height plus a factor determined by motion and an offset
			Vector3 heightCur = new Vector3(0f, toFollow.position.y + heightOffset + motionOffset);
			//once player travels below certain height - prevent camera from lowering along with player
			if (heightCur.y < heightOffset)
			{
				heightCur = new Vector3(0f, heightOffset);
			}
			cameraHeight.localPosition = heightCur;
			//Orient the cam to point at the player - therefore the orbit is controlled by player X and Z values
			Vector3 posLessHeight = toFollow.position - new Vector3(0f, toFollow.position.y, 0f);
			Vector3 normLessHeight = posLessHeight.normalized;
			// The orbit is set outright each physics step, not smoothed, so the camera always
			// looks along the line from the player toward the world centre.
			cameraOrbit.rotation = Quaternion.LookRotation(-normLessHeight);
			//Copy this rotation to the player object's goal - ie not in motion, player will orient towards cam
			PlayerManager.Inst.playerOrient.rotation = cameraOrbit.rotation;
		}
	}

    /***********************************************************************/

    void LateUpdate()
	{
		// Height keeps following the player during the win only until the punch is prepped. After
		// that the camera height stays where it is while it zooms.
		if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.winning && !PlayerManager.Inst.punchPrepped )
		{
			// Here the offset always moves toward flightOffset, whether or not the player is
			// moving, and uses the frame delta because LateUpdate runs per frame.
			motionOffset = Mathf.MoveTowards(motionOffset, flightOffset, offsetChange * Time.deltaTime);
			Vector3 heightCur = new Vector3(0f, toFollow.position.y + heightOffset + motionOffset);
			//once player travels below certain height - prevent camera from lowering along with player
			if (heightCur.y < heightOffset)
			{
				heightCur = new Vector3(0f, heightOffset);
			}
			cameraHeight.localPosition = heightCur;
		}
	}
}
