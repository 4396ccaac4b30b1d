// Stand-in for UnityEngine.MonoBehaviour: coroutines and Invoke (the life cycle messages are called by Player).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal List<Coroutine> running = new List<Coroutine>();

		public MonoBehaviour()
		{
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return StartCoroutine(routine, null);
		}

		Coroutine StartCoroutine(IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				// A method started by name that returns null has simply run through.
				if (methodName == null)
					Debug.LogError("StartCoroutine: the routine is null.");
				return null;
			}
			// Only a destroyed behaviour is refused here; Unity also refuses to start a coroutine,
			// and logs an error, when the behaviour's GameObject is inactive, which this stub does
			// not check.
			if (destroyed)
			{
				// Nothing runs on a destroyed behaviour.
				Coroutine dead = new Coroutine();
				dead.done = true;
				return dead;
			}
			return Coroutine.Start(this, routine, methodName);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Player.FindMethod(GetType(), methodName, value == null ? 0 : 1);
			if (m == null && value == null)
			{
				m = Player.FindMethod(GetType(), methodName, 1);
			}
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine;
			try
			{
				routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value });
			}
			catch (TargetInvocationException e)
			{
				Player.LogException(e.InnerException ?? e);
				return null;
			}
			return StartCoroutine(routine, methodName);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == this)
			{
				routine.Stop();
			}
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine co in running)
			{
				if (co.routine == routine)
				{
					co.Stop();
				}
			}
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine co in running)
			{
				if (co.methodName == methodName)
				{
					co.Stop();
				}
			}
		}

		public void StopAllCoroutines()
		{
			Player.StopCoroutinesOf(this);
		}

		// Calls the method by name after the time (scaled).
		public void Invoke(string methodName, float time)
		{
			Player.AddTimer(this, methodName, null, time);
		}
	}
}
