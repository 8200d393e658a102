/*
 * Makes a fixed number of inactive copies of objectToPool in Start and hands out inactive ones on
 * request. Awake publishes the component as SharedInstance so other code can reach the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class PixelDeathPool : MonoBehaviour {

    public static PixelDeathPool SharedInstance;
    public List<GameObject> pooledObjects;
    public Transform objectToPool;
    public int amountToPool;
    int lastid;

    void Awake() {
        SharedInstance = this;
    }

	void Start () {
        pooledObjects = new List<GameObject>();
        for (int i = 0; i < amountToPool; i++) {
            GameObject copy = Instantiate(objectToPool).gameObject;
            copy.SetActive(false);
            pooledObjects.Add(copy);
        }
    }
	
	void Update () {
		
	}

    /// <summary>
    /// Scans from lastid onward, round to the start, and activates the first idle object, or
    /// returns null if it finds none. Callers hand an object back by deactivating it.
    /// </summary>
    public GameObject GetPooledObject() {
        for (int n = 0, i = lastid; n < pooledObjects.Count; n++, i = lastid) {
            lastid = (lastid + 1) % pooledObjects.Count;
            if (!pooledObjects[i].activeInHierarchy) {
                pooledObjects[i].SetActive(true);
                return pooledObjects[i];
            }
        } 
        return null;
    }
}
