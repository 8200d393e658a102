using UnityEngine;

/// <summary>
/// Flips a shared switch when tapped and shows its state, so a bridge with the same id follows it.
/// </summary>
public class Lever : MonoBehaviour {

	public int id;
	
	public Sprite left;
	public Sprite right;

	// Use this for initialization
	void Start () {
	
		Refresh();
	
	}
	
	public void Tap() {
	
		// Toggles between 0 and 1, so the entry must already hold 0 or 1.
		GameFlow.switches[id] = 1 - GameFlow.switches[id];
		
		Refresh();
	
	}
	
	public void Refresh() {
	
		if (GameFlow.switches[id] == 1) {
			GetComponent<SpriteRenderer>().sprite = right;
		} else {
			GetComponent<SpriteRenderer>().sprite = left;
		}
	
	}
}
