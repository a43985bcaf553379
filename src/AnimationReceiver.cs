/*
 * Sets PlayerManager's punchPrepped or punchDone flag whenever each method is called.
 */
using UnityEngine;

public class AnimationReceiver : MonoBehaviour {

	public void punchPrepFrame (){
		PlayerManager.Inst.punchPrepped = true;
	}

	public void punchDoneFrame (){
		PlayerManager.Inst.punchDone = true;
	}

}
