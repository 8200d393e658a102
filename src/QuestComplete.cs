/*
 * Keeps this object 30 units above the player, placing it once in Start and again every frame in
 * Update.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class QuestComplete : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    	transform.position=GameFlow.Instance.player.position+(new Vector3(0,30,0));
    }

    // Update is called once per frame
    void Update()
    {
    	transform.position=GameFlow.Instance.player.position+(new Vector3(0,30,0));
    }
}
