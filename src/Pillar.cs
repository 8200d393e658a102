/*
 * Moves a pillar along an angle in degrees while it is below y 225. After 20 gameplay seconds it
 * also moves back at twice the speed, so it retreats. It is destroyed below y -200 or when no
 * camera renders it.
 */
using UnityEngine;

public class Pillar : MonoBehaviour
{
    public enum bullet_type
    {
        PLAYER, ENEMY, NEUTRAL
    }
    
    /// <summary>
    /// Unit vector from direction: 0 degrees points along +x and 90 degrees along +y.
    /// </summary>
    Vector2 direction_vector;
    public float direction;
    public float speed = 1;
    
    public Pillar.bullet_type type = Pillar.bullet_type.ENEMY;

    float counter = 00;
    public bool destroy_on_hit = false;
    public bool destroy_on_solid = false;
    // Use this for initialization
    void Start()
    {
        // Rebuilt from the direction field, so a value stored by setDirection before Start is
        // kept.
        direction_vector = new Vector2(Mathf.Cos(direction * Mathf.Deg2Rad), Mathf.Sin(direction * Mathf.Deg2Rad));
    }

    // Update is called once per frame
    void Update()
    {
        counter += GameFlow.Instance.gameplayDeltaTime();
        if (transform.position.y < 225)
            transform.Translate(direction_vector * speed * GameFlow.Instance.gameplayDeltaTime());
        if (counter > 20)
        {
            // While both moves run, the net motion is the reverse at speed; above y 225 only the
            // reverse at double speed applies.
            transform.Translate(-(direction_vector * speed * 2 * GameFlow.Instance.gameplayDeltaTime()));
            if (transform.position.y < -200) { Destroy(gameObject); }
        }
    }

    void OnBecameInvisible()
    {

        Destroy(gameObject);
    }

    public void setDirection(float dir)
    {
        direction = dir;
        direction_vector = new Vector2(Mathf.Cos(dir * Mathf.Deg2Rad), Mathf.Sin(dir * Mathf.Deg2Rad));
    }

    public void flipDirection(float dir)
    {
        // Only the sign of dir matters: a negative value mirrors the angle across the vertical,
        // e.g. 30 becomes 150.
        if (dir < 0)
        {
            setDirection(180 - direction);
        }
    }
    

    public void HitPlayer()
    {
        if (destroy_on_hit)
        { Destroy(gameObject); }

    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        // NameToLayer returns -1 for an unknown name, so without a Solid layer this never matches.
        if (other.gameObject.layer == LayerMask.NameToLayer("Solid") && destroy_on_solid)
        {
            Destroy(gameObject);
        }
    }
}
