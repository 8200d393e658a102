/*
 * After delay gameplay seconds, fades the sprite's alpha from 1 to 0 over time seconds, then
 * deactivates or destroys the object. Reset lets a deactivated object run again.
 */
using UnityEngine;

public class FadeOut : MonoBehaviour {
    public float delay = 3;
    public float time = 1;
    private float timepassed = 0;
    public bool fade_on_solid=false;
    public Transform sprite;
    public bool deactivate = false;
    private bool destroyed = false;

    // Use this for initialization
    void Awake () {
		
	}

    void Start () {

    }
	
    public void Reset()
    {
        timepassed = 0;
        destroyed = false;
    }
	// Update is called once per frame
	void Update () {
    
        timepassed += GameFlow.Instance.gameplayDeltaTime();
        if (timepassed > delay)
        {
            // With delay 3 and time 1, alpha is 0.5 at 3.5 s and reaches 0 at 4 s.
            sprite.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1,1-(timepassed - delay)/time);
            if (timepassed > delay + time && destroyed == false) {
                if (deactivate)
                { gameObject.SetActive(false); }
                else
                { Destroy(gameObject); }

                // Keeps the removal from running again on later frames; Reset clears it.
                destroyed = true;
            }

        }
       
	}
}
