// Stand-in for Unity (not the engine): the frame loop, the lifecycle messages, coroutines and destruction.
// The start and the tests drive it with Engine.Step and Engine.Build; everything else is Unity's own API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static Scene sceneForNewObjects;
		static int deferDepth;
		static readonly List<GameObject> deferred = new List<GameObject>();
		static readonly List<KeyValuePair<float, Object>> pendingDestroy = new List<KeyValuePair<float, Object>>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		public const float FrameTime = 1f / 60f;
		public static int frame;

		/// <summary>Forgets every object, scene, key and clock, as at the engine's start.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) go.destroyed = true;
			foreach (MonoBehaviour mb in behaviours.ToArray()) mb.destroyed = true;
			objects.Clear();
			behaviours.Clear();
			deferred.Clear();
			deferDepth = 0;
			pendingDestroy.Clear();
			frame = 0;
			Time.Reset();
			Input.Reset();
			Physics2D.Reset();
			SceneManager.Reset();
			sceneForNewObjects = SceneManager.GetActiveScene();
			Camera.main = null;
		}

		/// <summary>
		/// Runs build with Awake and OnEnable held back, as a scene's objects are awoken only after
		/// the whole scene is in place; prefabs made inside never wake.
		/// </summary>
		public static void Build(Action build)
		{
			deferDepth++;
			try { build(); }
			finally { deferDepth--; }
			if (deferDepth == 0)
			{
				GameObject[] list = deferred.ToArray();
				deferred.Clear();
				foreach (GameObject go in list) Wake(go);
			}
		}

		/// <summary>Marks a hierarchy as a prefab: outside every scene, never messaged, never found.</summary>
		public static T Prefab<T>(T obj) where T : Object
		{
			GameObject go = obj is Component c ? c.gameObject : (GameObject)(Object)obj;
			go.transform.root.gameObject.prefab = true;
			return obj;
		}

		/// <summary>Runs one frame of 1/60 s: Start, FixedUpdate, physics, Update, coroutines, LateUpdate, visibility, destruction, scene loads.</summary>
		public static void Step()
		{
			frame++;
			Time.Advance();
			Input.BeginFrame();
			StartPending();
			// FixedUpdate and the physics step run exactly once per frame, using the frame's
			// deltaTime. Unity runs them at its fixed timestep, which can be zero, one or several
			// times in a frame.
			if (Time.timeScale > 0)
			{
				Time.inFixed = true;
				Each("FixedUpdate");
				Physics2D.Step(Time.deltaTime);
				Time.inFixed = false;
			}
			StartPending();
			Each("Update");
			foreach (MonoBehaviour mb in behaviours.ToArray()) mb.RunCoroutines();
			Each("LateUpdate");
			Animator.Advance(Time.deltaTime);
			AudioSource.Advance(Time.unscaledDeltaTime);
			Renderer.UpdateVisibility();
			ProcessDestroy();
			SceneManager.ProcessLoads();
			Input.EndFrame();
		}

		public static void Step(int frames) { for (int i = 0; i < frames; i++) Step(); }

		/// <summary>Runs frames until the condition holds or the frames run out; tells whether it held.</summary>
		public static bool StepUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				Step();
			}
			return condition();
		}

		static void StartPending()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.started && mb.awoken && !mb.destroyed && mb.isActiveAndEnabled)
				{
					mb.started = true;
					Call(mb, "Start", null, false);
				}
		}

		static void Each(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && !mb.destroyed && mb.isActiveAndEnabled)
					Call(mb, message, null, false);
		}

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static void ComponentAdded(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				behaviours.Add(mb);
				GameObject go = c.gameObject;
				if (deferDepth > 0) { if (!deferred.Contains(go)) deferred.Add(go); }
				else if (go.activeInHierarchy) Wake(mb);
			}
		}

		static void Wake(GameObject go)
		{
			if (go.destroyed || !go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb) Wake(mb);
			foreach (Transform child in go.transform.children.ToArray()) Wake(child.gameObject);
		}

		static void Wake(MonoBehaviour mb)
		{
			if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
			if (!mb.awoken)
			{
				mb.awoken = true;
				Call(mb, "Awake", null, false);
			}
			if (mb.enabled && !mb.onEnableSent && !mb.destroyed && mb.gameObject.activeInHierarchy)
			{
				mb.onEnableSent = true;
				Call(mb, "OnEnable", null, false);
			}
		}

		static void Sleep(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb)
				{
					mb.StopAllCoroutines();
					if (mb.onEnableSent) { mb.onEnableSent = false; Call(mb, "OnDisable", null, false); }
				}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.active) Sleep(child.gameObject);
		}

		internal static void ActiveChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (now == wasActive) return;
			if (now)
			{
				if (deferDepth > 0) { if (!deferred.Contains(go)) deferred.Add(go); }
				else Wake(go);
			}
			else Sleep(go);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!(b is MonoBehaviour mb) || !mb.awoken || !mb.gameObject.activeInHierarchy) return;
			if (mb.enabled && !mb.onEnableSent) { mb.onEnableSent = true; Call(mb, "OnEnable", null, false); }
			else if (!mb.enabled && mb.onEnableSent) { mb.onEnableSent = false; Call(mb, "OnDisable", null, false); }
		}

		internal static MethodInfo Method(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1)
					.OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
			methods[(type, name)] = m;
			return m;
		}

		/// <summary>Calls a message on a behaviour if it has it; an IEnumerator result runs as a coroutine.</summary>
		internal static bool Call(MonoBehaviour mb, string name, object arg, bool passArg)
		{
			MethodInfo m = Method(mb.GetType(), name);
			if (m == null) return false;
			object[] args = m.GetParameters().Length == 1 ? new[] { arg } : new object[0];
			object result;
			try { result = m.Invoke(mb, args); }
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return true;
			}
			if (result is IEnumerator routine) mb.StartCoroutine(routine);
			return true;
		}

		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) { yield return go; continue; }
				foreach (Component c in go.components.ToArray())
					if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			pendingDestroy.Add(new KeyValuePair<float, Object>(t <= 0 ? -1 : Time.time + t, obj));
		}

		static void ProcessDestroy()
		{
			var due = pendingDestroy.Where(p => p.Key < 0 || p.Key <= Time.time).ToList();
			foreach (var p in due) pendingDestroy.Remove(p);
			foreach (var p in due) DestroyNow(p.Value);
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			// Passing a Transform here destroys its whole GameObject, whereas Unity refuses to
			// destroy a Transform component and logs an error.
			if (obj is Transform tr) { DestroyNow(tr.gameObject); return; }
			if (obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					mb.StopAllCoroutines();
					if (mb.onEnableSent) { mb.onEnableSent = false; Call(mb, "OnDisable", null, false); }
					if (mb.awoken) Call(mb, "OnDestroy", null, false);
					behaviours.Remove(mb);
				}
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				return;
			}
			GameObject go = (GameObject)obj;
			if (go.activeInHierarchy) Sleep(go);
			DestroyTree(go);
			if (go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
			foreach (Component c in go.components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					if (mb.awoken) Call(mb, "OnDestroy", null, false);
					behaviours.Remove(mb);
				}
				c.destroyed = true;
			}
			go.destroyed = true;
			objects.Remove(go);
		}

		/// <summary>Copies a hierarchy for Instantiate; references into it point at the copies.</summary>
		internal static GameObject CopyHierarchy(GameObject source, Dictionary<object, object> map, Transform parent, Vector3? position, Quaternion? rotation)
		{
			deferDepth++;
			GameObject root;
			try
			{
				root = Shell(source, map);
				foreach (var pair in map.ToArray())
					if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
				if (parent != null) root.transform.SetParent(parent, false);
				if (position.HasValue) root.transform.position = position.Value;
				if (rotation.HasValue) root.transform.rotation = rotation.Value;
			}
			finally { deferDepth--; }
			if (deferDepth == 0)
			{
				deferred.Remove(root);
				foreach (GameObject go in deferred.ToArray()) if (go.transform.IsChildOf(root.transform)) deferred.Remove(go);
				Wake(root);
			}
			else if (!deferred.Contains(root)) deferred.Add(root);
			return root;
		}

		static GameObject Shell(GameObject source, Dictionary<object, object> map)
		{
			var go = new GameObject(source.name + (map.Count == 0 ? "(Clone)" : ""));
			map[source] = go;
			go.tag = source.tag;
			go.layer = source.layer;
			go.active = source.active;
			map[source.transform] = go.transform;
			foreach (Component c in source.components)
			{
				if (c is Transform) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObject = go;
				go.components.Add(copy);
				if (copy is MonoBehaviour mb) behaviours.Add(mb);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject cc = Shell(child.gameObject, map);
				cc.transform.parentT = go.transform;
				go.transform.children.Add(cc.transform);
			}
			return go;
		}

		static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			bool user = from is MonoBehaviour;
			for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (t == typeof(Transform) && (f.Name == "parentT" || f.Name == "children")) continue;
					if (user && t.Assembly != typeof(Engine).Assembly && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (f.IsNotSerialized || f.IsInitOnly) continue;
					if (t == typeof(MonoBehaviour) || t == typeof(Behaviour) && f.Name != "isEnabled") continue;
					object v = f.GetValue(from);
					// A renderer's material is its own instance, as Renderer.material gives in Unity.
					f.SetValue(to, from is Renderer && v is Material m ? new Material(m) : CopyValue(v, map));
				}
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object mapped) ? mapped : v;
			if (v is Array a)
			{
				var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
				return copy;
			}
			Type type = v.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)v) list.Add(CopyValue(item, map));
				return list;
			}
			// Other reference values, such as instances of [Serializable] classes, are shared by
			// the original and the copy. Unity's Instantiate gives the copy new instances of them.
			return v;
		}
	}
}
