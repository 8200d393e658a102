/*
 * Moves the player to another scene on Touch: it sets the arrival position and jump flag, carries
 * the player's health over, then starts a loading fade.
 */
using UnityEngine;

public class DoorTouch : MonoBehaviour
{
	// Token: 0x06000457 RID: 1111 RVA: 0x00017C83 File Offset: 0x00015E83
	private void Start()
	{
	}

	// Token: 0x06000458 RID: 1112 RVA: 0x00017C88 File Offset: 0x00015E88
	public void Touch()
	{
		if (!this.transitioned)
		{
			// When quest 21's field one is 1, this replaces the inspector arrival position for
			// that scene.
			if (this.scene == "KanakoFight" && GameFlow.quests[21].one == 1)
			{
				this.playerpos = new Vector2(6641f, 1020f);
			}
			GameFlow.Instance.SetPlayerPos(this.playerpos);
			GameFlow.Instance.SetPlayerJump(this.playerJump);
			GameFlow.playerhealth = GameFlow.Instance.player.GetComponent<Player>().getHealth();
			GameFlow.Instance.LoadScene(this.scene, ScreenFader.FadeType.Loading);
			// Set after the load starts and never cleared here, so later touches do nothing.
			this.transitioned = true;
		}
	}

	// Token: 0x04000C7F RID: 3199
	public string scene;

	// Token: 0x04000C80 RID: 3200
	public Vector2 playerpos;

	// Token: 0x04000C81 RID: 3201
	public bool playerJump;

	// Token: 0x04000C82 RID: 3202
	private bool transitioned;
}
