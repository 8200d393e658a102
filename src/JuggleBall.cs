using UnityEngine;
using UnityEngine.UI;
public class JuggleBall : MonoBehaviour
{
    public bool touchGround;
    // Use this for initialization
    void Start()
    {
    }
    // Update is called once per frame
    void Update()
    {
    }
    void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.name == "Stone" || other.gameObject.name == "Grass")
        {
            touchGround = true;
        }
    }
}
