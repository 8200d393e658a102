/*
 * Spins the object about z, or points it along its Rigidbody2D velocity when followphysics is set.
 */
using UnityEngine;

public class Rotator : MonoBehaviour {
    /// <summary>
    /// Degrees per gameplay second; 30 gives a full turn every 12 s, and a negative value turns
    /// clockwise.
    /// </summary>
    public float speed = 30;
    public bool followphysics = false;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        if (followphysics)
        {
            // Setting transform.right aims the object's +x axis along its motion.
            transform.right = new Vector3(GetComponent<Rigidbody2D>().velocity.x, GetComponent<Rigidbody2D>().velocity.y, 0);
        }
        else
            transform.eulerAngles = new Vector3(0, 0, transform.eulerAngles.z + speed * GameFlow.Instance.gameplayDeltaTime());
    }
}
