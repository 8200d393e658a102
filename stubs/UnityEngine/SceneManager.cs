// Stand-in for Unity (not the engine): scenes are builders the start registers by name; loading runs them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool allowSceneActivation = true;
		public bool isDone { get; internal set; }
		public float progress { get { return isDone ? 1f : 0.9f; } }
		internal Action run;
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal int handle;
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
		public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
		public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
		public override bool Equals(object o) { return o is Scene s && s.handle == handle; }
		public override int GetHashCode() { return handle; }
	}

	public static class SceneManager
	{
		static readonly Dictionary<string, Action<string>> builders = new Dictionary<string, Action<string>>();
		static Action<string> anyBuilder;
		internal static readonly List<Scene> loaded = new List<Scene>();
		static readonly List<AsyncOperation> pending = new List<AsyncOperation>();
		static Scene active;
		static int handles;
		internal static Scene dontDestroyScene = new Scene { handle = -1, name = "DontDestroyOnLoad", buildIndex = -1 };

		/// <summary>The start registers a builder for a scene name; a path such as "Scenes/Title" matches by its last part.</summary>
		public static void Register(string name, Action<string> build) { builders[name] = build; }
		/// <summary>The builder used for any name that has none of its own (the level builder).</summary>
		public static void RegisterDefault(Action<string> build) { anyBuilder = build; }

		internal static void Reset()
		{
			loaded.Clear();
			pending.Clear();
			active = NewScene("Untitled");
			loaded.Add(active);
		}

		static string Short(string name) { return name.Substring(name.LastIndexOf('/') + 1); }
		/// <summary>
		/// buildIndex here is just the running load count, so the same scene gets a new index on
		/// each load; in Unity it is the scene's place in the build settings.
		/// </summary>
		static Scene NewScene(string name) { return new Scene { handle = ++handles, name = name, buildIndex = handles }; }

		public static Scene GetActiveScene() { return active; }

		public static void LoadScene(string name) { LoadScene(name, LoadSceneMode.Single); }
		/// <summary>
		/// LoadScene runs the builder at once, inside the call, while Unity's LoadScene completes
		/// on the next frame.
		/// </summary>
		public static void LoadScene(string name, LoadSceneMode mode) { Load(Short(name), mode); }
		public static AsyncOperation LoadSceneAsync(string name) { return LoadSceneAsync(name, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			op.run = () => Load(Short(name), mode);
			pending.Add(op);
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(string name)
		{
			var op = new AsyncOperation();
			op.run = () => Unload(Short(name));
			pending.Add(op);
			return op;
		}

		/// <summary>Runs the loads and unloads that are allowed to happen, at the end of a frame.</summary>
		internal static void ProcessLoads()
		{
			foreach (AsyncOperation op in pending.ToArray())
				if (op.allowSceneActivation)
				{
					pending.Remove(op);
					op.run();
					op.isDone = true;
				}
		}

		static void Unload(string name)
		{
			foreach (Scene s in loaded.Where(s => s.name == name).ToArray())
			{
				foreach (GameObject go in Engine.objects.ToArray())
					if (!go.destroyed && go.transform.parentT == null && go.ownScene == s) Engine.DestroyNow(go);
				loaded.Remove(s);
			}
		}

		static void Load(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in Engine.objects.ToArray())
					if (!go.destroyed && go.transform.parentT == null && !go.prefab && go.ownScene != dontDestroyScene) Engine.DestroyNow(go);
				loaded.Clear();
			}
			Scene scene = NewScene(name);
			loaded.Add(scene);
			if (mode == LoadSceneMode.Single) active = scene;
			Scene before = Engine.sceneForNewObjects;
			Engine.sceneForNewObjects = scene;
			Action<string> build;
			if (!builders.TryGetValue(name, out build)) build = anyBuilder;
			if (build == null) Debug.Log("Scene '" + name + "' is not registered: an empty scene is loaded.");
			try { Engine.Build(() => { if (build != null) build(name); }); }
			finally { Engine.sceneForNewObjects = mode == LoadSceneMode.Single ? scene : before; }
			if (mode == LoadSceneMode.Single)
				foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
					if (!mb.destroyed && mb.awoken && mb.gameObject.activeInHierarchy) Engine.Call(mb, "OnLevelWasLoaded", scene.buildIndex, true);
		}
	}
}
