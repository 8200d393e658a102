/*
 * Moves the object by velocity units per gameplay second while enabled, and grows velocity by
 * acceleration per gameplay second. An object with a Rigidbody2D has the body's velocity set
 * instead; with onlyX only the x part is set, so gravity keeps the y.
 */
using UnityEngine;

public class Velocity : MonoBehaviour
{
	public Vector2 velocity;
	public Vector2 acceleration;
	public bool onlyX = false;

	void Update()
	{
		Rigidbody2D rb = GetComponent<Rigidbody2D>();
		if (rb != null)
		{
			if (onlyX)
				rb.velocity = new Vector2(velocity.x, rb.velocity.y);
			else
				rb.velocity = velocity;
		}
		else
		{
			transform.position += (Vector3)(velocity * GameFlow.Instance.gameplayDeltaTime());
		}
		velocity += acceleration * GameFlow.Instance.gameplayDeltaTime();
	}
}
