/*
 * Moves the object by a given shift without physics, stopping at colliders found by rays cast from
 * the edges of its BoxCollider2D. Solid colliders (platformMask) stop it from every side; one-way
 * colliders (onewayMask) only catch it from above while it falls. Each Move records what the rays
 * found: standing, ceilinged, every horizontal ray against a wall, and the name of the ground.
 */
using UnityEngine;

public class CharacterController2D : MonoBehaviour {
	public bool IsGrounded;
	public bool IsCeilinged;
	public bool allhorizrays;
	public string GroundedBy = "";

	// Rays start this far inside the collider, so one touching a wall still finds it.
	float skin = 0.02f;
	int rays = 3;

	/// <summary>
	/// Moves horizontally first, then vertically, each axis cut short at the nearest hit. Does
	/// nothing while disabled, so whoever disabled it may place the object and set IsGrounded.
	/// </summary>
	public void Move(Vector2 delta) {
		if (!enabled) {
			return;
		}
		Bounds b = GetComponent<BoxCollider2D>().bounds;

		allhorizrays = false;
		if (delta.x != 0) {
			float side = Mathf.Sign(delta.x);
			float length = Mathf.Abs(delta.x) + skin;
			int hits = 0;
			for (int i = 0; i < rays; i++) {
				Vector2 origin = new Vector2(side > 0 ? b.max.x - skin : b.min.x + skin, Mathf.Lerp(b.min.y + skin, b.max.y - skin, i / (rays - 1f)));
				RaycastHit2D hit = Cast(origin, new Vector2(side, 0), length);
				if (hit) {
					hits++;
					delta.x = side * Mathf.Min(Mathf.Abs(delta.x), hit.distance - skin);
				}
			}
			allhorizrays = hits == rays;
		}

		IsCeilinged = false;
		if (delta.y > 0) {
			float length = delta.y + skin;
			for (int i = 0; i < rays; i++) {
				RaycastHit2D hit = Cast(new Vector2(RayX(b, i) + delta.x, b.max.y - skin), Vector2.up, length);
				if (hit) {
					IsCeilinged = true;
					delta.y = Mathf.Min(delta.y, hit.distance - skin);
				}
			}
		}

		// The ground rays are cast even when not falling, from where the feet end up after a rise,
		// so a standing or carried object stays grounded.
		IsGrounded = false;
		GroundedBy = "";
		float fall = Mathf.Max(-delta.y, 0);
		float nearest = fall + skin * 2;
		for (int i = 0; i < rays; i++) {
			RaycastHit2D hit = Cast(new Vector2(RayX(b, i) + delta.x, b.min.y + skin + Mathf.Max(delta.y, 0)), Vector2.down, fall + skin * 2);
			if (hit && hit.distance < nearest) {
				nearest = hit.distance;
				IsGrounded = true;
				GroundedBy = hit.collider.gameObject.name;
			}
		}
		if (IsGrounded && delta.y <= 0) {
			delta.y = -Mathf.Min(fall, nearest - skin);
		}

		transform.position += new Vector3(delta.x, delta.y, 0);
	}

	public void Teleport(Vector2 position) {
		transform.position = new Vector3(position.x, position.y, transform.position.z);
	}

	float RayX(Bounds b, int i) {
		return Mathf.Lerp(b.min.x + skin, b.max.x - skin, i / (rays - 1f));
	}

	// A one-way collider counts only for a downward ray starting above its top.
	RaycastHit2D Cast(Vector2 origin, Vector2 direction, float length) {
		RaycastHit2D hit = Physics2D.Raycast(origin, direction, length, GameFlow.Instance.platformMask);
		if (direction.y < 0) {
			RaycastHit2D oneway = Physics2D.Raycast(origin, direction, length, GameFlow.Instance.onewayMask);
			if (oneway && oneway.collider.bounds.max.y <= origin.y && (!hit || oneway.distance < hit.distance)) {
				hit = oneway;
			}
		}
		return hit;
	}
}
