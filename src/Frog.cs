/*
 * A frog is destroyed once it is below y 800, and it turns its collider off after its third hit on
 * a Solid-layer object, so it then falls through.
 */
using UnityEngine;

public class Frog : MonoBehaviour
{
    private float count = 0;
    void Update()
    {
        if(transform.position.y < 800f)
        {
            Destroy(this.gameObject);
        }
    }
    private void OnCollisionEnter2D(Collision2D coll)
	{
        if(coll.collider.gameObject.layer == LayerMask.NameToLayer("Solid"))
        {
            count += 1;
            if(count > 2f)
            {
                GetComponent<CircleCollider2D>().enabled = false;
            }
            
        }
    }
}
