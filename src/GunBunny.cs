using UnityEngine;
using System.Collections;

/// <summary>
/// Shoots at a player who comes within 300 units horizontally and 200 vertically, at most once
/// every two seconds. Update starts the animation, sound and facing. Shoot then opens a short
/// window in which the bunny can be hurt, and fires the bullet half a second after the trigger.
/// </summary>
public class GunBunny : MonoBehaviour {

	Animator animator;
	public Transform bunnybullet;

	// Use this for initialization
	void Start () {
		animator = transform.Find("EnemySprite").GetComponent<Animator>();
	}
	
	float counter;
	
	// Update is called once per frame
	void Update () {
		
		counter += GameFlow.Instance.gameplayDeltaTime();
		
		// The counter is only reset when a shot fires. While the player is out of range, it keeps
		// growing, so the bunny fires as soon as the player comes back into range.
		if (counter > 2f) {
		
			if (Mathf.Abs(GameFlow.Instance.player.position.x - transform.position.x) < 300) {
				if (Mathf.Abs(GameFlow.Instance.player.position.y - transform.position.y) < 200) {
					
					counter = 0f;
					animator.Play(Animator.StringToHash("GunBunny"));
					StartCoroutine(Shoot());
					
					if (transform.GetChild(0).GetComponent<Renderer>().isVisible) {
						SoundEffects.Instance.MakeSound("gun");
					} else {
						SoundEffects.Instance.MakeSound("gunsoft");
					}
					// Faces opposite to TowardsPlayer.dir; the bullet copies this scale in Shoot.
					transform.localScale = new Vector3(-1f * GetComponent<TowardsPlayer>().dir, 1f, 1f);
					
					
					
				}
			}
		}
		
		
	}
	
	IEnumerator Shoot() {
	
		yield return new WaitForSeconds(0.25f);
		
		// The firing direction is read 0.25 seconds in, so the player can move after that without
		// changing it.
		float dir = GetComponent<TowardsPlayer>().dir;
		
		// takeDamage is true only between 0.25 and 0.5 seconds after the trigger, just before the
		// bullet appears.
		GetComponent<Enemy>().takeDamage = true;
		
		yield return new WaitForSeconds(0.25f);
		
		GetComponent<Enemy>().takeDamage = false;
		
		Transform b = GameObject.Instantiate(bunnybullet);
		// Spawns 3 units above the bunny. A single force, its x part signed by dir, launches the
		// bullet.
		b.position = this.transform.position + new Vector3(0, 3f, 0);
		b.GetComponent<Rigidbody2D>().AddForce(new Vector2(dir * 3000f * 6000f, 1500f * 1000));
		b.localScale = this.transform.localScale;
	
	}
}
