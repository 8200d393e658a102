/*
 * Removes this object when the scene starts if the quest at index questid is already done.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class QuestDestroy : MonoBehaviour
{
	public int questid;

    // Start is called before the first frame update
    void Start()
    {
    	if(GameFlow.quests[questid].one==1)
    	{
    		Destroy(gameObject);
    	}
    }
}
