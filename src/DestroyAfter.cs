/*
 * On start, passes its time field to the Destroyer component on the same object, which must be
 * present.
 */
using UnityEngine;

public class DestroyAfter : MonoBehaviour {
    public float time;

    void Start() {
        GetComponent<Destroyer>().Destroy(time);
    }
}
