/*
 * Every two seconds of gameplay time, it takes its facing from TowardsPlayer, plays a shoot
 * animation and starts a volley. After 0.3 seconds the volley fires ten steps 0.03 seconds apart.
 * Each step creates one bullet of each prefab with speed 160 to 190 and direction 180 to 200,
 * flipped by the facing. The facing stays fixed for the whole volley.
 */
using UnityEngine;
using System.Collections;

public class Spider : MonoBehaviour {
	
	Animator animator;
	public Transform waterbullet;
	public Transform waterbullet2;
	
	float counter;
	
	float dir;
	
	void Start () {
		animator = transform.Find("EnemySprite").GetComponent<Animator>();
		dir = GetComponent<TowardsPlayer>().dir;
	}
	
	void Update () {
		counter += GameFlow.Instance.gameplayDeltaTime();
		if (counter > 2) {
			dir = GetComponent<TowardsPlayer>().dir;
			counter = 0;
			animator.Play(Animator.StringToHash("SpiderShoot"));
			StartCoroutine(Shoot());
		}
		// The sprite follows the stored dir, not the live one, so it turns only when a volley
		// starts.
		transform.Find("EnemySprite").localScale = new Vector3(dir,1,1);
	}
	
	IEnumerator Shoot() {
		yield return new WaitForSeconds(0.3f);
		SoundEffects.Instance.MakeSound("spider");
		// Two passes of five steps give ten steps, about 0.3 seconds of firing.
		for (int j = 0; j < 2; j++) {
			for (int i = 0; i < 5; i++) {
				yield return new WaitForSeconds(0.03f);
				// This loop runs once, so each step creates exactly one waterbullet.
				for (int k = 0; k < 1; k++) {
					Transform newbullet = Instantiate(waterbullet,transform.position+new Vector3(0,0,0.01f),Quaternion.identity);
					newbullet.GetComponent<Bullet>().speed = Random.value*30 + 160;
					newbullet.GetComponent<Bullet>().direction = 180 + Random.value*20;
					newbullet.GetComponent<Bullet>().flipDirection(-1*dir);	
				}
				Transform b = Instantiate(waterbullet2,transform.position+new Vector3(0,0,0.01f),Quaternion.identity);
				b.GetComponent<Bullet>().speed = Random.value*30 + 160;
				b.GetComponent<Bullet>().direction = 180 + Random.value*20;
				b.GetComponent<Bullet>().flipDirection(-1*dir);
				
			}
		}
	}
}
