/*
 * Fades the referenced sprite's alpha from 0 to 1 over time gameplay seconds, then disables
 * itself; Reset rewinds it for reuse.
 */
using UnityEngine;

public class FadeIn : MonoBehaviour {
    public float time = 1;
    public float ratio = 1;
    private float timepassed = 0;
    public Transform sprite;

    void Awake()
    {
        // Starts invisible in Awake so nothing shows before the first Update.
        sprite.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
    }
    // Use this for initialization
    void Start () {
        
    }

    public void Reset()
    {
        sprite.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0f);
        timepassed = 0;
    }

    // Update is called once per frame
    void Update () {
        timepassed += GameFlow.Instance.gameplayDeltaTime();
        sprite.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, timepassed/time);
        // The ratio can pass 1 on the last step, so it is set to fully opaque; e.g. time 1 gives
        // alpha 0.25 at 0.25 s.
        if (timepassed > time)
        {
            sprite.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
            this.enabled=false;
        }
    }
}
