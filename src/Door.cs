/*
 * Acts as a scene exit: while the player is within xwidth and ywidth of the door an indicator
 * sprite above it is shown, and holding the mouse button saves the arrival position, clears the
 * jump state, stores the current health and loads the target scene with a fade.
 */
using UnityEngine;

public class Door : MonoBehaviour {
	public string scene;
	public Vector2 playerpos;
	public float yElevation = 40;
	public float xwidth = 50;
	public float ywidth = 50;
	bool transitioned;
	Transform doorIndicator;
	// Use this for initialization
	void Start () {
		doorIndicator = Instantiate (GameFlow.Instance.doorIndicator);
		doorIndicator.parent = transform;
		doorIndicator.localPosition = new Vector3(0,yElevation,0);
		doorIndicator.GetComponent<SpriteRenderer>().enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
		if(Mathf.Abs(GameFlow.Instance.player.position.x - transform.position.x) < xwidth){
			if(Mathf.Abs(GameFlow.Instance.player.position.y - transform.position.y) < ywidth){
				// The button is checked as held, not newly pressed, so transitioned is what keeps
				// the load from starting again on later frames.
				if(Input.GetMouseButton(0) && !transitioned && !GameFlow.Instance.paused && !ScreenFader.IsFading){
					GameFlow.Instance.SetPlayerPos(playerpos);
					GameFlow.Instance.SetPlayerJump(false);
					GameFlow.playerhealth = GameFlow.Instance.player.GetComponent<Player>().getHealth();
					GameFlow.Instance.LoadScene(scene,ScreenFader.FadeType.Loading);
					transitioned = true;
				}
				doorIndicator.GetComponent<SpriteRenderer>().enabled = true;
			}
			else{
			doorIndicator.GetComponent<SpriteRenderer>().enabled = false;
			}
		}
		else{
			doorIndicator.GetComponent<SpriteRenderer>().enabled = false;
		}
	}
}
