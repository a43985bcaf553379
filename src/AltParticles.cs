/*
 * Keeps a fixed pool of maxNum copies of particleBase, hidden until used, and lays them as a trail
 * behind this object. Update gathers time only while trails are on, the game is playing or
 * winning, and emitting is set. Once more than spawnTime has built up and the object has moved, it
 * places one particle at the current position. subFrameParticles then fills the gap back to
 * lastSpawnPos with any further intervals owed. Each active particle scales from startScale to
 * endScale over lifeTime and is then hidden. resetParticles hides the whole pool again.
 */
using UnityEngine;

public class AltParticles : MonoBehaviour {

	public Transform particleGrp;
	public Material particleMat;
	public bool emitting;
	public int maxNum;
	public float lifeTime;
	public float spawnTime;
	public float enlongation;
	public float startScale;
	public float endScale;

	public GameObject particleBase;

	public Vector3 lastSpawnPos;
	/// <summary>
	/// Allocated in Awake to maxNum entries; a slot is in use while active is true.
	/// </summary>
	public homeBrewParticleClass[] hbParticles;
	[System.Serializable]
	public class homeBrewParticleClass {
		public bool active;
		public float life;
		public Transform xform;
		public Renderer ren;
	}

	/// <summary>
	/// Time gathered toward the next spawn; every particle spawned subtracts spawnTime from it.
	/// </summary>
	float localTime;


	void Awake () {
		hbParticles = new homeBrewParticleClass[maxNum];
		makeParticles ();
	}

	void makeParticles () {
		for (int p = 0; p < hbParticles.Length; p++) {
			GameObject thisParticle = Instantiate (particleBase, Vector3.zero, particleBase.transform.rotation) as GameObject;
			thisParticle.name = transform.name + "_" + p;
			thisParticle.transform.parent = particleGrp;
			hbParticles[p] = new homeBrewParticleClass();
			hbParticles[p].xform = thisParticle.transform;
			hbParticles[p].ren = thisParticle.GetComponent<Renderer>();
			hbParticles[p].ren.sharedMaterial = particleMat;	
			hbParticles[p].ren.enabled = false;
		}
	}

	/// <summary>
	/// Takes the first inactive slot; if every slot is active, nothing spawns. LookAt aims the z
	/// axis, which enlongation stretches, back at the previous spawn point.
	/// </summary>
	void spawnParticle (Vector3 thisPos) {
		int spawnable = -1;
		for (int p = 0; p < hbParticles.Length; p++) {
			if (spawnable == -1 && !hbParticles[p].active) {
				spawnable = p;
			}
		}
		if (spawnable != -1) {
			hbParticles[spawnable].xform.position = thisPos;
			hbParticles[spawnable].xform.LookAt(lastSpawnPos);
			hbParticles[spawnable].xform.localScale = new Vector3(startScale,startScale, startScale * enlongation);
			hbParticles[spawnable].life = 0f;
			hbParticles[spawnable].ren.enabled = true;
			hbParticles[spawnable].active = true;
		}
	}

	void subFrameParticles (Vector3 spawnPos) {
		// Example: with spawnTime 0.1 and 0.25 left after the main spawn, ceil(2.5) gives 3. Two
		// gap particles go at one third and two thirds of the way back toward lastSpawnPos, which
		// Update has not yet moved. localTime loses 0.3 in total.
		int addParticles = (Mathf.CeilToInt(localTime/spawnTime));

		if (addParticles > 1) {
			float dist = (spawnPos - lastSpawnPos).magnitude/addParticles;		
			for (int i = 0; i < (addParticles-1); i++) {

				Vector3 gapPos = Vector3.MoveTowards(spawnPos, lastSpawnPos, dist * (i+1));
				spawnParticle(gapPos);
				localTime -= spawnTime;
			}
			localTime -= spawnTime;
		}
	
	}


	void particleBehaviour (int thisParticle) {
		hbParticles[thisParticle].life += Time.deltaTime;
		if (hbParticles[thisParticle].life > lifeTime) {
			hbParticles[thisParticle].ren.enabled = false;
			hbParticles[thisParticle].active = false;
		} else {
			float changePerSec = (startScale - endScale)/lifeTime;
			// Linear in life: startScale 1, endScale 0, lifeTime 2 and life 0.5 give 0.5 × 1.5 + 0
			// = 0.75.
			float thisNewLocalScale =  (changePerSec * (lifeTime - hbParticles[thisParticle].life)) + endScale;
			hbParticles[thisParticle].xform.localScale = new Vector3(thisNewLocalScale,thisNewLocalScale,thisNewLocalScale*enlongation);
		}

	}

	public void resetParticles () {
		for (int p = 0; p < hbParticles.Length; p++) {
			hbParticles[p].xform.position = transform.position;
			hbParticles[p].xform.localScale = new	Vector3(endScale,endScale, endScale);
			hbParticles[p].life = 0f;
			hbParticles[p].ren.enabled = false;
			hbParticles[p].active = false;
		}
		lastSpawnPos = transform.position;
		localTime = 0f;
		emitting = false;
	}
	

	void Update () {
		if (PlayerManager.Inst.useTrails) {
			if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.winning) {
				if (emitting) {
					localTime += Time.deltaTime;
					// While the object stands still, localTime keeps growing, so the next move
					// fills a longer gap, limited by free pool slots.
					if (localTime > spawnTime && transform.position != lastSpawnPos) {
								
						Vector3 thisSpawnPos = transform.position;					
						spawnParticle(thisSpawnPos);
						localTime -= spawnTime;
						subFrameParticles(thisSpawnPos);
						lastSpawnPos = thisSpawnPos;
					}
				} else {
					// Follows the object while not emitting, so the first emission has no gap to
					// fill from an old position.
					lastSpawnPos = transform.position;
				}
				for (int p = 0; p < hbParticles.Length; p++) {
					if (hbParticles[p].active) {
						particleBehaviour(p);
					}
				}
			}
		}
	}
}
