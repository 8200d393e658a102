/*
 * Parses a JSON string table at Awake into a static instance and maps text keys to strings.
 */
using SimpleJSON;
using UnityEngine;

public class Locale : MonoBehaviour {

    public static Locale Instance = null;
    public TextAsset textjson;
    private JSONNode texts;

    void Awake() {
        if (Instance != null) {
            Debug.Log("Multiple instances of SoundEffectsHelper!");
        }
        Locale.Instance = this;
        this.texts = JSON.Parse(textjson.text);
    }

    /// <summary>
    /// A leading "*" marks literal text, so "*Auuu..." returns "Auuu...". An unknown key is
    /// returned unchanged.
    /// </summary>
    public string Translate(string textid) {
        //untranslatable always keep their text ingame
        if(textid.StartsWith("*")) {
            return textid.Substring(1, textid.Length-1);
        }
        if (texts[textid] != null) {
            return (string)texts[textid];
        }

        return textid;
    }
}
