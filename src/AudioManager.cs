/*
 * Shares a fixed pool of AudioSource slots between one-shot priority sounds, randomly drawn
 * ambient sounds and the menu track, and Update drives the pool from the game state each frame.
 * checkSources runs first every frame and frees slots whose source has stopped, so
 * playAmbientSound can refill them in the same frame while play continues. playPrioritySound takes
 * the lowest-ranked allowed slot that is not dominant; each play lifts that slot to the top rank
 * and lowers the rest. Slot 2 doubles as the menu-track player.
 */
using UnityEngine;
using System;

public class AudioManager : MonoBehaviour
{
	[Serializable]
	public class audioClass
	{
	    public int priority;
	    public bool active, ambient, dominant;
	    public AudioSource source;
	}

	[Serializable]
	public class clipClass
	{
		public string name;
		public AudioClip clip;
		public int[] sources;
	    public bool dominant;
		public float minVolume, maxVolume, minPitch, maxPitch;
	}

	public static AudioManager Inst;

	public bool launched;
	public bool noIncoming;

    public AudioClip menuTrack;
	public float menuVolume, menuFadeTick;
	/// <summary>
	/// Indices into ambientSounds, drawn uniformly, so listing an index twice doubles its chance.
	/// </summary>
	public int[] ambientMix;
    public audioClass[] audioMix;
	public clipClass[] prioritySounds;
	public clipClass[] ambientSounds;

	public float alienAudibleDist;
	public int groanPercent;
	
	bool instActive;
	bool soundPaused;

	bool menuFadeIn;
	float curMenuVol;

	float alienAudibleHeight;
	Transform heightJoint;

	void Awake()
	{
		Inst = this;
	}

    public void playPrioritySound(int clipNum)
    {
		if(instActive && !noIncoming)
		{
			// Scans for the allowed, non-dominant slot with the lowest rank. Strict less-than
			// keeps the lowest index on a tie. If no slot qualifies, funcSource stays -1 and
			// nothing plays.
			int currentPriority = int.MaxValue;
			int funcSource = -1;

			for (int i = 0; i < audioMix.Length; i++)
			{
				if(audioMix[i].priority < currentPriority)
				{
					for(int j = 0; j < prioritySounds[clipNum].sources.Length; j++)
					{
						if(j < audioMix.Length && i == prioritySounds[clipNum].sources[j])
						{
							if(!audioMix[i].dominant)
							{
								currentPriority = audioMix[i].priority;
								funcSource = i;
							}
						}
					}
				}
			}
		
			if(funcSource != -1)
			{
				audioMix[funcSource].source.Stop();
     			audioMix[funcSource].source.clip = prioritySounds[clipNum].clip;
	         	audioMix[funcSource].source.pitch = UnityEngine.Random.Range(prioritySounds[clipNum].minPitch, prioritySounds[clipNum].maxPitch);
	         	audioMix[funcSource].source.volume = UnityEngine.Random.Range(prioritySounds[clipNum].minVolume, prioritySounds[clipNum].maxVolume);
				audioMix[funcSource].active = true;
				audioMix[funcSource].ambient = false;
				audioMix[funcSource].dominant = prioritySounds[clipNum].dominant;
	         	audioMix[funcSource].source.Play();

				// The chosen slot goes to the top rank and every other slot drops by one, so it is
				// the last choice next time. With ranks 1, 2, 3 and slot 0 chosen, the ranks
				// become 3, 1, 2.
				audioMix[funcSource].priority = audioMix.Length;
	       		for (int i = 0; i < audioMix.Length; i++)
	        	{
					if(i != funcSource)
					{
		         		audioMix[i].priority--;	
	        		}
				}
         	}     
		}
    }

    void playAmbientSound()
    {
    	bool sourceFound = false;
    	int sourceNum = -1;
    	// Takes the first slot not in use; with every slot busy, no ambient sound starts this
    	// frame.
    	for (int i = 0; i < audioMix.Length; i++)
    	{
    		if(!sourceFound && !audioMix[i].active)
    		{	
    			sourceFound = true;
    			sourceNum = i;
    		}
    	}

    	if(sourceFound && !noIncoming)
    	{
    		
    		int toGet = Mathf.FloorToInt(UnityEngine.Random.Range(0, ambientMix.Length));
    		int clipNum = ambientMix[toGet];

    		// groanRand runs from 0 to 99, so groanPercent is a direct chance. A value of 30 swaps
    		// in ambient clip 11 about three times in ten once the player is above
    		// alienAudibleHeight.
    		int groanRand = UnityEngine.Random.Range(0, 100);

    		// heightJoint is assigned only in the launching state, so launching must come before
    		// playing.
    		if(heightJoint.position.y > alienAudibleHeight && groanRand < groanPercent)
    		{
    			clipNum = 11;
    		}

    		audioMix[sourceNum].source.Stop();
     		audioMix[sourceNum].source.clip = ambientSounds[clipNum].clip;
	        audioMix[sourceNum].source.pitch = UnityEngine.Random.Range(ambientSounds[clipNum].minPitch, ambientSounds[clipNum].maxPitch);
	        audioMix[sourceNum].source.volume = UnityEngine.Random.Range(ambientSounds[clipNum].minVolume, ambientSounds[clipNum].maxVolume);
			audioMix[sourceNum].active = true;
			audioMix[sourceNum].ambient = true;
	        audioMix[sourceNum].source.Play();

			audioPromptedEvents(clipNum);
    	}
    }

