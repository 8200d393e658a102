/*
 * Exposes a public rain Transform field; Start and Update have no body.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RainSpawner : MonoBehaviour
{
    // Start is called before the first frame update
    public Transform rain;
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
       
    }
}
