/*
 * Removes this object when the scene starts if quest 12 is already done.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Rockslide : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    	if(GameFlow.quests[12].one==1)
    	{
    		Destroy(gameObject);
    	}
    }
}
