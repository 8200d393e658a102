/*
 * Drives level flow across scene loads: static fields carry the player's position, jump flag,
 * health and level name from one scene's instance to the next. LoadScene and playerDead freeze the
 * player, zero the gameplay time scale, fade out and load the new scene asynchronously. In that
 * scene, Awake and OnLevelWasLoaded restore position and health, start music and fade back in, and
 * Start records the camera bounds that ResetCamera later restores.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class GameFlow : MonoBehaviour
{
	public LayerMask platformMask = 0;
	public LayerMask onewayMask = 0;
	public float timeScale = 1f;
	public string thislevel = "BambooForestLevel";
	public bool canTalk = true;

	/// <summary>
	/// Last non-title level entered; playerDead reloads it, so a death restarts the current level.
	/// </summary>
	public static string level = "BambooForestLevel";

	public static bool fullscreen = true;
	public static bool firstload = true;
	public static int playerhealth = 3;

	public Transform camera;
	public Transform cameraHandler;
	public Transform player;
	public Transform pixeldeath;
	public Transform dialogueIndicator;
	public Transform doorIndicator;

	public bool talking = false;
	public bool paused = false;

	protected static GameFlow instance; // this instance
	/// <summary>
	/// Unity's overloaded null check reports a destroyed object as null, so after a scene change
	/// the getter finds the new scene's GameFlow.
	/// </summary>
	public static GameFlow Instance { get { if (instance != null) return instance; instance = FindObjectOfType<GameFlow>(); return instance; } }

    public static int[] switches;
    public static Vector2 playerpos;
    public static bool playerjump;
    public static int playerDeaths;
    public static Dictionary<string,List<int>> tiledata;
    public static PersistentDataManager.Three[] quests;
    public static bool deadload = false;


	private int p_maxY;
	private int p_minY;
	private int p_maxX;
	private int p_minX;


	void Awake()
	{
		if (Instance != this) {
		}

		if (firstload) {
			PersistentDataManager.LoadGame();
			// The entry routine is called directly here; passing -1 skips applying a stored
			// position.
			OnLevelWasLoaded(-1);
			firstload = false;
			playerhealth = 3;
		} else {
			if (deadload) {
				deadload = false;
				Debug.Log("Player died.");
				playerhealth = 3;
			} else {
				Debug.Log ("Level transition");
			}
		}

		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 60;
		
        // Allocated only while null, so the flags, tile data and quest entries persist across
        // later scenes.
        if (switches == null) {
			switches = new int[64];
			tiledata = new Dictionary<string,List<int>> ();
			quests = new PersistentDataManager.Three[64];
		}

		if (thislevel != "Title")
			level = thislevel;
	}

	void Start()
	{
		// Bounds are captured once per scene, before any SetCamera call, so ResetCamera returns to
		// the values set in the scene.
		if (Instance.cameraHandler != null) {
			this.p_maxY = Instance.cameraHandler.GetComponent<CameraHandler> ().maxY;
			this.p_minY = Instance.cameraHandler.GetComponent<CameraHandler> ().minY;
			this.p_maxX = Instance.cameraHandler.GetComponent<CameraHandler> ().maxX;
			this.p_minX = Instance.cameraHandler.GetComponent<CameraHandler> ().minX;
		}
	}

    void OnLevelWasLoaded(int leveln)
   	{
		StartCoroutine(PlayMusic());

		if (player != null) {
			// A stored x of exactly 0 counts as no saved position, so the player keeps the scene's
			// placement.
			if (playerpos.x != 0 && leveln != -1) {
				player.localPosition = new Vector3 (playerpos.x, playerpos.y, player.localPosition.z);
			}
			// A jump carried over from the previous scene is replayed as a knockback.
			if (playerjump) {
				player.GetComponent<Player> ().Knockback (true, 700, -500);
			}
		}

		// Only a moving camera is snapped to the player, so it starts on the restored position.
		if (cameraHandler != null && cameraHandler.GetComponent<CameraHandler> ().move) {
			cameraHandler.localPosition = new Vector3 (player.localPosition.x, player.localPosition.y, cameraHandler.localPosition.z);
		}

		if (Instance.player != null) {
			Instance.player.GetComponent<Player>().setHealth(playerhealth);
			Instance.player.GetComponent<Player> ().Recover (1);
		}

		StartCoroutine (ScreenFader.FadeSceneIn (1f));
   	}
	
    IEnumerator PlayMusic()
    {
    	PersistentDataManager.Instance.PlayMusic(thislevel, false, true, 1f);
    	yield return null;
    }

	public void SetPlayerPos(Vector2 playerpos_in)
	{
		playerpos = playerpos_in;
	}

	public void SetPlayerJump(bool playerjump_in)
	{
		playerjump = playerjump_in;
	}

	public void playerDead()
	{
		deadload = true;
		int deaths = PersistentDataManager.save.playerDeaths + 1;
		PersistentDataManager.LoadGame ();
		PersistentDataManager.save.playerDeaths = deaths;
		playerjump = false;
		LoadScene (level, ScreenFader.FadeType.Loading);
	}
	
	public void LoadScene(string newSceneName, ScreenFader.FadeType fadeType = ScreenFader.FadeType.Loading) 
	{
		StartCoroutine (LoadLevel (newSceneName, fadeType));
	}
	
	protected IEnumerator LoadLevel(string newSceneName, ScreenFader.FadeType fadeType = ScreenFader.FadeType.Loading)
	{
        if (Instance.player != null)
        {
	        Instance.player.GetComponent<Player>().stopped = true;
	        Instance.player.GetComponent<Player>().GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
	    }
	    // Zeroing timeScale makes gameplayDeltaTime return 0, halting movement based on it during
	    // the fade.
	    Instance.setTimeScale (0f);

        if (fadeType == ScreenFader.FadeType.Credits)
			yield return Instance.StartCoroutine (ScreenFader.FadeSceneOut (fadeType, 4f));
		else
			yield return Instance.StartCoroutine (ScreenFader.FadeSceneOut (fadeType, 1f));

		yield return StartCoroutine (LoadNewScene (newSceneName));
	}
	
	
	IEnumerator LoadNewScene(string newSceneName)
	{
		AsyncOperation async = SceneManager.LoadSceneAsync (newSceneName);
		// With activation held back, Unity's progress stops at 0.9 once loading finishes; the loop
		// then allows activation and waits for isDone.
		async.allowSceneActivation = false;
		
		while (!async.isDone)
		{
			if (async.progress >= 0.9f)
				async.allowSceneActivation = true;
			yield return null;
		}
	}

	public void setTimeScale(float sc)
	{
		timeScale = sc;
	}

	/// <summary>
	/// Example: at 60 fps Time.deltaTime is about 0.0167, returned as is at timeScale 1 and as 0
	/// while a load is fading out.
	/// </summary>
	public float gameplayDeltaTime()
	{
		return Time.deltaTime * timeScale;
	}

	public void Nothing()
	{

	}

	public void SaveAll()
	{
		PersistentDataManager.updateSave ();
		PersistentDataManager.SaveAllData ();
	}

	public void SetCamera(int maxY, int minY, int maxX, int minX)
	{
		Instance.cameraHandler.GetComponent<CameraHandler> ().maxY = maxY;
		Instance.cameraHandler.GetComponent<CameraHandler> ().minY = minY;
		Instance.cameraHandler.GetComponent<CameraHandler> ().maxX = maxX;
		Instance.cameraHandler.GetComponent<CameraHandler> ().minX = minX;
	}

	public void ResetCamera()
	{
		Instance.cameraHandler.GetComponent<CameraHandler> ().maxY = p_maxY;
		Instance.cameraHandler.GetComponent<CameraHandler> ().minY = p_minY;
		Instance.cameraHandler.GetComponent<CameraHandler> ().maxX = p_maxX;
		Instance.cameraHandler.GetComponent<CameraHandler> ().minX = p_minX;
	}
}