    void audioPromptedEvents(int clipNum)
    {
    	switch(clipNum)
    	{
    		//boss siren
    		case 3:
    			CameraManager.Inst.triggerShake = true;
    			EnvMaker.Inst.apocLightAnim.Play();
    			break;
    		
    		//storm rumble
    		case 10:
    			EnvMaker.Inst.stormLightAnim.Play();
    			break;
    	}
    }

    void checkSources()
    {
    	// Clearing active, dominant and ambient here is what lets both players reuse a finished
    	// slot.
    	for (int i = 0; i < audioMix.Length; i++)
    	{
    		if(audioMix[i].active)
    		{
    			if(!audioMix[i].source.isPlaying)
    			{
    				audioMix[i].active = false;
    				audioMix[i].dominant = false;
					audioMix[i].ambient = false;
    			}
    		}
    	}
    }

    public void resetAudio()
    {
    	noIncoming = false;
    	for (int i = 0; i < audioMix.Length; i++)
    	{
    		if(audioMix[i].ambient)
    		{
    			audioMix[i].source.volume = 0f;
    			audioMix[i].source.Stop();
    			audioMix[i].active = false;
    		}
    	}

    	soundPaused = false;
    }

	void Update()
	{
		checkSources();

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
				menuFadeIn = true;
				curMenuVol = 0f;
				heightJoint = PlayerManager.Inst.followJoint;
			}
			else if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.mainMenu)
			{
				// Restarts the menu track whenever slot 2 goes idle, at the current fade volume.
				if(!audioMix[2].active)
				{
					audioMix[2].source.clip = menuTrack;
	     			audioMix[2].source.pitch = 1f;
		         	audioMix[2].source.volume = curMenuVol;
					audioMix[2].active = true;
					audioMix[2].ambient = false;
		         	audioMix[2].source.Play();
				}

				if(menuFadeIn && audioMix[2].source.clip == menuTrack)
				{
					// Fades linearly at menuFadeTick per second. With menuVolume 0.5 and
					// menuFadeTick 0.25, the fade takes two seconds and then clamps.
					curMenuVol = curMenuVol + (menuFadeTick * Time.deltaTime);

					if(curMenuVol >= menuVolume)
					{
						curMenuVol = menuVolume;
						menuFadeIn = false;
					}

					audioMix[2].source.volume = curMenuVol;
				}
				alienAudibleHeight = 0f;
			}
			else if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing)
			{
				if(alienAudibleHeight == 0f)
				{
					// Computed once per game. Sections of 10 units, a tower of 20 and an
					// alienAudibleDist of 30 give 170.
					alienAudibleHeight = (EnvMaker.Inst.towerSectionHeight * GameFlowManager.Inst.towerHeight) - alienAudibleDist;
				}

				if(curMenuVol != 0f || !menuFadeIn)
				{
					menuFadeIn = true;
					curMenuVol = 0f;
				}

				if(noIncoming)
				{
					for(int i = 0; i < audioMix.Length; i++)
					{
						if(audioMix[i].ambient)
						{
							audioMix[i].source.Stop();
						}
					}
				}

				if(soundPaused)
				{
					for (int i = 0; i < audioMix.Length; i++)
					{
						// Resumes only what the pause paused; the clip of priority sound 11 played on
						// through it.
						if(audioMix[i].source.clip != prioritySounds[11].clip)
						{
							audioMix[i].source.UnPause();
						}
					}

					soundPaused = false;
				}

				// Runs every playing frame, so any freed slot is refilled with ambient sound at
				// once.
				playAmbientSound();
			}
			else if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.paused && !soundPaused)
			{
				for (int i = 0; i < audioMix.Length; i++)
					{
						// Skips the clip of priority sound 11, which the pause button starts as it
						// enters this state.
						if(audioMix[i].source.clip != prioritySounds[11].clip)
						{
							audioMix[i].source.Pause();
						}
					}

				soundPaused = true;
			}
			

		}
	}
}
