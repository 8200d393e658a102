using UnityEngine;

/// <summary>
/// Lights up once touched and remembers that per level in GameFlow.tiledata, so a reloaded level
/// shows shrines already lit.
/// </summary>
public class StoneShrine : MonoBehaviour {

	/// <summary>
	/// Counts from 1; entry id - 1 of the level's list holds 0 for unlit and 1 for lit.
	/// </summary>
	public int id;
	public Transform light;


	// Use this for initialization
	void Start () {
	
		Refresh();
	
	}
	
	public void Touch() {
		
		// The chime plays only on the first touch, while the entry is still 0.
		if (GameFlow.tiledata[GameFlow.level][id - 1] == 0) {
			SoundEffects.Instance.MakeSound("Chime");
		}
		GameFlow.tiledata[GameFlow.level][id - 1] = 1;
		
		Refresh();
	
	}
	
	void Refresh() {
	
		if (GameFlow.tiledata[GameFlow.level][id - 1] == 0) {
			// Scaling the light to zero hides it without turning off its object.
			light.localScale = new Vector3(0f, 0f, 1f);
		} else {
			light.localScale = new Vector3(1f, 1f, 1f);
		}
	
	}
}
