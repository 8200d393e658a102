/*
 * Walks the object at a fixed speed while it is grounded and not knocked back, handing the motion
 * to Velocity; otherwise Velocity is disabled. Grounding comes from two downward rays cast from
 * the collider's left and right edges against the platform and one-way masks. TowardsPlayer may
 * overwrite dir from outside.
 */
using UnityEngine;

public class HorizMovement : MonoBehaviour {
	public bool floating;
	float distToGround;
	public float speed = 35;
	public bool turn = true;
	public float dir = -1;
	float width;
	
	void Start() {
		// Ray length runs from the transform down past the collider's bottom with one unit of
		// slack; size.y 20 and offset.y 0 give 11.
		distToGround = GetComponent<BoxCollider2D>().size.y/2 - GetComponent<BoxCollider2D>().offset.y + 1.0f;
		width = GetComponent<BoxCollider2D>().size.x;
	}
	
	void Update () {
		if (IsGrounded() && !GetComponent<Enemy>().knocked_back) {
			if (turn) {
				// Facing is opposite to dir and keeps the x magnitude, so dir = -1 gives a
				// positive x scale.
				transform.localScale = new Vector3(-dir*Mathf.Abs(transform.localScale.x),transform.localScale.y, transform.localScale.z);
			}
			GetComponent<Velocity>().velocity = new Vector2(dir,0)*speed;
				GetComponent<Velocity>().enabled = true;
			} else {
			// While off the ground or knocked back, this script sets no velocity at all.
			GetComponent<Velocity>().enabled = false;
		}
	}
	
	bool IsGrounded() {
		
		// Edge positions add offset.x times the x scale, so the rays follow the collider when the
		// sprite flips.
		Debug.DrawRay(transform.position+new Vector3(-width/2 + GetComponent<BoxCollider2D>().offset.x*transform.localScale.x,0,0),(-Vector3.up)*distToGround, Color.blue);
		Debug.DrawRay(transform.position+new Vector3(width/2 + GetComponent<BoxCollider2D>().offset.x*transform.localScale.x,0,0),(-Vector3.up) * distToGround, Color.blue);
		bool onSolid = Physics2D.Raycast(transform.position+new Vector3(-width/2 + GetComponent<BoxCollider2D>().offset.x*transform.localScale.x,0,0),-Vector3.up, distToGround, GameFlow.Instance.platformMask) || 
			Physics2D.Raycast(transform.position+new Vector3(width/2 + GetComponent<BoxCollider2D>().offset.x*transform.localScale.x,0,0),-Vector3.up, distToGround, GameFlow.Instance.platformMask);
		bool onOneway = Physics2D.Raycast(transform.position+new Vector3(-width/2 + GetComponent<BoxCollider2D>().offset.x*transform.localScale.x,0,0),-Vector3.up, distToGround, GameFlow.Instance.onewayMask) || 
			Physics2D.Raycast(transform.position+new Vector3(width/2 + GetComponent<BoxCollider2D>().offset.x*transform.localScale.x,0,0),-Vector3.up, distToGround, GameFlow.Instance.onewayMask);
		// floating skips both ray results, so a floating object always counts as grounded and
		// keeps walking.
		return onSolid || onOneway || floating;
	}
}
