/*
 * Keeps one persistent manager object alive across scene loads and applies the stored fullscreen
 * and mixer volume preferences once in Start. It also moves progress between the static GameFlow
 * fields and a JSON file in the persistent data folder. updateSave copies GameFlow state into the
 * static Save, and SaveAllData then writes it to disk. LoadGame builds the music lookup tables and
 * reads the file back into GameFlow, or seeds a new game if there is no file. LoadGame must run
 * before PlayMusic, because PlayMusic and FadeMusic look up clips and titles in the tables it
 * fills. SetClip and PlayMusic share timeStopped, so an interrupting clip can be followed by the
 * area music picking up where it stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using System.IO;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using UnityEngine.UI;

public class PersistentDataManager : MonoBehaviour {

    /// <summary>
    /// Set at the end of Start once the mixer and preferences are in place; until then PlayMusic
    /// only shows the track title.
    /// </summary>
    static bool loaded = false;

    /// <summary>
    /// LoadGame reads these clips by index, so their order in the inspector matters: index 2 serves
    /// both cave scenes, index 8 serves both fight scenes, and at least twelve entries are needed.
    /// </summary>
    public List<AudioClip> musictd;
    static Dictionary<string, AudioClip> musicdict;

    /// <summary>
    /// Maps a scene name to the track title that GUIHelper shows when that music starts.
    /// </summary>
    static Dictionary<string, string> musicnames;

    /// <summary>
    /// JsonUtility cannot serialize dictionaries, so the tile lists are stored as one named list
    /// per level plus tiledatakeys, and the quests as three parallel arrays of 64 instead of an
    /// array of Three.
    /// </summary>
    [System.Serializable]
    public class Save {
        public int[] switches;
        public Vector2 playerpos;
        public int playerDeaths;
        public string level;
        public string[] tiledatakeys;
        public List<int> bamboo;
        public List<int> farmland;
        public List<int> hotsprings;
        public List<int> kappavalley;
        public List<int> tenshi;
        public List<int> cave;
        public List<int> moriya;

        public int[] questsone;
        public int[] queststwo;
        public int[] queststhree;
    }

    /// <summary>
    /// Holds one quest's three integers; GameFlow.quests holds 64 of them.
    /// </summary>
    [System.Serializable]
    public struct Three {
        public int one;
        public int two;
        public int three;
    }

    // Static singleton property
    protected static PersistentDataManager instance;
    public static Save save;
    protected static AudioMixer mixer;

    /// <summary>
    /// Resolves the singleton lazily: it returns the cached reference if set, otherwise any
    /// instance already in the scene, otherwise a new object made by Create.
    /// </summary>
    public static PersistentDataManager Instance {
        get {
            // Instance required for the first time, we look for it
            if (instance != null) { return instance; }
            
            instance = FindObjectOfType<PersistentDataManager>();
            if (instance != null) { return instance; }
            
            Create();

            return instance;
        }
    }

    public static PersistentDataManager Create() {
        GameObject gameObject = new GameObject("PersistentDataManager");
        DontDestroyOnLoad(gameObject);
        instance = gameObject.AddComponent< PersistentDataManager >();
        return instance;
    }

    /// <summary>
    /// Reading Instance here caches the first manager to wake; any later copy, such as one placed
    /// in a scene that is loaded again, destroys its whole GameObject.
    /// </summary>
    void Awake() {
        // If there is a instance, and it's not me, delete myself.
        if (Instance != this) {
            Destroy(this.gameObject);
        } else{
            // A fresh Save lets updateSave fill it in before anything has been loaded.
            save = new Save();
            DontDestroyOnLoad(this.gameObject);
        }
    }

    void Start () {
        mixer = Resources.Load("Sounds/MasterAudio") as AudioMixer;
        // When no preference is stored, fullscreen is recorded as on (1) and GameFlow.fullscreen
        // keeps its current value.
        if (PlayerPrefs.HasKey("Fullscreen")) {
            GameFlow.fullscreen = PlayerPrefs.GetInt("Fullscreen") == 1 ? true : false;
        } else {
            PlayerPrefs.SetInt("Fullscreen", 1);
        }

        // The stored volumes are linear 0..1 values, while the mixer parameters take decibels, so
        // 0.5 becomes about -6 dB. A missing key leaves the mixer's own default in place.
        if (PlayerPrefs.HasKey("MasterVolume")) {
            mixer.SetFloat("MasterVolume", LinearToDecibel(PlayerPrefs.GetFloat("MasterVolume", 1)));
        }
        if (PlayerPrefs.HasKey("MusicVolume")) {
            mixer.SetFloat("MusicVolume", LinearToDecibel(PlayerPrefs.GetFloat("MusicVolume", 1)));
        }
        if (PlayerPrefs.HasKey("SfxVolume")) {
            mixer.SetFloat("SfxVolume", LinearToDecibel(PlayerPrefs.GetFloat("SfxVolume", 1)));
        }
        loaded = true;
    }
    
    public static void updateSave() {
        save.switches = GameFlow.switches;
        // Only the x and y of the player's local position are kept.
        save.playerpos.x = GameFlow.Instance.player.localPosition.x;
        save.playerpos.y = GameFlow.Instance.player.localPosition.y;
        // The saved death count never goes down: with 12 in the save and 9 in GameFlow, 12 is
        // kept.
        save.playerDeaths = Mathf.Max(GameFlow.playerDeaths,save.playerDeaths);
        save.level = GameFlow.level;
        // Each level key named below copies its tile list into the matching field by reference.
        // Any other key is still written to tiledatakeys, but its tiles are not saved.
        save.tiledatakeys = GameFlow.tiledata.Keys.ToArray();
        for (var i = 0; i < save.tiledatakeys.Length; i++) {
            List<int> tiles = GameFlow.tiledata[save.tiledatakeys[i]];
            if (save.tiledatakeys[i] == "BambooForestLevel") { save.bamboo = tiles; }
            if (save.tiledatakeys[i] == "FarmlandLevel") { save.farmland = tiles; }
            if (save.tiledatakeys[i] == "HotSprings") { save.hotsprings = tiles; }
            if (save.tiledatakeys[i] == "CaveLevel") { save.cave = tiles; }
            if (save.tiledatakeys[i] == "TenshiLevel") { save.tenshi = tiles; }
            if (save.tiledatakeys[i] == "MoriyaLevel") { save.moriya = tiles; }
            if (save.tiledatakeys[i] == "KappaValleyLevel") { save.kappavalley = tiles; }
        }

        // New arrays of 64 are made on every call and filled from GameFlow.quests by index; any
        // entry past its length stays 0.
        save.questsone =  new int[64];
        save.queststwo =  new int[64];
        save.queststhree =  new int[64];
        for (var i = 0; i < GameFlow.quests.Length; i++) {
            save.questsone[i] = GameFlow.quests[i].one;
            save.queststwo[i] = GameFlow.quests[i].two;
            save.queststhree[i] = GameFlow.quests[i].three;
        }
    }

    public static void SaveAllData() {
        string json = JsonUtility.ToJson(save);
        // Overwrites PlayerData.dat in Application.persistentDataPath with the whole Save on every
        // call.
        File.WriteAllText(Application.persistentDataPath + "/PlayerData.dat", json);
        Debug.Log("Saving as JSON: " + json);
    }

    public static void LoadGame() {
        // Both tables are rebuilt on every call, which keeps Add from throwing on keys left over
        // from an earlier load.
        musicdict = new Dictionary<string, AudioClip>();
        musicdict.Add("BambooForestLevel",Instance.musictd[0]);
        musicdict.Add("FarmlandLevel",Instance.musictd[1]);
        musicdict.Add("CaveLevel",Instance.musictd[2]);
        musicdict.Add("CaveLevel2",Instance.musictd[2]);
        musicdict.Add("TenshiLevel",Instance.musictd[3]);
        musicdict.Add("HotSprings",Instance.musictd[4]);
        musicdict.Add("KappaValleyLevel",Instance.musictd[5]);
        musicdict.Add("Intro",Instance.musictd[6]);
        musicdict.Add("MoriyaLevel",Instance.musictd[7]);
        musicdict.Add("KanakoFight",Instance.musictd[8]);
        musicdict.Add("KanakoFight2",Instance.musictd[8]);
        musicdict.Add("KeineHouse",Instance.musictd[9]);
        musicdict.Add("Title",Instance.musictd[10]);
        musicdict.Add("Credits",Instance.musictd[11]);

        musicnames = new Dictionary<string, string>();
        musicnames.Add("BambooForestLevel","Bamboo Forest ~Entrance to fantasy~");
        musicnames.Add("FarmlandLevel","Mountainside Farmlands ~Native tradition~");
        musicnames.Add("CaveLevel","Cave of the Tengu ~Deep in the heart of tradition~");
        musicnames.Add("TenshiLevel","Valley of Stones ~Path forgotten by gods~");
        musicnames.Add("HotSprings","Secluded Hot Spring in Mountain Path");
        musicnames.Add("KappaValleyLevel","Kappa Valley ~Innovation meets fantasy~");
        musicnames.Add("Intro","Autumn Shrine of the Moriya Gods");
        musicnames.Add("MoriyaLevel","Autumn Shrine of the Moriya Gods");
        musicnames.Add("KanakoFight","Gensokyo Skylines");
        musicnames.Add("KeineHouse","House of the Rural Historian");
        musicnames.Add("Title",string.Empty);

        // If a save file exists, GameFlow is restored from it; otherwise a new game starts in
        // BambooForestLevel with 64 zeroed switches and quests and no tile data.
        if (File.Exists(Application.persistentDataPath + "/PlayerData.dat")) {
            string data = File.ReadAllText(Application.persistentDataPath + "/PlayerData.dat");
            save = JsonUtility.FromJson<Save>(data);
            GameFlow.switches = save.switches;
            GameFlow.playerpos = save.playerpos;
            GameFlow.playerDeaths = save.playerDeaths;
            GameFlow.level = save.level;

            GameFlow.tiledata = new Dictionary<string, List<int>>();
            for (var i = 0; i < save.tiledatakeys.Length; i++) {
                // Each key first gets an empty list, which the matching named field then replaces;
                // a key with no field keeps the empty list.
                GameFlow.tiledata.Add(save.tiledatakeys[i],new List<int>());
                if (save.tiledatakeys[i] == "BambooForestLevel") { GameFlow.tiledata[save.tiledatakeys[i]] = save.bamboo; }
                if (save.tiledatakeys[i] == "FarmlandLevel") { GameFlow.tiledata[save.tiledatakeys[i]] = save.farmland; }
                if (save.tiledatakeys[i] == "HotSprings") { GameFlow.tiledata[save.tiledatakeys[i]] = save.hotsprings; }
                if (save.tiledatakeys[i] == "CaveLevel") { GameFlow.tiledata[save.tiledatakeys[i]] = save.cave; }
                if (save.tiledatakeys[i] == "TenshiLevel") { GameFlow.tiledata[save.tiledatakeys[i]] = save.tenshi; }
                if (save.tiledatakeys[i] == "MoriyaLevel") { GameFlow.tiledata[save.tiledatakeys[i]] = save.moriya; }
                if (save.tiledatakeys[i] == "KappaValleyLevel") { GameFlow.tiledata[save.tiledatakeys[i]] = save.kappavalley; }
            }
            // The three parallel arrays are zipped back into 64 Three values, so each array in the
            // file must hold at least 64 entries.
            GameFlow.quests = new Three[64];
            for (int i = 0; i < GameFlow.quests.Length; i++) {
                GameFlow.quests[i].one = save.questsone[i];
                GameFlow.quests[i].two = save.queststwo[i];
                GameFlow.quests[i].three = save.queststhree[i];
            }
        } else {
            GameFlow.level = "BambooForestLevel";
            GameFlow.playerDeaths = 0;
            GameFlow.switches = new int[64];
            GameFlow.playerpos = new Vector2(0,0);
            GameFlow.tiledata = new Dictionary<string, List<int>>();
            GameFlow.quests = new Three[64];
        }
    }

    // global functions
    public void PlayMusic(string name, bool fade = false, bool resume = true, float vol = 1f) {
        // The track title is shown except on the title screen, for the credits, and for CaveLevel2
        // and KanakoFight2, which reuse the clips of other scenes.
        if (name != "Title" && GameFlow.Instance.thislevel != "Title" && name != "CaveLevel2" && name != "KanakoFight2" && name != "Credits") {
            GUIHelper.Instance.ShowMusicname(musicnames[name]);
        }
        if (loaded) {
            // The cave track always plays at 0.7, whatever vol was passed in.
            if (name == "CaveLevel") { vol = 0.7f; }
            if (fade == true) {
                StartCoroutine(FadeMusic(name,resume,vol));
            } else {
                GetComponent<AudioSource>().clip = musicdict[name];
                GetComponent<AudioSource>().volume = vol;
                // Resuming starts from timeStopped, the point at which SetClip last interrupted
                // the music.
                if (resume) {
                    GetComponent<AudioSource>().time = timeStopped;
                } else {
                    GetComponent<AudioSource>().time = 0;
                }
                GetComponent<AudioSource>().Play();
            }

            // Cleared whether or not the clip was resumed.
            timeStopped = 0;
        }
    }

    IEnumerator FadeMusic(string name, bool resume = true, float vol = 1f) {
        // Fades over about 1.5 s in 0.1 s steps, scaling startvol by the time left: from 1.0 the
        // volume goes to 0.93, then 0.87, and on toward 0 before the clip is swapped.
        float durleft = 1.5f;
        float startvol = GetComponent<AudioSource>().volume;
        float resumeAt = timeStopped;
        while (durleft > 0f) {
            durleft -= 0.1f;
            yield return new WaitForSeconds(0.1f);
            GetComponent<AudioSource>().volume = startvol*(durleft/1.5f);
            // KanakoFight2 silences the music at once and then starts at volume 0.
            if (name == "KanakoFight2") {
                GetComponent<AudioSource>().volume = 0;
            }
        }
        GetComponent<AudioSource>().clip = musicdict[name];
        GetComponent<AudioSource>().volume = vol;
        if (name == "KanakoFight2") {
            GetComponent<AudioSource>().volume = 0;
        }
        if (resume) {
            GetComponent<AudioSource>().time = resumeAt;
        } else {
            GetComponent<AudioSource>().time = 0;
        }
        GetComponent<AudioSource>().Play();
    }

    protected float timeStopped;
    /// <summary>
    /// Remembers where the current clip was before playing the new one from the start, so a later
    /// PlayMusic with resume can return to that point.
    /// </summary>
    public void SetClip(AudioClip clip,float vol = 1f) {
        timeStopped = GetComponent<AudioSource>().time;
        GetComponent<AudioSource>().clip = clip;
        GetComponent<AudioSource>().volume = vol;
        GetComponent<AudioSource>().time = 0;
        GetComponent<AudioSource>().Play();
    }

    /// <summary>
    /// Converts linear gain to decibels: 1 gives 0 dB and 0.1 gives -20 dB. Zero would give
    /// negative infinity, so it is clamped to -80 dB.
    /// </summary>
    float LinearToDecibel(float linear)
    {
        float dB;
        if (linear != 0)
            dB = 20.0f * Mathf.Log10(linear);
        else
            dB = -80.0f;
        return dB;
    }
}
