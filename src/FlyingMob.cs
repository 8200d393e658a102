/*
 * Steers a flying enemy straight toward a point 30 units above the player, re-aiming every
 * turntime seconds of gameplay time and facing the player by flipping its x scale. The heading is
 * stored both as an angle and as a unit vector. Every frame, that vector times speed is written to
 * the Velocity component on the same object.
 */
using UnityEngine;

public class FlyingMob : MonoBehaviour
{
	private void Awake()
	{
		this.enemy = base.GetComponent<Enemy>();
	}

	private void Start()
	{
		this.dir = Mathf.Sign(GameFlow.Instance.player.position.x - base.transform.position.x);
		// Mirrors the sprite: a player to the right (dir 1) gives x scale -1.
		base.transform.localScale = new Vector2(-this.dir, 1f);
		// Converts radians to degrees, and the next line converts back; a player 100 to the right
		// and 70 below gives atan2(-40, 100), about -21.8 degrees.
		this.direction = Mathf.Rad2Deg * Mathf.Atan2(GameFlow.Instance.player.position.y - base.transform.position.y + 30f, GameFlow.Instance.player.position.x - base.transform.position.x);
		this.direction_vector = new Vector2(Mathf.Cos(this.direction * Mathf.Deg2Rad), Mathf.Sin(this.direction * Mathf.Deg2Rad));
	}

	private void Update()
	{
		// Counts gameplay time rather than frame time, so re-aiming follows GameFlow's clock.
		this.counter += GameFlow.Instance.gameplayDeltaTime();
		if (this.counter > this.turntime)
		{
			this.dir = Mathf.Sign(GameFlow.Instance.player.position.x - base.transform.position.x);
			base.transform.localScale = new Vector2(-this.dir, 1f);
			this.direction = Mathf.Rad2Deg * Mathf.Atan2(GameFlow.Instance.player.position.y - base.transform.position.y + 30f, GameFlow.Instance.player.position.x - base.transform.position.x);
			this.direction_vector = new Vector2(Mathf.Cos(this.direction * Mathf.Deg2Rad), Mathf.Sin(this.direction * Mathf.Deg2Rad));
			this.counter = 0f;
		}
		// The heading is a unit vector, so the velocity always has magnitude speed, however far
		// away the player is.
		base.GetComponent<Velocity>().velocity = this.direction_vector * this.speed;
	}

	private Animator animator;

	private Enemy enemy;

	public string aniPre = "bunny";

	public float speed = 35f;

	public float turntime = 0.1f;

	private float counter;

	private float direction;

	private float dir;

	private Vector2 direction_vector;
}
