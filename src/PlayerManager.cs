/*
 * Drives a ragdoll player as a singleton: it orders the body joints, switches them between
 * kinematic and physics-driven, launches the body from swipe input, pins grabbing limbs to contact
 * points and collects per-run statistics that are handed to StatsManager when a run ends.
 * JointInfo colliders call the public collision handlers (winTrigger, reachCollision,
 * bonusCollision, noGrabAction, grabAction). Update and FixedUpdate branch on GameFlowManager's
 * gameState: making and reset call resetCharacter once, playing runs launches, pins and forces,
 * and winning runs the punch ending. The grabbed* vectors, where Vector3.zero means a free limb,
 * plus landed and launchRot, carry state from a launch to the next landing in calcLanding. Awake
 * must run before anything else, and resetCharacter must run before playing because it allocates
 * the stat lists.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Other scripts reach the player through the static Inst rather than a scene reference, so there
/// is meant to be one instance.
/// </summary>
public class PlayerManager : MonoBehaviour {		// calculations related to player launches; needs information from InputManager - has to be applied to ragdoll control here, too


	[Header("SCRIPTS")]
	public static PlayerManager Inst;


	[Header("MAIN SETTINGS")]
	public bool launched;
	public bool useTrails;
	/// <summary>
	/// Guards resetCharacter so it runs once per making or reset phase; the first playing frame
	/// clears it again.
	/// </summary>
	public bool playerReady;
	/// <summary>
	/// True from a launch until the next grab. It decides whether time counts as air or idle time,
	/// and whether a launch spends a bonus jump.
	/// </summary>
	public bool inMotion;
	/// <summary>
	/// Recomputed every playing physics step while inMotion. It ends true only when every joint has
	/// been marked checkForSleep and none of them is now above sleepThreshold.
	/// </summary>
	public bool asleep;
	public bool hasBriefcase;
	/// <summary>
	/// pushCount must exceed this to auto-abort, so pushMax 3 allows four asleep nudges before the
	/// transition starts.
	/// </summary>
	public int pushMax;
	/// <summary>
	/// Compared with velocity.sqrMagnitude, so it is a squared speed: 4 here means a speed of 2.
	/// </summary>
	public float sleepThreshold;
	public bool permanentUncon;
	public bool unconscious;
	public bool underForce;
	/// <summary>
	/// Horizontal distance from the world Y axis that grabAction moves hand grab points to.
	/// </summary>
	public float grabRadius;
	public Transform playerOrient;
	public float reachForce;
	public float centreForce;
	/// <summary>
	/// Horizontal pelvis radius beyond which inMotionForces applies centreForce.
	/// </summary>
	public float towerRadius;
	public float gravityReleaseTime;
	public Transform followJoint;
	public Transform playerModel;
	public Animator playerAnim;
	private bool landed;
	private bool descending;
	private bool animON;
	private bool endAnimON;
	private bool poseSet;
	public AnimationClip ragRecoverClip;
	public float punchSpeed;
	public int recordTickMax;
	public float recordPoseWait;
	public int slowmoPercent;
	public float slowmoSpeed;
	public float punchOffsetY;
	/// <summary>
	/// World position that resetCharacter puts playerModel back to.
	/// </summary>
	public Vector3 startPosition;
	public bool passBonus;
	/// <summary>
	/// Raised by one per pickup with a cap of 12, and lowered by one for each mid-air launch
	/// outside freeMode.
	/// </summary>
	public int bonusJumps;
	public int freeBonusJumps;
	/// <summary>
	/// Launches available right now; swipeForces drops a swipe when this is zero or less.
	/// </summary>
	public int jumps;
	/// <summary>
	/// The run ends once followJoint drops below this height.
	/// </summary>
	public float deathBelow;
	/// <summary>
	/// Requested physics state. FixedUpdate compares it with lastRD and switches the joints'
	/// kinematic flag only when the two differ.
	/// </summary>
	public bool ragdollON;
	/// <summary>
	/// When true, the next playing physics step turns the current swipe into a launch. It is
	/// cleared whether or not a launch happens.
	/// </summary>
	public bool forcePush;
	/// <summary>
	/// Multiplies InputManager's diffX for x and distY for y to build the local launch vector.
	/// </summary>
	public Vector3 forceStrength;
	/// <summary>
	/// Existing joint velocity is divided by this at launch: 1 keeps the momentum and 2 halves it.
	/// </summary>
	public float forceLoss;
	public float heavyImpactForce;
	public float impactFXForce;
	public float splayForce;
	public float pushOffForce;
	public float airDriftFactor;
	public float trailStartScale;
	public float airEndFactor;
	public float releaseTime;
	/// <summary>
	/// Every joint's velocity is divided by this on each limb grab.
	/// </summary>
	public float grabForceLoss;
	/// <summary>
	/// Compared with the squared distance between two grabbed points, so it is a squared length;
	/// feet use it as well as hands.
	/// </summary>
	public float armExtension;
	public float legExtension;
	/// <summary>
	/// Pelvis downward speed that must be passed before the fall-scream cycle in inMotionForces
	/// starts.
	/// </summary>
	public float descentVelocity;
	/// <summary>
	/// Random range for the delay before the first scream of a descent.
	/// </summary>
	public float fallTimePreScreamMin;
	public float fallTimePreScreamMax;
	/// <summary>
	/// Random range for the delay between later screams in the same descent.
	/// </summary>
	public float fallTimeBetweenScreamMin;
	public float fallTimeBetweenScreamMax;


	[Header("JOINT SETTINGS")]
	public Renderer blink;
	/// <summary>
	/// swapAnims rolls for a blink each time blinkTimer passes blinkCheck; blinkPercent is the
	/// chance out of 100, and blinkTime is how long the blink stays up, counted from that roll.
	/// </summary>
	public float blinkCheck;
	public int blinkPercent;
	public float blinkTime;
	public Renderer leftClosedHand;
	public Renderer leftOpenHand;
	public Renderer rightClosedHand;
	public Renderer rightOpenHand;
	/// <summary>
	/// Rebuilt in Awake so that the index equals bodyPartID. Index 0 is read as the pelvis, and 6,
	/// 9, 12 and 15 are the limbs pinned for grabID 1 to 4.
	/// </summary>
	public JointInfo[] joints;
	/// <summary>
	/// World pin point for each limb; Vector3.zero means the limb is free, so a contact exactly at
	/// the origin reads as no grab.
	/// </summary>
	public Vector3 grabbedLeftHand;
	public Vector3 grabbedRightHand;
	public Vector3 grabbedLeftFoot;
	public Vector3 grabbedRightFoot;
	public Material[] fleshMats;
	public Material suitPriMat;
	public Material suitSecMat;
	public Texture basePlayerTex;
	public Texture suitPlayerTex;
	/// <summary>
	/// resetCharacter tints only the first three entries, so both arrays need at least three.
	/// </summary>
	public Material[] trailMats;
	public Color[] trailCols;


	[Header("FX")]
	public GameObject grabFX;
	public GameObject launchFX;
	public GameObject impactFX;
	public GameObject heavyImpactFX;
	public GameObject bonusFX;
	public ParticleSystem unconParticles;
	public ParticleSystem punchParticles1;
	public ParticleSystem punchParticles2;
	public ParticleSystem powerUpParticles;
	public Material grabbedMat;


	[Header("STATS")]
	public List<int> platformGrabs;	// only used to count grabbed vs. ungrabbed platforms, indexed like the EnvMaker handhold list
	/// <summary>
	/// True from reset until the first launch. That launch skips the push-off and idle logging, and
	/// gameEnd records no stats while it is still true.
	/// </summary>
	public bool firstJump;
	private float runTime;
	private int pushCount;
	private int numJumps;
	private int numHeavyImpacts;
	private int numGrabs;
	private int numBonusCollected;
	private int numBonusUsed;
	private int bonusUsedInSingle;
	private int mostBonusUsedInSingle;
	/// <summary>
	/// Current scream delay, drawn again after each scream.
	/// </summary>
	private float fallTimePreScream;
	private int lastBonusJumps;
	private bool gameEnded;

	/// <summary>
	/// Per-jump samples, allocated in resetCharacter and summed up in gameEnd. The matching this*
	/// fields build the current sample.
	/// </summary>
	private List<float> airTimes;
	private float thisAirTime;
	private List<float> idleTimes;
	private float thisIdleTime;
	private List<float> climbDists;
	private float thisClimbDist;
	private List<float> fallDists;
	private float thisFallDist;
	/// <summary>
	/// Angle swept around the tower per jump, divided by 14.34 and split by launch direction.
	/// </summary>
	private List<float> leftDists;
	private List<float> rightDists;
	private float unconTime;
	/// <summary>
	/// playerOrient rotation at launch, compared with the rotation at landing to measure sideways
	/// travel.
	/// </summary>
	private Quaternion launchRot;


	[Header("GIF OPTIONS")]
	public bool punchPrepped;
	public bool punchDone;
	/// <summary>
	/// Used as Time.timeScale during the ending, and restored to it after a pause in the winning
	/// state.
	/// </summary>
	public float punchAnimSpeed;
	/// <summary>
	/// Handled like unconscious: it forces the fall in unconsciousness() and blocks grabs, bonuses
	/// and launches.
	/// </summary>
	public bool timeEnd;
	private int recordTick;


	[Header("HIDDEN STUFF")]
	private bool playerFalling;
	private bool playerPaused;
	/// <summary>
	/// Set on the first Update that finds GameFlowManager.Inst; all state handling waits for it.
	/// </summary>
	private bool instActive;
	private bool blinkON;
	private bool jawOpenON;
	private bool lHandOpenON;
	private bool rHandOpenON;
	private float blinkTimer;
	/// <summary>
	/// After a grab, gravity stays off until gravityReleaseTimer passes gravityReleaseTime.
	/// </summary>
	private bool noGravityON;
	private float gravityReleaseTimer;
	/// <summary>
	/// Grows every playing physics step and is zeroed only by a launch from a grab; grabAction
	/// ignores contacts until it passes releaseTime.
	/// </summary>
	private float releaseTimer;
	/// <summary>
	/// World-space launch impulse; a non-zero value means swipeForces performs the launch in this
	/// step.
	/// </summary>
	private Vector3 thisForce;
	/// <summary>
	/// Point the player model moves to during the punch.
	/// </summary>
	private Vector3 endTarget;
	private float fallTimer;
	private bool movingLeft;
	/// <summary>
	/// Ragdoll state last applied to the rigidbodies.
	/// </summary>
	private bool lastRD;
	private bool punchFX;
	private bool punchStage2;
	private int recordTickMaxPose;
	/// <summary>
	/// Local positions but world rotations, saved in Awake and written back the same way in
	/// resetCharacter.
	/// </summary>
	private Vector3[] defaultPos;
	private Quaternion[] defaultRot;
	/// <summary>
	/// Pelvis height at the last step; inMotionForces uses the difference for the climb and fall
	/// stats.
	/// </summary>
	private float lastPelvisY;
	/// <summary>
	/// Per-joint velocities saved on pause and restored on resume.
	/// </summary>
	private Vector3[] pausedVelocities;
	/// <summary>
	/// Joint positions at the last winning physics step, used to stretch the trails from
	/// displacement.
	/// </summary>
	private Vector3[] lastJointPos;




	void Awake () {
		Inst = this;		// must go first!!!

		JointInfo[] unorderedJoints = GetComponentsInChildren<JointInfo>();		// uses existing joints and scripts unordered, then creates an equal size list which is ordered by bodypartID
		joints = new JointInfo[unorderedJoints.Length];
		// Sized from the joint count so every per-joint array shares the same indexing.
		pausedVelocities = new Vector3[joints.Length];
		lastJointPos = new Vector3[joints.Length];
		// IDs must cover 0 to n-1 exactly once. A missing ID leaves its slot null, and when two
		// joints share an ID the later one in child order wins.
		for (int i = 0; i < joints.Length; i++) {
			for (int j = 0; j < unorderedJoints.Length; j++) {
				if (unorderedJoints[j].bodyPartID == i) {
					joints[i] = unorderedJoints[j];
				}
			}
		}
		defaultPos = new Vector3[joints.Length];
		defaultRot = new Quaternion[joints.Length];
		// Captures the rest pose before any physics runs so resetCharacter can restore it.
		for (int i = 0; i < joints.Length; i++) {
			defaultPos[i] = joints[i].transform.localPosition;
			defaultRot[i] = joints[i].transform.rotation;
		}

		// The inspector value of ragdollON sets the starting kinematic state and lastRD.
		if (!ragdollON) {
			ragdollInactive();
		} else {
			ragdollActive();
		}

		// Empties the clip's curves; endAnim clears them again before the punch pose.
		ragRecoverClip.ClearCurves();
	}


	/// <summary>
	/// Hands the joints to physics. lastRD records the change so FixedUpdate does not switch again.
	/// </summary>
	void ragdollActive () {
		for (int i = 0; i < joints.Length; i++) {
			joints[i].jointRB.isKinematic = false;
		}
		lastRD = true;
	}


	void ragdollInactive () {
		for (int i = 0; i < joints.Length; i++) {
			joints[i].jointRB.isKinematic = true;
		}
		lastRD = false;
	}


	public void winTrigger (int bodypart) {		// called from JointInfo collider
		// Only body part 0 triggers a win, and not while unconscious. freeMode picks end state 4
		// (timer win), otherwise 0 (platform win).
		if (bodypart == 0 && !unconscious) {
			if (GameFlowManager.Inst.freeMode) {
				gameEnd(4);
			} else {
				gameEnd(0);
			}
		}
	}


	public void reachCollision (GameObject obj) {		// called from JointInfo collider
		if (grabbedLeftHand == Vector3.zero && grabbedRightHand == Vector3.zero && grabbedLeftFoot == Vector3.zero && grabbedRightFoot == Vector3.zero && !unconscious && !timeEnd) {			// only adds new force if no hand or foot is grabbing
			// The negated vector runs from the hand toward the object's origin, so each hand is
			// pulled toward it by reachForce in the default continuous force mode, once per call.
			Vector3 objToHand = joints[6].jointRB.position - obj.transform.position; 
			joints[6].jointRB.AddForce(-objToHand.normalized * reachForce);		// creates a radial force pushing the player away from contact point

			objToHand = joints[9].jointRB.position - obj.transform.position;
			joints[9].jointRB.AddForce(-objToHand.normalized * reachForce);
		}
	}


	public void bonusCollision (GameObject obj) {		// called from JointInfo collider. checks list to see which bonus is colliding, then does stuff
		if (!unconscious && !timeEnd) {
			int thisPos = -1;
			// Scans the whole list and keeps the last match of the collider's parent object.
			for (int i = 0; i < EnvMaker.Inst.inGameBonuses.Count; i++) {
				if (obj.transform.parent.gameObject == EnvMaker.Inst.inGameBonuses[i].obj) {
					thisPos = i;
				}
			}
			if (thisPos != -1) {		// item found, next check it's still active before collecting
				if (EnvMaker.Inst.inGameBonuses[thisPos].active) {
					Vector3 bonusPos = obj.transform.position;
					Instantiate(bonusFX, bonusPos, Quaternion.Euler(new Vector3(0, playerOrient.localEulerAngles.y + 180, 0)));
					// A prime bonus gives the briefcase instead of jumps.
					if (EnvMaker.Inst.inGameBonuses[thisPos].prime) {
						UIManager.Inst.briefcase.enabled = true;
						UIManager.Inst.briefcase.GetComponent<Animation>().Play();
						hasBriefcase = true;
					} else if (GameFlowManager.Inst.freeMode) {
						// jumps grows by the whole new bonus count, not by one: with
						// freeBonusJumps 3 and jumps 1, the pickup gives freeBonusJumps 4 and
						// jumps 5.
						int newBonus = freeBonusJumps + 1;
						if (newBonus > 12) {
							newBonus = 12;
						}
						freeBonusJumps = newBonus;
						jumps += freeBonusJumps;
					} else {
						int newBonus = bonusJumps + 1;
						if (newBonus > 12) {
							newBonus = 12;
						}
						bonusJumps = newBonus;
						jumps += bonusJumps;
					}
					EnvMaker.Inst.inGameBonuses[thisPos].active = false;
				}
				// The object is destroyed and removed from the list, and numBonusCollected
				// counted, even when the entry was already inactive.
				Destroy(EnvMaker.Inst.inGameBonuses[thisPos].obj);
				EnvMaker.Inst.inGameBonuses.RemoveAt(thisPos);
				numBonusCollected += 1;
			}
		}
	}


	public void noGrabAction (int bodyPartID, Vector3 contactPoint, bool heavyImpact, bool doImpactFX) {		// called from JointInfo collider if no grab is to take place
		// Resetting descending makes the next descent start a fresh scream delay.
		descending = false;
		// A heavy impact counts only on joints flagged shakeOnImpact; the pain sound is skipped
		// while unconscious, but the shake and the count still happen.
		if (heavyImpact && joints[bodyPartID].shakeOnImpact) {
			if (!unconscious) {
				AudioManager.Inst.playPrioritySound(6);
			}
			if (doImpactFX) {
				Instantiate(heavyImpactFX, contactPoint, Quaternion.Euler(new Vector3(0, playerOrient.localEulerAngles.y + 180, 0)));
			}
			CameraManager.Inst.triggerShake = true;
			numHeavyImpacts += 1;
		} else if (doImpactFX) {
			Instantiate(impactFX, contactPoint, Quaternion.Euler(new Vector3(0, playerOrient.localEulerAngles.y + 180, 0)));
		}
	}


	public void grabAction (int bodyPartID, Vector3 contactPoint, GameObject grabObj) {		// called from JointInfo collider if a grab is to take place
		// Grabs are refused right after leaving a grab (see releaseTimer), and also while
		// unconscious or after timeEnd.
		if (releaseTimer > releaseTime && !unconscious && !timeEnd) {
			AudioManager.Inst.playPrioritySound(5);

			if (!landed) {		// if current position not already stored in an arm (centering in progress), calculate this landing, do not apply to centering if two limbs already grabbed
				calcLanding(grabObj);
			}
			
			// Turns gravity off for all joints; suspendedGravity gives it back after
			// gravityReleaseTime to every joint that is not pinned.
			gravityReleaseTimer = 0;
			noGravityON = true;
			descending = false;
			inMotion = false;
			
			// Each limb takes only its first contact; further contacts while it is pinned are
			// ignored.
			if (joints[bodyPartID].grabID == 1 && grabbedLeftHand == Vector3.zero) {
				grabbedLeftHand = contactPoint;
				float sqrMagnitude;
				if (grabbedRightHand != Vector3.zero) {		// left hand grab (right already in position)
					// When the two hands are farther apart than allowed, the new point slides
					// toward the other by sqrt(d² - armExtension): 3 apart with armExtension 4
					// gives sqrt(5), about 2.24.
					sqrMagnitude = (grabbedRightHand - grabbedLeftHand).sqrMagnitude;
					if (sqrMagnitude > armExtension) {
						grabbedLeftHand = Vector3.MoveTowards(grabbedLeftHand, grabbedRightHand, Mathf.Sqrt(sqrMagnitude - armExtension));
					}
				}
				float magnitude = new Vector3(grabbedLeftHand.x, 0, grabbedLeftHand.z).magnitude;		// springs hands into a radius around the player
				if (magnitude != grabRadius) {
					// The target shares the point's height, so only the horizontal radius changes.
					// Horizontal distance 5 with grabRadius 3 moves 2 inward; a negative distance
					// makes MoveTowards push outward to the radius instead.
					grabbedLeftHand = Vector3.MoveTowards(grabbedLeftHand, new Vector3(0, grabbedLeftHand.y, 0), magnitude - grabRadius);
				}
				// The pinned hand loses its collider, is frozen and stopped; FixedUpdate then
				// holds it at the pin point.
				joints[6].jointRB.GetComponent<MeshCollider>().enabled = false;
				joints[6].jointRB.constraints = RigidbodyConstraints.FreezePosition;
				joints[6].jointRB.useGravity = false;
				joints[6].jointRB.velocity = Vector3.zero;
				joints[6].jointRB.angularVelocity = Vector3.zero;
				// A hand grab slows every joint and turns off gravity for all of them.
				for (int i = 0; i < joints.Length; i++) {
					joints[i].jointRB.velocity = joints[i].jointRB.velocity / grabForceLoss;
					joints[i].jointRB.useGravity = false;
				}
				Instantiate(grabFX, grabbedLeftHand, Quaternion.Euler(new Vector3(0, playerOrient.localEulerAngles.y + 180, 0)));
			}
			if (joints[bodyPartID].grabID == 2 && grabbedRightHand == Vector3.zero) {
				grabbedRightHand = contactPoint;
				float sqrMagnitude;
				if (grabbedLeftHand != Vector3.zero) {		// right hand grab (left already in position)
					sqrMagnitude = (grabbedLeftHand - grabbedRightHand).sqrMagnitude;
					if (sqrMagnitude > armExtension) {
						grabbedRightHand = Vector3.MoveTowards(grabbedRightHand, grabbedLeftHand, Mathf.Sqrt(sqrMagnitude - armExtension));
					}
				}
				float magnitude = new Vector3(grabbedRightHand.x, 0, grabbedRightHand.z).magnitude;		// springs hands into a radius around the player
				if (magnitude != grabRadius) {
					grabbedRightHand = Vector3.MoveTowards(grabbedRightHand, new Vector3(0, grabbedRightHand.y, 0), magnitude - grabRadius);
				}
				joints[9].jointRB.GetComponent<MeshCollider>().enabled = false;
				joints[9].jointRB.constraints = RigidbodyConstraints.FreezePosition;
				joints[9].jointRB.useGravity = false;
				joints[9].jointRB.velocity = Vector3.zero;
				joints[9].jointRB.angularVelocity = Vector3.zero;
				for (int i = 0; i < joints.Length; i++) {
					joints[i].jointRB.velocity = joints[i].jointRB.velocity / grabForceLoss;
					joints[i].jointRB.useGravity = false;
				}
				Instantiate(grabFX, grabbedRightHand, Quaternion.Euler(new Vector3(0, playerOrient.localEulerAngles.y + 180, 0)));
			}
			if (joints[bodyPartID].grabID == 3 && grabbedLeftFoot == Vector3.zero) {
				grabbedLeftFoot = contactPoint;
				if (grabbedRightFoot != Vector3.zero) {
					float sqrMagnitude = (grabbedRightFoot - grabbedLeftFoot).sqrMagnitude;
					if (sqrMagnitude > armExtension) {
						grabbedLeftFoot = Vector3.MoveTowards(grabbedLeftFoot, grabbedRightFoot, Mathf.Sqrt(sqrMagnitude - armExtension));
					}
				}
				// Feet skip the radius spring, and unlike hands they slow the joints without
				// touching gravity.
				joints[12].jointRB.GetComponent<MeshCollider>().enabled = false;
				joints[12].jointRB.constraints = RigidbodyConstraints.FreezePosition;
				joints[12].jointRB.useGravity = false;
				joints[12].jointRB.velocity = Vector3.zero;
				joints[12].jointRB.angularVelocity = Vector3.zero;
				for (int i = 0; i < joints.Length; i++) {
					joints[i].jointRB.velocity = joints[i].jointRB.velocity / grabForceLoss;
				}
			}
			if (joints[bodyPartID].grabID == 4 && grabbedRightFoot == Vector3.zero) {
				grabbedRightFoot = contactPoint;
				if (grabbedLeftFoot != Vector3.zero) {
					float sqrMagnitude = (grabbedLeftFoot - grabbedRightFoot).sqrMagnitude;
					if (sqrMagnitude > armExtension) {
						grabbedRightFoot = Vector3.MoveTowards(grabbedRightFoot, grabbedLeftFoot, Mathf.Sqrt(sqrMagnitude - armExtension));
					}
				}
				joints[15].jointRB.GetComponent<MeshCollider>().enabled = false;
				joints[15].jointRB.constraints = RigidbodyConstraints.FreezePosition;
				joints[15].jointRB.useGravity = false;
				joints[15].jointRB.velocity = Vector3.zero;
				joints[15].jointRB.angularVelocity = Vector3.zero;
				for (int i = 0; i < joints.Length; i++) {
					joints[i].jointRB.velocity = joints[i].jointRB.velocity / grabForceLoss;
				}
			}
		}
	}


	/// <summary>
	/// Called once from Update when the state becomes making or reset; it must run before a run is
	/// played because it allocates the stat lists.
	/// </summary>
	void resetCharacter () {
		hasBriefcase = false;
		idleTimes = new List<float>();
		airTimes = new List<float>();
		fallDists = new List<float>();
		climbDists = new List<float>();
		leftDists = new List<float>();
		rightDists = new List<float>();
		runTime = 0;
		numGrabs = 0;
		numJumps = 0;
		numBonusCollected = 0;
		numBonusUsed = 0;
		numHeavyImpacts = 0;
		thisIdleTime = 0;
		thisAirTime = 0;
		unconTime = 0;
		bonusUsedInSingle = 0;
		mostBonusUsedInSingle = 0;
		pushCount = 0;
		gameEnded = false;
		playerPaused = false;
		inMotion = false;
		unconscious = false;
		underForce = false;
		descending = false;
		ragdollON = false;
		forcePush = false;
		firstJump = true;
		endAnimON = false;
		timeEnd = false;
		thisForce = Vector3.zero;
		grabbedLeftHand = Vector3.zero;
		grabbedRightHand = Vector3.zero;
		grabbedLeftFoot = Vector3.zero;
		grabbedRightFoot = Vector3.zero;
		playerModel.position = startPosition;
		playerModel.rotation = Quaternion.identity;
		for (int i = 0; i < joints.Length; i++) {
			// The joints are made kinematic before their transforms are moved, and ragdollON is
			// false, so FixedUpdate keeps them kinematic.
			joints[i].jointRB.isKinematic = true;
			joints[i].jointRB.GetComponent<MeshCollider>().enabled = true;
			joints[i].jointRB.constraints = RigidbodyConstraints.None;
			joints[i].jointRB.useGravity = true;
			joints[i].jointRB.velocity = Vector3.zero;
			joints[i].jointRB.angularVelocity = Vector3.zero;
			joints[i].transform.localPosition = defaultPos[i];
			joints[i].transform.rotation = defaultRot[i];
			if (joints[i].airParticles != null) {
				joints[i].airParticles.startScale = trailStartScale;
				joints[i].airParticles.resetParticles();
			}
			joints[i].checkForSleep = false;
		}
		// A fresh run starts with one base jump.
		jumps = 1;
		freeBonusJumps = 0;
		lastBonusJumps = 0;
		// passBonus grants two bonus jumps once; without it bonusJumps keeps its value from
		// before.
		if (passBonus) {
			bonusJumps = 2;
			passBonus = false;
		}
		if (GameFlowManager.Inst.freeMode) {
			UIManager.Inst.jumpBonuses = freeBonusJumps;
		} else {
			UIManager.Inst.jumpBonuses = bonusJumps;
		}
		blink.enabled = false;
		blinkON = false;
		rightOpenHand.enabled = true;
		rightClosedHand.enabled = false;
		lHandOpenON = true;
		leftOpenHand.enabled = true;
		leftClosedHand.enabled = false;
		rHandOpenON = true;
		// Restores the trail tints through the shader's _TintColor property.
		trailMats[0].SetColor("_TintColor", trailCols[0]);
		trailMats[1].SetColor("_TintColor", trailCols[1]);
		trailMats[2].SetColor("_TintColor", trailCols[2]);
		unconParticles.Stop();
		unconParticles.Clear();
		punchParticles1.Stop();
		punchParticles1.Clear();
		punchParticles2.Stop();
		punchParticles2.Clear();
		powerUpParticles.Stop();
		powerUpParticles.Clear();

		if (!playerAnim.enabled) {
			playerAnim.enabled = true;
		}
		playerAnim.speed = 1;
		// animON stays true until the first launch, which keeps runTime from counting during the
		// crouch.
		playerAnim.SetTrigger("crouchStart");
		animON = true;
		// Sets the pelvis height baseline so the first climb or fall delta starts from the start
		// pose.
		lastPelvisY = joints[0].jointRB.position.y;

		UIManager.Inst.resetInGameUI();
		CameraManager.Inst.cameraReset();
	}


	void swapAnims () {
		// Example with blinkCheck 3 and blinkTime 0.2: once the timer passes 3 it resets and
		// rolls, and a blink that starts then ends when the timer passes 0.2.
		blinkTimer += Time.deltaTime;

		if (blinkON && blinkTimer > blinkTime) {
			blink.enabled = false;
			blinkON = false;
		} else if (!blinkON && blinkTimer > blinkCheck) {
			blinkTimer = 0;
			int dice = Random.Range(0, 100);
			if (dice < blinkPercent) {
				blinkON = true;
				blink.enabled = true;
			}
		}

		// The renderers are swapped only when the grab state differs from the cached flag, not
		// every frame.
		if (grabbedRightHand == Vector3.zero && !rHandOpenON) {
			rightOpenHand.enabled = true;
			rightClosedHand.enabled = false;
			rHandOpenON = true;
		} else if (grabbedRightHand != Vector3.zero && rHandOpenON) {
			rightOpenHand.enabled = false;
			rightClosedHand.enabled = true;
			rHandOpenON = false;
		}
		if (grabbedLeftHand == Vector3.zero && !lHandOpenON) {
			leftOpenHand.enabled = true;
			leftClosedHand.enabled = false;
			lHandOpenON = true;
		} else if (grabbedLeftHand != Vector3.zero && lHandOpenON) {
			leftOpenHand.enabled = false;
			leftClosedHand.enabled = true;
			lHandOpenON = false;
		}
	}


	public void gameEnd (int endState) {		// called from here and UIManager. List of endStates below:
		/*
		0 -> successful playthrough with platform wins
		1 -> player dies in challenge run
		2 -> player abort challenge run
		3 -> player dies in platform run
		4 -> successful playthrough with timer win
		5 -> player dies in timer run
		*/

		if (!landed) {
			// Closes the open jump's stats with no platform, so no grab is counted and jumps stays
			// as it is.
			calcLanding(null);
		}

		// Stats are sent only for the first call after at least one launch; a run ended before any
		// launch is treated as abandoned.
		if (!gameEnded && !firstJump) {
			// Rounds to tenths: 12.34 becomes 123.4, rounds to 123, and gives 12.3.
			StatsManager.Inst.runTime = Mathf.RoundToInt(runTime * 10) / 10f;
			if (timeEnd) {
				StatsManager.Inst.runTimeEnd = true;
			} else {
				StatsManager.Inst.runTimeEnd = false;
			}
			StatsManager.Inst.runGrabs = numGrabs;
			StatsManager.Inst.runJumps = numJumps;
			StatsManager.Inst.runBonusCollected = numBonusCollected;
			StatsManager.Inst.runBonusUsed = numBonusUsed;
			StatsManager.Inst.runMostBonusUsed = mostBonusUsedInSingle;
			StatsManager.Inst.runHeavyImpacts = numHeavyImpacts;

			StatsManager.Inst.runEndOxygenLevel = UIManager.Inst.oxygen;
			StatsManager.Inst.runUnconTime = unconTime;

			// Entries of zero are platforms never grabbed; thisMax is the highest grab count on a
			// single platform.
			if (platformGrabs.Count > 0) {
				int thisMax = 0;
				int grabbed = 0;
				int skipped = 0;
				for (int i = 0; i < platformGrabs.Count; i++) {
					if (platformGrabs[i] == 0) {
						skipped += 1;
					} else {
						grabbed += 1;
						if (platformGrabs[i] > thisMax) {
							thisMax = platformGrabs[i];
						}
					}
				}
				StatsManager.Inst.runMostSinglePlatform = thisMax;
				StatsManager.Inst.runUngrabbedPlatforms = skipped;
				StatsManager.Inst.runGrabbedPlatforms = grabbed;
				StatsManager.Inst.noStatForPlatformGrabs = false;
			} else {
				StatsManager.Inst.noStatForPlatformGrabs = true;
			}

			if (idleTimes.Count > 0) {
				float thisTotal = 0;
				float thisMax = 0;
				for (int i = 0; i < idleTimes.Count; i++) {
					thisTotal += idleTimes[i];
					if (idleTimes[i] > thisMax) {
						thisMax = idleTimes[i];
					}
				}
				StatsManager.Inst.runIdleTime = thisTotal;
				StatsManager.Inst.runMaxIdleTime = thisMax;
				// The average is clamped to at least 0.1: 0.02 total over 2 samples gives 0.1, not
				// 0.01.
				float thisAvg = thisTotal / idleTimes.Count;
				if (thisAvg < 0.1f) {
					thisAvg = 0.1f;
				}
				StatsManager.Inst.runAvgIdleTime = thisAvg;
				StatsManager.Inst.noStatForIdleTimes = false;
			} else {
				StatsManager.Inst.noStatForIdleTimes = true;
			}

			if (airTimes.Count > 0) {
				float thisTotal = 0;
				float thisMax = 0;
				for (int i = 0; i < airTimes.Count; i++) {
					thisTotal += airTimes[i];
					if (airTimes[i] > thisMax) {
						thisMax = airTimes[i];
					}
				}
				StatsManager.Inst.runAirTime = thisTotal;
				StatsManager.Inst.runMaxAirTime = thisMax;
				float thisAvg = thisTotal / airTimes.Count;
				if (thisAvg < 0.1f) {
					thisAvg = 0.1f;
				}
				StatsManager.Inst.runAvgAirTime = thisAvg;
				StatsManager.Inst.noStatForAirTimes = false;
			} else {
				StatsManager.Inst.noStatForAirTimes = true;
			}

			if (fallDists.Count > 0) {
				float thisTotal = 0;
				float thisMax = 0;
				for (int i = 0; i < fallDists.Count; i++) {
					thisTotal += fallDists[i];
					if (fallDists[i] > thisMax) {
						thisMax = fallDists[i];
					}
				}
				StatsManager.Inst.runDistanceFallen = thisTotal;
				StatsManager.Inst.runMaxFallDist = thisMax;
				StatsManager.Inst.noStatForFallDists = false;
			} else {
				StatsManager.Inst.noStatForFallDists = true;
			}

			if (climbDists.Count > 0) {
				float thisTotal = 0;
				float thisMax = 0;
				for (int i = 0; i < climbDists.Count; i++) {
					thisTotal += climbDists[i];
					if (climbDists[i] > thisMax) {
						thisMax = climbDists[i];
					}
				}
				StatsManager.Inst.runDistanceClimbed = thisTotal;
				StatsManager.Inst.runMaxClimbDist = thisMax;
				StatsManager.Inst.noStatForClimbDists = false;
			} else {
				StatsManager.Inst.noStatForClimbDists = true;
			}

			// Left and right samples stay zero when their lists are empty, so these stats need no
			// no-stat flag.
			float maxLeft = 0;
			float totalLeft = 0;
			if (leftDists.Count > 0) {
				for (int i = 0; i < leftDists.Count; i++) {
					totalLeft += leftDists[i];
					if (leftDists[i] > maxLeft) {
						maxLeft = leftDists[i];
					}
				}
			}
			float maxRight = 0;
			float totalRight = 0;
			if (rightDists.Count > 0) {
				for (int i = 0; i < rightDists.Count; i++) {
					totalRight += rightDists[i];
					if (rightDists[i] > maxRight) {
						maxRight = rightDists[i];
					}
				}
			}
			StatsManager.Inst.runDistanceLeft = totalLeft;
			StatsManager.Inst.runDistanceRight = totalRight;
			StatsManager.Inst.runDistanceHorizontal = totalRight + totalLeft;
			float maxHoriz = maxLeft;
			if (maxRight > maxLeft) {
				maxHoriz = maxRight;
			}
			StatsManager.Inst.runMaxHorizontalDist = maxHoriz;
			StatsManager.Inst.runTimesLeft = leftDists.Count;
			StatsManager.Inst.runTimesRight = rightDists.Count;

			// Every case drops the ragdoll request; the cases differ in game state, MapManager
			// flags, transition and message.
			switch (endState) {
				case 0:
					ragdollON = false;
					GameFlowManager.Inst.gameState = GameFlowManager.gameStates.winning;
					MapManager.Inst.pendingLoss = false;
					MapManager.Inst.pendingWin = true;
					UIManager.Inst.useWinMessage = true;
					UIManager.Inst.messageCnt = 0;
				break;
				case 1:
					ragdollON = false;
					if (!unconscious) {		// play fall-to-death scream here
						AudioManager.Inst.playPrioritySound(33);
					}
					UIManager.Inst.doEndTransition();
					UIManager.Inst.useLossMessage = true;
					UIManager.Inst.messageCnt = 0;
				break;
				case 2:
					ragdollON = false;
					UIManager.Inst.doTransition();
					UIManager.Inst.useAbandonMessage = true;
					UIManager.Inst.messageCnt = 0;
				break;
				case 3:
					ragdollON = false;
					UIManager.Inst.doTransition();
					MapManager.Inst.pendingLoss = false;		// no change except count 
				break;
				case 4:
					ragdollON = false;
					GameFlowManager.Inst.gameState = GameFlowManager.gameStates.winning;
					MapManager.Inst.pendingLoss = false;
					UIManager.Inst.messageCnt = 0;
					MapManager.Inst.setLocationTime();
				break;
				case 5:
					ragdollON = false;
					if (!unconscious) {		// play fall-to-death scream here
						AudioManager.Inst.playPrioritySound(33);
					}
					UIManager.Inst.doEndTransition();
					MapManager.Inst.pendingLoss = false;
					UIManager.Inst.useFreeFallMessage = true;
					UIManager.Inst.messageCnt = 0;
				break;
			}
			// Once set, later calls, such as the death check repeating every physics step, skip
			// the stats branch.
			gameEnded = true;
			poseSet = false;
			endAnimON = false;
			// Disabled here; endAnim enables it again on a later frame once the pose is set.
			playerAnim.enabled = false;
			StatsManager.Inst.gameWrapup(endState);
		} else if (firstJump) {
			UIManager.Inst.doTransition();
			UIManager.Inst.useAbandonMessage = true;
			UIManager.Inst.messageCnt = 0;
			gameEnded = true;
		}
	}


	/// <summary>
	/// Ends the current jump: it folds per-jump counters into the lists. grabAction calls it with
	/// the grabbed object, and gameEnd calls it with null.
	/// </summary>
	void calcLanding (GameObject grabObj) {
		// Keeps the highest number of bonus jumps spent between two landings.
		if (bonusUsedInSingle > mostBonusUsedInSingle) {
			mostBonusUsedInSingle = bonusUsedInSingle;
		}
		bonusUsedInSingle = 0;

		if (grabObj != null) {		// not called if player jumps without landing
			// Grabbed objects with a renderer are made visible and, if their parent is a known
			// handhold, counted per platform.
			if (grabObj.GetComponent<Renderer>()) {
				grabObj.GetComponent<Renderer>().enabled = true;
				int thisPos = -1;		// uses this information to check off how many grabbed platforms vs. ungrabbed are acquired
				for (int i = 0; i < EnvMaker.Inst.existingHandholds.Count; i++) {
					if (grabObj.transform.parent.gameObject == EnvMaker.Inst.existingHandholds[i]) {		// search through list for this parent
						thisPos = i;
					}
				}
				if (thisPos != -1) {
					platformGrabs[thisPos] += 1;
					EnvMaker.Inst.grabbedPlatforms.Add(thisPos);		// if this platform was found in list, add it to grabbed list
				}
			}
			numGrabs += 1;
			// Landing on something restores the base jump plus the current bonus count.
			if (GameFlowManager.Inst.freeMode) {
				jumps = 1 + freeBonusJumps;
			} else {
				jumps = 1 + bonusJumps;
			}
		}

		// Only positive samples are kept, so landings with no air time leave no zero entries.
		if (thisAirTime > 0) {
			airTimes.Add(thisAirTime);
		}
		thisAirTime = 0;

		if (thisFallDist > 0) {
			fallDists.Add(thisFallDist);
		}
		thisFallDist = 0;

		if (thisClimbDist > 0) {
			climbDists.Add(thisClimbDist);
		}
		thisClimbDist = 0;

		// Quaternion.Angle is unsigned and in degrees, so the side comes from movingLeft. 28.68
		// degrees is stored as 2.
		float thisHangDist = Quaternion.Angle(playerOrient.rotation, launchRot);
		if (thisHangDist != 0) {
			if (movingLeft) {		// reversed sign because of player facing camera
				leftDists.Add(thisHangDist / 14.34f);
			} else {
				rightDists.Add(thisHangDist / 14.34f);
			}
		}

		// Stops later calls from recording this jump twice until swipeForces clears it at the next
		// launch.
		landed = true;
	}


	/// <summary>
	/// Runs every playing physics step unless the game has ended or a transition is on; the launch
	/// part runs only when thisForce is non-zero.
	/// </summary>
	void swipeForces () {		// applies the force from a touch swipe
		if (forcePush) {
			if (jumps > 0 && !unconscious && !timeEnd) {
				float xForce = InputManager.Inst.diffX * forceStrength.x;
				float yForce = InputManager.Inst.distY * forceStrength.y;
				float zForce = 0;
				Vector3 jmpForce = new Vector3(xForce, yForce, zForce);
				// The sign of the horizontal swipe sets the side used by calcLanding's distance
				// stats.
				if (jmpForce.x < 0) {
					movingLeft = true;
				} else {
					movingLeft = false;
				}
				// TransformPoint maps the local vector through playerOrient's whole transform,
				// position and scale included, to give the world impulse.
				thisForce = playerOrient.TransformPoint(jmpForce);
				ragdollON = true;
				forcePush = false;
			} else {
				forcePush = false;
			}
		}

		if (thisForce != Vector3.zero) {
			launchRot = playerOrient.rotation;
			landed = false;
			underForce = true;
			numJumps += 1;
			pushCount = 0;
			// A launch while still inMotion is a mid-air jump and spends one bonus jump.
			if (inMotion) {
				if (GameFlowManager.Inst.freeMode) {
					freeBonusJumps -= 1;
				} else {
					bonusJumps -= 1;
				}
				numBonusUsed += 1;
				bonusUsedInSingle += 1;
			}
			if (thisIdleTime > 0 && !firstJump) {
				idleTimes.Add(thisIdleTime);
			}
			thisIdleTime = 0;
			AudioManager.Inst.playPrioritySound(4);
			if (playerAnim.enabled) {
				playerAnim.enabled = false;
			}
			inMotion = true;
			// After a launch only bonus jumps are left: from a grab with bonusJumps 2, jumps
			// becomes 2; a mid-air launch then makes both 1.
			if (GameFlowManager.Inst.freeMode) {
				jumps = freeBonusJumps;
			} else {
				jumps = bonusJumps;
			}
			// releaseTimer restarts only when leaving a grab, so mid-air launches do not delay the
			// next grab.
			if (grabbedLeftHand != Vector3.zero || grabbedRightHand != Vector3.zero || grabbedLeftFoot != Vector3.zero || grabbedRightFoot != Vector3.zero) {
				releaseTimer = 0;
			}
			if (grabbedLeftHand != Vector3.zero) {		// launch FX at each grabbed limb
				Instantiate(launchFX, grabbedLeftHand, Quaternion.Euler(new Vector3(0, playerOrient.localEulerAngles.y + 180, 0)));
				grabbedLeftHand = Vector3.zero;
			}
			if (grabbedRightHand != Vector3.zero) {
				Instantiate(launchFX, grabbedRightHand, Quaternion.Euler(new Vector3(0, playerOrient.localEulerAngles.y + 180, 0)));
				grabbedRightHand = Vector3.zero;
			}
			if (grabbedLeftFoot != Vector3.zero) {
				Instantiate(launchFX, grabbedLeftFoot, Quaternion.Euler(new Vector3(0, playerOrient.localEulerAngles.y + 180, 0)));
				grabbedLeftFoot = Vector3.zero;
			}
			if (grabbedRightFoot != Vector3.zero) {
				Instantiate(launchFX, grabbedRightFoot, Quaternion.Euler(new Vector3(0, playerOrient.localEulerAngles.y + 180, 0)));
				grabbedRightFoot = Vector3.zero;
			}
			// Every joint is released and gets the same impulse after its old velocity is cut by
			// forceLoss.
			for (int i = 0; i < joints.Length; i++) {
				joints[i].jointRB.GetComponent<MeshCollider>().enabled = true;
				joints[i].jointRB.constraints = RigidbodyConstraints.None;
				joints[i].jointRB.useGravity = true;
				joints[i].jointRB.isKinematic = false;
				joints[i].jointRB.velocity = joints[i].jointRB.velocity / forceLoss;
				joints[i].jointRB.AddForce(thisForce, ForceMode.Impulse);
				if (joints[i].airParticles != null && !joints[i].airParticles.emitting) {
					joints[i].airParticles.emitting = true;
				}
			}
			thisForce = Vector3.zero;
			// Later launches add a pelvis impulse along -playerOrient.forward; the first launch
			// instead ends the crouch animation and starts runTime.
			if (!firstJump) {
				joints[0].jointRB.AddForce(-playerOrient.forward * pushOffForce, ForceMode.Impulse);
			} else {
				firstJump = false;
				animON = false;
			}
		}
	}


	/// <summary>
	/// Runs every playing physics step but does work only while gravity is suspended after a grab.
	/// </summary>
	void suspendedGravity () {
		if (noGravityON) {
			gravityReleaseTimer += Time.fixedDeltaTime;
			if (gravityReleaseTimer > gravityReleaseTime) {
				for (int i = 0; i < joints.Length; i++) {
					// The nested tests come down to this: gravity returns to every joint except a
					// limb index whose pin is still set.
					if (i != 6 || i == 6 && grabbedLeftHand == Vector3.zero) {
						if (i != 9 || i == 9 && grabbedRightHand == Vector3.zero) {
							if (i != 12 || i == 12 && grabbedLeftFoot == Vector3.zero) {
								if (i != 15 || i == 15 && grabbedRightFoot == Vector3.zero) {
									joints[i].jointRB.useGravity = true;
								}
							}
						}
					}
				}
				noGravityON = false;
			}
		}
	}


	void unconsciousness () {		// called during physics update - needs to apply all final ragdoll properties before particles start, etc
		if (unconscious || timeEnd) {
			// Release and falling setup run once; playerFalling blocks repeats until the player
			// wakes.
			if (!playerFalling) {
				if (thisIdleTime > 0) {
					idleTimes.Add(thisIdleTime);
				}
				thisIdleTime = 0;
				// inMotion makes FixedUpdate apply air forces instead of holding pins, and counts
				// the time as air time.
				inMotion = true;
				grabbedLeftHand = Vector3.zero;
				grabbedRightHand = Vector3.zero;		// release grabbpoints
				grabbedLeftFoot = Vector3.zero;
				grabbedRightFoot = Vector3.zero;
				for (int i = 0; i < joints.Length; i++) {
					joints[i].jointRB.GetComponent<MeshCollider>().enabled = true;
					joints[i].jointRB.constraints = RigidbodyConstraints.None;
					joints[i].jointRB.useGravity = true;
					joints[i].jointRB.isKinematic = false;
				}
				playerFalling = true;
				if (unconscious) {		// only immediate unconscious particles, not backup ones for autofall run fail
					unconParticles.Play();
					AudioManager.Inst.playPrioritySound(8);		// only play fall-unconscious sound on manual uncon
					AudioManager.Inst.noIncoming = true;
				} else {
					AudioManager.Inst.playPrioritySound(26);
				}
			}
		}
		// On waking, unconTime restarts at zero, so gameEnd reports only the current or last
		// episode.
		if (!unconscious && !timeEnd && playerFalling) {
			playerFalling = false;
			unconParticles.Stop();
			unconTime = 0;
		}
	}


	void inMotionForces () {		// called during physics update - applies ongoing forces - only when inMotion
		// The z value is r² - towerRadius², positive only outside the radius. A pelvis at x 4, z 3
		// gives 25; with towerRadius 4 that leaves 9 to scale by centreForce.
		Vector3 centreForVec = new Vector3(0, 0, (new Vector3(joints[0].jointRB.position.x, 0, joints[0].jointRB.position.z).sqrMagnitude - towerRadius * towerRadius));		// only do this lot if xz radius > tower radius
		if (centreForVec.z > 0) {
			centreForVec = new Vector3(0, 0, centreForVec.z * centreForce);
			// The vector is mapped along playerOrient's local z and applied as an impulse to every
			// joint, each physics step.
			centreForVec = playerOrient.TransformPoint (centreForVec);
			for (int i = 0; i < joints.Length; i++) {
				joints[i].jointRB.AddForce(centreForVec, ForceMode.Impulse);
			}
		}

		// Pushes the hands apart, and the feet at half strength, so the limbs spread while in the
		// air.
		Vector3 reverseDirLeft = (joints[6].jointRB.position - joints[9].jointRB.position).normalized;		// do this lot regardless of above radius
		Vector3 reverseDirRight = (joints[9].jointRB.position - joints[6].jointRB.position).normalized;
		joints[6].jointRB.AddForce(reverseDirLeft * splayForce);
		joints[9].jointRB.AddForce(reverseDirRight * splayForce);
		Vector3 reverseDirLeftFoot = (joints[12].jointRB.position - joints[15].jointRB.position).normalized;		// feet
		Vector3 reverseDirRightFoot = (joints[15].jointRB.position - joints[12].jointRB.position).normalized;
		joints[12].jointRB.AddForce(reverseDirLeftFoot * splayForce / 2);		// half force for feet
		joints[15].jointRB.AddForce(reverseDirRightFoot * splayForce / 2);
			
		if (!gameEnded) {
			// A scream cycle starts when pelvis downward speed passes descentVelocity; descending
			// stays set until the next impact or grab.
			if (joints[0].jointRB.velocity.y < -descentVelocity) {		// starts the fall sound if velocity goes downward past a set rate
				if (!descending) {
					descending = true;
					if (!unconscious) {		// don't play on intentional unconsciousness -> feels silly
						fallTimePreScream = Random.Range(fallTimePreScreamMin, fallTimePreScreamMax);
					}
					fallTimer = 0;
				} else {
					fallTimer += Time.fixedDeltaTime;
					if (!unconscious && fallTimer > fallTimePreScream) {		// don't play on intentional unconsciousness -> feels silly
						AudioManager.Inst.playPrioritySound(7);
						fallTimePreScream = Random.Range(fallTimeBetweenScreamMin, fallTimeBetweenScreamMax);
						fallTimer = 0;
					}
				}
			}
		}
		if (joints[0].jointRB.position.y > lastPelvisY) {		// get vertical change for stats
			thisClimbDist += joints[0].jointRB.position.y - lastPelvisY;
		} else if (joints[0].jointRB.position.y < lastPelvisY) {
			// Falls are counted only while followJoint is above height 0.
			if (followJoint.position.y > 0) {		// exclude upward flung bodies falling down into the pit
				thisFallDist += lastPelvisY - joints[0].jointRB.position.y;
			}
		}
		lastPelvisY = joints[0].jointRB.position.y;
	}


	/// <summary>
	/// A frame-by-frame sequence after gameEnd: the first call poses the model, the second enables
	/// the animator, the third starts the punch prep and sets endAnimON. Stage two waits for
	/// punchPrepped, and the impact waits for punchDone, both set outside this file.
	/// </summary>
	void endAnim () {
		if (!endAnimON) {
			punchAnimSpeed = GameFlowManager.Inst.endAnimTimeSpeed;
			// slowmoPercent is the chance out of 100 of using slowmoSpeed in place of the normal
			// end speed.
			int dice = Random.Range(0, 100);
			if (dice < slowmoPercent) {
				punchAnimSpeed = slowmoSpeed;
			}
			punchPrepped = false;
			punchStage2 = false;
			punchDone = false;
			punchFX = false;
			if (poseSet) {
				if (playerAnim.enabled) {
					AudioManager.Inst.playPrioritySound(34);
					// Old triggers are cleared before the prep triggers are set on the player and
					// both alien animators.
					playerAnim.ResetTrigger("doPunch");		// cancel these to start fresh instead of continuing a previous incomplete punch..
					EnvMaker.Inst.alienHeadAnim.ResetTrigger("getPunched");
					EnvMaker.Inst.alienTorsoAnim.ResetTrigger("getPunched");
					playerAnim.ResetTrigger("doPunchEnd");
					EnvMaker.Inst.alienHeadAnim.ResetTrigger("getPunchedEnd");
					EnvMaker.Inst.alienTorsoAnim.ResetTrigger("getPunchedEnd");
					playerAnim.SetTrigger("doPunchPrep");
					EnvMaker.Inst.alienHeadAnim.SetTrigger("getPunchedPrep");
					EnvMaker.Inst.alienTorsoAnim.SetTrigger("getPunchedPrep");
					rightOpenHand.enabled = false;
					rightClosedHand.enabled = true;
					powerUpParticles.Play();
					Time.timeScale = punchAnimSpeed;
					endAnimON = true;
				} else {
					playerAnim.enabled = true;
				}
			} else if (!poseSet) {
				// Moves the model to where the pelvis was and turns it to face forward, then
				// counter-rotates the pelvis by the same angles.
				Vector3 storePos = joints[0].jointRB.transform.position;
				playerModel.position = Vector3.zero;
				joints[0].jointRB.transform.position = Vector3.zero;
				playerModel.position = storePos;
				playerModel.localEulerAngles = playerOrient.localEulerAngles;		// make player look forward
				joints[0].jointRB.transform.localEulerAngles -= playerOrient.localEulerAngles;		// artificially rotate ragdoll to make project forward to target
				endTarget = EnvMaker.Inst.alienHead.position + new Vector3(0, punchOffsetY, 0);
				poseSet = true;
				ragRecoverClip.ClearCurves();		// clears out the curves in the needed clip, forces player towards "recover from ragdoll" end pose
			}
		} else {
			if (punchPrepped) {
				if (!punchStage2) {		// let the animation values start off at smaller values so don't have to wait for curves
					AudioManager.Inst.playPrioritySound(35);
					playerAnim.ResetTrigger("doPunchPrep");
					EnvMaker.Inst.alienHeadAnim.ResetTrigger("getPunchedPrep");
					EnvMaker.Inst.alienTorsoAnim.ResetTrigger("getPunchedPrep");
					playerAnim.SetTrigger("doPunch");
					EnvMaker.Inst.alienHeadAnim.SetTrigger("getPunched");
					EnvMaker.Inst.alienTorsoAnim.SetTrigger("getPunched");
					punchStage2 = true;
				}
				// Moves at punchSpeed per scaled second, so a slow-motion time scale also slows
				// the approach.
				playerModel.transform.position = Vector3.MoveTowards (playerModel.transform.position, endTarget, punchSpeed * Time.deltaTime);
				if (punchDone && !punchFX) {
					AudioManager.Inst.playPrioritySound(36);
					playerModel.transform.position = endTarget;
					playerAnim.SetTrigger("doPunchEnd");
					EnvMaker.Inst.alienHeadAnim.SetTrigger("getPunchedEnd");
					EnvMaker.Inst.alienTorsoAnim.SetTrigger("getPunchedEnd");
					EnvMaker.Inst.toothTrigger = true;
					CameraManager.Inst.triggerShake = true;
					powerUpParticles.Stop();
					powerUpParticles.Clear();
					punchParticles1.Play();		// create this first in the scene and keep there - is disabled at start
					punchParticles2.Play();
					punchFX = true;
				}
				// Starts the end transition as soon as stage two is reached, unless it is already
				// running.
				if (!UIManager.Inst.endTransitionON) {
					UIManager.Inst.doEndTransition();
				}
			}
		}
	}


	// Update is called once per frame
	void Update () {
		// The first frame only finds GameFlowManager; the states are handled from the next frame
		// on.
		if (!instActive && GameFlowManager.Inst != null) {
			instActive = true;
		} else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.launching) {
			launched = true;
		} else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.making) {
			if (!playerReady) {
				resetCharacter();
			}
			playerReady = true;
		} else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing) {
			// runTime stays frozen during the opening crouch.
			if (!animON) {
				runTime += Time.deltaTime;
			}
			if (playerReady) {
				playerReady = false;
			}
			swapAnims();
			// Each frame counts as unconscious, air or idle time, in that order.
			if (unconscious) {
				unconTime += Time.deltaTime;
			} else if (inMotion) {
				thisAirTime += Time.deltaTime;
			} else {
				thisIdleTime += Time.deltaTime;
			}
			// lastBonusJumps keeps the UI write to frames where the count changed.
			if (GameFlowManager.Inst.freeMode && freeBonusJumps != lastBonusJumps) {		// update if new bonus is picked up
				UIManager.Inst.jumpBonuses = freeBonusJumps;
				lastBonusJumps = freeBonusJumps;
			} else if (!GameFlowManager.Inst.freeMode && bonusJumps != lastBonusJumps) {
				UIManager.Inst.jumpBonuses = bonusJumps;
				lastBonusJumps = bonusJumps;
			}
		} else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.winning) {
			swapAnims();
			// Clears unconsciousness so it does not show during the ending.
			if (unconscious) {		// turn off unconscious visuals if they come into effect while still ending
				unconParticles.Stop();
				unconscious = false;
			}
			endAnim();
		} else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.reset) {
			if (!playerReady) {
				resetCharacter();
			}
			playerReady = true;
		}
	}


	void FixedUpdate () {
		// Checked every physics step in every state, so ragdollON can be changed anywhere and
		// takes effect here.
		if (!ragdollON && lastRD) {		// switch between ragdoll active / inactive state if other changes happened
			ragdollInactive();
		} else if (ragdollON && !lastRD) {
			ragdollActive();
		}
		if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing) {
			if (playerPaused) {
				// Ragdoll and saved velocities come back only once the crouch animation has ended;
				// before that the animator speed alone resumes it.
				if (!animON) {
					ragdollON = true;
					lastRD = true;
					ragdollActive();
					for (int i = 0; i < joints.Length; i++) {
						joints[i].jointRB.velocity = pausedVelocities[i];		// restore stored velocities for each joint
					}
				}
				if (unconParticles.isPaused) {
					unconParticles.Play();
				}
				playerAnim.speed = 1;		// manage PAUSE in here, no controller on player where the button is
				playerPaused = false;
			}
			releaseTimer += Time.fixedDeltaTime;
			if (!gameEnded && !UIManager.Inst.transitionON) {
				swipeForces();
			}
			suspendedGravity();
			unconsciousness();
			// freeMode ends as a timer-run death (5), otherwise a challenge death (1).
			if (followJoint.position.y < deathBelow) {
				if (GameFlowManager.Inst.freeMode) {
					gameEnd(5);
				} else {
					gameEnd(1);
				}
			}
			// Pinned limbs are moved back to their grab points every step, while grounded and
			// ragdoll is on.
			if (ragdollON && !inMotion) {		// constraint spring for hands - if not in excited state and not falling back to earth (unconscious)
				if (grabbedLeftHand != Vector3.zero) {
					joints[6].jointRB.position = grabbedLeftHand;
				}
				if (grabbedRightHand != Vector3.zero) {
					joints[9].jointRB.position = grabbedRightHand;
				}
				if (grabbedLeftFoot != Vector3.zero) {
					joints[12].jointRB.position = grabbedLeftFoot;
				}
				if (grabbedRightFoot != Vector3.zero) {
					joints[15].jointRB.position = grabbedRightFoot;
				}
			} else if (ragdollON && inMotion) {
				inMotionForces();
			}
			if (inMotion) {		// run stuff here that could be affected by last physics update or the last particles update
				asleep = true;
			}
			for (int i = 0; i < joints.Length; i++) {
				if (joints[i].airParticles != null) {	// drag trails or "speed lines" behind joints with this visual effect
					// Trail length follows squared speed: sqrMagnitude 50 with airDriftFactor 100
					// gives 0.51.
					joints[i].airParticles.enlongation = (joints[i].jointRB.velocity.sqrMagnitude / airDriftFactor) + 0.01f;
				}

				if (inMotion) {
					// A joint must first pass sleepThreshold, or the player be unconscious, before
					// it can count as settled.
					if (!joints[i].checkForSleep) {
						asleep = false;
						if (joints[i].jointRB.velocity.sqrMagnitude > sleepThreshold || unconscious) {
							joints[i].checkForSleep = true;
						}
					}
					if (joints[i].checkForSleep) {
						if (joints[i].jointRB.velocity.sqrMagnitude > sleepThreshold) {
							asleep = false;
						}
					}
				} else {
					if (joints[i].checkForSleep) {
						joints[i].checkForSleep = false;
					}
				}
			}
			// A settled body gets a push-off every step; pushCount restarts at zero on the next
			// launch.
			if (inMotion && asleep) {
				joints[0].jointRB.AddForce(-playerOrient.forward * pushOffForce, ForceMode.Impulse);
				pushCount += 1;
				if (!gameEnded && pushCount > pushMax) {
					UIManager.Inst.doTransition();		// auto-abort run if player doesn't let go
				}
			}
		} else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.paused) {
			// Velocities are saved once on entering pause, then ragdollON false makes the joints
			// kinematic at the next step.
			if (!playerPaused) {
				for (int i = 0; i < joints.Length; i++) {
					pausedVelocities[i] = joints[i].jointRB.velocity;		// store current velocities for each joint
				}
				ragdollON = false;		// constrains all limbs in ragdoll state by holding last force - tried all kinds in ragdollOn position
				if (unconParticles.isPlaying) {
					unconParticles.Pause();
				}
				if (punchParticles1.isPlaying) {
					punchParticles1.Pause();
				}
				if (punchParticles2.isPlaying) {
					punchParticles2.Pause();
				}
				if (powerUpParticles.isPlaying) {
					powerUpParticles.Pause();
				}
				// The pause runs at normal time scale, and the animator is stopped through its
				// speed instead.
				Time.timeScale = 1;
				playerAnim.speed = 0;
				playerPaused = true;
			}
		} else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.winning) {
			// Paused effects resume or are cleared depending on the transition and punch progress,
			// and the ending time scale comes back.
			if (playerPaused) {
				if (punchParticles1.isPaused && !UIManager.Inst.transitionON) {
					punchParticles1.Play();
				} else if (punchParticles1.isPaused && UIManager.Inst.transitionON) {
					punchParticles1.Stop();
					punchParticles1.Clear();
				}
				if (punchParticles2.isPaused && !UIManager.Inst.transitionON) {
					punchParticles2.Play();
				} else if (punchParticles2.isPaused && UIManager.Inst.transitionON) {
					punchParticles2.Stop();
					punchParticles2.Clear();
				}
				if (powerUpParticles.isPaused && !punchDone) {
					powerUpParticles.Play();
				} else if (powerUpParticles.isPaused && punchDone) {
					powerUpParticles.Stop();
					powerUpParticles.Clear();
				}
				playerAnim.speed = 1;
				Time.timeScale = punchAnimSpeed;
				playerPaused = false;
			}
			for (int i = 0; i < joints.Length; i++) {
				if (joints[i].airParticles != null) {
					// Trails here follow displacement per physics step instead of rigidbody
					// velocity.
					joints[i].airParticles.enlongation = (joints[i].transform.position - lastJointPos[i]).sqrMagnitude * airEndFactor + 0.01f;
				}
				lastJointPos[i] = joints[i].transform.position;
			}
		}
	}
}
