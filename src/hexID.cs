using UnityEngine;

public class hexID : MonoBehaviour {
	public int hexID_rLoc;		//to what collider does this hexagon refer
	public int hexID_iLPos;		//position along that collider

	public Vector3 centre;

}
