using UnityEngine;

public class Typhoon : MonoBehaviour
{
    float time = 0;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()    {
        time += Time.deltaTime;
    }

    private void OnTriggerEnter2D(Collider2D other)    {
    }
}
