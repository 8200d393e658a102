/*
 * Forwards an integer flag to the Kanako component's SetPillarVisible: 1 shows, any other value
 * hides.
 */
using UnityEngine;

public class KanakoDelegate : MonoBehaviour
{
    public Transform kanako;
    public void SetPillarVisible(int vis)
    {
        if (vis == 1)
        {
            kanako.GetComponent<Kanako>().SetPillarVisible(true);
        }
        else
        {
            kanako.GetComponent<Kanako>().SetPillarVisible(false);
        }
    }
}
