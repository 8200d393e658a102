/*
 * Runs two one-shot story scenes, each started when an object named "Player" enters its trigger.
 * At Start, each checks a quest flag; if the scene was seen before, its character is removed and
 * the scene never replays. Otherwise the trigger sets the camera, starts the Cutscene coroutine
 * and marks itself activated. The coroutine shows several dialogue queues in turn, waiting each
 * time for the last box's callback to set done. It then plays a character animation, resets the
 * camera and writes the quest flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class KeroCutscene2 : MonoBehaviour {

    public Transform kero;
    /// <summary>
    /// Set only by DialogueEnd, which runs from the last box of each queue. Cutscene polls it and
    /// must clear it before starting the next queue.
    /// </summary>
    private bool done = false;
    /// <summary>
    /// True once the scene has started or if quest 8 was already completed, so later trigger
    /// entries do nothing.
    /// </summary>
    private bool activated = false;
    // Start is called before the first frame update
    void Start() {
        // A value of 1 in quest slot 8's field one means this scene finished on an earlier run.
        if (GameFlow.quests[8].one == 1) {
            activated = true;
            Destroy(kero.gameObject);
        }
    }

    // Update is called once per frame
    void Update() {

    }

    void OnTriggerEnter2D(Collider2D other) {
        if (other.gameObject.name == "Player" && activated == false) {
            GameFlow.Instance.SetCamera(515, 515, 1364, 1364);
            StartCoroutine(Cutscene());
            // Set in the same call as StartCoroutine, so a second overlap can never start a second
            // coroutine.
            activated = true;
        }
    }

    void DialogueEnd() {
        done = true;
    }

    IEnumerator Cutscene() {
        GameFlow.Instance.setTimeScale(0);
        yield return new WaitForSeconds(1f);

        Queue<DialogueBox> q = new Queue<DialogueBox>();
        q.Enqueue(new DialogueBox("*Auuu..."));
        q.Enqueue(new DialogueBox("*That poor froggy.."));
        // Only the final box carries the callback, so done turns true after all three boxes, not
        // after the first.
        q.Enqueue(new DialogueBox("*Sanae, you big meanie.", () => DialogueEnd()));


        GUIHelper.Instance.StartDialogueSmallStop(q, transform.position + new Vector3(-236f, 46f, -0.1f));
        // The loop exits on the first check after DialogueEnd, which can be up to 0.1 s later.
        while (!done) {
            yield return new WaitForSeconds(0.1f);
        }

        // Without this reset, the next wait loop would exit at once and its dialogue would be
        // skipped.
        done = false;
        GameFlow.Instance.setTimeScale(0);
        Queue<DialogueBox> q2 = new Queue<DialogueBox>();
        q2.Enqueue(new DialogueBox("..!!", () => DialogueEnd()));

        // This line is placed 30 units above the player, not beside the character.
        GUIHelper.Instance.StartDialogueSmallStop(q2, GameFlow.Instance.player.position + new Vector3(0f, 30f, -0.1f));
        while (!done) {
            yield return new WaitForSeconds(0.1f);
        }


        done = false;
        GameFlow.Instance.setTimeScale(0);
        Queue<DialogueBox> q3 = new Queue<DialogueBox>();
        q3.Enqueue(new DialogueBox("*I'd tell you to hurry up and come to the shrine,"));
        q3.Enqueue(new DialogueBox("but you seem to be having so much fun!", () => DialogueEnd()));

        GUIHelper.Instance.StartDialogueSmallStop(q3, transform.position + new Vector3(-236f, 46f, -0.1f));
        while (!done) {
            yield return new WaitForSeconds(0.1f);
        }

        done = false;

        kero.GetComponent<Animator>().Play(Animator.StringToHash("SuwaScene2-2"));

        yield return new WaitForSeconds(1.3f);

        
        GameFlow.Instance.ResetCamera();


        // Written last, so if the coroutine stops early the flag stays unset and the scene runs
        // again.
        GameFlow.quests[8].one = 1;
    }

}

/// <summary>
/// Follows the same flow as KeroCutscene2, but uses quest 25 and flips the holder. It also plays a
/// thunder sound and a shaking dialogue in the middle.
/// </summary>
public class KeroCutscene3 : MonoBehaviour {

    public Transform kero;
    public Transform keroholder;
    private bool done = false;
    private bool activated = false;
    // Start is called before the first frame update
    void Start() {
        if (GameFlow.quests[25].one == 1) {
            activated = true;
            Destroy(kero.gameObject);
        }
    }

    // Update is called once per frame
    void Update() {

    }

    void OnTriggerEnter2D(Collider2D other) {
        if (other.gameObject.name == "Player" && activated == false) {
            GameFlow.Instance.SetCamera(155, 155, 635, 635);
            StartCoroutine(Cutscene());
            activated = true;
        }
    }

    void DialogueEnd() {
        done = true;
    }

    void Shake() {
        
    }

    IEnumerator Cutscene() {
        GameFlow.Instance.setTimeScale(0);
        yield return new WaitForSeconds(1f);

        // A negative x scale mirrors the holder so the character faces the other way.
        keroholder.localScale = new Vector3(-1, 1, 1);
        Queue<DialogueBox> q = new Queue<DialogueBox>();
        q.Enqueue(new DialogueBox("*Ah!"));
        q.Enqueue(new DialogueBox("*You're here too, Sanae?"));
        q.Enqueue(new DialogueBox("*Unexplored land... that's the scent of adventure!", () => DialogueEnd()));


        GUIHelper.Instance.StartDialogueSmallStop(q, kero.position + new Vector3(0f, 40f, -0.1f));
        while (!done) {
            yield return new WaitForSeconds(0.1f);
        }

        done = false;


        GameFlow.Instance.setTimeScale(0);

        yield return new WaitForSeconds(0.3f);
        SoundEffects.Instance.MakeSound("hThunder");
        yield return new WaitForSeconds(0.3f);
        
        Queue<DialogueBox> q2 = new Queue<DialogueBox>();
        q2.Enqueue(new DialogueBox("Hahaha! Alright, it's a deal then!", () => Shake()));
        q2.Enqueue(new DialogueBox("Attention, Tengu of the caves!", () => Shake()));
        q2.Enqueue(new DialogueBox("This mountain's faith now belongs to the $Moriya Shrine%!", () => DialogueEnd()));

        // Placed 120 units above the character rather than 40.
        GUIHelper.Instance.StartDialogueSmallShake(q2, kero.position + new Vector3(0f, 120f, -0.1f));
        Shake();

        while (!done) {
            yield return new WaitForSeconds(0.1f);
        }

        done = false;
        GameFlow.Instance.setTimeScale(0);
        yield return new WaitForSeconds(0.3f);
        Queue<DialogueBox> q3 = new Queue<DialogueBox>();
        q3.Enqueue(new DialogueBox("...and of course Kanako is jumping on the business prospects."));
        q3.Enqueue(new DialogueBox("Well, let's explore while we have the chance!", () => DialogueEnd()));

        GUIHelper.Instance.StartDialogueSmallStop(q3, kero.position + new Vector3(0f, 40f, -0.1f));
        while (!done) {
            yield return new WaitForSeconds(0.1f);
        }

        done = false;

        kero.GetComponent<Animator>().Play(Animator.StringToHash("SuwaScene3-2"));
        // Unlike KeroCutscene2, the camera resets before the 1.3 s wait, so the animation plays
        // while the camera returns.
        GameFlow.Instance.ResetCamera();
        yield return new WaitForSeconds(1.3f);
        GameFlow.quests[25].one = 1;
    }

}
