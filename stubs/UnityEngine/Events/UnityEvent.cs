// Stand-in for the Unity engine's UnityEngine.Events: events holding listeners added in code and
// calls set in a view (a method by name on an object of the view).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	/// <summary>A call a view sets: target.method(), target.method(argument) or target.method(event value).</summary>
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string method;
		public string argument;

		internal void Invoke(object[] args)
		{
			if (target == null || string.IsNullOrEmpty(method)) return;
			foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
			{
				if (m.Name != method) continue;
				ParameterInfo[] ps = m.GetParameters();
				object[] values;
				if (ps.Length == 0) values = null;
				else if (ps.Length == 1 && argument != null) values = new[] { Headless.Views.Convert(argument, ps[0].ParameterType) };
				else if (ps.Length == args.Length && (args.Length == 0 || ps[0].ParameterType.IsInstanceOfType(args[0]))) values = args;
				else continue;
				try
				{
					m.Invoke(target, values);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException ?? e);
				}
				return;
			}
			Debug.LogError("Event call " + target.GetType().Name + "." + method + " not found");
		}
	}

	/// <summary>Calls set in the view run first, then the listeners added in code, as Unity does.</summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		[NonSerialized] private List<Delegate> _listeners = new List<Delegate>();

		protected void Add(Delegate listener)
		{
			_listeners.Add(listener);
		}

		protected void Remove(Delegate listener)
		{
			_listeners.Remove(listener);
		}

		public void RemoveAllListeners()
		{
			_listeners.Clear();
		}

		/// <summary>Runs the view's calls and hands back the listeners to call.</summary>
		protected Delegate[] Begin(params object[] args)
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray()) call.Invoke(args);
			return _listeners.ToArray();
		}

		internal void AddPersistentCall(PersistentCall call)
		{
			m_PersistentCalls.Add(call);
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke()
		{
			foreach (Delegate d in Begin()) ((UnityAction)d)();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in Begin(arg0)) ((UnityAction<T0>)d)(arg0);
		}
	}
}
