/*
 * Plays a footstep sound chosen by the surface the player stands on, as reported by
 * Player.GroundedBy; standing on WaterStone also heals the player once per step.
 */
using UnityEngine;

public class Footstep : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}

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
