/*
 * Builds a seeded, procedurally generated climbing tower and then animates its surroundings each
 * frame according to GameFlowManager's state. In the making state makeEnv tears down any previous
 * tower, reseeds pseudoRandom and runs the build steps in a fixed order: sky and lighting, stacked
 * tower sections, base buildings, the platform grid (start, trail, fill), platform spawning with
 * mesh combining, then bonus placement. The grid is a bool array of 20 columns, each an 18-degree
 * slice around the tower, by one row per unit of height; envBlock marks cells that sections
 * forbid. In the playing, winning and paused states Update runs light effects, turns the alien
 * head, times out grabbed-platform highlights and pauses or resumes animations and particles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EnvMaker : MonoBehaviour
{
	/// <summary>
	/// Overwritten in Awake by each instance, so it refers to the last one that woke.
	/// </summary>
	public static EnvMaker Inst;
	public bool launched;
	/// <summary>
	/// Cleared by destroyTower and by the launching state, set at the end of makeEnv; Update calls
	/// makeEnv only while this is false, so each making state builds once.
	/// </summary>
	public bool envMade;
	/// <summary>
	/// makeBG casts one random index both into this enum and into envs, and envFX reads
	/// envs[(int)envTypes.apocalypse], so envs must hold one entry per value in this order.
	/// </summary>
	public enum envTypes {daytime, sunset, stormy, apocalypse, nighttime};
	[System.Serializable]
	public class envData {
		public string name;
		public envTypes type;
		public Color lightColour;
		public float lightIntensity;
		public Vector3 lightDir;
		public Color buildingTint;
		public Texture skyTexture;
		public int[] ambientAudioMix;
	}
	public bool useEnvParticles;
	public envTypes envType;
	public envData[] envs;
	/// <summary>
	/// Half-width of the random spread picked around the apocalypse light intensity;
	/// apocChangeSpeed is how many intensity units per second the light moves toward it.
	/// </summary>
	public float apocIntensRange;
	public float apocChangeSpeed;
	/// <summary>
	/// Platform prototypes; positionPlatforms draws them without replacement through platformPool,
	/// and makeEnv moves them to hidePos after the build.
	/// </summary>
	public GameObject[] handholdMasters;
	public Transform handholdsGrp;
	public Transform towerGrp;
	public Transform handholdComb;
	/// <summary>
	/// World height of one section, and also the number of grid rows it covers, since a row is one
	/// unit.
	/// </summary>
	public float towerSectionHeight;
	public Transform winVolume;
	public float winOffsetY;
	
	public float towerRadius;
	/// <summary>
	/// When set, seed is replaced by the current UTC time string; the seed's hash starts
	/// pseudoRandom, which makes the layout draws in makeEnv.
	/// </summary>
	public bool useRandomSeed;
	public string seed;
	
	public CapsuleCollider towerCollision;
	
	[System.Serializable]
	public class towerSectionClass {
		public GameObject obj;
		public int frequency;
		public int ignorePercent;
		public bool noPlatformsBottom;
		public bool noPlatformsMiddle;
		public bool noPlatformsTop;
		public bool notBase;
	}
	public towerSectionClass[] towerSections;
	
	public Transform towerTop;
	
	public Transform alienHead;
	public Animator alienHeadAnim;
	public Animator alienTorsoAnim;
	public float headTurnSpeed;
	public bool randomSuits;
	public int suitDefault;
	public Color[] alienSuitColours;
	public Color[] alienSpecColours;
	public Material alienTorsoMat;
	
	public Renderer burstRing;
	public Animation burstRingAnim;
	
	public Transform[] baseBuidlings;
	public Transform[] baseLayouts;
	public Material baseBuildingMat;
	public Vector3 hidePos;
	
	public Light envLight;
	public Material envSkyMat;
	public Transform bgSky;
	public Transform bgSkyTop;
	public Transform stars;
	public Light towerLight;
	public Light apocLight;
	public Animation apocLightAnim;
	public Light stormLight;
	public Animation stormLightAnim;
	
	/// <summary>
	/// Percent chance for each of randomShift's two extra steps, one down and one up.
	/// </summary>
	public int shiftChance;
	
	[System.Serializable]
	public class bonusData {
		public GameObject obj;
		public bool active;
		public bool prime;
	}
	public GameObject bonusMaster;
	public GameObject bonusPrimeMaster;
	public Transform bonusGrp;

	public Material platformMat;
	/// <summary>
	/// Seconds a grabbed platform's highlight renderer stays on before Update hides it.
	/// </summary>
	public float grabbedMatTime;
	public Material grabbedPlatformMat;
	public Material[] towerOffsetMats;
	public Texture[] grungeMats;
	
	bool instActive;
	/// <summary>
	/// True while the paused state has frozen animations and particles; the playing and winning
	/// branches use it to resume only once.
	/// </summary>
	bool envPaused;
	bool isRaining;
	
	public List<bonusData> inGameBonuses;
	/// <summary>
	/// platforms holds the final layout, newPlatforms the fill candidates gathered before merging,
	/// envBlock the cells no platform may take.
	/// </summary>
	bool[,] platforms;
	bool[,] newPlatforms;
	bool[,] envBlock;
	/// <summary>
	/// Column and row of the trail's current head while makeTrailPlatforms climbs.
	/// </summary>
	int currentDir;
	int layoutHeight;
	int currentHeight;
	/// <summary>
	/// Index of the top grid row, the floor of the tower's world height.
	/// </summary>
	int platformHeight;
	float animAtPause;
	float towerHeightActual;
	
	string[] layoutLines;
	
	float apocIntensity;
	Quaternion headGoal;
	
	public List<GameObject> existingHandholds;
	public ParticleSystem[] droolParticles;
	
	GameObject[] existingTower;
	System.Random pseudoRandom;
	
	/// <summary>
	/// Bag of section indices drawn without replacement and refilled when empty.
	/// </summary>
	List<int> sectionsShuffle;
	/// <summary>
	/// One timer per spawned platform; Update indexes it and handholdMesh with the same entry from
	/// grabbedPlatforms.
	/// </summary>
	List<float> handholdTimers;
	List<Renderer> handholdMesh;
	List<Animation> envAnims;
	List<GameObject> platformPool;
	
	List<Vector3> buildVerts;
	List<Vector3> buildNrms;
	List<Vector2> buildUvs;
	List<int> buildTris;
	
	public int toothPercent;
	public Renderer[] removeableTeeth;
	public GameObject toothFX;
	/// <summary>
	/// Checked in the winning state, which knocks out teeth once and then clears it.
	/// </summary>
	public bool toothTrigger;
	
	/// <summary>
	/// Indices whose highlight timers are running; Update drops each one once its timer passes
	/// grabbedMatTime.
	/// </summary>
	public List<int> grabbedPlatforms;
	
	/// <summary>
	/// Creates every list up front so destroyTower and Update can run before the first build; the
	/// empty existingTower makes the first makeEnv skip teardown.
	/// </summary>
	void Awake()
	{
		Inst = this;
		existingTower = new GameObject[0];
		existingHandholds = new List<GameObject>();
		handholdTimers = new List<float>();
		handholdMesh = new List<Renderer>();
		inGameBonuses = new List<bonusData>();
		envAnims = new List<Animation>();
		grabbedPlatforms = new List<int>();
		buildVerts = new List<Vector3>();
		buildNrms = new List<Vector3>();
		buildUvs = new List<Vector2>();
		buildTris = new List<int>();
		platformShuffle();
	}
	
	/// <summary>
	/// Stacks towerHeight sections drawn from the shuffle bag, rotates each to one of 20 steps, and
	/// records which grid rows they block. It needs envBlock allocated and pseudoRandom seeded
	/// first.
	/// </summary>
	void makeTower()
	{
		towerCollision.transform.position = Vector3.zero;
		// The capsule is centred at half the tower height minus 4.5 and gets caps and 9 extra
		// units; for 10 sections of height 3 and radius r it spans y = -9 - r up to 30 + r.
		towerCollision.center = new Vector3(0f, GameFlowManager.Inst.towerHeight * towerSectionHeight / 2f - 4.5f, 0f);
		towerCollision.height = GameFlowManager.Inst.towerHeight * towerSectionHeight + towerRadius * 2f + 9f;
		
		// Next(2, 8) yields 2 to 7, so red and green fall in 0.2–0.7 and blue, from Next(1, 6), in
		// 0.1–0.5.
		Color thisTint = new Color(pseudoRandom.Next(2,8) / 10f, pseudoRandom.Next(2, 8) / 10f, pseudoRandom.Next(1, 6) / 10f, 1f);
		towerLight.color = thisTint;
		
		existingTower = new GameObject[GameFlowManager.Inst.towerHeight];
		for(int l = 0; l < GameFlowManager.Inst.towerHeight; l++)
		{
			// The drawn ticket is removed, so within one full pass of the bag each section appears
			// as often as its frequency; rejected draws still use up their ticket.
			int listIter = pseudoRandom.Next(0, sectionsShuffle.Count);
			int nextObj = sectionsShuffle[listIter];
			sectionsShuffle.RemoveAt(listIter);
			if(sectionsShuffle.Count == 0)
				towerSectionShuffle();
			
			int thisPer = pseudoRandom.Next(0, 100);
			// A rejected draw repeats this level (l-- undoes the loop increment) with a new
			// ticket.
			if(thisPer < towerSections[nextObj].ignorePercent || (l < 3 && towerSections[nextObj].notBase))
				l--;
			else
			{
				Vector3 spawnPos = new Vector3(0f, towerSectionHeight * l, 0f);
				// Twenty steps of 18 degrees, the same angles as the platform columns.
				int randRot = pseudoRandom.Next(0, 20);
				Quaternion spawnRot = Quaternion.Euler(new Vector3(0f, randRot * 18f, 0f));
				GameObject thisSection = Instantiate(towerSections[nextObj].obj, spawnPos, spawnRot) as GameObject;
				thisSection.transform.parent = towerGrp;
				existingTower[l] = thisSection;
				// Collected so the paused state can switch these animations off and back on.
				Animation[] allAnims = thisSection.GetComponentsInChildren<Animation>();
				for(int a = 0; a < allAnims.Length; a++)
					envAnims.Add(allAnims[a]);
			
				// The platform grid has one row per unit of height, so a section covers the rows
				// from firstRow to lastRow; the marks block its bottom, middle and top rows (all
				// three rows when towerSectionHeight is 3).
				int firstRow = Mathf.FloorToInt(l * towerSectionHeight);
				int lastRow = Mathf.FloorToInt((l + 1) * towerSectionHeight) - 1;
				if(towerSections[nextObj].noPlatformsBottom)
					for(int j = 0; j < 20; j++)
						envBlock[j, firstRow] = true;
				if(towerSections[nextObj].noPlatformsMiddle)
					for(int j = 0; j < 20; j++)
						envBlock[j, (firstRow + lastRow) / 2] = true;
				if(towerSections[nextObj].noPlatformsTop)
					for(int j = 0; j < 20; j++)
						envBlock[j, lastRow] = true;
			}
		}
		towerTop.position = new Vector3(0f, towerHeightActual, 0f);
		int randRot1 = pseudoRandom.Next(0, 20);
		towerTop.rotation = Quaternion.Euler(new Vector3(0f, randRot1 * 18f, 0f));
		
		// The prototypes were cloned in place, so they are moved out of view afterwards.
		for(int i = 0; i < towerSections.Length; i++)
			towerSections[i].obj.transform.position = hidePos;
	}
	
	/// <summary>
	/// For frequencies {2, 0, 1} the bag is [0, 0, 2].
	/// </summary>
	void towerSectionShuffle()
	{
		sectionsShuffle = new List<int>();
		for(int i = 0; i < towerSections.Length; i++)
			for(int j = 0; j < towerSections[i].frequency; j++)
				sectionsShuffle.Add(i);
	}
	
	/// <summary>
	/// Copies position, rotation and scale from the first four children of a random layout onto the
	/// four base buildings, so both need at least four entries.
	/// </summary>
	void positionBaseBuildings()
	{
		int thatBase = pseudoRandom.Next(0, baseLayouts.Length);
		for(int l = 0; l < 4; l++)
		{
			Transform thisOffset = baseLayouts[thatBase].GetChild(l);
			baseBuidlings[l].position = thisOffset.position;
			baseBuidlings[l].rotation = thisOffset.rotation;
			baseBuidlings[l].localScale = thisOffset.localScale;
		}
	}
	
	/// <summary>
	/// On the first tile index 0 (daytime) is forced. Rain is stopped and cleared here and
	/// restarted at the end of makeEnv only when stormy.
	/// </summary>
	void makeBG()
	{
		int envTypeIter = pseudoRandom.Next(0, System.Enum.GetNames(typeof(envTypes)).Length);
		if(MapManager.Inst.firstTile)
			envTypeIter = 0;
		envType = (envTypes)envTypeIter;
		envLight.color = envs[envTypeIter].lightColour;
		envLight.transform.localEulerAngles = envs[envTypeIter].lightDir;
		envSkyMat.SetTexture("_MainTex", envs[envTypeIter].skyTexture);
		baseBuildingMat.SetColor("_Color", envs[envTypeIter].buildingTint);
		AudioManager.Inst.ambientMix = envs[envTypeIter].ambientAudioMix;
		
		CameraManager.Inst.rainParticles.Stop();
		CameraManager.Inst.rainParticles.Clear();
		CameraManager.Inst.dropletParticles.Stop();
		CameraManager.Inst.dropletParticles.Clear();
		if(envType == envTypes.stormy)
			isRaining = true;
		else
			isRaining = false;
			
		// Starting target for envFX's flicker; the light eases toward it before the first random
		// target is picked.
		if(envType == envTypes.apocalypse)
			apocIntensity = 1f;
			
		envLight.intensity = envs[envTypeIter].lightIntensity;
	}
	
	/// <summary>
	/// Drops everything tied to the old tower; the grid arrays are not cleared because makeEnv
	/// allocates new ones.
	/// </summary>
	void destroyTower()
	{
		grabbedPlatforms.Clear();
		envAnims.Clear();
		for(int l = 0; l < existingTower.Length; l++)
			Destroy(existingTower[l]);
		for(int l = 0; l < existingHandholds.Count; l++)
			Destroy(existingHandholds[l]);
		existingHandholds.Clear();
		handholdMesh.Clear();
		handholdTimers.Clear();
		for(int l = 0; l < inGameBonuses.Count; l++)
			Destroy(inGameBonuses[l].obj);
		inGameBonuses.Clear();
		envMade = false;
	}
	
	/// <summary>
	/// Starts uniform in [-range, range], then two independent shiftChance rolls may subtract and
	/// add one, so results can reach range ± 1. Example: range 1, shiftChance 20, base 0, down roll
	/// 10 gives -1, up roll 50 leaves -1. With includeZero false a final zero becomes -1 or 1 on a
	/// coin flip.
	/// </summary>
	int randomShift(int range, bool includeZero)
	{
		int shift = pseudoRandom.Next(-range, range + 1);
		int down = pseudoRandom.Next(0, 100);
		if(down < shiftChance)
			shift--;
		int up = pseudoRandom.Next(0, 100);
		if(up < shiftChance)
			shift++;
		if(!includeZero && shift == 0)
		{
			int roll = pseudoRandom.Next(0, 100);
			if(roll < 50)
				shift = -1;
			else
				shift = 1;
		}
		
		return shift;
	}
	
	/// <summary>
	/// Refills the pool with every prototype once.
	/// </summary>
	void platformShuffle()
	{
		platformPool = new List<GameObject>();
		for(int i = 0; i < handholdMasters.Length; i++)
			platformPool.Add(handholdMasters[i]);
	}
	
	/// <summary>
	/// Starts the trail at row 5 in a column near 0, and adds two starting grips in rows 0–4 near
	/// column currentDir + 2.
	/// </summary>
	void makeBasePlatforms()
	{
		currentHeight = 5;
		
		currentDir = randomShift(1, true);
		// Wraps into 0–19; -1 becomes column 19.
		if(currentDir < 0)
			currentDir = 20 + currentDir;
		else if(currentDir > 19)
			currentDir = currentDir - 20;
		platforms[currentDir, currentHeight] = true;
		
		int rolled = pseudoRandom.Next(0, 5);
		int plusOppo = currentDir + 2 - randomShift(1, true);
		if(plusOppo < 0)
			plusOppo = 20 + plusOppo;
		else if(plusOppo > 19)
			plusOppo = plusOppo - 20;
		platforms[plusOppo, rolled] = true;
		
		rolled = pseudoRandom.Next(0, 5);
		plusOppo = currentDir + 2 + randomShift(1, true);
		if(plusOppo < 0)
			plusOppo = 20 + plusOppo;
		else if(plusOppo > 19)
			plusOppo = plusOppo - 20;
		platforms[plusOppo, rolled] = true;
	}
	
	/// <summary>
	/// Climbs from the start platform, each step moving by randomShift(2) columns and rising four
	/// rows, until the top row is reached.
	/// </summary>
	void makeTrailPlatforms()
	{
		while(currentHeight < platformHeight)
		{
			int shift = currentDir + randomShift(2, true);
				
			// Unwrapped targets 7–9 move down one column and 10–13 up one, so the trail never
			// lands on columns 9 or 10.
			if(shift > 6 && shift < 10)
				shift = shift - 1;
			else if(shift >= 10 && shift < 14)
				shift = shift + 1;

			int diff = Mathf.Abs(currentDir - shift);
			int height = currentHeight + 4;
			
			if(diff > 48)
				height = height - 3;
			else if(diff > 36)
				height = height - 2;
			else if(diff > 18)
				height--;
			
			if(shift < 0)
				shift = 20 + shift;
			else if(shift > 19)
				shift = shift - 20;
			
			// A taken or blocked cell lowers currentHeight, so the next try is one row lower; for
			// a head at row 9 whose row-13 target is occupied, the next try is row 12.
			if(height < platformHeight)
				if(!platforms[shift, height] && !envBlock[shift, height])
				{
					currentDir = shift;
					currentHeight = height;
					platforms[shift, height] = true;
				}
				else
					currentHeight--;
			else
			{
				// Once a step would pass the top, a platform goes on the top row regardless of
				// envBlock, ending the loop.
				currentHeight = platformHeight;
				platforms[shift, currentHeight] = true;
			}
		}
	}
		
	/// <summary>
	/// Gives each existing platform numClusters and then numAlternates chances to spawn a nearby
	/// extra, and finally makes sure every column has a platform in each height band.
	/// </summary>
	void makeFillPlatforms()
	{
		for(int l = 0; l < 20; l++)
			for(int w = 0; w < (platformHeight + 1); w++)
				for(int i = 0; i < GameFlowManager.Inst.numClusters; i++)
				{
					int check = pseudoRandom.Next(0, 100);
					// Adding floor(w / heightStaggering) makes higher rows pass less often; with
					// heightStaggering 10 a row-40 roll gets +4.
					check += Mathf.FloorToInt(w / GameFlowManager.Inst.heightStaggering);
					
					
					if(platforms[l, w] && check < GameFlowManager.Inst.clusterPercent)
					{
						int shift = l + randomShift(GameFlowManager.Inst.clusterSpread, false);
						
						if(shift == l)
							shift = l + 1;
						
						int height = w + randomShift(GameFlowManager.Inst.clusterHeight, false);
						if(height < 0)
							height = 0;
						else if(height > towerHeightActual)
							height = platformHeight;
						
						if(shift < 0)
							shift = 20 + shift;
						else if(shift > 19)
							shift = shift - 20;
						
						if(!platforms[shift, height] && !envBlock[shift, height])
							newPlatforms[shift, height] = true;
					}
				}
		for(int l = 0; l < 20; l++)
			for(int w = 0; w < (platformHeight + 1); w++)
				for(int i = 0; i < GameFlowManager.Inst.numAlternates; i++)
				{
					int check = pseudoRandom.Next(0, 100);
					check += Mathf.FloorToInt(w / GameFlowManager.Inst.heightStaggering);
					
					if(platforms[l, w] && check < GameFlowManager.Inst.alternatePercent)
					{
						int shift = l + randomShift(GameFlowManager.Inst.alternateSpread, false);
						
						if(shift == l)
							shift = l + 1;
						
						int height = w + randomShift(GameFlowManager.Inst.alternateHeight, false);
						if(height < 0)
							height = 0;
						else if(height > towerHeightActual)
							height = platformHeight;
						
						if(shift < 0)
							shift = 20 + shift;
						else if(shift > 19)
							shift = shift - 20;
						
						if(!platforms[shift, height] && !envBlock[shift, height])
							newPlatforms[shift, height] = true;
					}
				}
		for(int l = 0; l < 20; l++)
			for(int w = 0; w < (platformHeight + 1); w++)
				if(newPlatforms[l, w])
					platforms[l, w] = true;
		// Splits the rows into fillColumnPer bands, the last reaching the top; with platformHeight
		// 30 and 4 bands they are [0,7), [7,14), [14,21), [21,31).
		int columnCount = GameFlowManager.Inst.fillColumnPer;
		for(int i = 0; i < columnCount; i++)
			if(i < (columnCount - 1))
				fillColumns(Mathf.FloorToInt(platformHeight / columnCount) * i, Mathf.FloorToInt(platformHeight / columnCount) * (i + 1));
			else
				fillColumns(Mathf.FloorToInt(platformHeight / columnCount) * i, platformHeight + 1);
	}
	
	/// <summary>
	/// For each column with no platform in [fillFrom, fillTo), picks a random row and walks down
	/// past blocked cells, wrapping to the band's top; after the second wrap every row was checked,
	/// so it gives up and adds nothing.
	/// </summary>
	void fillColumns(int fillFrom, int fillTo)
	{
		for(int l = 0; l < 20; l++)
		{
			bool columnEmpty = true;
			for(int w = fillFrom; w < fillTo; w++)
				if(platforms[l, w])
					columnEmpty = false;
			if(columnEmpty)
			{
				int wraps = 0;
				int fillPlat = pseudoRandom.Next(fillFrom, fillTo);
				while(envBlock[l, fillPlat])
				{
					fillPlat--;
					if(fillPlat < fillFrom)
					{
						fillPlat = fillTo - 1;
						wraps++;
					}
					if(wraps > 1)
						break;
				}
				if(wraps < 2)
					platforms[l, fillPlat] = true;
			}
		}
	}
	
	/// <summary>
	/// Spawns a platform per grid cell at height w and angle l × 18, drawing prototypes without
	/// replacement. Renderers using platformMat switch to grabbedPlatformMat, are hidden and kept
	/// in handholdMesh, while their geometry is merged into handholdComb's mesh.
	/// </summary>
	void positionPlatforms()
	{
		int platIter = 0;
		for(int l = 0; l < 20; l++)
			for(int w = 0; w < (platformHeight + 1); w++)
				if(platforms[l, w])
				{
					Vector3 spawnPos = new Vector3(0f, w, 0f);
					Quaternion spawnDir = Quaternion.Euler(new Vector3(0f, l * 18f, 0f));
					int platIndex = pseudoRandom.Next(0, platformPool.Count);
					GameObject selected = platformPool[platIndex];
					platformPool.Remove(selected);
					if(platformPool.Count == 0)
						platformShuffle();
					GameObject thisPlatform = Instantiate(selected, spawnPos, spawnDir) as GameObject;
					// The running count makes each clone's name unique within a build.
					thisPlatform.name = selected.name + "_" + platIter;
					platIter++;
					thisPlatform.transform.parent = handholdsGrp;
					existingHandholds.Add(thisPlatform);
					
					Renderer[] allMesh = thisPlatform.GetComponentsInChildren<Renderer>();
					for(int i = 0; i < allMesh.Length; i++)
						if(allMesh[i].sharedMaterial == platformMat)
						{
							allMesh[i].sharedMaterial = grabbedPlatformMat;
							handholdMesh.Add(allMesh[i]);
						}
					handholdTimers.Add(0f);
				}
		for(int i = 0; i < handholdMesh.Count; i++)
		{
			handholdMesh[i].enabled = false;
			addToBuildMesh(handholdMesh[i].gameObject, handholdComb);
		}
		
		Mesh combMesh = handholdComb.GetComponent<MeshFilter>().mesh;
		// Cleared first so the new triangle list never refers to vertices of the previous build.
		combMesh.Clear();
		combMesh.vertices = buildVerts.ToArray();
		combMesh.uv = buildUvs.ToArray();
		combMesh.triangles = buildTris.ToArray();
		combMesh.normals = buildNrms.ToArray();
		combMesh.RecalculateBounds();
		combMesh.RecalculateNormals();
		
		// Emptied so the next build starts a fresh combined mesh.
		buildVerts.Clear();
		buildUvs.Clear();
		buildTris.Clear();
		buildNrms.Clear();
	}
	
	/// <summary>
	/// Puts a bonus at each platform below y 100 whose first child has no other within
	/// bonusDistance (compared to the squared distance), and makes the one with the largest
	/// nearest-neighbour distance prime. If none qualify, a random platform gets a prime bonus.
	/// </summary>
	void locateIsolates()
	{
		float bestWinner = Mathf.NegativeInfinity;
		int bestWinnerIter = -1;
		
		// Index the next bonus will take in inGameBonuses, which destroyTower emptied, so
		// bestWinnerIter can address the list.
		int winningIter = 0;
		for(int i = 0; i < existingHandholds.Count; i++)
		{
			bool localWinner = true;
			float bestDist = Mathf.Infinity;
			for(int j = 0; j < existingHandholds.Count; j++)
			{
				float currentDist = (existingHandholds[i].transform.GetChild(0).position - existingHandholds[j].transform.GetChild(0).position).sqrMagnitude;
				if(existingHandholds[i].transform.position.y > 100f || (j != i && currentDist < GameFlowManager.Inst.bonusDistance))
					localWinner = false;
				else
					if(j != i && currentDist < bestDist)
						bestDist = currentDist;
			}
			if(localWinner)
			{
				if(bestDist > bestWinner)
				{
					bestWinner = bestDist;
					bestWinnerIter = winningIter;
				}
				Vector3 spawnPos = new Vector3(0f, existingHandholds[i].transform.position.y, 0f);
				Quaternion spawnRot = Quaternion.Euler(new Vector3(0f, existingHandholds[i].transform.localEulerAngles.y, 0f));
				GameObject newBonus = Instantiate(bonusMaster, spawnPos, spawnRot) as GameObject;
				newBonus.transform.parent = bonusGrp;
				bonusData newBonusDat = new bonusData();
				newBonusDat.obj = newBonus;
				newBonusDat.active = true;
				newBonusDat.prime = false;
				inGameBonuses.Add(newBonusDat);
				winningIter++;
			}
		}
		if(bestWinnerIter != -1)
		{
			Vector3 spawnPos = inGameBonuses[bestWinnerIter].obj.transform.position;
			Quaternion spawnRot = inGameBonuses[bestWinnerIter].obj.transform.rotation;
			Destroy(inGameBonuses[bestWinnerIter].obj);
			GameObject primeBonus = Instantiate(bonusPrimeMaster, spawnPos, spawnRot) as GameObject;
			primeBonus.transform.parent = bonusGrp;
			inGameBonuses[bestWinnerIter].obj = primeBonus;
			inGameBonuses[bestWinnerIter].prime = true;
		}
		if(inGameBonuses.Count == 0)
		{
			int spawnBonus = pseudoRandom.Next(0, existingHandholds.Count);
			Vector3 spawnPos = new Vector3(0f, existingHandholds[spawnBonus].transform.position.y, 0f);
			Quaternion spawnRot = Quaternion.Euler(new Vector3(0f, existingHandholds[spawnBonus].transform.localEulerAngles.y, 0f));
			GameObject primeBonus = Instantiate(bonusPrimeMaster, spawnPos, spawnRot) as GameObject;
			primeBonus.transform.parent = bonusGrp;
			bonusData newBonusDat = new bonusData();
			newBonusDat.obj = primeBonus;
			newBonusDat.active = true;
			newBonusDat.prime = true;
			inGameBonuses.Add(newBonusDat);
		}
	}

	/// <summary>
	/// Appends a mesh to the build buffers with vertices moved into thisHost's local space via
	/// world space; normals are copied as is.
	/// </summary>
	void addToBuildMesh(GameObject thisObj, Transform thisHost)
	{
		Mesh theirMesh = thisObj.GetComponent<MeshFilter>().sharedMesh;
		int vertCount = buildVerts.Count;
		for(int l = 0; l < theirMesh.vertexCount; l++)
		{
			Vector3 vertPos = thisObj.transform.TransformPoint(theirMesh.vertices[l]);
			Vector3 scalPos = thisHost.InverseTransformPoint(vertPos);
			buildVerts.Add(scalPos);
			buildNrms.Add(theirMesh.normals[l]);
		}
		buildUvs.AddRange(theirMesh.uv);
		// Indices are offset by the vertices already stored; with 24 present, index 0 becomes 24.
		for(int l = 0; l < theirMesh.triangles.Length; l++)
			buildTris.Add(theirMesh.triangles[l] + vertCount);
	}
	
	/// <summary>
	/// Order matters: the grids must exist before makeTower fills envBlock, the platform steps need
	/// envBlock, and platformGrabs and bonuses need the spawned platforms.
	/// </summary>
	void makeEnv()
	{
		if(existingTower.Length > 0)
			destroyTower();
		
		if(useRandomSeed)
			seed = System.DateTime.UtcNow.ToString();
		pseudoRandom = new System.Random(seed.GetHashCode());
		towerSectionShuffle();
		platformShuffle();
		
		towerHeightActual = GameFlowManager.Inst.towerHeight * towerSectionHeight;
		stars.position = new Vector3(0f, towerHeightActual, 0f);
		// The sky is stretched by tower height over 120.
		bgSky.localScale = new Vector3(1, towerHeightActual / 120f, 1);
		bgSkyTop.position = new Vector3(0f, towerHeightActual, 0f);
		// 64 steps of 5.625 degrees cover a full turn.
		Quaternion skyRot = Quaternion.Euler(new Vector3(0f, pseudoRandom.Next(0, 64) * 5.625f, 0f));
		bgSkyTop.rotation = skyRot;
		
		platformHeight = Mathf.FloorToInt(towerHeightActual);
		// platformHeight + 1 rows so the top row is addressable.
		platforms = new bool[20, platformHeight + 1];
		newPlatforms = new bool[20, platformHeight + 1];
		envBlock = new bool[20, platformHeight + 1];
		
		makeBG();
		makeTower();
		positionBaseBuildings();
		makeBasePlatforms();
		makeTrailPlatforms();
		makeFillPlatforms();
		positionPlatforms();
		
		PlayerManager.Inst.platformGrabs = new List<int>();
		for(int i = 0; i < existingHandholds.Count; i++)
			PlayerManager.Inst.platformGrabs.Add(0);
		
		locateIsolates();
		
		for(int l = 0; l < handholdMasters.Length; l++)
			handholdMasters[l].transform.position = hidePos;
		bonusMaster.transform.position = hidePos;
		bonusPrimeMaster.transform.position = hidePos;

		winVolume.position = new Vector3(0f, towerHeightActual + winOffsetY, 0f);
		
		alienHeadAnim.SetTrigger("resetToIdle");
		alienTorsoAnim.SetTrigger("resetToIdle");
		for(int i = 0; i < removeableTeeth.Length; i++)
			removeableTeeth[i].enabled = true;
		
		// Without random suits, or on the first tile, suitDefault indexes both colour arrays;
		// otherwise each colour is drawn separately.
		int suitTint = suitDefault;
		if(randomSuits && !MapManager.Inst.firstTile)
			suitTint = pseudoRandom.Next(0, alienSuitColours.Length);
		alienTorsoMat.SetColor("_Color", alienSuitColours[suitTint]);
		if(randomSuits && !MapManager.Inst.firstTile)
			suitTint = pseudoRandom.Next(0, alienSpecColours.Length);
		alienTorsoMat.SetColor("_SpecTint", alienSpecColours[suitTint]);
		burstRing.enabled = false;
		
		if(isRaining)
		{
			CameraManager.Inst.rainParticles.Play();
			CameraManager.Inst.dropletParticles.Play();
		}
		
		float offsetScale = towerOffsetMats[0].GetFloat("_Scale");
		// A _Scale of 0.25 gives 400 steps, so the offset falls in 0 to 3.99.
		int offsetSteps = Mathf.RoundToInt(100f / offsetScale);
		float randomOffset = pseudoRandom.Next(0, offsetSteps) / 100f;
		
		int grungeIndex = pseudoRandom.Next(0, grungeMats.Length);
		
		// The first tile always uses offset 7.5 and the first grunge texture.
		if(MapManager.Inst.firstTile)
		{
			randomOffset = 7.5f;
			grungeIndex = 0;
		}
		
		for(int i = 0; i < towerOffsetMats.Length; i++)
		{
			towerOffsetMats[i].SetFloat("_Offset", randomOffset);
			towerOffsetMats[i].SetTexture("_Detail", grungeMats[grungeIndex]);
		}
		
		envMade = true;
	}
	
	/// <summary>
	/// Keeps each effect light enabled exactly while its fade animation plays, and in other
	/// environments stops the animation, restores speed 1 in case a pause set 0, and turns the
	/// light off.
	/// </summary>
	void envFX()
	{
		if(envType == envTypes.apocalypse)
		{
			// When the light reaches its target, a new target is picked near the apocalypse
			// intensity, making it flicker.
			if(envLight.intensity == apocIntensity)
				apocIntensity = envs[(int)envTypes.apocalypse].lightIntensity + Random.Range(-apocIntensRange, apocIntensRange);
			envLight.intensity = Mathf.MoveTowards(envLight.intensity, apocIntensity, apocChangeSpeed * Time.deltaTime);
				
			if(!apocLightAnim.IsPlaying("apocLightFade") && apocLight.enabled)
				apocLight.enabled = false;
			if(apocLightAnim.IsPlaying("apocLightFade") && !apocLight.enabled)
				apocLight.enabled = true;
		}
		else if(apocLightAnim.IsPlaying("apocLightFade") || apocLight.enabled)
		{
			apocLightAnim["apocLightFade"].speed = 1f;
			apocLightAnim.Stop();
			apocLight.enabled = false;
		}
		
		if(envType == envTypes.stormy)
		{
			if(!stormLightAnim.IsPlaying("stormLightFade") && stormLight.enabled)
				stormLight.enabled = false;
			if(stormLightAnim.IsPlaying("stormLightFade") && !stormLight.enabled)
				stormLight.enabled = true;
		}
		else if(stormLightAnim.IsPlaying("stormLightFade") || stormLight.enabled)
		{
			stormLightAnim["stormLightFade"].speed = 1f;
			stormLightAnim.Stop();
			stormLight.enabled = false;
		}
	}
	
	/// <summary>
	/// The first frame that finds GameFlowManager only marks instActive; launching clears envMade
	/// so the next making state rebuilds.
	/// </summary>
	void Update()
	{
		if(!instActive && GameFlowManager.Inst != null)
		{
			instActive = true;
		}
		else if(instActive && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.launching))
		{
			launched = true;
			envMade = false;
		}
		else if(instActive && (GameFlowManager.Inst.gameState != GameFlowManager.gameStates.mainMenu))
		{
			if(!envMade && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.making)
			{
				makeEnv();
			}
			else if(instActive && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing))
			{
				// Leftover reset triggers are cleared so they cannot fire later in play.
				if(alienHeadAnim.GetBool("resetToIdle")) alienHeadAnim.ResetTrigger("resetToIdle");
				if(alienTorsoAnim.GetBool("resetToIdle")) alienTorsoAnim.ResetTrigger("resetToIdle");
				
				envFX();
				
				// The head follows the player's orientation with a fresh integer yaw jitter of -20
				// to 19 degrees each frame.
				headGoal = PlayerManager.Inst.playerOrient.rotation * Quaternion.Euler(new Vector3(0, Random.Range(-20, 20), 0));
				alienHead.rotation = Quaternion.RotateTowards(alienHead.rotation, headGoal, headTurnSpeed * Time.deltaTime);
				
				// Runs backwards so RemoveAt does not skip the entry after a removed one.
				for(int i = grabbedPlatforms.Count - 1; i >= 0; i--)
				{
					handholdTimers[grabbedPlatforms[i]] += Time.deltaTime;
					if(handholdTimers[grabbedPlatforms[i]] > grabbedMatTime)
					{
						handholdMesh[grabbedPlatforms[i]].enabled = false;
						handholdTimers[grabbedPlatforms[i]] = 0f;
						grabbedPlatforms.RemoveAt(i);
					}
				}
				
				// Resumes what the paused branch froze, once.
				if(envPaused)
				{
					for(int l = 0; l < envAnims.Count; l++)
						envAnims[l].enabled = true;
					if(isRaining)
					{
						CameraManager.Inst.rainParticles.Play();
						CameraManager.Inst.dropletParticles.Play();
					}
					for(int i = 0; i < droolParticles.Length; i++)
						droolParticles[i].Play();
					if(apocLight.enabled)
						apocLightAnim["apocLightFade"].speed = 1;
					if(stormLight.enabled)
						stormLightAnim["stormLightFade"].speed = 1;
					alienTorsoAnim.speed = 1f;
					alienHeadAnim.speed = 1f;
					burstRingAnim["burstRing"].speed = 1f;
					envPaused = false;
				}
			}
			else if(instActive && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.winning))
			{
				envFX();
				
				headGoal = PlayerManager.Inst.playerOrient.rotation;
				// While winning, the head turns twelve times faster and without jitter.
				alienHead.rotation = Quaternion.RotateTowards(alienHead.rotation, headGoal, (headTurnSpeed * Time.deltaTime) * 12f);
				
				if(toothTrigger)
				{
					burstRing.enabled = true;
					burstRingAnim["burstRing"].time = 0f;
					burstRingAnim.Play();
					bool toothChang = false;
					// Each tooth falls with toothPercent chance; if none did, one random tooth is
					// removed so every trigger shows a change.
					for(int i = 0; i < removeableTeeth.Length; i++)
					{
						int thisChance = Random.Range(0, 100);
						if(thisChance < toothPercent)
						{
							removeableTeeth[i].enabled = false;
							Instantiate(toothFX, removeableTeeth[i].transform.position, removeableTeeth[i].transform.rotation);
							toothChang = true;
						}
					}
					if(!toothChang)
					{
						int forcedTooth = Random.Range(0, removeableTeeth.Length);
						removeableTeeth[forcedTooth].enabled = false;
						Instantiate(toothFX, removeableTeeth[forcedTooth].transform.position, removeableTeeth[forcedTooth].transform.rotation);
					}
					toothTrigger = false;
				}
				if(!burstRingAnim.isPlaying)
					burstRing.enabled = false;
					
				if(envPaused)
				{
					for(int l = 0; l < envAnims.Count; l++)
						envAnims[l].enabled = true;
					if(isRaining)
					{
						CameraManager.Inst.rainParticles.Play();
						CameraManager.Inst.dropletParticles.Play();
					}
					for(int i = 0; i < droolParticles.Length; i++)
						droolParticles[i].Play();
					if(apocLight.enabled)
						apocLightAnim["apocLightFade"].speed = 1;
					if(stormLight.enabled)
						stormLightAnim["stormLightFade"].speed = 1;
					alienTorsoAnim.speed = 1f;
					alienHeadAnim.speed = 1f;
					burstRingAnim["burstRing"].speed = 1f;
					envPaused = false;
				}
			}
			else if(instActive && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.paused) && !envPaused)
			{
					for(int l = 0; l < envAnims.Count; l++)
						envAnims[l].enabled = false;
					if(isRaining)
					{
						CameraManager.Inst.rainParticles.Pause();
						CameraManager.Inst.dropletParticles.Pause();
					}
					for(int i = 0; i < droolParticles.Length; i++)
						droolParticles[i].Pause();
					if(apocLight.enabled)
						apocLightAnim["apocLightFade"].speed = 0;
					if(stormLight.enabled)
						stormLightAnim["stormLightFade"].speed = 0;
					alienTorsoAnim.speed = 0f;
					alienHeadAnim.speed = 0f;
					burstRingAnim["burstRing"].speed = 0f;
					envPaused = true;
			}
		}
	}
}
