/*
 * Removes this gate at start once quests 22 and 19 both have one equal to 1.
 */
using UnityEngine;

public class GateBlock : MonoBehaviour {

	// Use this for initialization
	void Start () {

        if (GameFlow.quests[22].one == 1 && GameFlow.quests[19].one == 1)
            Destroy(gameObject);
    }
	
}
