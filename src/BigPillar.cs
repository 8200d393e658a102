/*
 * On touching a "Solid"-layer object other than "Wall", shakes the camera, plays a sound, then
 * freezes this Bullet in place as a neutral solid block, and half a second later sends it moving
 * again at speed 90, direction 270.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BigPillar : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.gameObject.layer == LayerMask.NameToLayer("Solid") && coll.gameObject.name != "Wall")
        {
            StartCoroutine(Solidify());
        }
    }

    IEnumerator Solidify()
    {
        CameraShake.Instance.Shake(3f);
        SoundEffects.Instance.MakeSound("pillar");
        yield return new WaitForSeconds(0.2f);
        GetComponent<Bullet>().speed = 0;
        GetComponent<Bullet>().type = Bullet.bullet_type.NEUTRAL;
        GetComponent<Animator>().enabled = false;
        // A non-trigger collider on the "Solid" layer makes the pillar itself block other objects.
        GetComponent<BoxCollider2D>().isTrigger = false;
        gameObject.layer = LayerMask.NameToLayer("Solid");
        yield return new WaitForSeconds(0.5f);
        GetComponent<Bullet>().speed = 90f;
        GetComponent<Bullet>().direction = 270f;
    }
}
