/*
 * Grows the object from zero to ratio scale over time gameplay seconds, keeping any horizontal
 * mirroring, then disables itself.
 */
using UnityEngine;

public class GrowIn : MonoBehaviour
{
    public float time = 1;
    public float ratio = 1;
    private float timepassed = 0;
    

    void Awake()
    {

        // x is divided rather than zeroed so its sign survives for Mathf.Sign in Update, and a
        // mirrored object stays mirrored.
        transform.localScale = new Vector3(transform.localScale.x/1000, 0, 1);

    }
    // Use this for initialization
    void Start()
    {

    }

    public void Reset()
    {
        transform.localScale = new Vector3(transform.localScale.x / 1000, 0, 1);
        timepassed = 0;
    }

    // Update is called once per frame
    void Update()
    {
        timepassed += GameFlow.Instance.gameplayDeltaTime();


        // With ratio 1 and time 2, the scale is 0.5 at 1 s. x keeps at least a thousandth, so its
        // sign survives a frame with no gameplay time.
        transform.localScale = new Vector3(ratio*Mathf.Sign(transform.localScale.x)*Mathf.Max(timepassed / time, 0.001f), ratio*(timepassed / time), 1);
        
        if (timepassed > time)
        {
            transform.localScale = new Vector3(ratio * Mathf.Sign(transform.localScale.x), ratio, 1);
 
            this.enabled = false;
        }
    }
}
