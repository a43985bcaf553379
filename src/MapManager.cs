/*
 * Builds and drives a hexagonal map of locations. The locations sit in concentric rings around a
 * fixed origin, and each is addressed by a ring index and a position along that ring. makeBoard
 * takes the selected location and collects every location within outgrowth steps of it by a
 * breadth-first walk over getSurroundLocs. It fills the preallocated hexes array so that slot 0 is
 * the selection and slots 1–6 are its neighbours; each tile's corners are jittered from a
 * per-location seed and averaged with the two tiles sharing that corner, then coloured, meshed and
 * given buildings, a wall and a generated name. Won, lost and unlocked locations, with their times
 * and bonus flags, live in parallel lists that are read from and written to PlayerPrefs as
 * space-separated strings. Update switches between the menu-player and map cameras and turns
 * clicks into a new selection, while checkPending fades the centre tile before committing a
 * pending win, loss or unlock.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MapManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; other scripts reach this manager through it.
	/// </summary>
	public static MapManager Inst;
	public bool launched;
	/// <summary>
	/// Added to every location seed outside free mode, so changing it gives every location new
	/// jitter, buildings, name and target time.
	/// </summary>
	public int globalSeedOffset;
	/// <summary>
	/// Free-mode counterpart of globalSeedOffset, chosen by getLocationSeed when
	/// GameFlowManager.Inst.freeMode is set.
	/// </summary>
	public int freeSeedOffset;
	public bool madeBoard;
	/// <summary>
	/// The selected location, which makeBoard places in hexes[0]. It is a reference, and Update and
	/// castInputRay make it share one object with currentFreeLoc or currentChallLoc.
	/// </summary>
	public locCoords currentLoc;
	/// <summary>
	/// Challenge-mode selection, restored from the lastLoc preference as a ring and position pair.
	/// </summary>
	public locCoords currentChallLoc;
	public locCoords currentFreeLoc;
	/// <summary>
	/// When set, readChallengeLocs and readFreeLocs delete their PlayerPrefs keys before reading,
	/// so progress starts empty and free mode is reseeded from beginUnlocked.
	/// </summary>
	public bool deleteMapPrefs;
	/// <summary>
	/// Gates the saves made by win, loss, provisional loss, unlock and first free-mode seeding;
	/// setLocationTime saves regardless.
	/// </summary>
	public bool recordMapPrefs;
	/// <summary>
	/// Locations opened in free mode when no open preference exists yet.
	/// </summary>
	public locCoords[] beginUnlocked;
	public float baseSideLength;
	/// <summary>
	/// Each corner moves by up to plus or minus turbulence on x and z before averaging.
	/// </summary>
	public float turbulence;
	/// <summary>
	/// Each corner is raised by a random amount in [0, offsetHeight); heights are not averaged
	/// between tiles.
	/// </summary>
	public float offsetHeight;
	/// <summary>
	/// Number of rings shown around the selection; the board holds 3·n·(n+1)+1 tiles, e.g. 19 for n
	/// = 2.
	/// </summary>
	public int outgrowth;
	public bool makeRadial;
	public int radialOut;
	public string currentName;
	/// <summary>
	/// Whole seconds shown as the tower time, set by makeTowerTime; 0 means no time and blanks the
	/// text.
	/// </summary>
	public int currentWinTime;
	/// <summary>
	/// Carries a won location's bonus flag across a run: tempLoss copies it from wonBonus, and
	/// winLocation and setLocationTime store 1 when it or the briefcase is set.
	/// </summary>
	public bool currentHasBonus;
	/// <summary>
	/// State of the selected tile as set by setHexColour during drawHexes; makeTowerTime and
	/// castInputRay read it afterwards.
	/// </summary>
	public hexState currentState;
	/// <summary>
	/// State the selected tile had before tempLoss marked it lost; setHexColour shows it while
	/// initialLoss is set, and checkPending uses it to decide whether a loss needs the fade.
	/// </summary>
	public hexState playingState;
	public Camera mapCamera;
	public Transform mapCamXform;
	/// <summary>
	/// Centre of hexes[0], set by makeBoard; the map camera glides to camGoal + baseCameraOffset.
	/// </summary>
	Vector3 camGoal;
	public Vector3 baseCameraOffset;
	public float cameraMoveSpeed;
	public bool zoomCam;
	public float zoomSpeed;
	public Light mapLight;
	public Transform mapLightXform;
	public float lightSpinSpeed;
	/// <summary>
	/// Building set chosen by the last makeHexBuildings or discardHexBuildings call.
	/// </summary>
	Transform[] thisHexBuildings;
	/// <summary>
	/// Building set for hexes[0]; the surround sets serve slots 1–6. Each set needs at least seven
	/// transforms: index 0 stands at the tile centre and 1–6 near the corners.
	/// </summary>
	public Transform[] centreHexBuildings;
	public Transform[] surround1HexBuildings;
	public Transform[] surround2HexBuildings;
	public Transform[] surround3HexBuildings;
	public Transform[] surround4HexBuildings;
	public Transform[] surround5HexBuildings;
	public Transform[] surround6HexBuildings;
	/// <summary>
	/// Where the buildings of unavailable neighbour tiles are parked.
	/// </summary>
	public Vector3 discardPos;
	public GameObject peopleLotsP;
	public Material mapBuildingMat;
	/// <summary>
	/// Filled by buildingNames; makeBoard draws one prefix from here, one to three syllables from
	/// bName2 and a suffix from bType.
	/// </summary>
	private string[] bName1;
	private string[] bName2;
	private string[] bType;
	public LayerMask mapLayer;
	/// <summary>
	/// Palette indexed by setHexColour; entries 0–5 are used, so at least six are needed.
	/// </summary>
	public Color[] tileColours;
	/// <summary>
	/// Per-second step of each colour channel while changeLocation fades hexes[0] toward
	/// hexChangeColour.
	/// </summary>
	public float hexChangeSpeed;
	public Color hexChangeColour;
	public GameObject hexMasterGO;
	public Transform hexGrp;
	/// <summary>
	/// Object whose mesh makeHexSurround replaces with a wall around hexes[0].
	/// </summary>
	public GameObject hexSurround;
	public Material hexSrndMat;
	public float surroundHeight;
	private int numHexes;
	/// <summary>
	/// Tiles reused for every board: index 0 is the selected location, 1–6 its neighbours, and the
	/// rest the outer rings in breadth-first order.
	/// </summary>
	public hexData[] hexes;
	private int furthestHex;
	/// <summary>
	/// sinCalc and cosCalc hold sin 30° and cos 30° times the side length; 2·cosCalc is both the
	/// distance between centres of adjacent tiles and a tile's depth along z.
	/// </summary>
	private float sinCalc;
	private float cosCalc;
	/// <summary>
	/// Corner-to-corner width of a tile (side + 2·sinCalc), used for both UV axes so the texture
	/// keeps its aspect.
	/// </summary>
	private float uvDivision;
	/// <summary>
	/// Per-tile mesh buffers, state and ring coordinates, rewritten by makeLocation and drawHexes
	/// each time the board is built.
	/// </summary>
	[Serializable]
	public class hexData
	{
		public GameObject hexGO;
		public Vector3 position;
		public Mesh hexMesh;
		public MeshCollider hexColl;
		/// <summary>
		/// World-space corners after jitter and averaging.
		/// </summary>
		public Vector3[] verts;
		public Vector2[] uvs;
		public Vector3[] nrms;
		public Color[] cols;
		public int[] tris;
		public hexState state;
		/// <summary>
		/// Only tiles 0–6 can become available; available tiles get colliders and so can be
		/// clicked.
		/// </summary>
		public bool available;
		public int locSeed;
		public int radialLoc;
		public int inLinePos;
		/// <summary>
		/// Rotates the corner-to-neighbour mapping in avgHexVerts: corner i meets neighbour slots
		/// (5 − orientation + i) mod 6 and the slot after it.
		/// </summary>
		public int orientation;
		/// <summary>
		/// Position of corner 0 before jitter, from getWorldPos; it is not the tile centre.
		/// </summary>
		public Vector3 worldPos;
		/// <summary>
		/// Mean of the six corners, with y set to 0.
		/// </summary>
		public Vector3 centre;
		/// <summary>
		/// Ring coordinates of the six neighbours, in getSurroundLocs order.
		/// </summary>
		public locCoords[] adjLocs;
	}
	public Camera menuPlayerCamera;
	public Light menuPlayerLight;
	public Transform menuPlayer;
	public float startSpin;
	/// <summary>
	/// The blink renderer is shown by swapAnims when a roll under blinkPercent succeeds, once every
	/// blinkCheck seconds, and hidden after blinkTime.
	/// </summary>
	public Renderer blink;
	public float blinkCheck;
	public int blinkPercent;
	public float blinkTime;
	public float spinSpeed;
	private float currentSpin;
	private float blinkTimer;
	private bool instActive;
	private bool blinkON;
	/// <summary>
	/// wonLocs, wonTimes and wonBonus are parallel, so index i of each describes the same won
	/// location. Times are in tenths of a second and bonus is 1 or 0.
	/// </summary>
	List<locCoords> wonLocs;
	List<locCoords> lostLocs;
	/// <summary>
	/// openLocs, freeTimes and freeBonus are the free-mode parallel lists, in the same units.
	/// </summary>
	List<locCoords> openLocs;
	List<int> wonTimes;
	List<int> wonBonus;
	List<int> freeTimes;
	List<int> freeBonus;
	public float metaRatio;
	/// <summary>
	/// Public flags consumed by checkPending in the main menu; map clicks are ignored while any of
	/// them is set.
	/// </summary>
	public bool pendingWin;
	public bool pendingLoss;
	public bool pendingUnlock;
	/// <summary>
	/// Set by tempLoss while the selection holds a provisional loss; it blocks a second tempLoss
	/// and makes the next setHexColour show playingState.
	/// </summary>
	bool initialLoss;
	Ray mapCamRay;
	RaycastHit mapCamHit;
	/// <summary>
	/// Breadth-first buffers for makeBoard: madeLocs holds the locations collected so far and
	/// makingLocs those found in the current round.
	/// </summary>
	List<locCoords> madeLocs;
	List<locCoords> makingLocs;
	/// <summary>
	/// Shared generator reseeded from a location seed before each use. The order of draws after
	/// each reseed decides layouts, names and target times, so reordering calls changes them for
	/// every location.
	/// </summary>
	System.Random hexRandom;
	/// <summary>
	/// True while the selection is the origin (ring 0, position 0).
	/// </summary>
	public bool firstTile;
	/// <summary>
	/// Once true, tiles bordering the origin become available in challenge mode. It is set when any
	/// win is loaded or made, or after enough first-tile attempts.
	/// </summary>
	public bool openFirstTile;
	/// <summary>
	/// Preallocates the tile pool and loads saved progress; both cameras start off until Update
	/// chooses one.
	/// </summary>
	void Awake()
	{
		Inst = this;
		openFirstTile = false;
		// Counts the tiles within outgrowth steps of a hex, 1 + 6 + 12 + …; e.g. outgrowth 3 gives
		// 37.
		numHexes = (3 * outgrowth * (outgrowth + 1)) + 1;
		hexes = new hexData[numHexes];
		makeHexes();
		madeLocs = new List<locCoords>();
		makingLocs = new List<locCoords>();
		sinCalc = Mathf.Sin(30 * Mathf.Deg2Rad) * baseSideLength;
		cosCalc = Mathf.Cos(30 * Mathf.Deg2Rad) * baseSideLength;
		uvDivision = baseSideLength + (sinCalc * 2f);
		madeBoard = false;
		// These must run before any makeBoard, since makeLocation reads the lists they create.
		readChallengeLocs();
		readFreeLocs();
		currentSpin = startSpin;
		mapCamera.enabled = false;
		menuPlayerCamera.enabled = false;
		buildingNames();
	}
	/// <summary>
	/// makeBoard draws indexes over these tables' lengths, so adding or removing entries changes
	/// the name each location gets.
	/// </summary>
	void buildingNames()
	{
		bName1 = new string[]{"T",
			"N",
			"B",
			"W",
			"V",
			"C",
			"Ch",
			"Wh",
			"G",
			"J",
			"L",
			"Po",
			"Ba",
			"Al",
			"Ab",
			"Qu",
			"Z",
			"Shi",
			"F",
			"Lit",
			"Pan",
			"Ap",
			"Hi",
			"Cor",
			"Fin",
			"Rel",
			"Op",
			"Ull",
			"Inc",
			"D",
			"Th" };
		bName2 = new string[]{"ald",
			"alp",
			"ang",
			"ant",
			"ar",
			"as",
			"at",
			"ed",
			"en",
			"er",
			"es",
			"est",
			"arv",
			"ax",
			"ath",
			"in",
			"ing",
			"is",
			"ist",
			"it",
			"le",
			"on",
			"ong",
			"or",
			"orp",
			"ord",
			"oid",
			"us",
			"ust",
			"ith" };
		bType = new string[]{" Tower",
			" Building",
			" Plaza",
			" Residence",
			" Apartments",
			" Complex",
			" House",
			" Center",
			" Park",
			" Heights",
			" Precinct",
			" Project",
			" Gardens",
			" Courts",
			" Company",
			" Institute",
			" Offices",
			" Corporation",
			" Enterprise",
			" Organization",
			" Biome",
			" Ecosphere",
			" Block",
			" Domicile",
			" Place",
			" Accommodation",
			" Hotel",
			" Condos",
			" Haven",
			" Roost",
			" Site",
			" Occupancy",
			" Address",
			" Station",
			" Bureau",
			" Annex",
			" Subsidiary",
			" Authority",
			" Emporium",
			" Boutique",
			" Markets",
			" Syndicate",
			" Emporium",
			" Galleria",
			" Mall",
			" Column",
			" Pillar",
			" Spire",
			" Steeple",
			" Ascension",
			" Estates",
			" Manor",
			" Chateau" };
	}
	/// <summary>
	/// Returns the corner-0 position of the tile at ring rLoc, position iLPos. Every multiple of
	/// rLoc is one of six corner lots, reached by rotating a point 2·cosCalc·rLoc along +z by 60°
	/// per corner. Lots between corners step toward the next corner by 2·cosCalc each. E.g. for
	/// rLoc 2, iLPos 3: anchor 1 gives 60°, then one step toward the 120° corner.
	/// </summary>
	Vector3 getWorldPos(int rLoc, int iLPos)
	{
		Vector3 locPos = new Vector3(0f, 0f, 0f);
		Vector3 myPos = new Vector3(0f, 0f, cosCalc * 2 * rLoc);
		if (iLPos == 0)
		{		
			locPos = myPos;
		}
		else
		{
			// Integer division gives the corner sector; the origin returns through the branch
			// above before this division.
			int anchor = (Mathf.FloorToInt(iLPos / rLoc));
			locPos = Quaternion.Euler(new Vector3(0f, 60 * anchor, 0f)) * myPos;
			if (iLPos - (anchor * rLoc) != 0)
			{
				int anchor2 = anchor + 1;
				// Past corner 5 the next corner is corner 0.
				if (anchor2 >= 6)
				{
					anchor2 -= 6;
				}
				Vector3 locPos2 = Quaternion.Euler(new Vector3(0f, 60 * anchor2, 0f)) * myPos;
				locPos = Vector3.MoveTowards(locPos, locPos2, cosCalc * 2 * (iLPos - (anchor * rLoc)));
			}
		}
		return locPos;
	}
	/// <summary>
	/// Turns ring coordinates into a sequential index and adds the mode's offset. The rings inside
	/// rLoc hold 3·(rLoc−1)·rLoc+1 tiles, so ring 1 position 2 gives 3 and ring 2 position 0 gives
	/// 7; distinct coordinates get distinct seeds within one mode.
	/// </summary>
	int getLocationSeed(int rLoc, int iLPos)
	{
		int locSeed = iLPos;
		if (rLoc != 0)
		{
			locSeed += (3 * (rLoc - 1) * rLoc) + 1;
		}
		if (GameFlowManager.Inst.freeMode)
		{
			locSeed += freeSeedOffset;
		}
		else
		{
			locSeed += globalSeedOffset;
		}
		return locSeed;
	}
	/// <summary>
	/// Returns the six neighbours of a location with their seeds, in an order that turns around the
	/// tile; avgHexVerts depends on this order together with orientation. The origin's neighbours
	/// are ring 1 positions 0–5.
	/// </summary>
	locationData[] getSurroundLocs(int rLoc, int iLPos)
	{
		locationData[] surLocs = new locationData[6];
		if (rLoc != 0)
		{
			// Corner sector of this position: 0 to 5.
			int anchor = Mathf.FloorToInt(iLPos / rLoc);
			int nextILP = iLPos + 1;
			// Positions wrap around the ring, which holds 6·rLoc lots.
			if (nextILP >= (rLoc * 6))
			{
				nextILP -= (rLoc * 6);
			}		
			int prevILP = iLPos - 1;
			if (prevILP < 0)
			{
				prevILP += (rLoc * 6);
			}
			//If we are at a vertex lot
			if (rLoc == 1 || iLPos % rLoc == 0)
			{
				// A corner lot touches one inner tile and three outer-ring tiles. E.g. ring 2
				// position 2: anchor 1, inner ring 1 position 1, outer ring 3 positions 2, 3 and
				// 4.
				int inLUp = iLPos - anchor;
				
				// For sector 0 this is −1, which wraps to the last outer position; e.g. ring 1
				// position 0 gives ring 2 position 11.
				int upLeftS = (rLoc + 1) * anchor - 1;
				if (upLeftS < 0)
				{
					upLeftS = ((rLoc + 1) * 6) - 1;
				}
				
				int upRightS = (rLoc + 1) * anchor;				
				int upRightD = ((rLoc + 1) * anchor) + 1;
				if (upRightD >= ((rLoc + 1) * 6))
				{
					upRightD = 0;
				}
				
				// Slot order for corner lots: previous, three outer, next, inner.
				surLocs[0] = new locationData { rLoc = rLoc, iLPos = prevILP };
				surLocs[1] = new locationData { rLoc = rLoc + 1, iLPos = upLeftS };
				surLocs[2] = new locationData { rLoc = rLoc + 1, iLPos = upRightS };
				surLocs[3] = new locationData { rLoc = rLoc + 1, iLPos = upRightD };
				surLocs[4] = new locationData { rLoc = rLoc, iLPos = nextILP };
				surLocs[5] = new locationData { rLoc = rLoc - 1, iLPos = inLUp };
			}
			else
			{
				//Up
				int upLeft = iLPos - anchor - 1;
				// A side lot touches two tiles on each neighbouring ring. E.g. ring 2 position 11:
				// anchor 5, inner positions 5 and 6, with 6 wrapped to 0, and outer ring 3
				// positions 16 and 17.
				int upRight = iLPos - anchor;
				if (upRight >= ((rLoc - 1) * 6))
				{
					upRight -= ((rLoc - 1) * 6);					
				}
				
				int downLeft = iLPos + anchor;
				int dowmRight = iLPos + anchor + 1;		
								
				// Slot order for side lots: previous, two outer, next, inner right, inner left.
				surLocs[0] = new locationData { rLoc = rLoc, iLPos = prevILP };
				surLocs[1] = new locationData { rLoc = rLoc + 1, iLPos = downLeft };
				surLocs[2] = new locationData { rLoc = rLoc + 1, iLPos = dowmRight };
				surLocs[3] = new locationData { rLoc = rLoc, iLPos = nextILP };
				surLocs[4] = new locationData { rLoc = rLoc - 1, iLPos = upRight };
				surLocs[5] = new locationData { rLoc = rLoc - 1, iLPos = upLeft };
			}
		}
		else
		{
			for (int i = 0; i < 6; i++)
			{
				surLocs[i] = new locationData { rLoc = 1, iLPos = i };
			}			
		}
		for (int i = 0; i < 6; i++)
		{
			surLocs[i].locSeed = getLocationSeed(surLocs[i].rLoc, surLocs[i].iLPos);
		}
		return surLocs;
	}
	/// <summary>
	/// Describes a neighbour for getSurroundLocs and avgHexVerts, including its rebuilt jittered
	/// corners.
	/// </summary>
	public class locationData
	{
		public int locSeed;
		public int rLoc;
		public int iLPos;
		public Vector3 worldPos;
		public Vector3[] verts; 
	}
	/// <summary>
	/// Corners of one tile in local x–z, with corner 0 at the origin, going clockwise seen from
	/// above: 0 top-left, 1 top-right, 2 right, 3 bottom-right, 4 bottom-left, 5 left. avgHexVerts
	/// matches corner i with corners i+2 and i+4 (mod 6) of two neighbours, which relies on every
	/// tile using this template.
	/// </summary>
	Vector3[] getHexVerts()
	{
		Vector3[] hexVerts = new Vector3[6];
		hexVerts[0] = new Vector3(0f, 0f, 0f);
		hexVerts[1] = new Vector3(baseSideLength, 0f, 0f);
		hexVerts[2] = new Vector3(baseSideLength + sinCalc, 0f, -cosCalc);
		hexVerts[3] = new Vector3(baseSideLength, 0f, -cosCalc - cosCalc);
		hexVerts[4] = new Vector3(0f, 0f, -cosCalc - cosCalc);
		hexVerts[5] = new Vector3(-sinCalc, 0f, -cosCalc);
		return hexVerts;
	}
	/// <summary>
	/// Divides by the tile width on both axes: u = (x + sinCalc)/uvDivision and v = 0.5 + (z +
	/// cosCalc)/uvDivision, so corner 5 maps to (0, 0.5) and corner 2 to (1, 0.5).
	/// </summary>
	Vector2[] getHexUVs()
	{
		Vector2[] hexUVs = new Vector2[6];
		hexUVs[0] = new Vector2((sinCalc) / (uvDivision), (0.5f) + (cosCalc) / (uvDivision));
		hexUVs[1] = new Vector2((baseSideLength + sinCalc) / (uvDivision), (0.5f) + (cosCalc) / (uvDivision));
		hexUVs[2] = new Vector2((baseSideLength + (sinCalc * 2f)) / (uvDivision), 0.5f);
		hexUVs[3] = new Vector2((baseSideLength + sinCalc) / (uvDivision), (0.5f) - (cosCalc) / (uvDivision));
		hexUVs[4] = new Vector2((sinCalc) / (uvDivision), (0.5f) - (cosCalc) / (uvDivision));
		hexUVs[5] = new Vector2(0f, 0.5f);
		return hexUVs;
	}
	/// <summary>
	/// Three triangles fanning from corner 0, plus 1-2-3, cover the hexagon. Their clockwise order
	/// seen from above is what Unity treats as the front face, so the tile faces up.
	/// </summary>
	int[] getHexTris()
	{
		int[] hexTris = new int[12];
		hexTris[0] = 0;
		hexTris[1] = 1;
		hexTris[2] = 3;
		hexTris[3] = 0;
		hexTris[4] = 3;
		hexTris[5] = 4;
		hexTris[6] = 0;
		hexTris[7] = 4;
		hexTris[8] = 5;
		hexTris[9] = 1;
		hexTris[10] = 2;
		hexTris[11] = 3;		
		return hexTris;
	}
	/// <summary>
	/// Creates one scene object per tile from hexMasterGO under hexGrp and caches its mesh and
	/// collider; every tile starts with tileColours[4].
	/// </summary>
	void makeHexes()
	{
		for (int i = 0; i < numHexes; i++)
		{
			hexData tempHex = new hexData();
			tempHex.hexGO = Instantiate(hexMasterGO, Vector3.zero, Quaternion.identity) as GameObject;
			tempHex.hexGO.name = "hex_" + i;
			tempHex.hexGO.transform.SetParent(hexGrp, false);
			tempHex.hexMesh = tempHex.hexGO.GetComponent<MeshFilter>().mesh;
			tempHex.hexColl = tempHex.hexGO.GetComponent<MeshCollider>();
			tempHex.verts = getHexVerts();
			tempHex.uvs = getHexUVs();
			tempHex.nrms = new Vector3[6];
			tempHex.cols = new Color[6];
			for (int j = 0; j < 6; j++)
			{
				tempHex.nrms[j] = new Vector3(0f, 1f, 0f);
				tempHex.cols[j] = tileColours[4];
			}
			tempHex.tris = getHexTris();			
			hexes[i] = tempHex;			
		}
		// The template is moved below the map and its collider disabled, so the map raycast cannot
		// hit it.
		hexMasterGO.transform.position = new Vector3 (0f, -200f, 0f);
		hexMasterGO.GetComponent<MeshCollider> ().enabled = false;
	}
	/// <summary>
	/// Rewrites pool slot hexID for ring rLoc, position iLPos. It resets state and availability,
	/// sets position and orientation, applies saved progress and builds the jittered corners. It
	/// then copies the coordinates and centre to the tile's hexID component, so a click can be
	/// mapped back to a location.
	/// </summary>
	public void makeLocation(int hexID, int rLoc, int iLPos)
	{
		hexes[hexID].radialLoc = rLoc;
		hexes[hexID].inLinePos = iLPos;
		hexes[hexID].locSeed = getLocationSeed(rLoc, iLPos);
		hexes[hexID].state = hexState.none;
		hexes[hexID].available = false;
		//Specific world position
		if (rLoc == 0)//Centre hex
		{
			hexes[hexID].worldPos = Vector3.zero;
			hexes[hexID].orientation = 0;
		}
		else
		{	
			//Depending where in the concentric circle we are			
			if (rLoc == 1 || iLPos % rLoc == 0)//A vertex of the hex
			{
				// Corner lots use orientation 4 + sector and side lots 5 + sector, both mod 6;
				// e.g. ring 2 position 3 is a side lot in sector 1, giving orientation 0.
				hexes[hexID].worldPos = getWorldPos(rLoc, iLPos);
				int anchor = Mathf.FloorToInt(iLPos / rLoc);
				hexes[hexID].orientation = 4 + anchor;
				if (hexes[hexID].orientation >= 6)
				{
					hexes[hexID].orientation -= 6;
				}
			}
			else//A side of the hex
			{
				hexes[hexID].worldPos = getWorldPos(rLoc, iLPos);
				int anchor = Mathf.FloorToInt(iLPos / rLoc);
				hexes[hexID].orientation = 5 + anchor;
				if (hexes[hexID].orientation >= 6)
				{
					hexes[hexID].orientation -= 6;
				}
			}
		}
		// Free mode marks only open tiles. Challenge mode checks lost after won, so coordinates
		// found in both lists end up lost.
		if (GameFlowManager.Inst.freeMode)
		{
			for (int i = 0; i < openLocs.Count; i++)
			{
				if (openLocs[i].rLoc == hexes[hexID].radialLoc && openLocs[i].iLPos == hexes[hexID].inLinePos)
				{
					hexes[hexID].state = hexState.open;
				}
			}
		}
		else
		{			
			for (int i = 0; i < wonLocs.Count; i++)
			{
				if (wonLocs[i].rLoc == hexes[hexID].radialLoc && wonLocs[i].iLPos == hexes[hexID].inLinePos)
				{
					hexes[hexID].state = hexState.won;
				}
			}
			for (int i = 0; i < lostLocs.Count; i++)
			{
				if (lostLocs[i].rLoc == hexes[hexID].radialLoc && lostLocs[i].iLPos == hexes[hexID].inLinePos)
				{
					hexes[hexID].state = hexState.lost;
				}
			}
		}
		// avgHexVerts reads worldPos, ring coordinates and orientation, so it must run after they
		// are set above.
		avgHexVerts(hexID);
		float centX = 0f;
		float centZ = 0f;
		for (int i = 0; i < 6; i++)
		{
			centX += hexes[hexID].verts[i].x;
			centZ += hexes[hexID].verts[i].z;
		}
		centX /= 6f;
		centZ /= 6f;
		hexes[hexID].centre = new Vector3(centX, 0f, centZ);
		hexes[hexID].hexGO.GetComponent<hexID>().hexID_rLoc = rLoc;
		hexes[hexID].hexGO.GetComponent<hexID>().hexID_iLPos = iLPos;
		hexes[hexID].hexGO.GetComponent<hexID>().centre = hexes[hexID].centre;
	}
	/// <summary>
	/// Places the seven buildings of slot thisHex (0 is the centre, 1–6 the neighbours) from a
	/// generator seeded by the tile's locSeed, so a location gets the same layout whenever it is
	/// shown. Building 0 stands at the centre, and building k stands on the line from corner k−1
	/// toward the centre.
	/// </summary>
	void makeHexBuildings(int thisHex)
	{
		thisHexBuildings = centreHexBuildings;
		switch (thisHex)
		{
		case 1:
			{
				thisHexBuildings = surround1HexBuildings;
				break;
			}
		case 2:
			{
				thisHexBuildings = surround2HexBuildings;
				break;
			}
		case 3:
			{
				thisHexBuildings = surround3HexBuildings;
				break;
			}
		case 4:
			{
				thisHexBuildings = surround4HexBuildings;
				break;
			}
		case 5:
			{
				thisHexBuildings = surround5HexBuildings;
				break;
			}
		case 6:
			{
				thisHexBuildings = surround6HexBuildings;
				break;
			}
		}
		hexRandom = new System.Random(hexes[thisHex].locSeed);
		thisHexBuildings[0].position = hexes[thisHex].centre;
		// Distances are in hundredths for the integer generator. E.g. a corner 1.5 from the centre
		// gives 150, and Next(75, 130) moves it 0.75–1.29 toward the centre. Next throws when its
		// lower bound exceeds its upper, which happens once a corner lies under about 0.4 from the
		// centre.
		int distToVert = Mathf.RoundToInt((hexes[thisHex].verts[0] - hexes[thisHex].centre).magnitude * 100);
		Vector3 placement1 = Vector3.MoveTowards(hexes[thisHex].verts[0], hexes[thisHex].centre, (hexRandom.Next((distToVert / 2), distToVert - 20)) / 100.0f);
		// Next(−50, 0) yields −50 to −1, so each building sits 0.01–0.50 below the plane.
		thisHexBuildings[1].position = new Vector3(placement1.x, (hexRandom.Next(-50, 0)) / 100.0f, placement1.z);
		distToVert = Mathf.RoundToInt((hexes[thisHex].verts[1] - hexes[thisHex].centre).magnitude * 100);
		Vector3 placement2 = Vector3.MoveTowards(hexes[thisHex].verts[1], hexes[thisHex].centre, (hexRandom.Next((distToVert / 2), distToVert - 20)) / 100.0f);
		thisHexBuildings[2].position = new Vector3(placement2.x, (hexRandom.Next(-50, 0)) / 100.0f, placement2.z);
		distToVert = Mathf.RoundToInt((hexes[thisHex].verts[2] - hexes[thisHex].centre).magnitude * 100);
		Vector3 placement3 = Vector3.MoveTowards(hexes[thisHex].verts[2], hexes[thisHex].centre, (hexRandom.Next((distToVert / 2), distToVert - 20)) / 100.0f);
		thisHexBuildings[3].position = new Vector3(placement3.x, (hexRandom.Next(-50, 0)) / 100.0f, placement3.z);
		distToVert = Mathf.RoundToInt((hexes[thisHex].verts[3] - hexes[thisHex].centre).magnitude * 100);
		Vector3 placement4 = Vector3.MoveTowards(hexes[thisHex].verts[3], hexes[thisHex].centre, (hexRandom.Next((distToVert / 2), distToVert - 20)) / 100.0f);
		thisHexBuildings[4].position = new Vector3(placement4.x, (hexRandom.Next(-50, 0)) / 100.0f, placement4.z);
		distToVert = Mathf.RoundToInt((hexes[thisHex].verts[4] - hexes[thisHex].centre).magnitude * 100);
		Vector3 placement5 = Vector3.MoveTowards(hexes[thisHex].verts[4], hexes[thisHex].centre, (hexRandom.Next((distToVert / 2), distToVert - 20)) / 100.0f);
		thisHexBuildings[5].position = new Vector3(placement5.x, (hexRandom.Next(-50, 0)) / 100.0f, placement5.z);
		distToVert = Mathf.RoundToInt((hexes[thisHex].verts[5] - hexes[thisHex].centre).magnitude * 100);
		Vector3 placement6 = Vector3.MoveTowards(hexes[thisHex].verts[5], hexes[thisHex].centre, (hexRandom.Next((distToVert / 2), distToVert - 20)) / 100.0f);
		thisHexBuildings[6].position = new Vector3(placement6.x, (hexRandom.Next(-50, 0)) / 100.0f, placement6.z);
		// Every building draws a rotation of 0–359° and a scale of 0.90–1.09. The centre building
		// draws a scale too without using it, which keeps the draw sequence fixed.
		for (int i = 0; i < thisHexBuildings.Length; i++)
		{
			thisHexBuildings[i].localEulerAngles = new Vector3(0f, hexRandom.Next(0, 360), 0f);
			float buildScale = (hexRandom.Next(90, 110)) / 100.0f;
			if (i > 0)
			{
				thisHexBuildings[i].localScale = new Vector3(buildScale, 1f, buildScale);
			}
		}
	}
	/// <summary>
	/// Chooses the same set as makeHexBuildings and parks every transform in it at discardPos.
	/// </summary>
	void discardHexBuildings(int thisHex)
	{
		thisHexBuildings = centreHexBuildings;
		switch (thisHex)
		{
		case 1:
			{
				thisHexBuildings = surround1HexBuildings;
				break;
			}
		case 2:
			{
				thisHexBuildings = surround2HexBuildings;
				break;
			}
		case 3:
			{
				thisHexBuildings = surround3HexBuildings;
				break;
			}
		case 4:
			{
				thisHexBuildings = surround4HexBuildings;
				break;
			}
		case 5:
			{
				thisHexBuildings = surround5HexBuildings;
				break;
			}
		case 6:
			{
				thisHexBuildings = surround6HexBuildings;
				break;
			}
		}		
		for (int i = 0; i < thisHexBuildings.Length; i++)
		{
			thisHexBuildings[i].position = discardPos;
		}
	}
	//Hex verts specific (to gap in the vertexes for a continous map)	
	void avgHexVerts(int hexID)
	{
		// Jitter depends only on the seed and worldPos, so a neighbour's raw corners can be
		// rebuilt here exactly as they will be when that neighbour is itself built. Averaging x
		// and z over the three tiles meeting at a corner then gives all three the same corner.
		hexRandom = new System.Random(hexes[hexID].locSeed);
		hexes[hexID].verts = getHexVerts();
		//Create mini offset
		for (int i = 0; i < 6; i++)
		{
			// Draws go x, y, z for each corner; the neighbour loop below must draw in the same
			// order or shared corners stop matching.
			float xOffset = (float)(hexRandom.NextDouble() * 2.0 - 1.0) * turbulence;
			float yOffset = (float)(hexRandom.NextDouble() * offsetHeight);
			float zOffset = (float)(hexRandom.NextDouble() * 2.0 - 1.0) * turbulence;
			Vector3 miniOffset = new Vector3(xOffset + hexes[hexID].worldPos.x, yOffset, zOffset + hexes[hexID].worldPos.z);
			hexes[hexID].verts[i] += miniOffset;
		}
		//Get the surrounding loc information
		hexes[hexID].adjLocs = new locCoords[6];
		locationData[] surLocations = getSurroundLocs(hexes[hexID].radialLoc, hexes[hexID].inLinePos);
		for (int i = 0; i < 6; i++)
		{
			locCoords tempCoord = new locCoords();
			tempCoord.rLoc = surLocations[i].rLoc;
			tempCoord.iLPos = surLocations[i].iLPos;
			hexes[hexID].adjLocs[i] = tempCoord;
			surLocations[i].worldPos = getWorldPos(surLocations[i].rLoc, surLocations[i].iLPos);
			surLocations[i].locSeed = getLocationSeed(surLocations[i].rLoc, surLocations[i].iLPos);
			surLocations[i].verts = getHexVerts();
			hexRandom = new System.Random(surLocations[i].locSeed);
			//Create mini offset
			for (int j = 0; j < 6; j++)
			{
				float xOffset = (float)(hexRandom.NextDouble() * 2.0 - 1.0) * turbulence;
				float yOffset = (float)(hexRandom.NextDouble() * offsetHeight);
				float zOffset = (float)(hexRandom.NextDouble() * 2.0 - 1.0) * turbulence;
				Vector3 miniOffset = new Vector3(xOffset + surLocations[i].worldPos.x, yOffset, zOffset + surLocations[i].worldPos.z);
				surLocations[i].verts[j] += miniOffset;
			}
		}
		//Avg the verts
		for (int i = 0; i < 6; i++)
		{
			Vector3 ourVert = hexes[hexID].verts[i];
			// Corner i meets neighbour slot (5 − orientation + i) mod 6 at that tile's corner i+2,
			// and the following slot at its corner i+4. E.g. for the origin (orientation 0),
			// corner 0 meets ring 1 positions 5 and 0 at their corners 2 and 4.
			int nextNeighbour = (5 - hexes[hexID].orientation) + i;
			if (nextNeighbour >= 6)
			{
				nextNeighbour -= 6;
			}
			int siblingNeighbour = nextNeighbour + 1;
			if (siblingNeighbour >= 6)
			{
				siblingNeighbour -= 6;
			}
			int nextOppPos = i + 2;
			if (nextOppPos >= 6)
			{
				nextOppPos -= 6;
			}
			int sibOppPos = i + 4;
			if (sibOppPos >= 6)
			{
				sibOppPos -= 6;
			}
			Vector3 vertA = surLocations[nextNeighbour].verts[nextOppPos];
			Vector3 vertB = surLocations[siblingNeighbour].verts[sibOppPos];
			float xAvg = (ourVert.x + vertA.x + vertB.x) / 3f;
			float zAvg = (ourVert.z + vertA.z + vertB.z) / 3f;
			// Height stays this tile's own, so neighbouring tiles share x and z at a corner but
			// can differ in y.
			hexes[hexID].verts[i] = new Vector3(xAvg, hexes[hexID].verts[i].y, zAvg);
		}
	}
	/// <summary>
	/// Picks one colour for all six corners from the tile's state, its availability and whether it
	/// is the selection. Index 0 is used for none, 1 for won or open, and 2 for lost when the tile
	/// is available or selected. Unavailable tiles use 4 for won or open, 5 for lost and 3
	/// otherwise. For the selection it also sets currentState and the UI lock or redo flag.
	/// </summary>
	void setHexColour(int hexID)
	{
		Color hexCol = Color.black;
		if (GameFlowManager.Inst.freeMode)
		{
			if (hexes[hexID].radialLoc == currentLoc.rLoc && hexes[hexID].inLinePos == currentLoc.iLPos)
			{
				if (hexes[hexID].state == hexState.open)
				{
					hexCol = tileColours[1];
					UIManager.Inst.lockedSite = false;
					currentState = hexState.open;
				}
				else
				{
					hexCol = tileColours[0];
					UIManager.Inst.lockedSite = true;					
					currentState = hexState.none;
				}
			}
			else if (hexes[hexID].state == hexState.open && hexes[hexID].available)
			{
				hexCol = tileColours[1];
			}
			else if (hexes[hexID].state == hexState.none && hexes[hexID].available)
			{
				hexCol = tileColours[0];
			}
			else if (hexes[hexID].state == hexState.open)
			{
				hexCol = tileColours[4];
			}
			else
			{
				hexCol = tileColours[3];
			}
		}
		else
		{			
			if (hexes[hexID].radialLoc == currentLoc.rLoc && hexes[hexID].inLinePos == currentLoc.iLPos)
			{
				// After tempLoss the lists say lost, so this shows the state the tile had before
				// the run and then clears the flag.
				if (initialLoss)
				{
					hexes[hexID].state = playingState;
					initialLoss = false;
				}
				if (hexes[hexID].state == hexState.won)
				{
					hexCol = tileColours[1];
					UIManager.Inst.redoSite = true;
					currentState = hexState.won;
				}
				else if (hexes[hexID].state == hexState.lost)
				{
					hexCol = tileColours[2];
					UIManager.Inst.redoSite = true;
					currentState = hexState.lost;
				}
				else
				{
					hexCol = tileColours[0];
					UIManager.Inst.redoSite = false;
					currentState = hexState.none;
				}
			}
			else if (hexes[hexID].state == hexState.none && hexes[hexID].available)
			{
				hexCol = tileColours[0];
			}
			else if (hexes[hexID].state == hexState.won && hexes[hexID].available)
			{
				hexCol = tileColours[1];
			}
			else if (hexes[hexID].state == hexState.lost && hexes[hexID].available)
			{
				hexCol = tileColours[2];
			}
			else if (hexes[hexID].state == hexState.won)
			{
				hexCol = tileColours[4];
			}
			else if (hexes[hexID].state == hexState.lost)
			{
				hexCol = tileColours[5];
			}
			else
			{
				hexCol = tileColours[3];
			}
		}
		for (int i = 0; i < 6; i++)
		{
			hexes[hexID].cols[i] = hexCol;
		}
	}
	/// <summary>
	/// Rebuilds every tile mesh from its corner and colour buffers and sets each collider from its
	/// availability.
	/// </summary>
	void drawHexes()
	{
		for (int i = 0; i < numHexes; i++)
		{ 
			setHexColour(i);
			hexes[i].hexMesh.Clear();
			hexes[i].hexMesh.vertices = hexes[i].verts;
			hexes[i].hexMesh.colors = hexes[i].cols;
			hexes[i].hexMesh.normals = hexes[i].nrms;
			hexes[i].hexMesh.triangles = getHexTris();
			hexes[i].hexMesh.uv = getHexUVs();
			// Replaces the up normals assigned above with ones computed from the jittered corners.
			hexes[i].hexMesh.RecalculateNormals();
			hexes[i].hexMesh.RecalculateBounds();
			if (hexes[i].available)
			{
				// Clearing sharedMesh before reassigning makes the collider rebuild from the
				// changed mesh. Unavailable tiles lose their collider, so castInputRay can only
				// pick available tiles.
				hexes[i].hexColl.sharedMesh = null;
				hexes[i].hexColl.sharedMesh = hexes[i].hexMesh;
				hexes[i].hexColl.enabled = true;
			}
			else
			{
				hexes[i].hexColl.enabled = false;
			}
		}
	}
	/// <summary>
	/// Loads challenge progress. won and lost hold ring/position pairs separated by spaces, times
	/// holds tenths of a second, bonus holds 1 or 0, and lastLoc holds one pair. int.Parse throws
	/// on a non-numeric token, and an odd token count makes the i + 1 read go out of range.
	/// </summary>
	void readChallengeLocs()
	{
		wonLocs = new List<locCoords>();
		wonTimes = new List<int>();
		wonBonus = new List<int>();
		lostLocs = new List<locCoords>();
		if (deleteMapPrefs)
		{
			PlayerPrefs.DeleteKey("won");
			PlayerPrefs.DeleteKey("times");
			PlayerPrefs.DeleteKey("lost");
			PlayerPrefs.DeleteKey("bonus");
			PlayerPrefs.DeleteKey("lastLoc");
		}
		string locString = string.Empty;
		string[] locStringSplit = new string[0];
		if (PlayerPrefs.HasKey("won"))
		{
			locString = PlayerPrefs.GetString("won");
			if (locString.Length > 0)
			{
				locStringSplit = locString.Split(' ');
				for (int i = 0; i < locStringSplit.Length; i += 2)
				{
					locCoords tempCoord = new locCoords();
					tempCoord.rLoc = int.Parse(locStringSplit[i]);
					tempCoord.iLPos = int.Parse(locStringSplit[i + 1]);
					wonLocs.Add(tempCoord);
				}
				// Any stored win opens the tiles bordering the origin.
				if (!openFirstTile)
				{
					openFirstTile = true;
				}
			}
		}
		if (PlayerPrefs.HasKey("times"))
		{
			locString = PlayerPrefs.GetString("times");
			if (locString.Length > 0)
			{
				string[] locStringSplitLong = locString.Split(' ');
				for (int i = 0; i < locStringSplitLong.Length; i++)
				{
					wonTimes.Add(int.Parse(locStringSplitLong[i]));
				}
			}
		}
		else if (PlayerPrefs.HasKey("won"))
		{
			// When won exists without times or bonus, default entries of 120 and 0 keep the three
			// lists index-aligned.
			for (int i = 0; i < wonLocs.Count; i++)
			{
				wonTimes.Add(120);
			}
		}
		if (PlayerPrefs.HasKey("bonus"))
		{
			locString = PlayerPrefs.GetString("bonus");
			if (locString.Length > 0)
			{
				string[] locStringSplitLong = locString.Split(' ');
				for (int i = 0; i < locStringSplitLong.Length; i++)
				{
					wonBonus.Add(int.Parse(locStringSplitLong[i]));
				}
			}
		}
		else if (PlayerPrefs.HasKey("won"))
		{
			for (int i = 0; i < wonLocs.Count; i++)
			{
				wonBonus.Add(0);
			}
		}
		if (PlayerPrefs.HasKey("lost"))
		{
			locString = PlayerPrefs.GetString("lost");
			if (locString.Length > 0)
			{
				locStringSplit = locString.Split(' ');
				for (int i = 0; i < locStringSplit.Length; i += 2)
				{
					locCoords tempCoord = new locCoords();
					tempCoord.rLoc = int.Parse(locStringSplit[i]);
					tempCoord.iLPos = int.Parse(locStringSplit[i + 1]);
					lostLocs.Add(tempCoord);
				}
			}
		}
		if (PlayerPrefs.HasKey("lastLoc"))
		{
			locString = PlayerPrefs.GetString("lastLoc");
			if (locString.Length > 0)
			{
				locStringSplit = locString.Split(' ');
				currentChallLoc.rLoc = int.Parse (locStringSplit [0]);
				currentChallLoc.iLPos = int.Parse (locStringSplit [1]);
			}
		}
	}
	/// <summary>
	/// Writes the lists back in the format readChallengeLocs parses, e.g. won entries (1,2) and
	/// (2,5) become 1 2 2 5. recWin writes won, times and bonus and recLoss writes lost, so a list
	/// changed without its flag is not saved.
	/// </summary>
	void recordChallengeLocs(bool recWin, bool recLoss)
	{		
		string locString = string.Empty;
		if (recWin)
		{
			locString = string.Empty;
			for (int i = 0; i < wonLocs.Count; i++)
			{
				locString += string.Empty + wonLocs[i].rLoc;
				locString += " ";
				locString += string.Empty + wonLocs[i].iLPos;
				if (i < (wonLocs.Count - 1))
				{
					locString += " ";
				}
			}
			PlayerPrefs.SetString("won", locString);
			locString = string.Empty;
			for (int i = 0; i < wonTimes.Count; i++)
			{
				locString += string.Empty + wonTimes[i];
				if (i < (wonTimes.Count - 1))
				{
					locString += " ";
				}
			}
			PlayerPrefs.SetString("times", locString);
			locString = string.Empty;
			for (int i = 0; i < wonBonus.Count; i++)
			{
				locString += string.Empty + wonBonus[i];
				if (i < (wonBonus.Count - 1))
				{
					locString += " ";
				}
			}
			PlayerPrefs.SetString("bonus", locString);
		}
		if (recLoss)
		{
			locString = string.Empty;
			for (int i = 0; i < lostLocs.Count; i++)
			{
				locString += string.Empty + lostLocs[i].rLoc;
				locString += " ";
				locString += string.Empty + lostLocs[i].iLPos;
				if (i < (lostLocs.Count - 1))
				{
					locString += " ";
				}
			}
			PlayerPrefs.SetString("lost", locString);
		}
		locString = string.Empty;
	}
	/// <summary>
	/// Runs one frame of the fade of hexes[0] toward hexChangeColour. It applies the same colour to
	/// the surround material, and a grey of 1.5 times the red channel to the building material. It
	/// returns false once all channels reach the target; MoveTowards lands exactly on it, so the
	/// equality test ends the fade. E.g. red 0.2 to 1.0 at speed 0.5 takes 1.6 s.
	/// </summary>
	bool changeLocation()
	{
		bool moreChanging = true;
		float r = Mathf.MoveTowards(hexes[0].cols[0].r, hexChangeColour.r, hexChangeSpeed * Time.deltaTime);
		float g = Mathf.MoveTowards(hexes[0].cols[0].g, hexChangeColour.g, hexChangeSpeed * Time.deltaTime);
		float b = Mathf.MoveTowards(hexes[0].cols[0].b, hexChangeColour.b, hexChangeSpeed * Time.deltaTime);
		Color col = new Color(r, g, b);
		hexSrndMat.SetColor("_Color", col);		
		mapBuildingMat.SetColor("_Color", new Color(r * 1.5f, r * 1.5f, r * 1.5f));
		for (int i = 0; i < 6; i++)
		{
			hexes[0].cols[i] = col;
		}
		hexes[0].hexMesh.colors = hexes[0].cols;
		if (r == hexChangeColour.r && g == hexChangeColour.g && b == hexChangeColour.b)
		{
			moreChanging = false;
		}
		return moreChanging;
	}
	/// <summary>
	/// Commits a win for the selection. It removes any won or lost entry for the location and
	/// appends a won entry with the run time in tenths (83.47 s gives 835) and the bonus flag. It
	/// then saves and rebuilds stats and board.
	/// </summary>
	void winLocation()
	{
		initialLoss = false;
		// A copy is stored because castInputRay changes currentLoc's object in place, and a stored
		// reference would move with the selection.
		locCoords tempCoord = new locCoords();
		tempCoord.rLoc = currentLoc.rLoc;
		tempCoord.iLPos = currentLoc.iLPos;
		for (int i = 0; i < wonLocs.Count; i++)
		{
			if (wonLocs[i].rLoc == currentLoc.rLoc && wonLocs[i].iLPos == currentLoc.iLPos)
			{
				wonLocs.RemoveAt(i);
				// The three won lists lose the same index together to stay aligned.
				wonTimes.RemoveAt(i);
				wonBonus.RemoveAt(i);
			}
		}
		// recLoss makes the lost list be rewritten only when an entry was removed from it.
		bool recLoss = false;
		for (int i = 0; i < lostLocs.Count; i++)
		{
			if (lostLocs[i].rLoc == currentLoc.rLoc && lostLocs[i].iLPos == currentLoc.iLPos)
			{
				lostLocs.RemoveAt(i);
				recLoss = true;
			}
		}
		wonLocs.Add(tempCoord);
		wonTimes.Add(Mathf.RoundToInt(StatsManager.Inst.runTime * 10f));
		if (PlayerManager.Inst.hasBriefcase || currentHasBonus) {
			wonBonus.Add (1);
		} else {
			wonBonus.Add (0);
		}
		if (recordMapPrefs)
		{
			recordChallengeLocs(true, recLoss);
		}
		makeStats();
		makeBoard();
		AudioManager.Inst.playPrioritySound(25);
	}
	/// <summary>
	/// Commits a loss: the selection leaves the won lists, dropping its time and bonus, and joins
	/// the lost list.
	/// </summary>
	void loseLocation()
	{
		initialLoss = false;
		locCoords tempCoord = new locCoords();
		tempCoord.rLoc = currentLoc.rLoc;
		tempCoord.iLPos = currentLoc.iLPos;
		for (int i = 0; i < lostLocs.Count; i++)
		{
			if (lostLocs[i].rLoc == currentLoc.rLoc && lostLocs[i].iLPos == currentLoc.iLPos)
			{
				lostLocs.RemoveAt(i);
			}
		}
		bool recWin = false;
		for (int i = 0; i < wonLocs.Count; i++)
		{
			if (wonLocs[i].rLoc == currentLoc.rLoc && wonLocs[i].iLPos == currentLoc.iLPos)
			{
				wonLocs.RemoveAt(i);
				wonTimes.RemoveAt(i);
				wonBonus.RemoveAt(i);
				recWin = true;
			}
		}
		lostLocs.Add(tempCoord);
		if (recordMapPrefs)
		{
			recordChallengeLocs(recWin, true);
		}
		makeStats();
		makeBoard();
	}
	/// <summary>
	/// Runs once when a challenge run starts. It records the selection as lost and saves it before
	/// the run ends, keeping the prior state in playingState and the stored bonus in
	/// currentHasBonus. A later winLocation removes the lost entry again; otherwise checkPending
	/// completes the loss.
	/// </summary>
	void tempLoss()
	{
		playingState = currentState;
		pendingLoss = true;
		locCoords tempCoord = new locCoords();
		tempCoord.rLoc = currentLoc.rLoc;
		tempCoord.iLPos = currentLoc.iLPos;
		for (int i = 0; i < lostLocs.Count; i++)
		{
			if (lostLocs[i].rLoc == currentLoc.rLoc && lostLocs[i].iLPos == currentLoc.iLPos)
			{
				lostLocs.RemoveAt(i);
			}
		}
		bool recWin = false;
		for (int i = 0; i < wonLocs.Count; i++)
		{
			if (wonLocs[i].rLoc == currentLoc.rLoc && wonLocs[i].iLPos == currentLoc.iLPos)
			{
				wonLocs.RemoveAt(i);
				wonTimes.RemoveAt(i);
				// Read before wonBonus.RemoveAt, while index i still points at this location's
				// bonus.
				if (wonBonus[i] == 1) {
					currentHasBonus = true;
				} else {
					currentHasBonus = false;
				}
				wonBonus.RemoveAt(i);
				recWin = true;
			}
		}
		lostLocs.Add(tempCoord);
		if (recordMapPrefs)
		{
			recordChallengeLocs(recWin, true);
		}
		// Blocks a second call from Update and makes the next setHexColour show playingState.
		initialLoss = true;
	}
	/// <summary>
	/// Computes the best and mean of the won times, in tenths, using integer division: 835, 900 and
	/// 1000 give best 835 and mean 2735/3 = 911. With no wins, best stays int.MaxValue and the mean
	/// 0.
	/// </summary>
	void makeStats() 
	{
		int bestTime = int.MaxValue;
		int avgLog = 0;
		for (int i = 0; i < wonTimes.Count; i++)
		{
			if (wonTimes[i] < bestTime)
			{
				bestTime = wonTimes[i];
			}
			avgLog += wonTimes[i];
		}
		int avgTime = 0;
		if (wonTimes.Count > 0)
		{
			avgTime = Mathf.RoundToInt(avgLog / wonTimes.Count);
		}
		StatsManager.Inst.bestWinTime = bestTime;
		StatsManager.Inst.averageWinTime = avgTime;
		StatsManager.Inst.blocksWon = wonLocs.Count;
		StatsManager.Inst.blocksLost = lostLocs.Count;
		StatsManager.Inst.totalBlocks = wonLocs.Count + lostLocs.Count;
	}
	/// <summary>
	/// Loads free-mode progress in the same space-separated formats as challenge mode. Without an
	/// open key, openLocs starts as beginUnlocked with zero times and bonuses, saved when
	/// recordMapPrefs allows.
	/// </summary>
	void readFreeLocs()
	{
		openLocs = new List<locCoords>();
		freeTimes = new List<int>();
		freeBonus = new List<int>();
		if (deleteMapPrefs)
		{		
			PlayerPrefs.DeleteKey("open");
			PlayerPrefs.DeleteKey("freeTimes");
			PlayerPrefs.DeleteKey("freeBonus");
			PlayerPrefs.DeleteKey("lastFreeLoc");
		}
		string locString = string.Empty;
		string[] locStringSplit = new string[0];
		if (PlayerPrefs.HasKey("open"))
		{
			locString = PlayerPrefs.GetString("open");
			if (locString.Length > 0)
			{
				locStringSplit = locString.Split(' ');
				for (int i = 0; i < locStringSplit.Length; i += 2)
				{
					locCoords tempCoord = new locCoords();
					tempCoord.rLoc = int.Parse(locStringSplit[i]);
					tempCoord.iLPos = int.Parse(locStringSplit[i + 1]);
					openLocs.Add(tempCoord);
				}
			}
		}	
		if (PlayerPrefs.HasKey("freeTimes"))
		{
			locString = PlayerPrefs.GetString("freeTimes");
			if (locString.Length > 0)
			{
				string[] locStringSplitLong = locString.Split(' ');
				for (int i = 0; i < locStringSplitLong.Length; i++)
				{
					freeTimes.Add(int.Parse(locStringSplitLong[i]));
				}
			}
		}
		if (PlayerPrefs.HasKey("freeBonus"))
		{
			locString = PlayerPrefs.GetString("freeBonus");
			if (locString.Length > 0)
			{
				string[] locStringSplitLong = locString.Split(' ');
				for (int i = 0; i < locStringSplitLong.Length; i++)
				{
					freeBonus.Add(int.Parse(locStringSplitLong[i]));
				}
			}
		}
		if (PlayerPrefs.HasKey("lastFreeLoc"))
		{
			locString = PlayerPrefs.GetString("lastFreeLoc");
			if (locString.Length > 0)
			{
				locStringSplit = locString.Split(' ');
				currentFreeLoc.rLoc = int.Parse (locStringSplit [0]);
				currentFreeLoc.iLPos = int.Parse (locStringSplit [1]);
			}
		}
		if (!PlayerPrefs.HasKey("open"))
		{
			openLocs.Clear();
			freeTimes.Clear();
			freeBonus.Clear();
			for (int i = 0; i < beginUnlocked.Length; i++)
			{
				openLocs.Add(beginUnlocked[i]);
				freeTimes.Add(0);
				freeBonus.Add(0);
			}
			if (recordMapPrefs)
			{
				recordFreeLocs();
			}
		}
	}
	/// <summary>
	/// Writes the three free-mode lists in the format readFreeLocs parses.
	/// </summary>
	void recordFreeLocs()
	{
		string locString = string.Empty;
		for (int i = 0; i < openLocs.Count; i++)
		{
			locString += string.Empty + openLocs[i].rLoc;
			locString += " ";
			locString += string.Empty + openLocs[i].iLPos;
			if (i < (openLocs.Count - 1))
			{
				locString += " ";
			}
		}
		PlayerPrefs.SetString("open", locString);
		locString = string.Empty;
		for (int i = 0; i < freeTimes.Count; i++)
		{
			locString += string.Empty + freeTimes[i];
			if (i < (freeTimes.Count - 1))
			{
				locString += " ";
			}
		}
		PlayerPrefs.SetString("freeTimes", locString);
		locString = string.Empty;
		for (int i = 0; i < freeBonus.Count; i++)
		{
			locString += string.Empty + freeBonus[i];
			if (i < (freeBonus.Count - 1))
			{
				locString += " ";
			}
		}
		PlayerPrefs.SetString("freeBonus", locString);
		locString = string.Empty;
	}
	/// <summary>
	/// Appends the selection to the open lists with no time and no bonus, without looking for an
	/// existing entry, then saves and rebuilds.
	/// </summary>
	void unlockFreeLocation()
	{
		locCoords tempCoord = new locCoords();
		tempCoord.rLoc = currentLoc.rLoc;
		tempCoord.iLPos = currentLoc.iLPos;
		openLocs.Add(tempCoord);
		freeTimes.Add(0);
		freeBonus.Add(0);
		if (recordMapPrefs)
		{
			recordFreeLocs();
		}
		makeBoard();
	}
	/// <summary>
	/// Records a free-mode finish. currentWinTime is in whole seconds, so both sides are compared
	/// in tenths: 75.34 s gives 753 against 80 giving 800, which is a new best. A currentWinTime of
	/// 0 counts as no time yet. Saves regardless of recordMapPrefs.
	/// </summary>
	public void setLocationTime()
	{
		int newTime = Mathf.RoundToInt(StatsManager.Inst.runTime * 10f);
		int compareTime  = Mathf.RoundToInt(currentWinTime * 10f);		
		if (newTime < compareTime || currentWinTime == 0)
		{
			UIManager.Inst.useFreeBestMessage = true;
			for (int i = 0; i < openLocs.Count; i++)
			{
				if (currentLoc.rLoc == openLocs[i].rLoc && currentLoc.iLPos == openLocs[i].iLPos)
				{
					freeTimes[i] = newTime;
					if (PlayerManager.Inst.hasBriefcase || currentHasBonus) {
						freeBonus [i] = 1;
					} else {
						freeBonus [i] = 0;
					}
				}
			}
		}
		else
		{
			UIManager.Inst.useFreeFinishMessage = true;
		}
		recordFreeLocs();
		makeTowerTime();
	}
	/// <summary>
	/// Sets currentWinTime in whole seconds and the bonus flag for the selection, and shows the
	/// time as m:ss. It relies on currentState from the last drawHexes. Free mode shows an open
	/// tile's stored best; challenge mode shows a won tile's stored time or else a target.
	/// </summary>
	void makeTowerTime()
	{
		currentWinTime = 0;
		UIManager.Inst.hasBonus = false;
		if (GameFlowManager.Inst.freeMode)
		{
			if (currentState == hexState.open)
			{
				for (int i = 0; i < openLocs.Count; i++)
				{
					if (currentLoc.rLoc == openLocs[i].rLoc && currentLoc.iLPos == openLocs[i].iLPos)
					{
						// Stored tenths rounded to seconds, e.g. 753 gives 75.
						currentWinTime = Mathf.RoundToInt(freeTimes[i] / 10f);
						if (freeBonus [i] == 1) {
							UIManager.Inst.hasBonus = true;
						}
					}
				}	
			}
		}
		else if (currentState != hexState.won)
		{
			// Uses hexRandom as makeBoard left it: seeded from hexes[0] and past the name draws,
			// so the target repeats each time makeBoard shows the location. With Next's exclusive
			// upper bound, the range is maxWinTime − winTimeRange + 1 to maxWinTime.
			currentWinTime = GameFlowManager.Inst.maxWinTime - hexRandom.Next(0, GameFlowManager.Inst.winTimeRange);
			if (currentLoc.rLoc == 0 && currentLoc.iLPos == 0)
			{
				currentWinTime = GameFlowManager.Inst.maxWinTime;
			}
			if (GameFlowManager.Inst.timeOverride != 0)
			{
				currentWinTime = GameFlowManager.Inst.timeOverride;
			}
		}
		else
		{
			for (int i = 0; i < wonLocs.Count; i++)
			{
				if (currentLoc.rLoc == wonLocs[i].rLoc && currentLoc.iLPos == wonLocs[i].iLPos)
				{					
					currentWinTime = Mathf.RoundToInt(wonTimes[i] / 10f);
					if (wonBonus [i] == 1) {
						UIManager.Inst.hasBonus = true;
					}
				}
			}			
		}
		if (currentWinTime != 0)
		{
			// e.g. 125 gives 2:05.
			int minsEst = Mathf.FloorToInt(currentWinTime / 60);
			int secsEst = currentWinTime - (minsEst * 60);
			string secPad = string.Empty;
			if (secsEst < 10)
			{
				secPad = "0";
			}
			UIManager.Inst.towerTimeText.text = string.Empty + minsEst + ":" + secPad + secsEst + string.Empty;
		}
		else
		{
			UIManager.Inst.towerTimeText.text = string.Empty;
		}
	}
	/// <summary>
	/// Rebuilds the whole board around currentLoc. Order matters: tiles are placed before
	/// availability, and availability is set before drawHexes, which sets currentState and
	/// colliders. The name draws must also leave hexRandom where makeTowerTime expects it.
	/// </summary>
	void makeBoard()
	{
		if (currentLoc.rLoc == 0 && currentLoc.iLPos == 0)
		{
			firstTile = true;
		}
		else
		{
			firstTile = false;
		}
		madeLocs.Clear();
		makingLocs.Clear();
		// Breadth-first walk: each round adds every unseen neighbour of all locations so far.
		// After outgrowth rounds madeLocs holds exactly numHexes locations, with currentLoc first
		// and its six neighbours next in getSurroundLocs order.
		madeLocs.Add(currentLoc);
		for (int r = 0; r < outgrowth; r++)
		{
			for (int i = 0; i < madeLocs.Count; i++)
			{
				locationData[] surLocations = getSurroundLocs(madeLocs[i].rLoc, madeLocs[i].iLPos);
				for (int j = 0; j < 6; j++)
				{
					locCoords tempCoord = new locCoords();
					tempCoord.rLoc = surLocations[j].rLoc;
					tempCoord.iLPos = surLocations[j].iLPos;
					bool isDupe = false;
					for (int k = 0; k < madeLocs.Count; k++)
					{
						if (tempCoord.rLoc == madeLocs[k].rLoc && tempCoord.iLPos == madeLocs[k].iLPos)
						{
							isDupe = true;
						}
					}
					for (int k = 0; k < makingLocs.Count; k++)
					{
						if (tempCoord.rLoc == makingLocs[k].rLoc && tempCoord.iLPos == makingLocs[k].iLPos)
						{
							isDupe = true;
						}
					}
					if (!isDupe)
					{
						makingLocs.Add(tempCoord);
					}
				}
			}
			for (int i = 0; i < makingLocs.Count; i++)
			{
				madeLocs.Add(makingLocs[i]);
			}			
			makingLocs.Clear();			
		}				
		for (int i = 0; i < numHexes; i++)
		{
			makeLocation(i, madeLocs[i].rLoc, madeLocs[i].iLPos);
		}
		// Only tiles 0–6 are tested; outer tiles stay unavailable from makeLocation. In free mode
		// a tile is available when any neighbour on the board is open.
		if (GameFlowManager.Inst.freeMode)
		{
			for (int i = 0; i < 7; i++)
			{
				for (int j = 0; j < 6; j++)
				{	
					for (int k = 0; k < numHexes; k++)
					{						
						if (hexes[i].adjLocs[j].rLoc == hexes[k].radialLoc && 
							hexes[i].adjLocs[j].iLPos == hexes[k].inLinePos && hexes[k].state == hexState.open)
						{
							hexes[i].available = true;
						}
					}
				}
			}
		}
		else
		{
			// In challenge mode a tile is available when a neighbour is won, when it is the
			// origin, or when it borders the origin and openFirstTile is set.
			for (int i = 0; i < 7; i++)
			{
				for (int j = 0; j < 6; j++)
				{	
					for (int k = 0; k < numHexes; k++)
					{						
						//Next state are we available
						if ((hexes[i].adjLocs[j].rLoc == hexes[k].radialLoc && 
							hexes[i].adjLocs[j].iLPos == hexes[k].inLinePos && hexes[k].state == hexState.won) || 
							(hexes[i].radialLoc == 0 && hexes[i].inLinePos == 0) ||
							(hexes[i].adjLocs[j].rLoc == 0 && hexes[i].adjLocs[j].iLPos == 0 && openFirstTile)) 
						{
							hexes[i].available = true;
						}
					}
				}
			}
		}
		drawHexes();
		hexSrndMat.SetColor("_Color", hexes[0].cols[0]);
		// Resets the building colour that changeLocation faded.
		mapBuildingMat.SetColor("_Color", Color.white);
		makeHexSurround();
		// The centre always gets buildings; neighbours get them only when available, and otherwise
		// their sets are parked.
		makeHexBuildings(0);
		if (hexes[1].available)
		{
			makeHexBuildings(1);
		}
		else
		{
			discardHexBuildings(1);
		}
		if (hexes[2].available)
		{
			makeHexBuildings(2);
		}
		else
		{
			discardHexBuildings(2);
		}
		if (hexes[3].available)
		{
			makeHexBuildings(3);
		}
		else
		{
			discardHexBuildings(3);
		}
		if (hexes[4].available)
		{
			makeHexBuildings(4);
		}
		else
		{
			discardHexBuildings(4);
		}
		if (hexes[5].available)
		{
			makeHexBuildings(5);
		}
		else
		{
			discardHexBuildings(5);
		}
		if (hexes[6].available)
		{
			makeHexBuildings(6);
		}
		else
		{
			discardHexBuildings(6);
		}
		if (hexes[0].state == hexState.won)
		{
			peopleLotsP.SetActive(true);
		}
		else
		{
			peopleLotsP.SetActive(false);
		}
		camGoal = hexes [0].hexGO.GetComponent<hexID> ().centre;
		// Builds the name from a fresh generator seeded by the selection: a 20% chance of the
		// article, then one prefix. The syllable count starts at 2, drops by one on a 60% roll and
		// rises by one on a 40% roll, giving 1 at 36%, 2 at 48% and 3 at 16%. A suffix follows.
		hexRandom = new System.Random(hexes[0].locSeed);
		string placeName = string.Empty;
		int useArt = hexRandom.Next(0, 100);
		if (useArt < 20)
		{
			placeName += "The ";
		}
		int bName1Num = hexRandom.Next(0, bName1.Length);
		placeName += bName1[bName1Num];		
		int bName2Count = 2;
		int lose3tByChance = hexRandom.Next(0, 100);
		if (lose3tByChance < 60)
		{
			bName2Count--;
		}
		int getExtra2tByChance = hexRandom.Next(0, 100);
		if (getExtra2tByChance < 40)
		{
			bName2Count++;
		}
		for (int i = 0; i < bName2Count; i++)
		{
			int bName2Num = hexRandom.Next(0, bName2.Length);
			placeName += bName2[bName2Num];
		}		
		int bTypeNum = hexRandom.Next(0, bType.Length);
		placeName += bType[bTypeNum];
		currentName = placeName;
		UIManager.Inst.locationNameText.text = currentName;
		// Must follow the name draws, since its challenge target reads the generator's next value.
		makeTowerTime();
		madeBoard = true;
	}
	/// <summary>
	/// Builds a wall around hexes[0]: vertices 0–5 are its corners and 6–11 the same corners raised
	/// by surroundHeight. u steps by 1/6 around, with v at 0.02 at the bottom and 0.98 at the top.
	/// Each side is two triangles, (i, i+1, i+6) and (i+7, i+6, i+1), wrapping from corner 5 to 0.
	/// </summary>
	void makeHexSurround()
	{
		Mesh sideMesh = new Mesh();
		Vector3[] meshVerts = new Vector3[12];
		Vector2[] meshUVs = new Vector2[12];
		for (int i = 0; i < 6; i++)
		{
			meshVerts[i] =  hexes[0].verts[i];
			meshUVs[i] = new Vector2((1f / 6f) * i, 0.02f);
		}
		for (int i = 6; i < 12; i++)
		{
			meshVerts[i] = hexes[0].verts[i-6] + new Vector3(0f, surroundHeight, 0f);
			meshUVs[i] = new Vector2((1f / 6f) * (i - 6), 0.98f);
		}
		int[] meshTris = new int[36];
		meshTris[0] = 0;
		meshTris[1] = 1;
		meshTris[2] = 6;
		meshTris[3] = 7;
		meshTris[4] = 6;
		meshTris[5] = 1;
		meshTris[6] = 1;
		meshTris[7] = 2;
		meshTris[8] = 7;
		meshTris[9] = 8;
		meshTris[10] = 7;
		meshTris[11] = 2;
		meshTris[12] = 2;
		meshTris[13] = 3;
		meshTris[14] = 8;
		meshTris[15] = 9;
		meshTris[16] = 8;
		meshTris[17] = 3;
		meshTris[18] = 3;
		meshTris[19] = 4;
		meshTris[20] = 9;
		meshTris[21] = 10;
		meshTris[22] = 9;
		meshTris[23] = 4;
		meshTris[24] = 4;
		meshTris[25] = 5;
		meshTris[26] = 10;
		meshTris[27] = 11;
		meshTris[28] = 10;
		meshTris[29] = 5;
		meshTris[30] = 5;
		meshTris[31] = 0;
		meshTris[32] = 11;
		meshTris[33] = 6;
		meshTris[34] = 11;
		meshTris[35] = 0;
		sideMesh.Clear();
		sideMesh.vertices = meshVerts;
		sideMesh.triangles = meshTris;
		sideMesh.uv = meshUVs;
		sideMesh.RecalculateNormals();
		sideMesh.RecalculateBounds();
		// Destroys the previous mesh before replacing it, so repeated rebuilds do not accumulate
		// meshes.
		Destroy(hexSurround.GetComponent<MeshFilter>().sharedMesh);
		hexSurround.GetComponent<MeshFilter>().sharedMesh = sideMesh;
	}
	/// <summary>
	/// Maps a click to a tile through its hexID component. If the tile differs from the selection,
	/// it becomes the selection and is stored under lastFreeLoc or lastLoc in the pair format the
	/// readers parse. The board is then rebuilt and a sound chosen by the new currentState is
	/// played.
	/// </summary>
	void castInputRay()
	{
		mapCamRay = mapCamera.ScreenPointToRay(Input.mousePosition);
		if (Physics.Raycast(mapCamRay, out mapCamHit, mapCamera.farClipPlane, mapLayer))
		{
			if (mapCamHit.collider.gameObject.GetComponent<hexID>())
			{
				int rClick = mapCamHit.collider.gameObject.GetComponent<hexID>().hexID_rLoc;
				int ilClick = mapCamHit.collider.gameObject.GetComponent<hexID>().hexID_iLPos;
				if (rClick != currentLoc.rLoc || ilClick != currentLoc.iLPos)
				{
					// locCoords is a class, so these writes change the object currentLoc shares;
					// Update or an earlier click made that object currentFreeLoc or
					// currentChallLoc.
					currentLoc.rLoc = rClick;
					currentLoc.iLPos = ilClick;
					if (GameFlowManager.Inst.freeMode)
					{
						currentFreeLoc = currentLoc;
						string locString = string.Empty + currentFreeLoc.rLoc + " " + currentFreeLoc.iLPos;
						PlayerPrefs.SetString("lastFreeLoc", locString);
					}
					else
					{
						currentChallLoc = currentLoc;
						string locString = string.Empty + currentChallLoc.rLoc + " " + currentChallLoc.iLPos;
						PlayerPrefs.SetString("lastLoc", locString);
					}
					makeBoard();
					// The sound is picked after makeBoard because currentState is set during its
					// drawHexes.
					if (GameFlowManager.Inst.freeMode)
					{
						if (currentState == hexState.open)
						{
							AudioManager.Inst.playPrioritySound(24);//Beam
						}
						else
						{
							AudioManager.Inst.playPrioritySound(22);//Boop
						}
					}
					else
					{
						if (currentState == hexState.won)
						{
							AudioManager.Inst.playPrioritySound(24);//Beam
						}
						else if (currentState == hexState.lost)
						{
							AudioManager.Inst.playPrioritySound(23);//Lock
						}
						else
						{							
							AudioManager.Inst.playPrioritySound(22);//Boop
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Completes queued outcomes once no UI transition is running. Each action first fades hexes[0]
	/// over several frames with changeLocation and commits only when the fade ends.
	/// </summary>
	void checkPending()
	{
		if (!UIManager.Inst.transitionON && pendingWin)
		{
			if (!changeLocation())
			{
				winLocation();
				makeTowerTime();
				pendingWin = false;
			}
			// This and the printedStat resets run on every frame a win is pending, not only when
			// it commits.
			if (!openFirstTile)
			{
				openFirstTile = true;
			}
			UIManager.Inst.printedStat[1] = false;
			UIManager.Inst.printedStat[2] = false;
			UIManager.Inst.printedStat[3] = false;
			UIManager.Inst.printedStat[4] = false;
		}
		if (!UIManager.Inst.transitionON && pendingLoss)
		{
			// A tile already lost before the run needs no fade. Once first-tile attempts reach
			// firstFreeAttempts, openFirstTile is set and playingState reset to none. The next
			// frame then takes the fade branch, and loseLocation rebuilds the board with the
			// origin's neighbours open. Otherwise pendingLoss is cleared and the entry tempLoss
			// saved stands.
			if (playingState != hexState.lost)
			{
				if (!changeLocation())
				{
					loseLocation();
					pendingLoss = false;
				}
			}
			else
			{
				if (!openFirstTile && (StatsManager.Inst.firstTileAttempts >= GameFlowManager.Inst.firstFreeAttempts))
				{
					openFirstTile = true;
					playingState = hexState.none;
				}
				else
				{
					pendingLoss = false;
				}
			}
			UIManager.Inst.printedStat[1] = false;
			UIManager.Inst.printedStat[2] = false;
			UIManager.Inst.printedStat[3] = false;
			UIManager.Inst.printedStat[4] = false;
		}
		if (!UIManager.Inst.transitionON && pendingUnlock)
		{
			if (!changeLocation())
			{
				unlockFreeLocation();
				pendingUnlock = false;
			}
		}
	}
	/// <summary>
	/// Both intervals are timed from the last check, because the timer resets only there. E.g. with
	/// a check every 3 s and a 0.2 s blink, the blink shows at 3 s, hides at 3.2 s, and the next
	/// roll is at 6 s.
	/// </summary>
	void swapAnims()
	{
		blinkTimer += Time.deltaTime;
		if (blinkON)
		{
			if (blinkTimer > blinkTime)
			{
				blink.enabled = false;
				blinkON = false;
			}
		}
		else
		{			
			if (blinkTimer > blinkCheck)
			{
				blinkTimer = 0f;
				int chanceOfBlink = UnityEngine.Random.Range(0, 100);
				if (chanceOfBlink < blinkPercent)
				{
					blinkON = true;
					blink.enabled = true;
				}
			}
		}
	}
	/// <summary>
	/// Waits a frame for GameFlowManager.Inst, then acts on the game state. While launching it
	/// builds the board once; in the main menu it runs the map or the options preview. In play it
	/// starts the provisional loss of a challenge run.
	/// </summary>
	void Update()
	{
		if (!instActive)
		{
			if (GameFlowManager.Inst != null)
			{
				instActive = true;
			}
		}
		else
		{
			if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.launching)
			{
				// launched keeps the launch build to a single makeStats and makeBoard.
				if (!launched)
				{
					makeStats();
					makeBoard();
				}
				launched = true;
			}
			else if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.mainMenu)//Movement
			{
				// Runs before the camera branch, so pending outcomes advance even while options
				// are open.
				checkPending();
				if (UIManager.Inst.optionsON)
				{
					if (mapCamera.enabled)
					{
						mapCamera.enabled = false;
					}
					if (mapLight.enabled)
					{
						mapLight.enabled = false;
					}
					if (!menuPlayerCamera.enabled)
					{
						menuPlayerCamera.enabled = true;
					}
					if (!menuPlayerLight.enabled)
					{
						menuPlayerLight.enabled = true;
					}
					currentSpin += spinSpeed * Time.deltaTime;
					if (currentSpin > 360)
					{
						currentSpin -= 360;
					}
					menuPlayer.localEulerAngles = new Vector3 (0f, currentSpin, 0f);
					swapAnims ();
				}
				else
				{ 
					if (menuPlayerCamera.enabled)
					{
						menuPlayerCamera.enabled = false;
					}
					if (menuPlayerLight.enabled)
					{
						menuPlayerLight.enabled = false;
					}
					if (!mapLight.enabled)
					{
						mapLight.enabled = true;
					}
					// On the first map frame after the map camera was off, this reloads the mode's
					// selection and snaps the camera instead of gliding. Assigning currentLoc
					// makes it share its object with currentFreeLoc or currentChallLoc.
					if (!mapCamera.enabled)
					{
						if (GameFlowManager.Inst.freeMode)
						{
							currentLoc = currentFreeLoc;
						}
						else
						{	
							currentLoc = currentChallLoc;
						}
						makeBoard();
						mapCamera.enabled = true;
						mapCamXform.position = camGoal + baseCameraOffset;
						if (CameraManager.Inst.gameCamera.enabled)
						{
							CameraManager.Inst.gameCamera.enabled = false;
						}					
					}
					mapLightXform.localEulerAngles = new Vector3(50f, mapLightXform.localEulerAngles.y + (lightSpinSpeed * Time.deltaTime), 0f);
					// Clicks are ignored during a transition, a pending outcome or a zoom, so the
					// selection cannot change before checkPending commits against currentLoc.
					if (Input.GetMouseButtonDown(0) && !UIManager.Inst.transitionON && !pendingWin && !pendingLoss && !pendingUnlock && !zoomCam)
					{
						castInputRay();
					}				
					// Glides toward the selection unless zooming; zooming moves the camera along
					// its own forward axis instead.
					if (!zoomCam && mapCamXform.position != camGoal + baseCameraOffset)
					{
						mapCamXform.position = Vector3.MoveTowards(mapCamXform.position, camGoal + baseCameraOffset, cameraMoveSpeed * Time.deltaTime);
					}
					else if (zoomCam)
					{
						mapCamXform.Translate(0f, 0f, zoomSpeed * Time.deltaTime);
					}
				}
			}
			else if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing)
			{
				if (menuPlayerCamera.enabled)
				{
					menuPlayerCamera.enabled = false;
				}
				if (menuPlayerLight.enabled)
				{
					menuPlayerLight.enabled = false;
				}
				// initialLoss limits tempLoss to one call per run; winLocation, loseLocation and
				// setHexColour clear it.
				if (!GameFlowManager.Inst.freeMode && !initialLoss)
				{
					tempLoss();
				}
			}
		}
	}
	/// <summary>
	/// Tile states: none, won and lost in challenge mode; none and open in free mode.
	/// </summary>
	public enum hexState
	{
		none,
		won, 
		lost,
		open
	};
	/// <summary>
	/// Ring index and position along the ring: ring r holds 6·r positions, and ring 0 holds only
	/// position 0. It is a reference type, so assignments share one object.
	/// </summary>
	[System.Serializable]
	public class locCoords
	{
		public int rLoc;
		public int iLPos;
	}
}
