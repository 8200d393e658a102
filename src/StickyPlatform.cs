using UnityEngine;

/// <summary>
/// Heals the player while an object named "Player" touches the platform, by trigger or by
/// collision. Recover(0.5f) is called once per rendered frame with a fixed amount.
/// </summary>
public class StickyPlatform : MonoBehaviour {

	bool playercaught;

	void OnTriggerEnter2D(Collider2D coll){
        
        if( coll.gameObject.name == "Player"){
        
			playercaught = true;
		}
	}
	
	void OnTriggerExit2D(Collider2D coll){
        
        if( coll.gameObject.name == "Player"){
        
			playercaught = false;
		}
	}
	
	void OnCollisionEnter2D(Collision2D coll) {
	
		if( coll.gameObject.name == "Player"){
        
			playercaught = true;
		}
	}
	
	void OnCollisionExit2D(Collision2D coll) {
	
		if( coll.gameObject.name == "Player"){
        
			playercaught = false;
		}
	}
	
	void Update () {
	
		if (playercaught) {
			GameFlow.Instance.player.GetComponent<Player>().Recover(0.5f);
		}
	
	}
}
