/*
 * Gives a platform a countdown. A non-permanent one loses gameplay time from lifeTime, starts
 * flashing when under 3 seconds remain, and fades out and destroys itself once lifeTime drops
 * below zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlyingPlatformSmall : MonoBehaviour
{
    public Animator animator;
    public Transform sprite;
    public bool permanent;
    public float lifeTime = 10f;
    private bool flashing = false;
    private bool dying = false;

    /// <summary>
    /// EmissionModule is a handle onto the RockChunks particle system, so rate writes through this
    /// stored copy still reach it.
    /// </summary>
    public ParticleSystem.EmissionModule em;
    void Start()
    {
        em = transform.Find("Sprite/RockChunks").GetComponent<ParticleSystem>().emission;
    }

    // Update is called once per frame
    void Update()
    {
        if(!permanent)
        {
            lifeTime -= GameFlow.Instance.gameplayDeltaTime();
            // StartCoroutine runs the coroutine up to its first yield at once, so flashing is true
            // before the next frame and the flashing starts only once.
            if(lifeTime < 3 && !flashing)
            {
                StartCoroutine(FlashWhite());
            }
            if(lifeTime < 0 && !dying)
            {
                StartCoroutine(FlyOut());
            }
        }
    }

    IEnumerator FlashWhite()
    {
        flashing = true;
        sprite.GetComponent<SpriteRenderer>().material.SetColor("_FlashColor", new Color(1,1,1));
        em.rate = 10;
        // Each pass is on for 0.5/i seconds and off for 0.6/i seconds, so the blinks speed up: 1.1
        // s for i=1 and 0.55 s for i=2.
        for(int i = 1; i < 10; i++)
        {
            sprite.GetComponent<SpriteRenderer>().material.SetFloat("_FlashAmount", 0.3f);
            yield return new WaitForSeconds(0.5f/i);
            sprite.GetComponent<SpriteRenderer>().material.SetFloat("_FlashAmount", 0);
            yield return new WaitForSeconds(0.6f/i);
        }
        em.rate = 20;
    }

    IEnumerator FlyOut()
    {
        dying = true;
        for(int i = 1; i < 10; i++)
        {
            yield return new WaitForSeconds(0.02f);
            sprite.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1 - i/10f);
        }
        Destroy(this.gameObject);
    }

}
