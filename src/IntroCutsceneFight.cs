/*
 * Each frame, sets the alpha of every grandchild sprite to 1 − (distance of its group from the
 * player plus 8) / 50, then halves it. A group at the offset point shows at 0.5.
 */
using UnityEngine;

public class IntroCutsceneFight : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		foreach (Transform group in base.transform)
		{
			float dist = Mathf.Abs(group.position.x - GameFlow.Instance.player.position.x - 8f);
			foreach (Transform part in group)
			{
				part.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f - dist / 50f);
				part.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, part.GetComponent<SpriteRenderer>().color.a * 0.5f);
			}
		}
	}
}
