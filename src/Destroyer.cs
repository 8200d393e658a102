/*
 * Removes or deactivates its own object, either at once or after a scaled-time wait, with
 * onlyDeactivate choosing which. Delayed paths run as coroutines on this component, so they stop
 * if the object is deactivated or destroyed first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// For destroying objects immediately, but with some delay (E.g. death animation)
public class Destroyer : MonoBehaviour
{
    // use this, for example, to make sure the object isn't referenced and retained
    public bool onlyDeactivate;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Destroy(float time)
    {
        // Only an exact zero acts at once; any other value, including a negative one, goes through
        // the coroutine.
        if (time == 0.0)
        {
            if (onlyDeactivate)
            {
                gameObject.SetActive(false);
            }
            else
            {
                Destroy(gameObject);
            }
        }
        else
        {
            StartCoroutine(DestroyDelay(time));
        }
    }

    IEnumerator DestroyDelay(float time)
    {
        yield return new WaitForSeconds(time);
        if (onlyDeactivate)
        {
            gameObject.SetActive(false);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    // reset the sprite, for sprite swaps
    public void DestroyDeep(float time)
    {
        StartCoroutine(DestroyDelayDeep(time));
    }

    public void DestroyParent()
    {
        // Requires a parent; with none, transform.parent is null and this throws.
        Destroy(transform.parent.gameObject);
    }

    IEnumerator DestroyDelayDeep(float time)
    {
        yield return new WaitForSeconds(time);

        // Destroys even when onlyDeactivate is set.
        gameObject.GetComponent<SpriteRenderer>().sprite = null;
        Destroy(gameObject);
    }
}
