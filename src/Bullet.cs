/*
 * Moves a projectile along an angle in degrees at speed units per gameplay second, in its own
 * rotated frame. An ENEMY bullet hurts the player it touches; a NEUTRAL one hurts no one. It is
 * destroyed when no camera renders it, and on hits or Solid triggers where its flags say so.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
    public enum bullet_type
    {
        PLAYER, ENEMY, NEUTRAL
    }

    /// <summary>
    /// 0 degrees points along +x and 90 degrees along +y. Read every frame, so a value written
    /// straight into the field takes effect.
    /// </summary>
    public float direction;
    public float speed = 1;

    public Bullet.bullet_type type = Bullet.bullet_type.ENEMY;

    public bool destroy_on_hit = false;
    public bool destroy_on_solid = false;

    // Update is called once per frame
    void Update()
    {
        Vector2 direction_vector = new Vector2(Mathf.Cos(direction * Mathf.Deg2Rad), Mathf.Sin(direction * Mathf.Deg2Rad));
        transform.Translate(direction_vector * speed * GameFlow.Instance.gameplayDeltaTime());
    }

    void OnBecameInvisible()
    {
        Destroy(gameObject);
    }

    public void setDirection(float dir)
    {
        direction = dir;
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
        if (other.gameObject.name == "Player" && type == Bullet.bullet_type.ENEMY)
        {
            // The sign says which side of the bullet the player is on.
            other.gameObject.GetComponent<Player>().Dmg(Mathf.Sign(other.transform.position.x - transform.position.x));
            HitPlayer();
        }
        // NameToLayer returns -1 for an unknown name, so without a Solid layer this never matches.
        if (other.gameObject.layer == LayerMask.NameToLayer("Solid") && destroy_on_solid)
        {
            Destroy(gameObject);
        }
    }
}
