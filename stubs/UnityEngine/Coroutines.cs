// Stand-in for Unity's coroutines and yield instructions: a coroutine runs at once up to its first yield, then resumes on simulated frames (see Player.Frame).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone
		{
			get { return true; }
		}

		public float progress
		{
			get { return 1f; }
		}
	}

	// Waits while keepWaiting is true.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public void Reset()
		{
		}
	}

	// Unscaled simulated time.
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		double until;

		public WaitForSecondsRealtime(float time)
		{
			until = Time.unscaledTimeD + time;
		}

		public override bool keepWaiting
		{
			get { return Time.unscaledTimeD + 1e-6 < until; }
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { None, Frame, Seconds, EndOfFrame, Custom, Child }

		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal bool done;
		internal Wait wait;
		internal object waitObj;
		int readyFrame;
		double until;
		// The running enumerator on top; a yielded IEnumerator runs nested on it.
		Stack<IEnumerator> stack = new Stack<IEnumerator>();
		List<Coroutine> waiters;

		internal Coroutine()
		{
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine co = new Coroutine();
			co.owner = owner;
			co.routine = routine;
			co.methodName = methodName;
			co.stack.Push(routine);
			Player.coroutines.Add(co);
			if (owner.running.Count > 64)
			{
				owner.running.RemoveAll(c => c.done);
			}
			owner.running.Add(co);
			co.Advance();
			return co;
		}

		// Stopped from outside: whoever waits on it is not woken (as in Unity).
		internal void Stop()
		{
			done = true;
		}

		void Finish()
		{
			done = true;
			if (waiters == null)
			{
				return;
			}
			foreach (Coroutine w in waiters)
			{
				if (!w.done && w.wait == Wait.Child && w.waitObj == this)
				{
					w.wait = Wait.None;
					w.waitObj = null;
					w.Advance();
				}
			}
			waiters = null;
		}

		// Runs until the next yield that waits, or the end.
		void Advance()
		{
			int steps = 0;
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Player.LogException(e);
					done = true;
					return;
				}
				if (done)
				{
					// Stopped by this very step (its object was deactivated): one that ran to its end ends as usual.
					if (!moved && stack.Count == 1)
					{
						stack.Pop();
						Finish();
					}
					return;
				}
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0)
					{
						Finish();
						return;
					}
					continue;
				}
				if (SetWait(top.Current))
				{
					return;
				}
				if (++steps > 100000)
				{
					// A loop that never waits: give the frame back.
					wait = Wait.Frame;
					readyFrame = NextFrame();
					return;
				}
			}
		}

		static int NextFrame()
		{
			return Player.phase == 0 ? Time.frameCount : Time.frameCount + 1;
		}

		// True when the yielded value makes the coroutine wait; false to go on at once.
		bool SetWait(object y)
		{
			waitObj = null;
			CustomYieldInstruction custom = y as CustomYieldInstruction;
			if (custom != null)
			{
				if (!custom.keepWaiting)
				{
					return false;
				}
				wait = Wait.Custom;
				waitObj = custom;
				return true;
			}
			IEnumerator nested = y as IEnumerator;
			if (nested != null)
			{
				stack.Push(nested);
				return false;
			}
			Coroutine child = y as Coroutine;
			if (child != null)
			{
				if (child.done)
				{
					return false;
				}
				wait = Wait.Child;
				waitObj = child;
				if (child.waiters == null)
				{
					child.waiters = new List<Coroutine>();
				}
				child.waiters.Add(this);
				return true;
			}
			WaitForSeconds seconds = y as WaitForSeconds;
			if (seconds != null)
			{
				wait = Wait.Seconds;
				until = Time.timeD + seconds.seconds;
				readyFrame = NextFrame();
				return true;
			}
			if (y is WaitForEndOfFrame)
			{
				wait = Wait.EndOfFrame;
				readyFrame = Player.phase == 2 ? Time.frameCount + 1 : Time.frameCount;
				return true;
			}
			// null, a number, WaitForFixedUpdate, AsyncOperation: the next frame.
			wait = Wait.Frame;
			readyFrame = NextFrame();
			return true;
		}

		bool Ready(bool endOfFrame)
		{
			switch (wait)
			{
				case Wait.Frame:
					return !endOfFrame && Time.frameCount >= readyFrame;
				case Wait.Seconds:
					return !endOfFrame && Time.frameCount >= readyFrame && Time.timeD + 1e-6 >= until;
				case Wait.EndOfFrame:
					return endOfFrame && Time.frameCount >= readyFrame;
				case Wait.Custom:
					if (endOfFrame)
					{
						return false;
					}
					try
					{
						return !((CustomYieldInstruction)waitObj).keepWaiting;
					}
					catch (Exception e)
					{
						Player.LogException(e);
						done = true;
						return false;
					}
				default:
					return false;
			}
		}

		// Resumes the coroutines whose wait is over (the after-Update step, or the end-of-frame step).
		internal static void RunPhase(bool endOfFrame)
		{
			foreach (Coroutine co in Player.coroutines.ToArray())
			{
				if (!co.done && co.Ready(endOfFrame))
				{
					co.wait = Wait.None;
					co.waitObj = null;
					co.Advance();
				}
			}
		}

		// What keeps the player busy: a WWW awaited, or a timed wait that time can end.
		internal bool IsBusy
		{
			get
			{
				if (done)
				{
					return false;
				}
				if (wait == Wait.Custom)
				{
					return waitObj is WWW || waitObj is WaitForSecondsRealtime;
				}
				return wait == Wait.Seconds && Time.timeScale > 0f;
			}
		}
	}
}
