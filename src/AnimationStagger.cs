/*
 * Starts the animator state named by name at a random normalized time, so copies of one animation
 * play out of step.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AnimationStagger : MonoBehaviour
{
    // Start is called before the first frame update
    public string name;
    void Start()
    {
        GetComponent<Animator>().Play(Animator.StringToHash(name), -1, UnityEngine.Random.value);
    }
}
