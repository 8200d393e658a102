/*
 * Pulses a sprite and its light: scale and light range ping-pong together while the glow centre
 * drifts down 60 units per second. Once the scale has sat below 0.002 on three frames, the pulse
 * stops until a random relight.
 */
using UnityEngine;

public class Glow : MonoBehaviour {

	public Transform glowCenter;

	public float speed = .1f;
	public float maxSize = .3f;
	public float maxGlow = 80f;
	
	private int hitzero;
	private float counter;

	public bool alive = true;

	private float chance = 0.003f;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (transform.localScale.x < 0.002f && alive) {
			if (hitzero < 2) {
				hitzero++;
			} else {
				alive = false;
			}
		}

		if (alive) {
			counter += Time.deltaTime;
			transform.localScale = new Vector2( Mathf.PingPong(counter * speed, maxSize), Mathf.PingPong(counter * speed, maxSize) );
			glowCenter.GetComponent<Light>().range = Mathf.PingPong(counter * speed, maxSize) * (maxGlow / maxSize);
			glowCenter.localPosition = new Vector3( glowCenter.localPosition.x, glowCenter.localPosition.y - (Time.deltaTime * 60), glowCenter.localPosition.z);
		}

		if (!alive) {
			// At 0.003 per frame, about 60 fps gives roughly one relight per 5.6 seconds.
			if (Random.value < chance) {
				alive = true;
				hitzero = 0;
			}
		}
	}
}
