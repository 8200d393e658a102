/*
 * Draws the tongue as a line from where it spawned to where it is now, both ends offset by (−16,
 * 2.8).
 */
using UnityEngine;

public class GiantFrogTongue : MonoBehaviour {
    
    void Start () {
        GetComponent <LineRenderer>().SetPosition (0, transform.position + new Vector3 (-16,2.8f,0));
    }
    
    void Update () {
        GetComponent <LineRenderer>().SetPosition (1, transform.position + new Vector3 (-16,2.8f,0));
    }
}
