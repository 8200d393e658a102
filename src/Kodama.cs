using UnityEngine;

/// <summary>
/// Fades in and out on a sine wave and can hurt the player only while mostly visible. Every two
/// seconds of gameplay time, it picks at random between walking at speed 30 and standing.
/// </summary>
public class Kodama : MonoBehaviour {

	Animator animator;
	
	public Transform sprite;

	// Use this for initialization
	void Start () {
		animator = transform.Find("EnemySprite").GetComponent<Animator>();
	}
	
	float counter;
	float counter2;
	
	// Update is called once per frame
	void Update () {
		
		counter += GameFlow.Instance.gameplayDeltaTime();
		counter2 += GameFlow.Instance.gameplayDeltaTime();
		if (counter > 2f) {
			counter = 0f;
			if (UnityEngine.Random.value < 0.5f) {
			    animator.Play(Animator.StringToHash("KodamaWalk"));
			    GetComponent<HorizMovement>().speed = 30f;
			} else {
			    animator.Play(Animator.StringToHash("Kodama"));
			    GetComponent<HorizMovement>().speed = 0f;
			}
		}
		
		// Maps the sine into an alpha from 0 to 1 over about 6.28 seconds. counter2 = 0 gives 0.5,
		// which already counts as visible, and about 4.71 gives 0.
		float val = ((Mathf.Sin(counter2) + 1) / 2f);
		sprite.GetComponent<SpriteRenderer>().color = new Vector4(1f, 1f, 1f, val);
		
		// takeDamage stays false in both cases; only doesDamage follows the fade.
		if (val < 0.5f) {
		    GetComponent<Enemy>().takeDamage = false;
		    GetComponent<Enemy>().doesDamage = false;
		} else {
		    GetComponent<Enemy>().takeDamage = false;
		    GetComponent<Enemy>().doesDamage = true;
		}
		
	}
}
