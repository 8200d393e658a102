/*
 * Marks a respawn point: touching it as a trigger or as a solid collider sets the player's
 * lastGroundedPos to 20 units above this object.
 */
using UnityEngine;

public class SafeSpot : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
	{
        if(other.gameObject.name == "Player")
        {
            GameFlow.Instance.player.GetComponent<Player>().lastGroundedPos = new Vector2(transform.position.x, transform.position.y + 20f);
        }
    }
    private void OnCollisionEnter2D(Collision2D other)
	{
        if(other.gameObject.name == "Player")
        {
            GameFlow.Instance.player.GetComponent<Player>().lastGroundedPos = new Vector2(transform.position.x, transform.position.y + 20f);
        }
    }
}
