/*
 * Counts down a lifetime on a platform, then flashes it, fades it out and destroys it. Its rock
 * particle emission increases during this.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KanakoPlatform : MonoBehaviour
{
    public Animator animator;
    public Transform sprite;

    bool flashing = false;
    bool dying = false;
    
    public ParticleSystem.EmissionModule em;

    public Transform rocks;

    /// <summary>
    /// Seconds of gameplay time before destruction starts; flashing begins once fewer than 2
    /// remain.
    /// </summary>
    public float lifeTime = 10;

    void Start()
    {
        em = rocks.GetComponent<ParticleSystem>().emission;
    }

    void Update()
    {
        lifeTime -= GameFlow.Instance.gameplayDeltaTime();
        if (lifeTime < 2 && flashing == false)
        {
            // FlashWhite sets flashing before its first yield, so this starts only one coroutine.
            StartCoroutine(FlashWhite());
        }
    }

    IEnumerator FlashWhite()
    {
        Debug.Log("Flash");
        flashing = true;
        sprite.GetComponent<SpriteRenderer>().material.SetColor("_FlashColor", new Color(1f, 1f, 1f));
        em.rate = 10;
        // Nine flashes with on/off times of 0.2/i and 0.3/i seconds. The first lasts 0.5 s and the
        // ninth about 0.056 s, about 1.41 s in all.
        for (int i = 1; i < 10; i += 1)
        {
            sprite.GetComponent<SpriteRenderer>().material.SetFloat("_FlashAmount", 1f);
            yield return new WaitForSeconds(0.2f / i);
            sprite.GetComponent<SpriteRenderer>().material.SetFloat("_FlashAmount", 0f);
            yield return new WaitForSeconds(0.3f / i);
        }

        em.rate = 20;

        // Alpha steps from 0.9 down to 0.1 at 0.02 s intervals before the object is removed.
        for (int i = 1; i < 10; i += 1)
        {
            yield return new WaitForSeconds(0.02f);
            sprite.GetComponent<SpriteRenderer>().color = new Color(1f,1f,1f,1-(i/10f));
        }

        Destroy(gameObject);
    }
}
