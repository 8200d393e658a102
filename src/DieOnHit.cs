/*
 * When the object named Player enters this trigger, it damages that player, calls
 * RespawnLastGround, resets every MovingPlatform in the scene and calls playerFell on a Tenshi if
 * one exists.
 */
using UnityEngine;

public class DieOnHit : MonoBehaviour
{
    public bool dmg;
    private void OnTriggerEnter2D(Collider2D other)
	{
        if(other.gameObject.name == "Player")
            {
                // With dmg set, Dmg receives 0; otherwise it receives -5.
                if(dmg)
                {
                    GameFlow.Instance.player.GetComponent<Player>().Dmg(0f);
                }
                else
                {
                    GameFlow.Instance.player.GetComponent<Player>().Dmg(-5f);
                }
                GameFlow.Instance.player.GetComponent<Player>().RespawnLastGround();
                MovingPlatform[] platforms = GameObject.FindObjectsOfType<MovingPlatform>();
                foreach(MovingPlatform m in platforms)
                {
                    m.ResetPlatform();
                }
                Tenshi t = GameObject.FindObjectOfType<Tenshi>();
                if(t != null)
                {
                    t.playerFell();
                }
            }
    }
}
