/*
 * Shakes the Camera transform by placing it at a random point inside a sphere of radius shake,
 * with z held at -30. Shake is reduced by 20 per second, and when it reaches zero the camera snaps
 * back to (0,0,-30). Calling Shake starts a shake, and Instance points to the most recently awoken
 * component.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraShake : MonoBehaviour
{
    public static CameraShake Instance;

    public Transform Camera;
    //no shake whatsoever if shake value is 0
    public float shakeAmount = 0.3f;
    public float decreaseFactor = 10.0f;

    public float shake = 0f;

    private void Awake()
    {
        // A second instance only logs an error; it still replaces Instance.
        if (Instance != null)
        {
            Debug.LogError("Multiple instances of SpecialEffectsHelper!");
        }

        Instance = this;
    }

    void Update()
    {
        if (shake > 0)
        {
            Camera.transform.localPosition = UnityEngine.Random.insideUnitSphere*shake;
            Camera.transform.localPosition=new Vector3(Camera.transform.localPosition.x,Camera.transform.localPosition.y,-30);

            // Because the decay is 20 per second, Shake(4) lasts about 0.2 seconds.
            shake = shake-Time.deltaTime*20;
        }
        else
        {
            Camera.transform.localPosition = new Vector3(0,0,-30);
            shake = 0f;
        }
    }

    public void setShake(float shakeSet)
    {
        shakeAmount=shakeSet;
    }

    public void Shake(float shakeamount)
    {
        shake=shakeamount;
    }


}
