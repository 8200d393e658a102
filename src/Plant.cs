/*
 * A turret enemy that fires a volley every 2 seconds. Each volley is five bullets 0.2 s apart,
 * each one aimed at where the player is at that moment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class Plant : MonoBehaviour
{
    // Use this for initialization
    public Transform bullet;
    /// <summary>
    /// Starting at -2 delays the first volley to 4 seconds; after that one starts every 2 s.
    /// </summary>
    private float counter = -2f;
    void Start()
    {
    }
    // Update is called once per frame
    void Update()
    {
        counter+= GameFlow.Instance.gameplayDeltaTime();
        if (counter > 2f)
        {
            counter = 0;
            StartCoroutine(Shoot());
        }
    }
    private IEnumerator Shoot()
    {
        // The volley lasts 5 × 0.2 = 1 s, shorter than the 2 s interval, so volleys do not
        // overlap.
        for (int i = 0; i < 5; i++)
        {
            yield return new WaitForSeconds(0.2f);
            // Aim is recomputed for each shot, in degrees, so bullets track a moving player within
            // a volley.
            float angle = Mathf.Rad2Deg * Mathf.Atan2(GameFlow.Instance.player.position.y - transform.position.y, GameFlow.Instance.player.position.x - transform.position.x);
            Transform Bullet = Instantiate(bullet, transform.position + new Vector3(0, 0, -0.1f), Quaternion.identity);
            Bullet.GetComponent<Bullet>().speed = 60f;
            Bullet.GetComponent<Bullet>().direction = angle;
            // Sound plays only when the first child's renderer is visible, so off-screen plants
            // stay silent.
            if (transform.GetChild(0).GetComponent<Renderer>().isVisible)
            {
                SoundEffects.Instance.MakeSound("gun");
            }
        }
    }
}
