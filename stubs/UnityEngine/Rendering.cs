// Stand-in for Unity (not the engine): renderers, sprites, textures, materials, camera, light, particles and gizmos keep their values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}


	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }
		/// <summary>
		/// Sprite.Create here keeps pivot as passed and centers this box on the origin. Unity takes
		/// that argument as a fraction of the rect, reports pivot in pixels and shifts the box by
		/// it.
		/// </summary>
		public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0)); } }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture == null ? "" : texture.name };
		}
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader here, while Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Shader shader;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; color = source.color; floats = new Dictionary<string, float>(source.floats); colors = new Dictionary<string, Color>(source.colors); }
		/// <summary>
		/// This field is separate from the colors table, while in Unity color is the same value as
		/// GetColor("_Color").
		/// </summary>
		public Color color = Color.white;
		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { return floats.TryGetValue(name, out float f) ? f : 0; }
		public void SetColor(string name, Color value) { colors[name] = value; }
		public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : Color.clear; }
		public void SetInt(string name, int value) { floats[name] = value; }
	}

	public class Renderer : Component
	{
		bool isEnabled = true;
		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
		public bool isVisible { get; internal set; }
		/// <summary>
		/// This is a plain field. Unity's material getter hands each renderer its own copy on first
		/// use.
		/// </summary>
		public Material material = new Material((Shader)null);
		public int sortingOrder;
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		/// <summary>OnBecameVisible and OnBecameInvisible as a renderer enters or leaves the main camera's view.</summary>
		internal static void UpdateVisibility()
		{
			// Only the main camera decides visibility here. In Unity any camera, the scene view
			// included, can make a renderer visible.
			Camera cam = Camera.main;
			if (cam == null) return;
			Bounds view = cam.ViewBounds;
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray())
				{
					if (!(c is Renderer r) || c.destroyed) continue;
					bool visible = r.isEnabled && Physics2D.Overlap(r.bounds, view, 0.001f);
					if (visible == r.isVisible) continue;
					r.isVisible = visible;
					foreach (Component m in go.components.ToArray())
						if (m is MonoBehaviour mb && mb.awoken && !mb.destroyed) Engine.Call(mb, visible ? "OnBecameVisible" : "OnBecameInvisible", null, false);
					if (go.destroyed) break;
				}
			}
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public override Bounds bounds
		{
			get
			{
				if (sprite == null) return base.bounds;
				Vector3 s = transform.lossyScale, size = sprite.bounds.size;
				return new Bounds(transform.position, new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0));
			}
		}
	}


	public class LineRenderer : Renderer
	{
		Vector3[] points = new Vector3[2];
		public float startWidth = 1, endWidth = 1;
		public Color startColor = Color.white, endColor = Color.white;
		public int positionCount { get { return points.Length; } set { Array.Resize(ref points, value); } }
		public void SetPosition(int index, Vector3 p) { points[index] = p; }
	}


	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float range = 10;
	}

	/// <summary>Orthographic; the screen is Screen.width by Screen.height pixels.</summary>
	public class Camera : Behaviour
	{
		static Camera mainCamera;
		public static Camera main
		{
			get
			{
				if (mainCamera != null && mainCamera.isActiveAndEnabled) return mainCamera;
				mainCamera = Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
				return mainCamera;
			}
			internal set { mainCamera = value; }
		}
		public float orthographicSize = 5;
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		internal Bounds ViewBounds { get { return new Bounds(new Vector3(transform.position.x, transform.position.y, 0), new Vector3(orthographicSize * 2 * aspect, orthographicSize * 2, 0)); } }

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			float unit = Screen.height / (orthographicSize * 2);
			return new Vector3((p.x - transform.position.x) * unit + Screen.width / 2f, (p.y - transform.position.y) * unit + Screen.height / 2f, p.z - transform.position.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float unit = Screen.height / (orthographicSize * 2);
			return new Vector3((p.x - Screen.width / 2f) / unit + transform.position.x, (p.y - Screen.height / 2f) / unit + transform.position.y, p.z + transform.position.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 s = WorldToScreenPoint(p);
			return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
		}
	}

	public class ParticleSystem : Component
	{
		public struct Burst
		{
			public float time;
			public short minCount, maxCount;
			public Burst(float time, short count) { this.time = time; minCount = maxCount = count; }
			public Burst(float time, short min, short max) { this.time = time; minCount = min; maxCount = max; }
			/// <summary>
			/// cycleCount and repeatInterval are dropped, so each burst counts once.
			/// </summary>
			public Burst(float time, short min, short max, int cycleCount, float repeatInterval) : this(time, min, max) { }
		}

		public struct MinMaxCurve
		{
			public float constant;
			public MinMaxCurve(float c) { constant = c; }
			public static implicit operator MinMaxCurve(float c) { return new MinMaxCurve(c); }
		}

		public class EmissionModule
		{
			public bool enabled = true;
			public MinMaxCurve rateOverTime;
			public MinMaxCurve rate { get { return rateOverTime; } set { rateOverTime = value; } }
			internal Burst[] bursts = new Burst[0];
			public void SetBursts(Burst[] b) { bursts = b; }
			public void SetBursts(Burst[] b, int count) { bursts = b.Take(count).ToArray(); }
		}

		public class ShapeModule
		{
			public bool enabled = true;
			public float radius = 1, angle = 25, arc = 360;
			public Vector3 scale = Vector3.one;
			public Vector3 position;
			public Vector3 rotation;
		}

		public class VelocityOverLifetimeModule
		{
			public bool enabled;
			public MinMaxCurve x, y, z;
		}

		EmissionModule emissionModule = new EmissionModule();
		ShapeModule shapeModule = new ShapeModule();
		VelocityOverLifetimeModule velocityModule = new VelocityOverLifetimeModule();
		public EmissionModule emission { get { return emissionModule; } }
		public ShapeModule shape { get { return shapeModule; } }
		public VelocityOverLifetimeModule velocityOverLifetime { get { return velocityModule; } }
		public bool isPlaying { get; private set; }
		public int emitted;
		public void Play() { isPlaying = true; emitted += emissionModule.bursts.Sum(b => b.maxCount); }
		public void Stop() { isPlaying = false; }
		public void Clear() { }
	}

	public static class Gizmos
	{
		public static Color color;
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawLine(Vector3 a, Vector3 b) { }
	}


	[Serializable]
	public struct Keyframe
	{
		public float time, value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		/// <summary>
		/// Keys are joined by straight lines, while Unity's curve also uses each key's tangents.
		/// </summary>
		public float Evaluate(float t)
		{
			if (keys == null || keys.Length == 0) return 0;
			if (t <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (t <= keys[i].time)
					return Mathf.Lerp(keys[i - 1].value, keys[i].value, (t - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
			return keys[keys.Length - 1].value;
		}
	}
}
