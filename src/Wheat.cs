/*
 * Grows a stalk's width from 0 over one gameplay second, narrows it as count goes from 4 to 5,
 * then destroys it.
 */
using UnityEngine;

public class Wheat : MonoBehaviour
{
    private float count = 0;
    void Start()
    {
        transform.localScale = new Vector3(0, 1, 1);
    }

    // Update is called once per frame
    void Update()
    {
        if(count < 1)
        {
            // The width keeps the last value set here, just under 1, until count passes 4.
            transform.localScale = new Vector3(count/1f, 1, 1);
        }
        else if(count > 5)
        {
            Destroy(gameObject);
        }
        else if(count > 4)
        {
            transform.localScale = new Vector3((5 - count)/1f, 1, 1);
        }
        count += GameFlow.Instance.gameplayDeltaTime();
    }
}
