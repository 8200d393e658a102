// Stand-in for Unity (not the engine): MonoBehaviour with coroutines, Invoke and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}


	public class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal readonly string methodName;
		internal readonly IEnumerator routine;
		internal bool done;
		internal int resumeFrame;
		internal float resumeTime = -1;
		internal Func<bool> waitingFor;

		internal Coroutine(IEnumerator routine, string methodName)
		{
			this.routine = routine;
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal bool Ready
		{
			get
			{
				if (Engine.frame < resumeFrame) return false;
				if (resumeTime >= 0 && Time.time < resumeTime) return false;
				if (waitingFor != null && !waitingFor()) return false;
				return true;
			}
		}

		/// <summary>Runs the routine up to its next yield; nested routines run in place.</summary>
		internal void Run(MonoBehaviour owner)
		{
			resumeTime = -1;
			waitingFor = null;
			while (!done && !owner.destroyed)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					done = true;
					break;
				}
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) done = true;
					continue;
				}
				object y = top.Current;
				// Any yielded value that is not one of the kinds handled below, null included,
				// waits only until the next frame. In Unity, a WaitForEndOfFrame resumes later in
				// the same frame, and a WaitForFixedUpdate resumes after the next physics step.
				resumeFrame = Engine.frame + 1;
				if (y is IEnumerator nested) { stack.Push(nested); continue; }
				if (y is Coroutine c) { if (c.done) continue; waitingFor = () => c.done; }
				else if (y is WaitForSeconds w) resumeTime = Time.time + w.seconds;
				else if (y is AsyncOperation op) waitingFor = () => op.isDone;
				break;
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal bool onEnableSent;
		readonly List<Coroutine> coroutines = new List<Coroutine>();
		readonly List<KeyValuePair<float, string>> invokes = new List<KeyValuePair<float, string>>();


		public Coroutine StartCoroutine(IEnumerator routine) { return Begin(routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Engine.Method(GetType(), methodName);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : new object[0]);
			return Begin(routine, methodName);
		}

		Coroutine Begin(IEnumerator routine, string methodName)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(routine, methodName);
			coroutines.Add(c);
			c.Run(this);
			if (c.done) coroutines.Remove(c);
			return c;
		}

		public void StopCoroutine(string methodName) { Stop(c => c.methodName == methodName); }
		public void StopCoroutine(IEnumerator routine) { Stop(c => c.routine == routine); }
		public void StopCoroutine(Coroutine routine) { Stop(c => c == routine); }
		public void StopAllCoroutines() { Stop(c => true); }

		void Stop(Predicate<Coroutine> which)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (which(c)) { c.done = true; coroutines.Remove(c); }
		}

		internal void RunCoroutines()
		{
			if (destroyed) return;
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done) { coroutines.Remove(c); continue; }
				if (!c.Ready) continue;
				c.Run(this);
				if (c.done) coroutines.Remove(c);
				if (destroyed) return;
			}
			for (int i = 0; i < invokes.Count; i++)
				if (invokes[i].Key <= Time.time)
				{
					string method = invokes[i].Value;
					invokes.RemoveAt(i--);
					if (isActiveAndEnabled) Engine.Call(this, method, null, false);
				}
		}

		public void Invoke(string methodName, float time) { invokes.Add(new KeyValuePair<float, string>(Time.time + time, methodName)); }
		public void CancelInvoke() { invokes.Clear(); }
		public void CancelInvoke(string methodName) { invokes.RemoveAll(p => p.Value == methodName); }

	}
}
