/*
 * Travels from node to node and back at speed units per gameplay second. Nodes are offsets from
 * the local position it starts at, node 0 being the start. speed eases toward targetspeed, so a
 * platform given a higher speed slows down to its target. ResetPlatform puts it back at the start.
 */
using UnityEngine;

public class MovingPlatform : MonoBehaviour
{
	public Vector3[] localNodes;
	public float speed = 30;
	public float targetspeed = 30;

	Vector3 start;
	int node = 1;
	int step = 1;

	void Start()
	{
		start = transform.localPosition;
	}

	void Update()
	{
		speed += (targetspeed - speed) * GameFlow.Instance.gameplayDeltaTime();
		float move = speed * GameFlow.Instance.gameplayDeltaTime();
		Vector3 delta = start + localNodes[node] - transform.localPosition;
		if (delta.magnitude > move)
		{
			transform.localPosition += delta.normalized * move;
		}
		else
		{
			transform.localPosition = start + localNodes[node];
			// At either end the platform turns back, e.g. 0, 1, 2, 1, 0, 1 for three nodes.
			if (node == localNodes.Length - 1)
				step = -1;
			else if (node == 0)
				step = 1;
			node += step;
		}
	}

	public void ResetPlatform()
	{
		transform.localPosition = start;
		node = 1;
		step = 1;
	}
}
