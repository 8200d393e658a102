/*
 * Pause-menu buttons. Both undo the pause by restoring time scale 1 and releasing the player;
 * ExitPause then unloads the UIMenu scene, and QuitToMenu loads the title scene with a black fade.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Options : MonoBehaviour {
	public void ExitPause(){
		GameFlow.Instance.player.GetComponent<Player>().pauseToggle = false;
		SceneManager.UnloadSceneAsync("UIMenu");
		Time.timeScale = 1;
		GameFlow.Instance.paused = false;
		GameFlow.Instance.player.GetComponent<Player>().StopBeingStopped();
	}
	public void QuitToMenu(){
		GameFlow.Instance.player.GetComponent<Player>().pauseToggle = false;
		Time.timeScale = 1;
		GameFlow.Instance.paused = false;
		GameFlow.Instance.player.GetComponent<Player>().StopBeingStopped();
		GameFlow.Instance.LoadScene("Scenes/Title",ScreenFader.FadeType.Black);
	}
}
