/*
 * Tracks lifetime gameplay statistics in a single MonoBehaviour singleton. It folds each finished
 * run's per-run counters into totals, records and running averages, saves everything as one
 * space-separated integer string under the PlayerPrefs key "stats", and formats values as
 * label/value pairs for display. Awake publishes the instance, seeds record fields with extreme
 * sentinels and builds the pool of display indices. Update waits until GameFlowManager reaches the
 * launching state, then loads the saved string once. gameWrapup reads the public run fields,
 * updates the aggregates and saves immediately. saveStats and loadStats share one positional
 * layout in which scaled floats become integers and -1 means "no value", so their field order must
 * stay in step.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class StatsManager : MonoBehaviour {

	/// <summary>
	/// Singleton reference assigned in Awake; other code reaches the manager only through this, so
	/// a second instance's Awake would replace it.
	/// </summary>
	public static StatsManager	Inst;

	/// <summary>
	/// Set to true by Update on every frame spent in the launching state after the first load; it
	/// is what stops loadStats from running more than once.
	/// </summary>
	public bool launched;
	/// <summary>
	/// Inspector switch: while set, the next Update writes the current values to PlayerPrefs and
	/// then clears the flag.
	/// </summary>
	public bool overwrite;
	/// <summary>
	/// Checked only in Awake, which deletes the saved key before Update's later load, so loadStats
	/// then finds nothing and reports hasStats as false.
	/// </summary>
	public bool clearStats;
	
	/// <summary>
	/// Scale factor for storing times as integers: saving multiplies and rounds, loading divides.
	/// With a value of 10, 12.34 seconds is saved as 123 and loaded back as 12.3, so precision is
	/// 1/timeRounding.
	/// </summary>
	public float timeRounding;
	/// <summary>
	/// Same scaling as timeRounding but for distances. With 100, a climb of 3.456 is saved as 346
	/// and reloads as 3.46.
	/// </summary>
	public float distanceRounding;
	public float bestWinTime;					// Reward Panel
	/// <summary>
	/// Read by getTopStat in the same tenths-of-a-second form as bestWinTime.
	/// </summary>
	public float averageWinTime;				// Reward Panel
	/// <summary>
	/// Gates the time and percentage entries in getTopStat; while it is 0, those show as empty or
	/// "0%".
	/// </summary>
	public int blocksWon;						// Reward Panel
	public int blocksLost;
	/// <summary>
	/// Denominator of the liberated percentage in getTopStat, and the value shown for blocks
	/// attempted.
	/// </summary>
	public int totalBlocks;						// Reward Panel
	/// <summary>
	/// Inserted between each group of three digits by addNumSeperator.
	/// </summary>
	public string seperator;

	/// <summary>
	/// Size of the display pool; it must equal the count of cases 0..60 in getDisplayStat so that
	/// each index drawn has a case.
	/// </summary>
	int					numStats = 61; 			// the number of engagement stats
	/// <summary>
	/// Number of tokens in the saved string (positions 0..73). loadStats pads shorter strings with
	/// -1 up to this length and drops any tokens beyond it.
	/// </summary>
	int					numFileStats = 74;		// the number of stats that can be saved/loaded

	[Header("Games")]
	[Space(10)]
	public int gamesStarted;
	/// <summary>
	/// Incremented at the start of gameWrapup. It is the divisor for the per-run running averages,
	/// so the first run's value becomes the average directly.
	/// </summary>
	public int gamesPlayed;
	public int gamesFinished;
	/// <summary>
	/// gameWrapup only decrements this, paired with the gamesFinished increment for end states
	/// other than 2 and 3; the matching increment is not made here.
	/// </summary>
	public int gamesAbandoned;
	public int gamesWon;
	public int gamesLost;
	/// <summary>
	/// Shown by getDisplayStat as a percentage of gamesStarted, as are launches, gamesFinished and
	/// gamesAbandoned.
	/// </summary>
	public int redos;
	public int launches;

	/// <summary>
	/// Saved at position 69. On load, once it reaches GameFlowManager.Inst.firstFreeAttempts,
	/// MapManager's openFirstTile is set.
	/// </summary>
	public int firstTileAttempts;
	/// <summary>
	/// These three flags are saved as 1 or 0 at positions 70 to 72; on load any non-zero value
	/// reads back as true.
	/// </summary>
	public bool firstGo;
	public bool firstBonus;
	public bool firstOxygen;

	[Header("Totals")]
	[Space(10)]
	public float playedTime;
	public int grabs;
	public int heavyImpacts;
	public int jumps;
	public int unconsciousness;
	public int bonusCollected;
	public int bonusUsed;
	public int grabbedPlatforms;
	public int ungrabbedPlatforms;
	/// <summary>
	/// Only grows when a run reports runUnconTime above zero; unconsciousness counts those runs.
	/// </summary>
	public float totalUnconsciousTime;
	public float distanceClimbed;
	public float distanceFallen;
	public float distanceHorizontal;
	/// <summary>
	/// distanceLeft and distanceRight total the per-run sideways distances; numRights and numLefts
	/// count moves and feed the left/right percentages.
	/// </summary>
	public float distanceLeft;
	public float distanceRight;
	public int numRights;
	public int numLefts;

	[Space(10)]
	[Header("Game Won")]
	public int leastJumpsWin;
	public int mostJumpsWin;
	/// <summary>
	/// Integer running mean, rounded after each win, so it drifts by rounding rather than holding
	/// an exact mean.
	/// </summary>
	public int avgJumpsWin;
	/// <summary>
	/// Victory margins are the time left on the win clock, taken from runRemainingTime. Timed-out
	/// wins count as 0.
	/// </summary>
	public float smallestWinMargin;
	public float largestWinMargin;
	/// <summary>
	/// Running mean over gamesWon; only updated outside free mode, yet it is still divided by all
	/// wins.
	/// </summary>
	public float averageWinMargin;
	public int leastOxygenWin;
	public int mostOxygenWin;
	public float longestFallWin;
	public float shortestFallWin;
	public float averageFallWin;
	/// <summary>
	/// Sum of runTime over wins, saved at position 36.
	/// </summary>
	public float totalWinTime;
	public int timeEndWins;

	[Header("Game Lost")]
	[Space(10)]
	public float avgLossTime;
	public float quickestLossTime;
	public int leastJumpsLoss;
	public int mostJumpsLoss;
	public int avgJumpsLoss;
	public float longestFallLoss;
	public float totalLossTime;
	/// <summary>
	/// Runs that ended in a loss with no timeout and no unconscious time. A timed-out loss with
	/// unconscious time counts in both gamesLostEndTime and gamesLostUnconscious, so the three need
	/// not sum to gamesLost.
	/// </summary>
	public int gamesLostFalling;
	public int gamesLostUnconscious;
	public int gamesLostEndTime;

	[Header("Records")]
	[Space(10)]
	public int mostSinglePlatform;
	public float highestLeap;
	public float longestAirTime;
	public float longestOrbitalLeap;
	public int mostBonusUsedInOneJump;
	public int mostBonusCollected;
	public int mostBonusUsed;
	public float longestFall;
	public float longestUnconsciousTime;
	public float shortestUnconsciousTime;
	public float mostDistanceClimbed;
	public float avgDistanceClimbed;
	public float mostDistanceFallen;
	public float avgDistanceFallen;
	public float mostDistanceHorizontal;
	public float avgDistanceHorizontal;
	public float longestIdleTime;
	/// <summary>
	/// Mean percentage of run time spent idle, rounded to a whole number after each run and shown
	/// with a "%" suffix rather than as a time.
	/// </summary>
	public float averageIdleTime;
	/// <summary>
	/// Running mean of each run's runAvgIdleTime, shown as a time.
	/// </summary>
	public float averageSingleIdleTime;
	/// <summary>
	/// Like averageIdleTime, a whole-number percentage, here of time spent in the air.
	/// </summary>
	public float averageAirTime;
	public float averageSingleAirTime;

	[Space(10)]
	[Header("Stats LastRun")]
	public float runTime;
	/// <summary>
	/// Set by gameWrapup outside free mode to currentWinTime minus runTime, and forced to 0 for a
	/// win that timed out.
	/// </summary>
	public float runRemainingTime;
	public int runGrabs;
	public int runJumps;
	public int runHeavyImpacts;
	public int runBonusCollected;
	public int runBonusUsed;
	/// <summary>
	/// Largest count of bonuses used in a single jump during the run.
	/// </summary>
	public int runMostBonusUsed;
	public float runUnconTime;
	/// <summary>
	/// Oxygen left at the end of the run; only read for wins.
	/// </summary>
	public int runEndOxygenLevel;
	public float runIdleTime;
	public float runMaxIdleTime;
	public float runAvgIdleTime;
	public float runAirTime;
	public float runMaxAirTime;
	public float runAvgAirTime;
	public float runDistanceClimbed;
	public float runMaxClimbDist;
	public float runDistanceFallen;
	public float runMaxFallDist;
	public float runDistanceHorizontal;
	public float runMaxHorizontalDist;
	public float runDistanceLeft;
	public float runDistanceRight;
	public int runTimesLeft;
	public int runTimesRight;
	public int runUngrabbedPlatforms; 
	public int runGrabbedPlatforms;
	public int runMostSinglePlatform;
	/// <summary>
	/// Marks a run that ended by time running out. It decides timeEndWins, gamesLostEndTime, and
	/// the falling-loss test.
	/// </summary>
	public bool runTimeEnd;

	/// <summary>
	/// When one of these flags is set, gameWrapup leaves the matching aggregates untouched for that
	/// run. gamesPlayed still increments, and those averages still divide by it.
	/// </summary>
	public bool 				noStatForIdleTimes;
	public bool 				noStatForAirTimes;
	public bool 				noStatForClimbDists;
	public bool 				noStatForFallDists;
	public bool 				noStatForPlatformGrabs;

	/// <summary>
	/// Becomes true on the first Update in which GameFlowManager.Inst exists. The launching-state
	/// check only runs on later frames, so it never dereferences a missing instance.
	/// </summary>
	bool						instActive; 		// if the manager is active
	
	/// <summary>
	/// Display indices not yet shown in the current cycle. getDisplayStat removes one per draw, so
	/// entries come without repeats until the pool refills.
	/// </summary>
	List<int>					statShuffle;

	/// <summary>
	/// Startup order matters: the instance is published first, and sentinels are set before any
	/// load. Saved fields marked -1 therefore keep their sentinels, and the display pool exists
	/// before the first getDisplayStat.
	/// </summary>
	void Awake() {
		
		Inst = this;
		
		baseStats ();
		
		// for testing
		if (clearStats) {
			// Runs before Update's loadStats, so the wipe takes effect on this launch.
			PlayerPrefs.DeleteKey("stats");
		}
		
		shuffleStats ();
	}
	

	/// <summary>
	/// Seeds every min record with int.MaxValue or Infinity and every max record with int.MinValue
	/// or NegativeInfinity. Totals, counts and averages keep their field defaults. The sentinel
	/// checks in saveStats and getDisplayStat rely on exactly these values.
	/// </summary>
	void baseStats() { // inits or resets the stat variables
		
		leastJumpsWin = int.MaxValue;
		mostJumpsWin = int.MinValue;
		smallestWinMargin = Mathf.Infinity;
		largestWinMargin = Mathf.NegativeInfinity;
		leastOxygenWin = int.MaxValue;
		mostOxygenWin = int.MinValue;
		longestFallWin = Mathf.NegativeInfinity;
		shortestFallWin = Mathf.Infinity;
		quickestLossTime = Mathf.Infinity;
		leastJumpsLoss = int.MaxValue;
		mostJumpsLoss = int.MinValue;
		longestFallLoss = Mathf.NegativeInfinity;
		mostSinglePlatform = int.MinValue;
		highestLeap = Mathf.NegativeInfinity;
		longestAirTime = Mathf.NegativeInfinity;
		longestOrbitalLeap = Mathf.NegativeInfinity;
		mostBonusUsedInOneJump = int.MinValue;
		mostBonusCollected = int.MinValue;
		mostBonusUsed = int.MinValue;
		longestFall= Mathf.NegativeInfinity;
		longestUnconsciousTime = Mathf.NegativeInfinity;
		shortestUnconsciousTime = Mathf.Infinity;
		mostDistanceClimbed = Mathf.NegativeInfinity;
		mostDistanceFallen = Mathf.NegativeInfinity;
		mostDistanceHorizontal = Mathf.NegativeInfinity;
		longestIdleTime = Mathf.NegativeInfinity;
	}
	
	/// <summary>
	/// Reads the saved string, pads or trims it to numFileStats tokens, then assigns each token to
	/// its field by position. Scaled values are divided back by their rounding factor. It
	/// dereferences UIManager, GameFlowManager, MapManager and PlayerManager instances, and
	/// int.Parse throws if a token is not an integer.
	/// </summary>
	void loadStats() {

		if (PlayerPrefs.HasKey("stats")) {

			UIManager.Inst.hasStats = true;

			// saveStats writes no trailing space after the last field, so splitting on spaces
			// yields exactly one token per field.
			string[] thisStats = PlayerPrefs.GetString ("stats").Split (' ');

			// we can add default stats if new variables need to be added at a later date
			if (thisStats.Length != numFileStats) {
				
				// A string saved with fewer fields is brought up to the current length. For
				// example, 70 tokens keep positions 0..69 and get "-1" at 70..73, so those fields
				// keep their current values.
				string[] origStats = new string[thisStats.Length];
				
				// for each stat, save it
				for (int r = 0; r < thisStats.Length; r++) {
					origStats[r] = thisStats[r];
				}
				
				thisStats = new string[numFileStats];
				
				// for each stat, save it
				for (int r = 0; r < numFileStats; r++) {
					
					if (r < origStats.Length) {
						thisStats[r] = origStats[r];
					}
					else {
						thisStats[r] = "-1";
					}
				}
				
			}

			for (int i = 0; i < thisStats.Length; i++) {
				
				// Every token is parsed as an int, including scaled floats and the 1/0 flags.
				int thisNum = int.Parse(thisStats[i]);

				// -1 means "not set", so the field keeps whatever baseStats or the defaults gave
				// it. A genuine value of -1 is also treated as unset.
				if (thisNum != -1) {

					switch (i) {
						
					case 0:
						gamesStarted = thisNum;
						break;
						
					case 1:
						gamesPlayed = thisNum;
						break;
						
					case 2:
						gamesFinished = thisNum;
						break;
						
					case 3:
						gamesAbandoned = thisNum;
						break;
						
					case 4:
						gamesWon = thisNum;
						break;		
						
					case 5:
						gamesLost = thisNum;
						break;			
						
					case 6:
						redos = thisNum;
						break;
						
					case 7:
						launches = thisNum;
						break;
						
					case 8:
						// Undoes the save-time scaling; with timeRounding 10, a stored 12345
						// becomes 1234.5 seconds.
						playedTime = (thisNum * 1f) / timeRounding;
						break;
						
					case 9:
						grabs = thisNum;
						break;
						
					case 10:
						heavyImpacts = thisNum;
						break;

					case 11:
						jumps = thisNum;
						break;
						
					case 12:
						unconsciousness = thisNum;
						break;
						
					case 13:
						bonusCollected = thisNum;
						break;
						
					case 14:
						bonusUsed = thisNum;
						break;
						
					case 15:
						grabbedPlatforms = thisNum;
						break;
						
					case 16:
						ungrabbedPlatforms = thisNum;
						break;
						
					case 17:
						totalUnconsciousTime = (thisNum * 1f) / timeRounding;
						break;
						
					case 18:
						distanceClimbed = (thisNum * 1f) / distanceRounding;
						break;
						
					case 19:
						distanceFallen = (thisNum * 1f) / distanceRounding;
						break;
						
					case 20:
						distanceHorizontal = (thisNum * 1f) / distanceRounding;
						break;
						
					case 21:
						distanceLeft = (thisNum * 1f) / distanceRounding;
						break;
						
					case 22:
						distanceRight = (thisNum * 1f) / distanceRounding;
						break;
						
					case 23:
						numRights = thisNum;
						break;
						
					case 24:
						numLefts = thisNum;
						break;
						
					case 25:
						leastJumpsWin = thisNum;
						break;
						
					case 26:
						mostJumpsWin = thisNum;
						break;
						
					case 27:
						avgJumpsWin = thisNum;
						break;
						
					case 28:
						smallestWinMargin = (thisNum * 1f) / timeRounding;
						break;
						
					case 29:
						largestWinMargin = (thisNum * 1f) / timeRounding;
						break;
						
					case 30:
						averageWinMargin = (thisNum * 1f) / timeRounding;
						break;
						
					case 31:
						leastOxygenWin = thisNum;
						break;
						
					case 32:
						mostOxygenWin = thisNum;
						break;
						
					case 33:
						longestFallWin = (thisNum * 1f) / distanceRounding;
						break;
						
					case 34:
						shortestFallWin = (thisNum * 1f) / distanceRounding;
						break;
						
					case 35:
						averageFallWin = (thisNum * 1f) / distanceRounding;
						break;
						
					case 36:
						totalWinTime = (thisNum * 1f) / timeRounding;
						break;
						
					case 37:
						timeEndWins = thisNum;
						break;

					case 38:
						avgLossTime = (thisNum * 1f) / timeRounding;
						break;
						
					case 39:
						quickestLossTime = (thisNum * 1f) / timeRounding;
						break;
						
					case 40:
						leastJumpsLoss = thisNum;
						break;
						
					case 41:
						mostJumpsLoss = thisNum;
						break;
						
					case 42:
						avgJumpsLoss = thisNum;
						break;
						
					case 43:
						longestFallLoss = (thisNum * 1f) / distanceRounding;
						break;
						
					case 44:
						totalLossTime = (thisNum * 1f) / timeRounding;
						break;
						
					case 45:
						gamesLostFalling = thisNum;
						break;
						
					case 46:
						gamesLostUnconscious = thisNum;
						break;
						
					case 47:
						gamesLostEndTime = thisNum;
						break;
						
					case 48:
						mostSinglePlatform = thisNum;
						break;
						
					case 49:
						highestLeap = (thisNum * 1f) / distanceRounding;
						break;
						
					case 50:
						longestAirTime = (thisNum * 1f) / timeRounding;
						break;
						
					case 51:
						longestOrbitalLeap = (thisNum * 1f) / distanceRounding;
						break;
						
					case 52:
						mostBonusUsedInOneJump = thisNum;
						break;
						
					case 53:
						mostBonusCollected = thisNum;
						break;
						
					case 54:
						mostBonusUsed = thisNum;
						break;
						
					case 55:
						longestFall = (thisNum * 1f) / distanceRounding;
						break;
						
					case 56:
						longestUnconsciousTime = (thisNum * 1f) / timeRounding;
						break;
						
					case 57:
						shortestUnconsciousTime = (thisNum * 1f) / timeRounding;
						break;
						
					case 58:
						mostDistanceClimbed = (thisNum * 1f) / distanceRounding;
						break;
						
					case 59:
						avgDistanceClimbed = (thisNum * 1f) / distanceRounding;
						break;
						
					case 60:
						mostDistanceFallen = (thisNum * 1f) / distanceRounding;
						break;
						
					case 61:
						avgDistanceFallen = (thisNum * 1f) / distanceRounding;
						break;
						
					case 62:
						mostDistanceHorizontal = (thisNum * 1f) / distanceRounding;
						break;
						
					case 63:
						avgDistanceHorizontal = (thisNum * 1f) / distanceRounding;
						break;
						
					case 64:
						longestIdleTime = (thisNum * 1f) / timeRounding;
						break;
						
					case 65:
						averageIdleTime = (thisNum * 1f) / timeRounding;
						break;
						
					case 66:
						averageSingleIdleTime = (thisNum * 1f) / timeRounding;
						break;
						
					case 67:
						averageAirTime = (thisNum * 1f) / timeRounding;
						break;
						
					case 68:
						averageSingleAirTime = (thisNum * 1f) / timeRounding;
						break;

					case 69:
						firstTileAttempts = thisNum;
						// Makes the first map tile open on load once the player has used up the
						// free attempts.
						if (firstTileAttempts >= GameFlowManager.Inst.firstFreeAttempts) {
							MapManager.Inst.openFirstTile = true;
						}		
						break;

					case 70:
						// Any non-zero token reads as true, matching the "1"/"0" written by
						// saveStats.
						if (thisNum == 0) {
							firstGo = false;
						}
						else {
							firstGo = true;
						}
						break;

					case 71:
						if (thisNum == 0) {
							firstBonus = false;
						}
						else {
							firstBonus = true;
						}
						break;

					case 72:
						if (thisNum == 0) {
							firstOxygen = false;
						}
						else {
							firstOxygen = true;
						}
						break;

					case 73:
						// The bonus jump count lives on PlayerManager, not on this class, but
						// travels in this save string at the last position.
						PlayerManager.Inst.bonusJumps = thisNum;
						break;
					}
				}
			}
		}
		else {
			// With no saved key, the fields keep the values set in Awake and the UI is told there
			// are no stats.
			UIManager.Inst.hasStats = false;
		}
	}

	/// <summary>
	/// Builds the save string in the exact positional order loadStats reads, ending with the field
	/// at position 73. Win, loss and unconsciousness blocks are replaced by fixed runs of "-1" when
	/// they have no data. Those run lengths (13, 10, 2) must equal the field counts they stand for,
	/// or every later position shifts.
	/// </summary>
	void saveStats() {
		
		// go through each stat var and write a -1 if nothing has been set
		string theStats = string.Empty;
		// Positions 0 to 24 are written unconditionally, because counts and totals have no
		// sentinel.
		theStats += gamesStarted + " ";
		theStats += gamesPlayed + " ";
		theStats += gamesFinished + " ";
		theStats += gamesAbandoned + " ";
		theStats += gamesWon + " ";
		theStats += gamesLost + " ";
		theStats += redos + " ";
		theStats += launches + " ";
		// Floats are scaled and rounded to ints so the whole string stays integer tokens;
		// loadStats divides back.
		theStats += Mathf.RoundToInt(playedTime * timeRounding) + " ";
		theStats += grabs + " ";
		theStats += heavyImpacts + " ";
		theStats += jumps + " ";
		theStats += unconsciousness + " ";
		theStats += bonusCollected + " ";
		theStats += bonusUsed + " ";
		theStats += grabbedPlatforms + " ";
		theStats += ungrabbedPlatforms + " ";
		theStats += Mathf.RoundToInt(totalUnconsciousTime * timeRounding) + " ";
		theStats += Mathf.RoundToInt(distanceClimbed * distanceRounding) + " ";
		theStats += Mathf.RoundToInt(distanceFallen * distanceRounding) + " ";
		theStats += Mathf.RoundToInt(distanceHorizontal * distanceRounding) + " ";
		theStats += Mathf.RoundToInt(distanceLeft * distanceRounding) + " ";
		theStats += Mathf.RoundToInt(distanceRight * distanceRounding) + " ";
		theStats += numRights + " ";
		theStats += numLefts + " ";
		
		// With no wins, positions 25 to 37 all become -1 even if some fields hold values, because
		// the else branch writes 13 markers.
		if (gamesWon > 0) {

			if (leastJumpsWin != int.MaxValue) {
				theStats += leastJumpsWin + " ";
			} 
			else {
				theStats += "-1 ";
			}

			if (mostJumpsWin != int.MinValue) {
				theStats += mostJumpsWin + " ";
			} 
			else {
				theStats += "-1 ";
			}

			// Averages have no sentinel; they start at 0, so they are written as they are.
			theStats += avgJumpsWin + " ";

			if (smallestWinMargin != Mathf.Infinity) {
				theStats += Mathf.RoundToInt(smallestWinMargin * timeRounding) + " ";
			}
			else {
				theStats += "-1 ";
			}

			if (largestWinMargin != Mathf.NegativeInfinity) {
				theStats += Mathf.RoundToInt(largestWinMargin * timeRounding) + " ";
			}
			else {
				theStats += "-1 ";
			}

			theStats += Mathf.RoundToInt(averageWinMargin * timeRounding) + " ";

			if (leastOxygenWin != int.MaxValue) {
				theStats += leastOxygenWin + " ";
			} 
			else {
				theStats += "-1 ";
			}

			if (mostOxygenWin != int.MinValue) {
				theStats += mostOxygenWin + " ";
			} 
			else {
				theStats += "-1 ";
			}

			if (longestFallWin != Mathf.NegativeInfinity) {
				theStats += Mathf.RoundToInt(longestFallWin * distanceRounding) + " ";
			}
			else {
				theStats += "-1 ";
			}

			if (shortestFallWin != Mathf.Infinity) {
				theStats += Mathf.RoundToInt(shortestFallWin * distanceRounding) + " ";
			}
			else {
				theStats += "-1 ";
			}

			theStats += Mathf.RoundToInt(averageFallWin * distanceRounding) + " ";
			theStats += Mathf.RoundToInt(totalWinTime * timeRounding) + " ";
			theStats += timeEndWins + " ";
			
		}
		else {
			// Thirteen markers, one for each field in the win block above.
			for (int r=0; r<13; r++) {
				theStats += "-1 ";
			}
		}
		
		if (gamesLost > 0) {
			
			theStats += Mathf.RoundToInt(avgLossTime * timeRounding) + " ";

			if (quickestLossTime != Mathf.Infinity) {
				theStats += Mathf.RoundToInt(quickestLossTime * timeRounding) + " ";
			}
			else {
				theStats += "-1 ";
			}

			if (leastJumpsLoss != int.MaxValue) {
				theStats += leastJumpsLoss + " ";
			} 
			else {
				theStats += "-1 ";
			}

			if (mostJumpsLoss != int.MinValue) {
				theStats += mostJumpsLoss + " ";
			} 
			else {
				theStats += "-1 ";
			}

			theStats += avgJumpsLoss + " ";

			if (longestFallLoss != Mathf.NegativeInfinity) {
				theStats += Mathf.RoundToInt(longestFallLoss * distanceRounding) + " ";
			}
			else {
				theStats += "-1 ";
			}

			theStats += Mathf.RoundToInt(totalLossTime * timeRounding) + " ";
			theStats += gamesLostFalling + " ";
			theStats += gamesLostUnconscious + " ";
			theStats += gamesLostEndTime + " ";

		}
		else {
			// Ten markers, one for each field in the loss block (positions 38 to 47).
			for (int r=0; r<10; r++) {
				theStats += "-1 ";
			}
		}

		if (mostSinglePlatform != int.MinValue) {
			theStats += mostSinglePlatform + " ";
		}
		else {
			theStats += "-1 ";
		}

		if (highestLeap != Mathf.NegativeInfinity) {
			theStats += Mathf.RoundToInt(highestLeap * distanceRounding) + " ";
		}
		else {
			theStats += "-1 ";
		}

		if (longestAirTime != Mathf.NegativeInfinity) {
			theStats += Mathf.RoundToInt(longestAirTime * timeRounding) + " ";
		}
		else {
			theStats += "-1 ";
		}

		if (longestOrbitalLeap != Mathf.NegativeInfinity) {
			theStats += Mathf.RoundToInt(longestOrbitalLeap * distanceRounding) + " ";
		}
		else {
			theStats += "-1 ";
		}

		if (mostBonusUsedInOneJump != int.MinValue) {
			theStats += mostBonusUsedInOneJump + " ";
		}
		else {
			theStats += "-1 ";
		}

		if (mostBonusCollected != int.MinValue) {
			theStats += mostBonusCollected + " ";
		}
		else {
			theStats += "-1 ";
		}

		if (mostBonusUsed != int.MinValue) {
			theStats += mostBonusUsed + " ";
		}
		else {
			theStats += "-1 ";
		}

		if (longestFall != Mathf.NegativeInfinity) {
			theStats += Mathf.RoundToInt(longestFall * distanceRounding) + " ";
		}
		else {
			theStats += "-1 ";
		}

		// Unconscious-time records (positions 56 and 57) are only written once at least one run
		// had unconscious time.
		if (unconsciousness > 0) {

			if (longestUnconsciousTime != Mathf.NegativeInfinity) {
				theStats += Mathf.RoundToInt(longestUnconsciousTime * timeRounding) + " ";
			}
			else {
				theStats += "-1 ";
			}

			if (shortestUnconsciousTime != Mathf.Infinity) {
				theStats += Mathf.RoundToInt(shortestUnconsciousTime * timeRounding) + " ";
			}
			else {
				theStats += "-1 ";
			}

		}
		else {
			// Two markers, one for each of the two unconscious records.
			for (int r=0; r<2; r++) {
				theStats += "-1 ";
			}
		}

		if (mostDistanceClimbed != Mathf.NegativeInfinity) {
			theStats += Mathf.RoundToInt(mostDistanceClimbed * distanceRounding) + " ";
		}
		else {
			theStats += "-1 ";
		}

		theStats += Mathf.RoundToInt(avgDistanceClimbed * distanceRounding) + " ";

		if (mostDistanceFallen != Mathf.NegativeInfinity) {
			theStats += Mathf.RoundToInt(mostDistanceFallen * distanceRounding) + " ";
		}
		else {
			theStats += "-1 ";
		}

		theStats += Mathf.RoundToInt(avgDistanceFallen * distanceRounding) + " ";

		if (mostDistanceHorizontal != Mathf.NegativeInfinity) {
			theStats += Mathf.RoundToInt(mostDistanceHorizontal * distanceRounding) + " ";
		}
		else {
			theStats += "-1 ";
		}

		theStats += Mathf.RoundToInt(avgDistanceHorizontal * distanceRounding) + " ";

		if (longestIdleTime != Mathf.NegativeInfinity) {
			theStats += Mathf.RoundToInt(longestIdleTime * timeRounding) + " ";
		}
		else {
			theStats += "-1 ";
		}

		theStats += Mathf.RoundToInt(averageIdleTime * timeRounding) + " ";
		theStats += Mathf.RoundToInt(averageSingleIdleTime * timeRounding) + " ";
		theStats += Mathf.RoundToInt(averageAirTime * timeRounding) + " ";
		theStats += Mathf.RoundToInt(averageSingleAirTime * timeRounding) + " ";

		// Positions 69 to 72: first-tile attempts, then the three first-time flags as 1 or 0.
		theStats += firstTileAttempts + " ";

		if (firstGo) {
			theStats += "1 ";
		}
		else {
			theStats += "0 ";
		}
		
		// firstBonus
		if (firstBonus) {
			theStats += "1 ";
		}
		else {
			theStats += "0 ";
		}
		
		// firstOxygen
		if (firstOxygen) {
			theStats += "1 ";
		}
		else {
			theStats += "0 ";
		}

		// Last field; it is appended with no trailing space so the split in loadStats gives
		// exactly numFileStats tokens.
		theStats += PlayerManager.Inst.bonusJumps + string.Empty;

		// Overwrites the whole saved string each time; the previous contents are not merged.
		PlayerPrefs.SetString ("stats", theStats);

		UIManager.Inst.hasStats = true;

	}
	

	/// <summary>
	/// Formats seconds as an optional hours part, an optional minutes part, then seconds and
	/// tenths. Minutes and seconds are zero-padded only when a larger unit precedes them. For
	/// example, 3725.26 gives 37253 tenths: 1 hour, 2 minutes, 5 seconds and 3 tenths, shown as
	/// "1h02m05.3s". 7.26 gives "7.3s".
	/// </summary>
	string convertTime(float thisTime) {
		
		// Whole tenths first: a float such as 5.7 is held as 5.6999998, which would floor to 5.6.
		int allTenths = Mathf.RoundToInt(thisTime * 10);
		// Integer division breaks the tenths down: 36000 tenths per hour, 600 per minute, 10 per
		// second.
		int theseHours = allTenths / 36000;
		int theseMins = (allTenths / 600) % 60;
		int theseSecs = (allTenths / 10) % 60;
		int theseTenths = allTenths % 10;
		
		string timeString = string.Empty;
		string minsString = string.Empty + theseMins;
		string secsString = string.Empty + theseSecs;
		
		if (theseHours > 0) {
			timeString += theseHours + "h";
			if (theseMins < 10) {
				minsString = "0" + theseMins;
			}
		}
		
		if (theseMins > 0 || theseHours > 0) {
			timeString += minsString + "m";
			if (theseSecs < 10) {
				secsString = "0" + theseSecs;
			}
		}
		
		// Seconds and tenths always appear, even when zero, such as "0.0s".
		timeString += secsString + "." + theseTenths + "s";
		
		return timeString;
	}
	
	
	/// <summary>
	/// Rounds a distance to a precision that depends on its size, then adds an "M" suffix. 12345.6
	/// shows as "12346M", 1234.56 as "1234.6M", and 12.3456 as "12.35M". Default float formatting
	/// drops trailing zeros, so 3.10 shows as "3.1M".
	/// </summary>
	string convertDist(float thisDist) {
		
		float outputDist = 0f;
		
		if (thisDist >= 10000f) {
			outputDist = Mathf.RoundToInt(thisDist);
		} else if (thisDist >= 1000f) {
			outputDist = Mathf.RoundToInt(thisDist * 10) / 10f;
		} else {
			outputDist = Mathf.RoundToInt(thisDist * 100) / 100f;
		}
		
		return outputDist + "M";
	}

	/// <summary>
	/// Inserts seperator into the leading run of digits, counting groups of three from the right,
	/// and leaves everything from the first non-digit onward unchanged. With "," as the seperator,
	/// "12345%" becomes "12,345%". In "1m02.3s" only the leading "1" is grouped, and a string
	/// starting with a non-digit, such as "-5", comes back unchanged.
	/// </summary>
	string addNumSeperator(string thisString) {

		string tempString = string.Empty;
		
		int numIndex = -1;
		
		// Collects digits until the first non-digit and records that index. Characters after it
		// are skipped here and appended whole below.
		for (int i=0; i < thisString.Length; i++) {
			
			if (numIndex == -1) {
				if (char.IsDigit(thisString[i])) {
					tempString += thisString[i];
				}
				else {
					numIndex = i;
				}
			}
		}

		string scoreString = string.Empty;
		
		for (int j=0; j < tempString.Length; j++) {
			
			// A seperator goes before a digit when the number of digits from it to the end is a
			// multiple of three, but never before the first digit.
			if (((tempString.Length - j) % 3 == 0) && (j != 0)) {
				scoreString += seperator;
			}
			
			scoreString += tempString[j];
			
		}
		
		if (numIndex != -1) {
			for (int j=numIndex; j < thisString.Length; j++) {
				scoreString += thisString[j];
			}
		}
		
		return scoreString;

	}

	/// <summary>
	/// Returns a label and value pair for the reward panel; only statNum 1 to 4 fill the pair. Time
	/// and percentage values are empty or "0%" until a block has been won.
	/// </summary>
	public string[] getTopStat (int statNum) {
		
		string[] thisStat = new string[2];
		// name
		// number
		
		switch (statNum) {

		case 1:
			thisStat[0] = "Best Time";
			if (blocksWon > 0) {
				thisStat[1] = convertTime(bestWinTime/10f);
			}
			else {
				thisStat[1] = string.Empty;
			}
			break;
			
		case 2:
			thisStat[0] = "Average Time";
			if (blocksWon > 0) {
				thisStat[1] = convertTime(averageWinTime/10f);
			}
			else {
				thisStat[1] = string.Empty;
			}
			break;
			
		case 3:
			thisStat[0] = "Blocks Liberated";
			if (blocksWon > 0) {
				// Percentage of blocks won out of totalBlocks: 3 of 7 gives 42.857, shown as
				// "43%".
				thisStat[1] = Mathf.RoundToInt(((float)blocksWon / (float)(totalBlocks)) * 100) + "%";
			}
			else {
				thisStat[1] = "0%";
			}
			break;

		case 4:
			thisStat[0] = "Blocks Attempted";
			thisStat[1] = string.Empty + totalBlocks;
			break;
			
		}	

		// The value goes through addNumSeperator, so large counts get digit grouping.
		thisStat[1] = addNumSeperator(thisStat[1]);
		
		return thisStat;
	}

	/// <summary>
	/// Refills the pool with 0 to numStats-1 in order; randomness comes from the draw in
	/// getDisplayStat, not from this order.
	/// </summary>
	void shuffleStats() {
		
		statShuffle = new List<int>();
		
		for (int i=0; i < numStats; i++) {
			statShuffle.Add(i);
		}
		
	}
	
	/// <summary>
	/// Draws a random index from the pool without replacement and returns its label and formatted
	/// value. Entries whose stat has no data yet call this method again, which consumes another
	/// pool entry. Unconditional cases such as 0 come back with every refill, so the recursion
	/// ends.
	/// </summary>
	public string[] getDisplayStat () {
		
		// Random.Range with int arguments excludes the upper bound, so the index is always within
		// the list.
		int randomIndex = Random.Range(0, statShuffle.Count);
		int thisStat = statShuffle[randomIndex];
		statShuffle.RemoveAt(randomIndex);
		
		// Refills as soon as the last entry is taken, so the pool is never empty at the next draw
		// or recursive call.
		if (statShuffle.Count == 0) {
			shuffleStats();
		}
		
		string[] result = new string[2];
		
		switch (thisStat) {
			
		case 0:
			result[0] = "Total Attempts Made";
			result[1] = string.Empty + gamesStarted;
			break;
			
		case 1:
			result[0] = "New Locations Attempted";
			// Ratios over gamesStarted are rounded percentages: 3 launches over 12 starts shows
			// "25%".
			result[1] = Mathf.RoundToInt((float)launches/(float)gamesStarted*100) + "%";
			break;
			
		case 2:
			result[0] = "Redos Attempted";
			result[1] = Mathf.RoundToInt((float)redos/(float)gamesStarted*100) + "%";
			break;
			
		case 3:
			result[0] = "Attempts Ended";
			result[1] = Mathf.RoundToInt((float)gamesFinished/(float)gamesStarted*100) + "%";
			break;
			
		case 4:
			result[0] = "Attempts Abandoned";
			result[1] = Mathf.RoundToInt((float)gamesAbandoned/(float)gamesStarted*100) + "%";
			break;
			
		case 5:
			if (highestLeap > Mathf.NegativeInfinity) {
				result[0] = "Highest Single Leap";
				result[1] = convertDist(highestLeap);
			}
			else {
				// No highest leap recorded yet (still NegativeInfinity), so another stat is drawn
				// and its pair replaces this one.
				result = getDisplayStat();
			}
			break;
			
		case 6:
			if (longestOrbitalLeap > Mathf.NegativeInfinity) {
				result[0] = "Longest Single Orbital Leap";
				result[1] = convertDist(longestOrbitalLeap);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 7:
			if (longestAirTime > Mathf.NegativeInfinity) {
				result[0] = "Longest Air Time";
				result[1] = convertTime(longestAirTime);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 8:
			result[0] = "Handholds Grabbed";
			result[1] = string.Empty + grabs;
			break;
			
		case 9:
			result[0] = "Heavy Impacts Received";
			result[1] = string.Empty + heavyImpacts;
			break;
			
		case 10:
			result[0] = "Leaps Made";
			result[1] = string.Empty + jumps;
			break;
			
		case 11:
			if (mostSinglePlatform > int.MinValue) {
				result[0] = "Most Grabs On A Single Handhold";
				result[1] = string.Empty + mostSinglePlatform;
			}
			else {
				result = getDisplayStat();
			}			
			break;
			
		case 12:
			result[0] = "Used Handholds";
			// Share of handholds grabbed out of all handholds counted as grabbed or ungrabbed.
			result[1] = Mathf.RoundToInt(((float)grabbedPlatforms / (float)(grabbedPlatforms + ungrabbedPlatforms)) * 100) + "%";
			break;
			
		case 13:
			result[0] = "Unused Handholds";
			result[1] = Mathf.RoundToInt(((float)ungrabbedPlatforms / (float)(grabbedPlatforms + ungrabbedPlatforms)) * 100) + "%";
			break;
			
		case 14:
			if (mostBonusCollected > int.MinValue) {
				result[0] = "Most Boosts Collected In One Attempt";
				result[1] = string.Empty + mostBonusCollected;
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 15:
			if (mostBonusUsed > int.MinValue) {
				result[0] = "Most Boosts Used In One Attempt";
				result[1] = string.Empty + mostBonusUsed;
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 16:
			if (mostBonusUsedInOneJump > int.MinValue) {
				result[0] = "Most Boost Used In A Single Leap";
				result[1] = string.Empty + mostBonusUsedInOneJump;
			}
			else {
				result = getDisplayStat();
			}	
			break;
			
		case 17:
			result[0] = "Total Distance Climbed";
			result[1] = convertDist(distanceClimbed);
			break;
			
		case 18:
			if (mostDistanceClimbed > Mathf.NegativeInfinity) {
				result[0] = "Most Distance Climbed In One Attempt";
				result[1] = convertDist(mostDistanceClimbed);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 19:
			if (avgDistanceClimbed > 0f) {
				result[0] = "Average Distance Climbed Per Attempt";
				result[1] = convertDist(avgDistanceClimbed);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 20:
			result[0] = "Total Distance Fallen";
			result[1] = convertDist(distanceFallen);
			break;
			
		case 21:
			if (mostDistanceFallen > Mathf.NegativeInfinity) {
				result[0] = "Most Distance Fallen In One Attempt";
				result[1] = convertDist(mostDistanceFallen);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 22:
			if (avgDistanceFallen > 0f) {
				result[0] = "Average Distance Fallen Per Attempt";
				result[1] = convertDist(avgDistanceFallen);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 23:
			result[0] = "Total Orbital Distance";
			result[1] = convertDist(distanceHorizontal);
			break;
			
		case 24:
			if (mostDistanceHorizontal > Mathf.NegativeInfinity) {
				result[0] = "Most Orbital Distance In One Attempt";
				result[1] = convertDist(mostDistanceHorizontal);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 25:
			if (avgDistanceHorizontal > 0f) {
				result[0] = "Average Orbital Distance Per Attempt";
				result[1] = convertDist(avgDistanceHorizontal);
			}
			else {
				result = getDisplayStat();
			}	
			break;
			
		case 26:
			result[0] = "Total Orbital Distance Left";
			result[1] = convertDist(distanceLeft);
			break;
			
		case 27:
			result[0] = "Total Orbital Distance Right";
			result[1] = convertDist(distanceRight);
			break;
			
		case 28:
			result[0] = "Leaps To The Right";
			// Share of rightward moves among all left and right moves; case 29 gives the
			// complement for leftward moves.
			result[1] = Mathf.RoundToInt(((float)numRights / (float)(numRights+numLefts)) * 100) + "%";
			break;
			
		case 29:
			result[0] = "Leaps To The Left";
			result[1] = Mathf.RoundToInt(((float)numLefts / (float)(numRights+numLefts)) * 100) + "%";
			break;
			
		case 30:
			if (longestFall > Mathf.NegativeInfinity) {
				result[0] = "Longest Fall";
				result[1] = convertDist(longestFall);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 31:
			result[0] = "Total Time Played";
			result[1] = convertTime(playedTime);
			break;
			
		case 32:
			if (longestIdleTime > Mathf.NegativeInfinity) {
				result[0] = "Longest Single Idle Time";
				result[1] = convertTime(longestIdleTime);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 33:
			if (averageIdleTime > 0f) {
				result[0] = "Average Idle Time Per Attempt";
				// averageIdleTime already holds a rounded whole percentage, so it is shown with
				// "%" and not through convertTime.
				result[1] = averageIdleTime + "%";
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 34:
			if (averageSingleIdleTime > 0f) {
				result[0] = "Average Single Idle Time";
				result[1] = convertTime(averageSingleIdleTime);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 35:
			if (averageAirTime > 0f) {
				result[0] = "Average Air Time Per Attempt";
				result[1] = averageAirTime + "%";
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 36:
			if (averageSingleAirTime > 0f) {
				result[0] = "Average Single Air Time";
				result[1] = convertTime(averageSingleAirTime);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 37:
			// Unconscious records are only shown after at least one run had unconscious time; they
			// also need a real value in place of the sentinel.
			if (unconsciousness > 0 && longestUnconsciousTime > Mathf.NegativeInfinity) {
				result[0] = "Longest Unconscious Time";
				result[1] = convertTime(longestUnconsciousTime);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 38:
			if (unconsciousness > 0 && shortestUnconsciousTime < Mathf.Infinity) {
				result[0] = "Shortest Unconscious Time";
				result[1] = convertTime(shortestUnconsciousTime);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 39:
			if (unconsciousness > 0) {
				result[0] = "Total Unconscious Time";
				result[1] = convertTime(totalUnconsciousTime);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 40:
			if (gamesWon > 0 && leastJumpsWin < int.MaxValue) {
				result[0] = "Fewest Leaps In A Victory";
				result[1] = string.Empty + leastJumpsWin;
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 41:
			if (gamesWon > 0 && mostJumpsWin > int.MinValue) {
				result[0] = "Most Leaps In A Victory";
				result[1] = string.Empty + mostJumpsWin;
			}
			else {
				result = getDisplayStat();
			}	
			break;
			
		case 42:
			if (gamesWon > 0) {
				result[0] = "Average Leaps In A Victory";
				result[1] = string.Empty + avgJumpsWin;
			}
			else {
				result = getDisplayStat();
			}	
			break;
			
		case 43:
			if (gamesWon > 0 && smallestWinMargin < Mathf.Infinity) {
				result[0] = "Smallest Victory Margin";
				result[1] = convertTime(smallestWinMargin);
			}
			else {
				result = getDisplayStat();
			}	
			break;
			
		case 44:
			if (gamesWon > 0 && largestWinMargin > Mathf.NegativeInfinity) {
				result[0] = "Largest Victory Margin";
				result[1] = convertTime(largestWinMargin);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 45:
			if (gamesWon > 0) {
				result[0] = "Average Victory Margin";
				result[1] = convertTime(averageWinMargin);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 46:
			if (gamesWon > 0 && longestFallWin > Mathf.NegativeInfinity) {
				result[0] = "Longest Distance Fallen In A Victory";
				result[1] = convertDist(longestFallWin);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 47:
			if (gamesWon > 0 && shortestFallWin < Mathf.Infinity) {
				result[0] = "Shortest Distance Fallen In A Victory";
				result[1] = convertDist(shortestFallWin);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 48:
			if (gamesWon > 0) {
				result[0] = "Average Distance Fallen In A Victory";
				result[1] = convertDist(averageFallWin);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 49:
			if (gamesWon > 0 && leastOxygenWin < int.MaxValue) {
				result[0] = "Least Oxygen Left In A Victory";
				result[1] = string.Empty + leastOxygenWin;
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 50:
			if (gamesWon > 0 && mostOxygenWin > int.MinValue) {
				result[0] = "Most Oxygen Left In A Victory";
				result[1] = string.Empty + mostOxygenWin;
			}
			else {
				result = getDisplayStat();
			}	
			break;
			
		case 51:
			if (gamesWon > 0) {
				result[0] = "Victories After Time Expired";
				result[1] = string.Empty + timeEndWins;
			}
			else {
				result = getDisplayStat();
			}	
			break;
			
		case 52:
			if (gamesLost > 0) {
				result[0] = "Average Loss Time";
				result[1] = convertTime(avgLossTime);
			}
			else {
				result = getDisplayStat();
			}	
			break;
			
		case 53:
			if (gamesLost > 0 && quickestLossTime < Mathf.Infinity) {
				result[0] = "Quickest Loss Time";
				result[1] = convertTime(quickestLossTime);
			}
			else {
				result = getDisplayStat();
			}	
			break;
			
		case 54:
			if (gamesLost > 0 && leastJumpsLoss < int.MaxValue) {
				result[0] = "Fewest Leaps In A Loss";
				result[1] = string.Empty + leastJumpsLoss;
			}
			else {
				result = getDisplayStat();
			}	
			break;
			
		case 55:
			if (gamesLost > 0 && mostJumpsLoss > int.MinValue) {
				result[0] = "Most Leaps In A Loss";
				result[1] = string.Empty + mostJumpsLoss;
			}
			else {
				result = getDisplayStat();
			}	
			break;
			
		case 56:
			if (gamesLost > 0) {
				result[0] = "Average Leaps In A Loss";
				result[1] = string.Empty + avgJumpsLoss;
			}
			else {
				result = getDisplayStat();
			}	
			break;
			
		case 57:
			if (gamesLost > 0 && longestFallLoss > Mathf.NegativeInfinity) {
				result[0] = "Longest Distance Fallen In A Loss";
				result[1] = convertDist(longestFallLoss);
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 58:
			if (gamesLost > 0) {
				result[0] = "Failed By Falling";
				// Share of losses attributed to falling. As noted on gamesLostFalling, the three
				// failure shares need not total 100%.
				result[1] = Mathf.RoundToInt(((float)gamesLostFalling / (float)(gamesLost))* 100) + "%";
			}
			else {
				result = getDisplayStat();
			}	
			break;
			
		case 59:
			if (gamesLost > 0) {
				result[0] = "Failed By Unconsciousness";
				result[1] = Mathf.RoundToInt(((float)gamesLostUnconscious / (float)(gamesLost))* 100) + "%";
			}
			else {
				result = getDisplayStat();
			}
			break;
			
		case 60:
			if (gamesLost > 0) {
				result[0] = "Failed By Running Out Of Time";
				result[1] = Mathf.RoundToInt(((float)gamesLostEndTime / (float)(gamesLost))* 100) + "%";
			}
			else {
				result = getDisplayStat();
			}	
			break;
			
		// The pool only holds 0 to numStats-1, so this branch is only reached if numStats grows
		// beyond the listed cases.
		default:
			result[0] = "Total Attempts Made";
			result[1] = string.Empty + gamesStarted;
			break;
		}
		
		// Grouping applies only to the leading digits, so times such as "1h02m05.3s" pass through
		// unchanged.
		result[1] = addNumSeperator(result[1]);
		
		return result;
	}

	/// <summary>
	/// Folds the just-ended run into the lifetime stats and saves. endState 0 and 4 count as wins,
	/// 1 and 5 as losses, and every state except 2 and 3 moves one game from abandoned to finished.
	/// Totals are added first, then records and running averages, then the win, loss and
	/// unconsciousness branches. Each running average uses avg += (x - avg) / n after the matching
	/// counter has been incremented: a mean of 10 over two runs with a new run of 16 becomes 10 +
	/// 6/3 = 12.
	/// </summary>
	public void gameWrapup (int endState) {
		
		// increment number of games played
		gamesPlayed++;
		
		// add to total played time
		playedTime += runTime;
		
		// The remaining time is only meaningful against a win clock, so free-mode runs leave
		// runRemainingTime as it was.
		if (!GameFlowManager.Inst.freeMode) {
			
			runRemainingTime = MapManager.Inst.currentWinTime - runTime;
			
		}
		
		/* this works for all 'game ended' states */
		
		// grabs
		grabs += runGrabs;
		
		// how many times the player has been struck
		heavyImpacts += runHeavyImpacts;
		
		// total jumps
		jumps += runJumps;
		
		// Platform stats are skipped entirely for a run when the flag is set, including the
		// single-handhold record.
		if (!noStatForPlatformGrabs) {
			
			if (runMostSinglePlatform > mostSinglePlatform) {
				mostSinglePlatform = runMostSinglePlatform;
			}
			
			grabbedPlatforms += runGrabbedPlatforms;
			
			ungrabbedPlatforms += runUngrabbedPlatforms;
			
		}
		
		// Climb stats update the total, the per-run record, the running average over gamesPlayed
		// and the highest single leap. Because gamesPlayed has already been incremented, a first
		// run sets the average to its own distance.
		if (!noStatForClimbDists) {
			
			// add to our total on whatever condition
			distanceClimbed += runDistanceClimbed;
			
			// set this as the most if it is larger
			if (runDistanceClimbed > mostDistanceClimbed) {
				mostDistanceClimbed = runDistanceClimbed;
			}
			
			// adjust the 'average' calculation
			avgDistanceClimbed += ( runDistanceClimbed - avgDistanceClimbed ) / gamesPlayed;
			
			// set the highest leap if it is larger
			if (runMaxClimbDist > highestLeap) {
				highestLeap = runMaxClimbDist;
			}
			
		}
		
		if (!noStatForFallDists) {
			
			// add to our total on whatever condition
			distanceFallen += runDistanceFallen;
			
			// set this as the most if it is larger
			if (runDistanceFallen > mostDistanceFallen) {
				mostDistanceFallen = runDistanceFallen;
			}
			
			// adjust the 'average' calculation
			avgDistanceFallen += ( runDistanceFallen - avgDistanceFallen ) / gamesPlayed;
			
			// set the longest fall if it is larger
			if (runMaxFallDist > longestFall) {
				longestFall = runMaxFallDist;
			}
			
		}
		
		// add to our total horizontal distance on whatever condition
		distanceHorizontal += runDistanceHorizontal;
		
		if (runMaxHorizontalDist > longestOrbitalLeap) {
			longestOrbitalLeap = runMaxHorizontalDist;
		}
		
		// set this as the most if it is larger
		if (runDistanceHorizontal > mostDistanceHorizontal) {
			mostDistanceHorizontal = runDistanceHorizontal;
		}
		
		// adjust the 'average' calculation
		avgDistanceHorizontal += ( runDistanceHorizontal - avgDistanceHorizontal ) / gamesPlayed;
		
		// add to our total we've gone left on whatever condition
		distanceLeft += runDistanceLeft;
		
		// add to our total we've gone right on whatever condition
		distanceRight += runDistanceRight;
		
		// add to our total number of moves to the right
		numRights += runTimesRight;
		
		// add to our total number of moves to the left
		numLefts += runTimesLeft;
		
		// add to our total game big orb collected count
		bonusCollected += runBonusCollected;
		
		// add to our total game big orb used count
		bonusUsed += runBonusUsed;
		
		// set most collected bonuses
		if (runBonusCollected > mostBonusCollected) {
			mostBonusCollected = runBonusCollected;
		}
		
		// set most used bonuses
		if (runBonusUsed > mostBonusUsed) {
			mostBonusUsed = runBonusUsed;
		}
		
		// set largest number of big orbs used in 1 jump
		if (runMostBonusUsed > mostBonusUsedInOneJump) {
			mostBonusUsedInOneJump = runMostBonusUsed;
		}
		
		if (!noStatForIdleTimes) {
			
			if (runMaxIdleTime > longestIdleTime) {
				longestIdleTime = runMaxIdleTime;
			}
			
			// Idle time as a whole percentage of the run: 6 seconds idle in a 24-second run gives
			// 25.
			int timePercent = Mathf.RoundToInt((runIdleTime / runTime) * 100);
			
			// The running percentage is re-rounded each run, so small changes can vanish: an
			// average of 40 with a new 42 at the tenth game moves by 0.2 and rounds back to 40.
			averageIdleTime = Mathf.RoundToInt( averageIdleTime + ( timePercent - averageIdleTime) / gamesPlayed );
			
			averageSingleIdleTime += ( runAvgIdleTime - averageSingleIdleTime ) / gamesPlayed;
		}
		
		if (!noStatForAirTimes) {
			
			// Air time as a percentage of runTime, averaged the same way as idle time.
			int timePercent = Mathf.RoundToInt((runAirTime / runTime) * 100);
			
			averageAirTime = Mathf.RoundToInt( averageAirTime + ( timePercent - averageAirTime) / gamesPlayed );
			
			averageSingleAirTime += ( runAvgAirTime - averageSingleAirTime ) / gamesPlayed;
			
			if (runMaxAirTime > longestAirTime) {
				longestAirTime = runMaxAirTime;
			}
			
		}
		
		// States 2 and 3 leave gamesFinished and gamesAbandoned unchanged; every other state moves
		// one game from abandoned to finished.
		if (endState != 2 && endState != 3) {
			gamesFinished++;
			gamesAbandoned--;
		}
		
		if (endState == 0 || endState == 4) { // ended if back on land
			
			// gamesWon is raised before the win averages so they divide by the count including
			// this run. For example, avgJumpsWin 5 over one win, then a 9-jump win, gives 5 + 4/2
			// = 7.
			gamesWon++;
			
			totalWinTime += runTime;
			
			// least oxygen left won
			if (runEndOxygenLevel < leastOxygenWin) {
				leastOxygenWin = runEndOxygenLevel;
			}
			
			// most oxygen left in win 
			if (runEndOxygenLevel > mostOxygenWin) {
				mostOxygenWin = runEndOxygenLevel;
			}
			
			// victory margin
			if (!GameFlowManager.Inst.freeMode) {
				
				// A win that ends on the time limit counts as a zero margin, so it can set the
				// smallest margin to 0.
				if (runTimeEnd) {
					timeEndWins++;
					runRemainingTime = 0f;
				}
				
				// smallest victory margin
				if (runRemainingTime < smallestWinMargin) {
					smallestWinMargin = runRemainingTime;
				}
				
				// largest victory margin
				if (runRemainingTime > largestWinMargin) {
					largestWinMargin = runRemainingTime;
				}
				
				// Divides by all wins, including any free-mode wins that never updated the margin.
				averageWinMargin += ( runRemainingTime - averageWinMargin ) / gamesWon;
				
			}
			
			// fewest jumps in a win
			if (runJumps < leastJumpsWin) {
				leastJumpsWin = runJumps;
			}
			
			// most jumps in a win
			if (runJumps > mostJumpsWin) {
				mostJumpsWin = runJumps;
			}
			
			// average jumps in a win
			avgJumpsWin = Mathf.RoundToInt( avgJumpsWin + ( runJumps - avgJumpsWin ) / (float)gamesWon );
			
			// stats when Distance Fallen is being tracked
			if (!noStatForFallDists) {
				
				// longest fall in a win
				if (runDistanceFallen > longestFallWin) {
					longestFallWin = runDistanceFallen;
				}
				
				// shortest fall in a win
				if (runDistanceFallen < shortestFallWin) {
					shortestFallWin = runDistanceFallen;
				}
				
				// average fall in a win
				averageFallWin += ( runDistanceFallen - averageFallWin ) / gamesWon;
				
			}
			
		}
		// States 1 and 5 are losses; a state outside 0, 1, 4 and 5 updates neither the win nor the
		// loss branch.
		if (endState == 1 || endState == 5) { // ended if lost
			
			gamesLost++;
			
			totalLossTime += runTime;
			
			// lost via falling
			if ((!runTimeEnd) && (runUnconTime == 0f)) { 
				// Falling is inferred by elimination: not timed out and no unconscious time.
				// Unconscious losses are counted further down, under runUnconTime.
				gamesLostFalling++;
			}
			else if (runTimeEnd) { // lost via time running out 
				gamesLostEndTime++;
			}
			
			// average loss time
			avgLossTime += (runTime - avgLossTime) / gamesLost;
			
			// quickest loss
			if (runTime < quickestLossTime) {
				quickestLossTime = runTime;
			}
			
			// fewest jumps in a loss
			if (runJumps < leastJumpsLoss) {
				leastJumpsLoss = runJumps;
			}
			
			// most jumps in a loss
			if (runJumps > mostJumpsLoss) {
				mostJumpsLoss = runJumps;
			}
			
			// average jumps in a loss
			avgJumpsLoss = Mathf.RoundToInt( avgJumpsLoss + ( runJumps - avgJumpsLoss ) / (float)gamesLost );
			
			// (if fall distance is being counted as a stat)
			if (!noStatForFallDists) {
				
				// longest fall in a loss
				if (runDistanceFallen > longestFallLoss) {
					longestFallLoss = runDistanceFallen;
				}
				
			}
			
		}
		
		// if we were unconscious...
		if (runUnconTime > 0f) {
			
			// Counts runs with any unconscious time, win or loss; the unconscious records are
			// shown and saved only when this is non-zero.
			unconsciousness++;
			
			// lost via unconsciousness
			if (endState == 1 || endState == 5) {
				// Counted here, separately from the falling and time checks, which is how a
				// timed-out loss with unconscious time lands in both categories.
				gamesLostUnconscious++;
			}
			
			// total unconscious time
			totalUnconsciousTime += runUnconTime;
			
			// longest length of unconsciousness
			if (runUnconTime > longestUnconsciousTime) {
				longestUnconsciousTime = runUnconTime;
			}
			
			// shortest length of unconsciousness
			if (runUnconTime < shortestUnconsciousTime) {
				shortestUnconsciousTime = runUnconTime;
			}
		}
		
		// Every wrapped-up run is saved immediately, so a crash after this point keeps the updated
		// stats.
		saveStats();
	}
	
	/// <summary>
	/// Handles the inspector save switch, waits for GameFlowManager to exist, then loads saved
	/// stats once on entering the launching state.
	/// </summary>
	void Update() {
		
		// Saving here writes whatever is in memory, including sentinel-derived -1 markers if
		// nothing has been loaded yet.
		if (overwrite) {
			saveStats();
			overwrite = false;
		}
		
		// The first frame only notes that GameFlowManager exists; the launching check runs from
		// the next frame on.
		if (!instActive && GameFlowManager.Inst != null) {
			instActive = true;
		}
		else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.launching) {
			
			// launched guards the load so it happens once; it is set true on every launching
			// frame, and clearing it would reload and overwrite in-memory values with the saved
			// ones.
			if (!launched) {
				loadStats();
			}
			
			launched = true;
		}
	}
	
}
