/*
 * Steers a flying enemy straight toward a point 30 units above the player, re-aiming every
 * turntime seconds of gameplay time and facing the player by flipping its x scale. The heading is
 * stored both as an angle and as a unit vector. Every frame, that vector times speed is written to
 * the Velocity component on the same object.
 */
using UnityEngine;

public class FlyingMob : MonoBehaviour
{
	// Token: 0x06000332 RID: 818 RVA: 0x00013E35 File Offset: 0x00012035
	private void Awake()
	{
		this.enemy = base.GetComponent<Enemy>();
	}

	// Token: 0x06000333 RID: 819 RVA: 0x00013E44 File Offset: 0x00012044
	private void Start()
	{
		this.dir = Mathf.Sign(GameFlow.Instance.player.position.x - base.transform.position.x);
		// Mirrors the sprite: a player to the right (dir 1) gives x scale -1.
		base.transform.localScale = new Vector2(-this.dir, 1f);
		// Converts radians to degrees, and the next line converts back; a player 100 to the right
		// and 70 below gives atan2(-40, 100), about -21.8 degrees.
		this.direction = 57.29578f * Mathf.Atan2(GameFlow.Instance.player.position.y - base.transform.position.y + 30f, GameFlow.Instance.player.position.x - base.transform.position.x);
		this.direction_vector = new Vector2(Mathf.Cos(this.direction * 0.017453292f), Mathf.Sin(this.direction * 0.017453292f));
	}

	// Token: 0x06000334 RID: 820 RVA: 0x00013F40 File Offset: 0x00012140
	private void Update()
	{
		// Counts gameplay time rather than frame time, so re-aiming follows GameFlow's clock.
		this.counter += GameFlow.Instance.gameplayDeltaTime();
		if (this.counter > this.turntime)
		{
			this.dir = Mathf.Sign(GameFlow.Instance.player.position.x - base.transform.position.x);
			base.transform.localScale = new Vector2(-this.dir, 1f);
			this.direction = 57.29578f * Mathf.Atan2(GameFlow.Instance.player.position.y - base.transform.position.y + 30f, GameFlow.Instance.player.position.x - base.transform.position.x);
			this.direction_vector = new Vector2(Mathf.Cos(this.direction * 0.017453292f), Mathf.Sin(this.direction * 0.017453292f));
			this.counter = 0f;
		}
		// The heading is a unit vector, so the velocity always has magnitude speed, however far
		// away the player is.
		base.GetComponent<Velocity>().velocity = this.direction_vector * this.speed;
	}

	// Token: 0x04000BD5 RID: 3029
	private Animator animator;

	// Token: 0x04000BD6 RID: 3030
	private Enemy enemy;

	// Token: 0x04000BD7 RID: 3031
	public string aniPre = "bunny";

	// Token: 0x04000BD8 RID: 3032
	public float speed = 35f;

	// Token: 0x04000BD9 RID: 3033
	public float turntime = 0.1f;

	// Token: 0x04000BDA RID: 3034
	private float counter;

	// Token: 0x04000BDB RID: 3035
	private float direction;

	// Token: 0x04000BDC RID: 3036
	private float dir;

	// Token: 0x04000BDD RID: 3037
	private Vector2 direction_vector;
}
