/*
 * Empty component with no fields or callbacks.
 */
using UnityEngine;

public class PlatformCatcherBackup : MonoBehaviour {

}
