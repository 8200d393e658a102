/*
 * Runs a two-stage boss fight. Two counters advance only while state is Idle. Each one fires an
 * attack when it passes zero and is then reset to -3, so each attack repeats every three gameplay
 * seconds. Stage 0 jumps and raises wheat rows; stage 1 drops frogs and sends snake strikes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Suwako : MonoBehaviour
{
    public Sprite spellcardFace;
    public Transform frogbounce;
    public Transform snake;
    public Transform snakesmash;
    public Transform indicator;
    public Transform wheat;
    private Enemy enemy;
    private string state = "Idle";
    public Transform sprite;
    public Transform bg;
    public Transform hitbox;
    public Transform light;
    private Animator animator;
    private float dir = -1;
    private int stage = 0;
    private float spellcounter1 = 0;
    private float spellcounter2 = 0;
    void Start()
    {
        enemy = GetComponent<Enemy>();
        sprite.localScale = new Vector3(dir, 1, 1);
        animator = sprite.GetComponent<Animator>();
        GUIHelper.Instance.StartFight();
    }

    // Update is called once per frame
    void Update()
    {
        sprite.localScale = new Vector3(dir, 1, 1);
        if(stage >= 0)
        {
            GUIHelper.Instance.SetHealthbar((float)enemy.GetHealth() / enemy.startingHealth);
            if(state == "Idle")
            {
                spellcounter1 += GameFlow.Instance.gameplayDeltaTime();
                spellcounter2 += GameFlow.Instance.gameplayDeltaTime();
            }
            
        }

        

        if(enemy.GetHealth() <= 0 && GameFlow.Instance.gameplayDeltaTime() > 0f)
		{
		    NoHealth();
		}

        if(stage == 0)
        {
            // Both counters start at 0, so the first frame with a positive gameplay delta lifts
            // them above zero and both attacks fire at once; with zero delta, nothing fires.
            if(spellcounter1 > 0f)
            {
                spellcounter1 = -3;
                StartCoroutine(Bounce());
            }

            if(spellcounter2 > 0f)
            {
                spellcounter2 = -3;
                StartCoroutine(Wheat());
            }
        }

        if(stage == 1)
        {
            if(spellcounter1 > 0f)
            {
                spellcounter1 = -3;
                StartCoroutine(Frogspawn());
            }

            if(spellcounter2 > 0f)
            {
                spellcounter2 = -3;
                StartCoroutine(Snakesmash());
            }
        }
        



    }

    void NoHealth()
    {
        StartCoroutine(NoDamage());
        if(stage == 0)
        {
            stage = 1;
            // Health and startingHealth both become 6, so the bar shows full. spellcounter1 is
            // pushed back so the frogs wait three Idle seconds, while spellcounter2 keeps its
            // value.
            enemy.SetHealth(6);
            enemy.startingHealth = 6;
            spellcounter1 = -3;
            GUIHelper.Instance.CastSpellcard("Ritual ~Wind God's Domain~", spellcardFace);
        }
    }
    private void OnCollisionEnter2D(Collision2D coll)
	{
        
        if(coll.collider.gameObject.layer == LayerMask.NameToLayer("Solid"))
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("SuwakoJump"))
            {
                animator.Play(Animator.StringToHash("SuwakoIdle"));
                this.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
            }
        }
    }
    private IEnumerator Bounce()
    {
        // With the player to the right, dir is -1 and the push vector is (-2, 4). The 0.33 s wait
        // lets the jump animation start first.
        dir = -Mathf.Sign(GameFlow.Instance.player.position.x - transform.position.x);
        animator.Play(Animator.StringToHash("SuwakoJump"));
        yield return new WaitForSeconds(0.33f);
        GetComponent<Enemy>().Knockback(-1, new Vector2(dir*2, 4));
    }
    private IEnumerator NoDamage()
    {
        GetComponent<Enemy>().takeDamage = false;
        yield return new WaitForSeconds(5f);
        GetComponent<Enemy>().takeDamage = true;
    }
    private IEnumerator Frogspawn()
    {
        yield return new WaitForSeconds(0.1f);
        // Frogs spawn at a random x from 4500 to 5000 and y 1244, with a horizontal force of up to
        // 9,000,000 either way.
        Transform f = Instantiate(frogbounce, new Vector3(4500 + Random.value * 500, 1244, 0), Quaternion.identity);
        f.GetComponent<Rigidbody2D>().AddForce(new Vector2((Random.value - 0.5f) * 6000 * 3000, 0));
    }

    private IEnumerator Snakesmash()
    {
        // The target lies within 50 units of the player on each axis, then shifts 100 units along
        // the strike direction.
        Vector3 pos = GameFlow.Instance.player.position + new Vector3((Random.value - 0.5f) * 100, (Random.value - 0.5f) * 100);
        float randangle = 0;
        bool invert = Random.value < 0.5f;
        if(invert)
        {
            randangle = 180;
            pos += new Vector3(-100,0);
        }
        else
        {
            pos += new Vector3(100,0);
        }

        
        
        // For angle 0, the five indicators appear 250, 200, 150, 100 and 50 units left of the
        // target, 0.05 s apart, tracing the strike path toward it.
        for(int i = 5; i > 0; i--)
            {
            yield return new WaitForSeconds(0.05f);
            Instantiate(indicator, pos + new Vector3(Mathf.Cos(randangle * Mathf.Deg2Rad) * -50 * i, Mathf.Sin(randangle * Mathf.Deg2Rad) * -50 * i, 0), Quaternion.identity);
        }

        yield return new WaitForSeconds(0.3f);

        Transform smash = Instantiate(snakesmash, new Vector3(pos.x, pos.y, -1), Quaternion.identity);
        if(invert)
        {
            // Combined with the 180° rotation, the negative y scale amounts to a horizontal
            // mirror, which keeps the sprite upright.
            smash.localScale = new Vector3(1, -1, 1);
        }
        // The snake starts 1200 units back along the strike line and speeds up toward the target.
        smash.position = smash.position + new Vector3(Mathf.Cos(randangle * Mathf.Deg2Rad) * -1200, Mathf.Sin(randangle * Mathf.Deg2Rad) * -1200);
        smash.eulerAngles = new Vector3(0,0,randangle);
        smash.GetComponent<Velocity>().velocity = new Vector2(Mathf.Cos(randangle * Mathf.Deg2Rad) * 40, Mathf.Sin(randangle * Mathf.Deg2Rad) * 40);
        smash.GetComponent<Velocity>().acceleration = new Vector2(Mathf.Cos(randangle * Mathf.Deg2Rad) * 10, Mathf.Sin(randangle * Mathf.Deg2Rad) * 10);
        yield return new WaitForSeconds(1.2f);
        CameraShake.Instance.Shake(10f);
        // After 1.2 s it snaps to 800 units short of the target and stops for 2 s; the reversed
        // acceleration then pulls it back.
        smash.position = new Vector3(pos.x, pos.y, -1) + new Vector3(Mathf.Cos(randangle * Mathf.Deg2Rad) * -800, Mathf.Sin(randangle * Mathf.Deg2Rad) * -800);
        smash.GetComponent<Velocity>().velocity = new Vector2(0,0);
        smash.GetComponent<Velocity>().acceleration = new Vector2(0,0);
        yield return new WaitForSeconds(2f);
        smash.GetComponent<Velocity>().acceleration = new Vector2(-Mathf.Cos(randangle * Mathf.Deg2Rad) * 10, -Mathf.Sin(randangle * Mathf.Deg2Rad) * 10);
    }
    private IEnumerator Wheat()
    {
        float xpos = transform.position.x;
        // Position and direction are copied at the start, so the row stays put if Suwako moves or
        // turns; WheatIndicator copies the same values, so both rows line up.
        float dirhere = -dir;
        StartCoroutine(WheatIndicator());
        yield return new WaitForSeconds(0.9f); 
        // Indicator i appears at 0.2(i+1) s at y 1040, and its wheat appears 0.9 s later at y
        // 1140; both are spaced 30 units apart.
        for(int i = 0; i < 8; i++)
        {
            yield return new WaitForSeconds(0.2f);
            Transform wh = Instantiate(wheat, new Vector3(xpos + i * 30 * dirhere, 1140, 0), Quaternion.identity);
            wh.Find("Wheat").Find("EnemySprite").GetComponent<SpriteRenderer>().color = new Color(1, (170 + Random.value * 85)/255, 178f/255, 1);
        }
    }

    private IEnumerator WheatIndicator()
    {
        float xpos = transform.position.x;
        float dirhere = -dir;
        for(int i = 0; i < 8; i++)
        {
            yield return new WaitForSeconds(0.2f);
            Transform ind = Instantiate(indicator, new Vector3(xpos + i * 30 * dirhere, 1040, 0), Quaternion.identity);
        }
    }
}
