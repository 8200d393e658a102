/*
 * Plays a footstep sound chosen by the surface the player stands on, as reported by
 * Player.GroundedBy; standing on WaterStone also heals the player once per step.
 */
using UnityEngine;

public class Footstep : MonoBehaviour
{
	// Token: 0x0600017B RID: 379 RVA: 0x0000357C File Offset: 0x0000177C
	private void Start()
	{
	}

	// Token: 0x0600017C RID: 380 RVA: 0x0000357C File Offset: 0x0000177C
	private void Update()
	{
	}

	// Token: 0x0600017D RID: 381 RVA: 0x00009680 File Offset: 0x00007880
	private void PlayFootstep()
	{
		if (GameFlow.Instance.player.GetComponent<Player>().GroundedBy() == "Grass")
		{
			SoundEffects.Instance.MakeSound("FootstepGrass");
		}
		else if (GameFlow.Instance.player.GetComponent<Player>().GroundedBy() == "Stone")
		{
			SoundEffects.Instance.MakeSound("FootstepStone");
		}
		// Checked separately from the grass and stone branch; any other surface plays nothing.
		if (GameFlow.Instance.player.GetComponent<Player>().GroundedBy() == "WaterStone")
		{
			SoundEffects.Instance.MakeSound("FootstepWater");
			GameFlow.Instance.player.GetComponent<Player>().Heal();
		}
	}
}
