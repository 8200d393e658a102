/*
 * A short-lived clone that picks one of two animation sets at random and fades in. It then stops,
 * switches to idle, drops a sanaebomb and vanishes, all timed by one counter that runs on gameplay
 * time.
 */
using UnityEngine;

public class SanaeClone : MonoBehaviour
{
    public Transform sprite;
    public float counter = 0f;
    private bool fired = false;
    private bool loli = false;
    private void Start()
    {
        if(Random.value < 0.5f)
        {
            loli = true;
        }
        if(!loli)
        {
            sprite.GetComponent<Animator>().Play(Animator.StringToHash("PastSanaeWalk"));
        }
        else
        {
            sprite.GetComponent<Animator>().Play(Animator.StringToHash("PastSanaeWalkLoli"));
        }
        sprite.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
        // A random start in [-0.5, 0] staggers the clones. Starting at -0.3, the fade-in begins
        // 0.3 s later, firing comes at 1.8 s and destruction at 2.3 s.
        counter = -0.5f * Random.value;
    }
    public Transform sanaebomb;
    void Update()
    {
        counter += GameFlow.Instance.gameplayDeltaTime();

        if(counter < 1f && counter > 0)
        {
            // Alpha rises to just under 0.5 and then holds, since nothing sets it again after
            // counter passes 1.
            sprite.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, counter * 0.5f);
        }

        if(counter > 1.5f && !fired)
        {
            fired = true;
            GetComponent<Velocity>().velocity = new Vector2(0, 0);
            if(!loli)
            {
                sprite.GetComponent<Animator>().Play(Animator.StringToHash("PastSanaeIdle"));
            }
            else
            {
                sprite.GetComponent<Animator>().Play(Animator.StringToHash("PastSanaeIdleLoli"));
            }
            
            // The bomb is placed one unit further along negative z than the clone.
            Instantiate(sanaebomb, transform.position + new Vector3(0, 0, -1f), Quaternion.identity);
            if(Random.value < 0.2f)
            {
                SoundEffects.Instance.MakeSound("hThunder");
            }
        }

        if(counter > 2f)
        {
            Destroy(this.gameObject);
        }
    }
}
