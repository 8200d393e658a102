using UnityEngine;

/// <summary>
/// Every half second of gameplay time, flaps toward the player through Enemy.Knockback, with a
/// louder sound when on screen.
/// </summary>
public class FlyingBunny : MonoBehaviour {

	float counter;

	void Update () {
		
		counter += GameFlow.Instance.gameplayDeltaTime();
		if (counter > 0.5f) {
			counter = 0f;
			
			// isVisible is true when any camera renders child 0; otherwise the quieter sound
			// plays.
			if (transform.GetChild(0).GetComponent<Renderer>().isVisible) {
				SoundEffects.Instance.MakeSound("flap");
			} else {
				SoundEffects.Instance.MakeSound("flapsoft");
			}
			
			// Mathf.Sign returns 1 for zero, so a player level with the bunny counts as above and
			// gets the larger lift of 4.
			int vertdir = (int)Mathf.Sign (GameFlow.Instance.player.position.y - this.transform.position.y);
			int horizdir = (int)Mathf.Sign (GameFlow.Instance.player.position.x - this.transform.position.x);
			
			if (vertdir > 0) {
				GetComponent<Enemy>().Knockback(horizdir, new Vector2(1f, 4f));
			} else {
				GetComponent<Enemy>().Knockback(horizdir, new Vector2(1f, 2f));
			}
		}
	}
	
	
	void Dead() {
		// Adds to the second counter of quest 0 only while its first field is 1.
		if (GameFlow.quests[0].one == 1)
			GameFlow.quests[0].two++;
	}
}
