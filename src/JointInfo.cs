/*
 * Reports a body part's contacts to PlayerManager by layer. Win, bonus and reach triggers are
 * tested separately, so a collider matching several masks causes several calls. Collisions with a
 * grabable layer either grab, when useGrab is set and grabID is nonzero, or report an impact with
 * heavy flags.
 */
using UnityEngine;

public class JointInfo : MonoBehaviour {

	public int bodyPartID;
	public LayerMask collidableLayer;
	public LayerMask grabableLayer;
	public LayerMask winLayer;
	public LayerMask bonusLayer;
	public LayerMask reachLayer;

	public Rigidbody jointRB;
	public CharacterJoint jointCJ;

	public bool shakeOnImpact;
	public bool useGrab;
	public int grabID;
	public bool checkForSleep;
	public string pathName;

	public AltParticles airParticles;
	

	
	void OnTriggerEnter (Collider thisCollider) {
		// Turns the layer index into a one-bit mask, e.g. layer 8 gives 256, to test against each
		// LayerMask.
		int colliderLayer = 1 << thisCollider.gameObject.layer;		
		if ((winLayer.value & colliderLayer) > 0) {
			PlayerManager.Inst.winTrigger(bodyPartID);
		}
		if ((bonusLayer.value & colliderLayer) > 0) {
			PlayerManager.Inst.bonusCollision(thisCollider.gameObject);
		}
		if ((reachLayer.value & colliderLayer) > 0) {
			PlayerManager.Inst.reachCollision(thisCollider.gameObject);
		}
	}
	
	void OnCollisionEnter (Collision thisCollision) {
		int colliderLayer = 1 << thisCollision.gameObject.layer;
		//If I use a grab
		if (useGrab && grabID != 0 && ((grabableLayer.value & colliderLayer) > 0)) {
			// The grab uses the last contact point, while the impact branch below uses the first.
			ContactPoint thisGrab = thisCollision.contacts[thisCollision.contacts.Length - 1];
			PlayerManager.Inst.grabAction (bodyPartID,thisGrab.point,thisCollision.gameObject);
		} else if (!useGrab || grabID == 0) {
			if ((grabableLayer.value & colliderLayer) > 0) {
				ContactPoint thisContact = thisCollision.contacts[0];
				bool heavy = false;
				// Only the y part of relative velocity is compared; superHeavy is tested on its
				// own threshold, separately from heavy.
				if (thisCollision.relativeVelocity.y > PlayerManager.Inst.heavyImpactForce) {
					heavy = true;
				}
				bool superHeavy = false;
				if (thisCollision.relativeVelocity.y > PlayerManager.Inst.impactFXForce) {
					superHeavy = true;
				}
				PlayerManager.Inst.noGrabAction(bodyPartID,thisContact.point, heavy, superHeavy);
			}
		}

	}

}
