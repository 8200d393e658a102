/*
 * Scales the object between 0.7 and 1.3 along a sine wave whose phase starts at a random angle.
 */
using UnityEngine;

public class Pulser : MonoBehaviour {
    private float pulse;
    public bool dynamic = false;
	// Use this for initialization
	void Start () {
        // A random phase in degrees keeps several pulsers out of step; when dynamic is false this
        // size stays.
        pulse = Random.value * 360;
        transform.localScale = new Vector3(1 + 0.3f * Mathf.Sin(pulse * Mathf.Deg2Rad), 1 + 0.3f * Mathf.Sin(pulse * Mathf.Deg2Rad), 1);
    }
	
	// Update is called once per frame
	void Update () {
		
        if (dynamic == true)
        {
            // 150 degrees per gameplay second gives one full pulse every 2.4 s.
            pulse += GameFlow.Instance.gameplayDeltaTime()*150;
            transform.localScale = new Vector3(1 + 0.3f * Mathf.Sin(pulse * Mathf.Deg2Rad), 1 + 0.3f * Mathf.Sin(pulse * Mathf.Deg2Rad), 1);
            
        }
    }
}
