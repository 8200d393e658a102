/*
 * Pages through a list of song panels, one active at a time, using the arrow keys, A/D or the
 * public Left and Right methods.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class MusicMenu : MonoBehaviour {

	public List<Transform> songs;
	/// <summary>
	/// Parallel to songs: the button selected when each page opens. It needs at least as many
	/// entries as songs.
	/// </summary>
	public List<Transform> firstsongs;
	private int index;

	/// <summary>
	/// Leaving the menu returns it to the first page.
	/// </summary>
	void OnDisable(){
		songs[index].gameObject.SetActive(false);
		index = 0;
		songs[index].gameObject.SetActive(true);
	}
	void Update(){
		if(Input.GetKeyDown(KeyCode.LeftArrow)||Input.GetKeyDown("a")){Left();}
		else if(Input.GetKeyDown(KeyCode.RightArrow)||Input.GetKeyDown("d")){Right();}
	}
	public void Left(){
		if (index == 0) {
			return;
		}
		SoundEffects.Instance.MakeSound ("select");
		songs [index].gameObject.SetActive (false);
        index--;
		songs [index].gameObject.SetActive (true);
		EventSystem.current.SetSelectedGameObject (firstsongs[index].gameObject);
	}
	public void Right(){
		if (index == songs.Count - 1) {
			return;
		}
		SoundEffects.Instance.MakeSound ("select");
		songs [index].gameObject.SetActive (false);
        index++;
		songs [index].gameObject.SetActive (true);
		EventSystem.current.SetSelectedGameObject (firstsongs[index].gameObject);
	}
}
