// Stand-in for Unity (not the engine): UI Text, Canvas and RectTransform, and the EventSystem with EventTrigger; values only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class RectTransform : Transform
	{
	}

	public class Canvas : Behaviour
	{
		public int sortingOrder;
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> a) { listeners.Add(a); }
		public void Invoke(T0 arg) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg); }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
		public Material material;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public static class LayoutRebuilder
	{
		/// <summary>
		/// Does nothing here; Unity rebuilds the layout under the root at once.
		/// </summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}
}

namespace UnityEngine.EventSystems
{
	public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected, Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel }

	public class BaseEventData
	{
		public GameObject selectedObject { get; internal set; }
	}

	public class EventTrigger : MonoBehaviour
	{
		public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> triggers = new List<Entry>();

		internal void Fire(EventTriggerType type, BaseEventData data)
		{
			foreach (Entry e in triggers.ToArray())
				if (e.eventID == type) e.callback.Invoke(data);
		}
	}

	/// <summary>Selecting an object fires its Select entries; Submit fires the selected object's Submit entries.</summary>
	public class EventSystem : MonoBehaviour
	{
		static EventSystem currentSystem;
		public static EventSystem current { get { return currentSystem != null ? currentSystem : (currentSystem = FindObjectOfType<EventSystem>()); } set { currentSystem = value; } }
		public GameObject currentSelectedGameObject { get; private set; }

		public void SetSelectedGameObject(GameObject go)
		{
			// The object that loses selection gets no Deselect event here, unlike Unity's
			// EventSystem, which sends it one.
			currentSelectedGameObject = go;
			if (go != null) foreach (EventTrigger t in go.GetComponents<EventTrigger>()) t.Fire(EventTriggerType.Select, new BaseEventData { selectedObject = go });
		}

		public void Submit()
		{
			GameObject go = currentSelectedGameObject;
			if (go != null) foreach (EventTrigger t in go.GetComponents<EventTrigger>()) t.Fire(EventTriggerType.Submit, new BaseEventData { selectedObject = go });
		}
	}
}
