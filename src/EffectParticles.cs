/*
 * Runs a one-shot particle effect: on its first live Update it plays every listed priority sound
 * once. It pauses and resumes the ParticleSystem with the game state. pTime does not advance
 * during the paused state. The object destroys itself once pTime reaches startLifetime, or when
 * the game enters reset or the main menu.
 */
using UnityEngine;

public class EffectParticles : MonoBehaviour {
	
	public ParticleSystem thisParticles;
	public bool alive;
	public bool paused;
	public float pTime;
	private bool sounded;
	
	public int[] audioClipNum;
	
	void Awake () {
		alive = true;
		paused = false;
		sounded = false;
		pTime = 0f;
	}
	

	void Update () {
		if (alive && GameFlowManager.Inst.gameState != GameFlowManager.gameStates.paused) {
			pTime += Time.deltaTime;
		}
		
		if (alive && !paused && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.paused) {
			thisParticles.Pause();
			paused = true;		
		}
		if (alive && paused) {
			if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.winning) {
				thisParticles.Play();
				paused = false;
			}
		}
		
		if (alive && !sounded && audioClipNum.Length > 0) {
			for (int i = 0; i < audioClipNum.Length; i++) {
				AudioManager.Inst.playPrioritySound(audioClipNum[i]);
			}
			sounded = true;
		}

		
		if (alive) {
			if (pTime >= thisParticles.startLifetime || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.reset || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.mainMenu) {
				alive = false;
				Destroy(gameObject);
			}
		}		
	}
}
