/*
 * Reads keyboard and mouse each frame and drives Player. Escape pauses by loading the UIMenu scene
 * additively and freezing Time.timeScale, or unpauses by unloading it. Every frame, startMovements
 * runs first, then held keys call Player's input methods, and computeMovements runs last even
 * while input is blocked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


/// <summary>
/// This is the player, has everything to do with controlling the player.
/// </summary>
public class PlayerControl : MonoBehaviour {

	public Transform player;
	private Player ps;

	// Use this for initialization
	void Awake () {
		ps = player.GetComponent<Player>();
	}

	// Use this for initialization
	void Start () {
	}

	void Update() {
        // Ignored during a screen fade. The Player's pauseToggle records which way the next press
        // goes.
        if (Input.GetKeyDown(KeyCode.Escape)&&!ScreenFader.IsFading) {
			if (ps.pauseToggle == true) {
				SceneManager.UnloadSceneAsync("UIMenu");
				Time.timeScale = 1;
				GameFlow.Instance.paused = false;
				GameFlow.Instance.player.GetComponent<Player> ().StopBeingStopped();
			} else {
				SceneManager.LoadSceneAsync ("UIMenu",LoadSceneMode.Additive);
				GameFlow.Instance.paused = true;
				GameFlow.Instance.player.GetComponent<Player> ().stopped = true;
				Time.timeScale = 0;
			}
                ps.pauseToggle = !ps.pauseToggle;


		}

		Movement1 ();
	}

	void Movement1() {
		ps.startMovements ();
		if (!ps.stopped && GameFlow.Instance.timeScale != 0) {
			if (Input.GetKeyDown ("w")) {
				ps.jump ();
			}
			if (Input.GetKeyUp ("w")) {
				ps.jumpdone ();
			}
			if (Input.GetKey ("w")) {
				ps.jumphold ();
			}
			if (Input.GetKey ("s")) {
				ps.down ();
			}
			if (Input.GetKey ("a")) {
				ps.moveLeft ();
			}
			if (Input.GetKey ("d")) {
				ps.moveRight ();
			}
			if (Input.GetMouseButton (0)) {
				ps.fastAttack ();
			}
			if (Input.GetMouseButtonDown (1)) {
				ps.dodge ();
			}
		}
		ps.computeMovements ();
	}
}
