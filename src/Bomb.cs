/*
 * Hovers 30 units above the player and jitters harder as counter climbs toward 1. A right click,
 * or the player's invincibility timer being positive, detonates it. Detonation flashes the screen,
 * shakes the camera and destroys every Loose-tagged object within 60 units of the player on both
 * axes.
 */
using UnityEngine;

public class Bomb : MonoBehaviour {
	
	float counter = 0;
	
	public Transform bomboutline;
	
	void Start() {
		transform.position = GameFlow.Instance.player.position+new Vector3(0,30,0);
	}

	void Update() {
		if (counter < 1) {
			// Dividing by 3 makes counter reach 1 after about three seconds; the last step can
			// overshoot it slightly.
			counter += GameFlow.Instance.gameplayDeltaTime()/3;
		}
		// At counter = 1 the body jitters by up to ±1 unit per axis and the outline by up to ±5.
		transform.position = GameFlow.Instance.player.position+new Vector3(0,30,0) + new Vector3(counter*2*(Random.value-0.5f),counter*2*(Random.value-0.5f),0);
		bomboutline.localPosition = new Vector2(counter*10*(Random.value-0.5f),counter*10*(Random.value-0.5f));
		if (Input.GetMouseButtonDown(1) || GameFlow.Instance.player.GetComponent<Player>().invincibleTimer > 0) {
			Destroy(gameObject);
			GUIHelper.Instance.Screenflash(new Color(1,1,1));
			CameraShake.Instance.Shake(3f);
			SoundEffects.Instance.MakeSound("exuprosion");
			foreach (GameObject loose in GameObject.FindGameObjectsWithTag("Loose")) {
				if (Mathf.Abs(loose.transform.position.x-GameFlow.Instance.player.position.x) < 60) {
					if (Mathf.Abs(loose.transform.position.y-GameFlow.Instance.player.position.y) < 60) {
						Destroy(loose);
					}
				}
			}
		}
	}
	
}
