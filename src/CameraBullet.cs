/*
 * Shrinks a marker, then swaps in the flash sprite. It enables the Bullet and BoxCollider2D for
 * 0.1 s and fades the sprite until the object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraBullet : MonoBehaviour
{
    /// <summary>
    /// Doubles as the scale. Starting at 0.5 and losing 0.15 per gameplay second, it drops below
    /// 0.4 after about 0.67 s, which starts the flash.
    /// </summary>
    float counter = 0.5f;
    float counter2 = 0f;
    /// <summary>
    /// Latches so the sprite swap and Dead start only once.
    /// </summary>
    bool dead = false;
    public Transform spr;
    
    public Sprite flash;

    // Use this for initialization
    void Start()
    {
        transform.localScale = new Vector3(counter, counter, 0);

        
    }

    // Update is called once per frame
    void Update()
    {

        if (counter > 0.4f)
        {
            counter -= (GameFlow.Instance.gameplayDeltaTime()) * 0.15f;
            transform.localScale = new Vector3(counter, counter, 0);
        }
        else if (!dead) { dead = true;
            spr.GetComponent<SpriteRenderer>().sprite = flash;
            StartCoroutine(Dead()); }

        if (dead)
        {
            // Alpha falls by 2 per gameplay second, reaching zero after 0.5 s.
            counter2 += (GameFlow.Instance.gameplayDeltaTime()) * 2f;
            spr.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1 - counter2);
        }
        
    }

    IEnumerator Dead()
    {

        GetComponent<Bullet>().enabled = true;
        GetComponent<BoxCollider2D>().enabled = true;
        yield return new WaitForSeconds(.1f);
        GetComponent<Bullet>().enabled = false;

        GetComponent<BoxCollider2D>().enabled = false;

        yield return new WaitForSeconds(.9f);

        Destroy(gameObject);
    }
}
