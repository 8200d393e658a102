using UnityEngine;

/// <summary>
/// Tracks whether an object named "Player" is touching this platform, as either a trigger or a
/// solid contact. Either kind of exit clears the flag. MoveCaughtObjects moves the player along
/// with the platform's velocity, but only while caught and grounded.
/// </summary>
public class PlatformCatcher : MonoBehaviour {

	public bool playercaught;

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
	
	public void MoveCaughtObjects(Vector2 velocity) {
	
		if (playercaught && GameFlow.Instance.player.GetComponent<CharacterController2D>().IsGrounded) {
			GameFlow.Instance.player.GetComponent<CharacterController2D>().Move(velocity);
		}
	
	}
}
