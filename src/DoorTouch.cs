/*
 * Moves the player to another scene on Touch: it sets the arrival position and jump flag, carries
 * the player's health over, then starts a loading fade.
 */
using UnityEngine;

public class DoorTouch : MonoBehaviour
{
	private void Start()
	{
	}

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

	public string scene;

	public Vector2 playerpos;

	public bool playerJump;

	private bool transitioned;
}
