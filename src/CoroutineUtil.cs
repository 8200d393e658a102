/// <summary>
/// Pauses a coroutine for a span of real elapsed seconds, checking once per frame, so a changed
/// time scale does not stretch the wait.
/// </summary>
public static class CoroutineUtil {
    public static System.Collections.IEnumerator WaitForRealSeconds(float time) {
        float start = UnityEngine.Time.realtimeSinceStartup;
        while (UnityEngine.Time.realtimeSinceStartup < start + time) {
            yield return null;
        }
    }
}
