/*
 * Shows or removes a character based on quest progress and, the first time the player walks into
 * this trigger, plays a one-off dialogue cutscene. Start destroys kero unless quests 22 and 19 are
 * both done, and turns on its NPC component if quest 26 is already done. Entering the trigger sets
 * the camera and starts the Cutscene coroutine. The coroutine waits until the DialogueEnd callback
 * sets done, then restores the camera, marks quest 26 done and enables the NPC.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MoriyaCutscene : MonoBehaviour
{
	/// <summary>
	/// Set by DialogueEnd when the last dialogue box ends; Cutscene polls it and clears it
	/// afterwards.
	/// </summary>
	private bool done;
	/// <summary>
	/// Stops the trigger from starting the cutscene again; Start also sets it when kero is
	/// destroyed, so the cutscene never runs without its character.
	/// </summary>
	private bool activated;

    public Transform kero;
    public Transform keroholder;
    // Start is called before the first frame update
    void Start()
    {
    	if(GameFlow.quests[22].one!=1||GameFlow.quests[19].one!=1)//Destroy if not enough quests done
    	{
    		activated=true;
    		Destroy(kero.gameObject);
    	}
    	if(GameFlow.quests[26].one==1)
    	{
    		kero.GetComponent<NPC>().enabled=true;
    	}
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerEnter2D(Collider2D other)
    {
		// The quest 26 check keeps the cutscene from replaying on later visits once it has been
		// finished.
		if(other.gameObject.name=="Player"&&GameFlow.quests[26].one==0&&activated==false)
		{
			GameFlow.Instance.SetCamera(822,822,551,551);
			StartCoroutine(Cutscene());
			// Set right after starting the coroutine, so touching the trigger again mid-cutscene
			// starts no second copy.
			activated=true;
		}
	}

    void DialogueEnd()
    {
    	done=true;
    }

    void Shake()
    {

    }

    IEnumerator Cutscene()
    {
    	GameFlow.Instance.setTimeScale(0);
    	yield return new WaitForSeconds(1);
    	Queue<DialogueBox> q=new Queue<DialogueBox>();
    	q.Enqueue(new DialogueBox("Little girl... do you seek to enter the world of the gods?"));
    	q.Enqueue(new DialogueBox("These torii gates are not to be taken lightly."));
    	q.Enqueue(new DialogueBox("Those who entered have been said to encounter visions from their past lives,"));
    	q.Enqueue(new DialogueBox("and spirits who prey on those who lose their way."));
    	q.Enqueue(new DialogueBox("If you're prepared to conquer your past..."));
    	// Only the last box carries DialogueEnd, so done turns true only after the whole queue has
    	// been shown.
    	q.Enqueue(new DialogueBox("The path to tommorow lies here.",DialogueEnd));
    	GUIHelper.Instance.StartDialogueSmallStop(q, kero.position+new Vector3(0,40,-0.1f));

    	// Checked every 0.1 seconds until the dialogue finishes.
    	while(!done)
		{
			yield return new WaitForSeconds(0.1f);
		}
		done=false;
		GameFlow.Instance.ResetCamera();
    	// Marking quest 26 done makes Start enable the NPC directly on later loads and blocks the
    	// trigger.
    	GameFlow.quests[26].one=1;
		yield return new WaitForSeconds(1);
    	kero.GetComponent<NPC>().enabled=true;
    }
}
