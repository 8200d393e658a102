/*
 * Once the camera handler's x passes 250 units before this object, slides it left at 400 units per
 * gameplay second.
 */
using UnityEngine;

public class PillarPerspective : MonoBehaviour
{
    void Update()
    {

        if (GameFlow.Instance.cameraHandler.position.x > transform.position.x - 250)
        {
            transform.position = new Vector3(transform.position.x - 400 * GameFlow.Instance.gameplayDeltaTime(), transform.position.y, transform.position.z);
        }
    }

}
