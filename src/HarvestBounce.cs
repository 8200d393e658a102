/*
 * Reflects a bullet's direction when it enters a Solid-layer collider. Both branches compute 360
 * minus the direction; for example, 300 becomes 60 and 200 becomes 160.
 */
using UnityEngine;

public class HarvestBounce : MonoBehaviour {
    
    
    void Start () {
        
    }
    
    
    void Update () {
        
    }
    public void OnTriggerEnter2D (Collider2D other) {
        if(other.gameObject.layer == LayerMask.NameToLayer ("Solid"))
        {
            if (GetComponent <Bullet>().direction >= 270)
            {
                GetComponent <Bullet>().setDirection (360 - GetComponent <Bullet>().direction);
            }
            else
            {
                GetComponent <Bullet>().setDirection (180 - (GetComponent <Bullet>().direction - 180));
            }
        }
    }
}
