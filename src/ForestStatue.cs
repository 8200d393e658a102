using UnityEngine;
using System.Collections;

/// <summary>
/// Waits until the player comes near, then strikes once toward them. The strike deals damage for
/// about half a second and leaves a trail of streak sprites.
/// </summary>
public class ForestStatue : MonoBehaviour {

	Animator animator;
	
	public Transform streak;
	public Sprite streakSprite;
	bool striked;
	
	float dir;

	// Use this for initialization
	void Start () {
		animator = transform.Find("EnemySprite").GetComponent<Animator>();
	}
	
	// Update is called once per frame
	void Update () {
	
		if (!striked) {
			// dir is +1 when the player is to the right and -1 when to the left; it stops changing
			// after the strike begins.
			dir = -1f * Mathf.Sign(transform.position.x - GameFlow.Instance.player.position.x);
	
			// Squared distance under 5000 means the player is within about 70.7 units.
			if (Mathf.Pow(transform.position.x - GameFlow.Instance.player.position.x, 2) + 
					Mathf.Pow(transform.position.y - GameFlow.Instance.player.position.y, 2) < 5000f) {
				transform.localScale = new Vector3(dir, 1f, 1f);
				// Never reset, so each statue strikes only once.
				striked = true;
				animator.Play(Animator.StringToHash("ForestStatueStrike"));
				StartCoroutine(Strike());
			}
		}
	}
	
	IEnumerator Strike() {
	
		GetComponent<Enemy>().doesDamage = true;
		GetComponent<Enemy>().Knockback(-1, new Vector2(dir * -5000, 0));
		
		// Ten streaks 0.05 seconds apart keep doesDamage on for about 0.5 seconds. Each streak is
		// placed 0.1 behind in z and flipped by dir.
		for (int i = 0; i < 10; i++) {
			Transform newobj = GameObject.Instantiate(streak, this.transform.position + new Vector3(0, 0, 0.1f), Quaternion.identity);
			newobj.GetComponent<SpriteRenderer>().sprite = streakSprite;
			newobj.localScale = new Vector2(dir, 1f);
			yield return new WaitForSeconds(0.05f);
		}
	
		GetComponent<Enemy>().doesDamage = false;

	}
}
