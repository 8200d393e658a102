/*
 * After delay gameplay seconds, shrinks the object to zero over time seconds while keeping its
 * horizontal sign, then removes it in one of three ways. Touching a Solid trigger with
 * fade_on_solid set skips the delay and halts the Bullet.
 */
using UnityEngine;

public class ShrinkOut : MonoBehaviour
{
    public float delay = 3;
    public float time = 1;
    private float timepassed = 0;
    public bool fade_on_solid = false;
    public bool deactivate = false;
    private bool destroyed = false;
    public bool soft_deactivate = false;
   

    // Use this for initialization
    void Awake()
    {

    }

    // Use this for initialization
    void Start()
    {

    }

    public void Reset()
    {
        timepassed = 0;
        destroyed = false;
    }

    // Update is called once per frame
    void Update()
    {

        timepassed += GameFlow.Instance.gameplayDeltaTime();
        if (timepassed > delay)
        {
            // With delay 3 and time 1, the scale is 0.75 at 3.25 s and 0 at 4 s.
            transform.localScale = new Vector3(Mathf.Sign(transform.localScale.x)*(1 - (timepassed - delay) / time), 1 - (timepassed - delay) / time, 1);
            
            if (timepassed > delay + time && destroyed == false)
            {
                // soft_deactivate wins over deactivate. The object stays active but is parked far
                // off, with GrowIn, ShrinkOut and Bullet disabled.
                if (soft_deactivate)
                {
                    transform.position = new Vector3(-5000, -5000, 0);
                    GetComponent<GrowIn>().enabled = false;
                    GetComponent<ShrinkOut>().enabled = false;
                    GetComponent<Bullet>().enabled = false;   
                }
                else if (deactivate)
                    gameObject.SetActive(false);
                else
                    Destroy(gameObject); 

                // Prevents the removal from running again on later frames; Reset clears it.
                destroyed = true;
            }

        }

    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (fade_on_solid && other.gameObject.layer == LayerMask.NameToLayer("Solid"))
        {
            // Raising timepassed to delay starts the shrink on the next Update; a shrink under way
            // goes on.
            timepassed = Mathf.Max(timepassed, delay);
            GetComponent<Bullet>().speed = 0;
        }
    }

}
