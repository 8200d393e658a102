// Stand-in for Unity (not the engine): Time, Input, Debug, Application, Screen, PlayerPrefs, JsonUtility, Resources and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
	public static class Time
	{
		public static float timeScale = 1f;
		public static float fixedDeltaTime = Engine.FrameTime;
		internal static bool inFixed;
		static float frameDelta;
		/// <summary>
		/// deltaTime gives the scaled frame step even inside FixedUpdate, unlike Unity, which gives
		/// fixedDeltaTime there.
		/// </summary>
		public static float deltaTime { get { return frameDelta; } }
		public static float unscaledDeltaTime { get { return Engine.FrameTime; } }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		/// <summary>
		/// realtimeSinceStartup is the sum of fixed frame steps here, not wall-clock time as in
		/// Unity.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }

		internal static void Advance()
		{
			frameDelta = Engine.FrameTime * timeScale;
			time += frameDelta;
			unscaledTime += Engine.FrameTime;
		}

		internal static void Reset()
		{
			timeScale = 1f;
			fixedDeltaTime = Engine.FrameTime;
			time = unscaledTime = frameDelta = 0;
		}
	}

	public enum KeyCode
	{
		None, Backspace, Tab, Return, Escape, Space, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, RightControl, Mouse0, Mouse1, Mouse2
	}

	/// <summary>Keys and mouse buttons are held or released by the start or a test; Down and Up hold for the one frame after a change.</summary>
	public static class Input
	{
		static readonly HashSet<string> held = new HashSet<string>();
		static HashSet<string> thisFrame = new HashSet<string>();
		static HashSet<string> lastFrame = new HashSet<string>();
		/// <summary>
		/// A settable field here that tests write; in Unity mousePosition is read-only and follows
		/// the real mouse.
		/// </summary>
		public static Vector3 mousePosition;

		public static void SetKey(string key, bool down) { if (down) held.Add(key); else held.Remove(key); }
		public static void SetKey(KeyCode key, bool down) { SetKey(Name(key), down); }
		public static void SetMouseButton(int button, bool down) { SetKey("mouse " + button, down); }

		internal static void BeginFrame() { lastFrame = thisFrame; thisFrame = new HashSet<string>(held); }
		internal static void EndFrame() { }
		internal static void Reset() { held.Clear(); thisFrame.Clear(); lastFrame.Clear(); mousePosition = Vector3.zero; }

		static string Name(KeyCode key)
		{
			switch (key)
			{
				case KeyCode.LeftArrow: return "left";
				case KeyCode.RightArrow: return "right";
				case KeyCode.UpArrow: return "up";
				case KeyCode.DownArrow: return "down";
				case KeyCode.LeftShift: return "left shift";
				case KeyCode.RightShift: return "right shift";
				case KeyCode.Mouse0: return "mouse 0";
				case KeyCode.Mouse1: return "mouse 1";
				case KeyCode.Mouse2: return "mouse 2";
			}
			string n = key.ToString().ToLowerInvariant();
			return n.StartsWith("alpha") ? n.Substring(5) : n;
		}

		public static bool GetKey(string key) { return thisFrame.Contains(key); }
		public static bool GetKeyDown(string key) { return thisFrame.Contains(key) && !lastFrame.Contains(key); }
		public static bool GetKeyUp(string key) { return !thisFrame.Contains(key) && lastFrame.Contains(key); }
		public static bool GetKey(KeyCode key) { return GetKey(Name(key)); }
		public static bool GetKeyDown(KeyCode key) { return GetKeyDown(Name(key)); }
		public static bool GetKeyUp(KeyCode key) { return GetKeyUp(Name(key)); }
		public static bool GetMouseButton(int button) { return GetKey("mouse " + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown("mouse " + button); }
	}

	public static class Debug
	{
		/// <summary>Everything logged, in order; the start prints it, tests read it.</summary>
		public static readonly List<string> Logged = new List<string>();
		public static bool Echo = true;
		static void Write(string s) { Logged.Add(s); if (Echo) Console.WriteLine(s); }
		public static void Log(object message) { Write(message == null ? "Null" : message.ToString()); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogError(object message) { Write("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception e) { Write("Exception: " + e); }
		/// <summary>
		/// The draw calls do nothing here; Unity draws the lines in the Scene view.
		/// </summary>
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		public static void DrawLine(Vector3 a, Vector3 b) { }
		public static void DrawLine(Vector3 a, Vector3 b, Color color) { }
	}

	public static class Application
	{
		static string dataPath;
		/// <summary>A folder of its own under the temp folder unless the start or a test points it elsewhere.</summary>
		public static string persistentDataPath
		{
			get { if (dataPath == null) { dataPath = Path.Combine(Path.GetTempPath(), "game-data"); Directory.CreateDirectory(dataPath); } return dataPath; }
			set { dataPath = value; Directory.CreateDirectory(value); }
		}
		public static int targetFrameRate = -1;
		public static bool isPlaying { get { return true; } }
		public static bool quitRequested;
		/// <summary>
		/// Quit only sets quitRequested here, where Unity's player closes the application.
		/// </summary>
		public static void Quit() { quitRequested = true; }
	}

	public static class QualitySettings
	{
		public static int vSyncCount = 1;
	}

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
		public static bool fullScreen;
	}

	/// <summary>Kept as a JSON file under Application.persistentDataPath.</summary>
	public static class PlayerPrefs
	{
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
		static Dictionary<string, JsonElement> Load()
		{
			return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
		}
		static void Set(string key, object value)
		{
			var all = Load();
			all[key] = JsonSerializer.SerializeToElement(value);
			// Every Set rewrites the whole file at once, so Save has nothing left to do; Unity
			// writes preferences to disk on Save or on quit.
			File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
		}
		public static bool HasKey(string key) { return Load().ContainsKey(key); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static int GetInt(string key, int d = 0) { return Load().TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? (int)e.GetDouble() : d; }
		public static float GetFloat(string key, float d = 0) { return Load().TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : d; }
		public static void Save() { }
	}

	/// <summary>Public and [SerializeField] fields, through System.Text.Json.</summary>
	public static class JsonUtility
	{
		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool pretty)
		{
			return ToNode(obj).ToJsonString(new JsonSerializerOptions { WriteIndented = pretty });
		}

		static IEnumerable<FieldInfo> Fields(Type t)
		{
			// Fields of any type are written here, with no check that their class is marked
			// Serializable, unlike Unity's JsonUtility.
			return t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(f => (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && !f.IsNotSerialized);
		}

		static JsonNode ToNode(object v)
		{
			if (v == null) return null;
			Type t = v.GetType();
			if (v is string || t.IsPrimitive || t.IsEnum) return JsonSerializer.SerializeToNode(t.IsEnum ? Convert.ToInt32(v) : v, t.IsEnum ? typeof(int) : t);
			if (v is System.Collections.IList list)
			{
				var a = new JsonArray();
				foreach (object item in list) a.Add(ToNode(item));
				return a;
			}
			var o = new JsonObject();
			foreach (FieldInfo f in Fields(t)) o[f.Name] = ToNode(f.GetValue(v));
			return o;
		}

		public static T FromJson<T>(string json) { return (T)FromNode(JsonNode.Parse(json), typeof(T), null); }

		static object FromNode(JsonNode n, Type t, object target)
		{
			if (n == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return n.GetValue<string>();
			if (t.IsEnum) return Enum.ToObject(t, n.GetValue<int>());
			if (t.IsPrimitive) return Convert.ChangeType(n.GetValue<double>(), t);
			if (t.IsArray)
			{
				JsonArray a = n.AsArray();
				Array arr = Array.CreateInstance(t.GetElementType(), a.Count);
				for (int i = 0; i < a.Count; i++) arr.SetValue(FromNode(a[i], t.GetElementType(), null), i);
				return arr;
			}
			if (typeof(System.Collections.IList).IsAssignableFrom(t))
			{
				var list = (System.Collections.IList)Activator.CreateInstance(t);
				foreach (JsonNode item in n.AsArray()) list.Add(FromNode(item, t.GetGenericArguments()[0], null));
				return list;
			}
			object o = target ?? Activator.CreateInstance(t, true);
			JsonObject obj = n.AsObject();
			foreach (FieldInfo f in Fields(t))
				if (obj.TryGetPropertyValue(f.Name, out JsonNode fv)) f.SetValue(o, FromNode(fv, f.FieldType, null));
			return o;
		}
	}

	public class TextAsset : Object
	{
		public string text { get; }
		public TextAsset(string text) { this.text = text; }
	}

	/// <summary>Assets the start registers by path; anything else loads as null.</summary>
	public static class Resources
	{
		public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
		public static Object Load(string path) { return Assets.TryGetValue(path, out Object o) ? o : null; }
		public static T Load<T>(string path) where T : Object { return Load(path) as T; }
		public static Object Load(string path, Type type) { Object o = Load(path); return type.IsInstanceOfType(o) ? o : null; }
	}
}
