// Stand-in for the Unity player itself: the frame loop, the life cycle messages, the destroy queue, scene loads and the transcript.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	// The headless player's controls, used by host/ and tests (not a Unity API).
	public static class Player
	{
		// Simulated seconds per frame (before Time.timeScale): 60 frames a second, the rate the game's fades are timed for.
		public const float FrameStep = 1f / 60f;

		// The host's hook: called with the scene name once LoadScene has cleared the old scene; it makes that scene's objects.
		public static Action<string> SceneLoader;

		// Where the screen of the headless player is written; null = off.
		public static TextWriter Transcript;

		public static string CurrentScene { get; private set; } = "";

		// The pointer's screen position that Input.mousePosition reads; the host moves it for a drag.
		public static Vector3 MousePosition;

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		// 0 between frames, 1 in a frame before the end-of-frame step, 2 from it on.
		internal static int phase;
		static List<Component> pendingStarts = new List<Component>();
		static List<Timer> timers = new List<Timer>();
		static List<Object> destroyQueue = new List<Object>();
		static string pendingScene;
		static Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		class Timer
		{
			public MonoBehaviour target;
			public string method;
			public Object destroyTarget;
			public double due;
		}

		// Live scene objects, roots and children, active or not.
		public static IEnumerable<GameObject> AllObjects
		{
			get { return objects.Where(go => !go.destroyed && !go.isPrefab).ToArray(); }
		}

		// Something will happen without input: a WWW in flight or awaited, a scene load, an Invoke, a timed wait.
		public static bool IsBusy
		{
			get
			{
				if (WWW.InFlight || pendingScene != null)
				{
					return true;
				}
				if (Time.timeScale > 0f && timers.Count > 0)
				{
					return true;
				}
				foreach (Coroutine co in coroutines)
				{
					if (co.IsBusy)
					{
						return true;
					}
				}
				return false;
			}
		}

		// Runs one frame: Starts, Updates, coroutines, Invokes, end-of-frame coroutines, destroys, a scene load, then time moves on.
		public static void Frame()
		{
			phase = 1;
			try
			{
				RunStarts();
				foreach (MonoBehaviour mb in behaviours.ToArray())
				{
					if (!mb.destroyed && mb.started && mb.enableCalled)
					{
						Call(mb, "Update");
					}
				}
				// HTTP is synchronous per frame: every request in flight ends before coroutines look at it.
				WWW.Settle(15000);
				Coroutine.RunPhase(false);
				RunTimers();
				phase = 2;
				Coroutine.RunPhase(true);
				RunDestroyQueue();
				LoadPendingScene();
				objects.RemoveAll(go => go.destroyed);
				behaviours.RemoveAll(mb => mb.destroyed);
				coroutines.RemoveAll(co => co.done);
			}
			finally
			{
				phase = 0;
			}
			Time.timeD += FrameStep * Time.timeScale;
			Time.unscaledTimeD += FrameStep;
			Time.deltaTime = FrameStep * Time.timeScale;
			Time.unscaledDeltaTime = FrameStep;
			Time.frameCount++;
		}

		// Runs frames until nothing is pending for 60 frames (a simulated second) in a row, or maxFrames; returns the frames run.
		public static int RunUntilIdle(int maxFrames = 3600)
		{
			int frames = 0;
			int idle = 0;
			while (frames < maxFrames && idle < 60)
			{
				Frame();
				frames++;
				idle = IsBusy ? 0 : idle + 1;
			}
			return frames;
		}

		// Makes a scene root object holding a T, its blank serialized references filled, then activates it.
		public static T Spawn<T>(string name, bool active = true) where T : Component
		{
			// A blank root made earlier for a reference to T is this scene's T: it is taken over.
			Component blank = null;
			foreach (GameObject go in objects)
			{
				if (go.autoMade && !go.destroyed && (object)go.m_transform.m_parent == null)
				{
					blank = go.components.Find(c => c.GetType() == typeof(T) && !c.awoken && !c.destroyed);
					if ((object)blank != null)
					{
						break;
					}
				}
			}
			if ((object)blank != null)
			{
				blank.m_gameObject.autoMade = false;
				blank.m_gameObject.m_name = name;
				if (active)
				{
					blank.m_gameObject.SetActiveQuiet(true);
				}
				return (T)blank;
			}
			GameObject obj = new GameObject(name, false, false);
			T comp = (T)obj.AddComponent(typeof(T));
			if (active)
			{
				obj.SetActiveQuiet(true);
			}
			return comp;
		}

		// A fresh boot (tests): everything gone at once without callbacks, time and random back to the start.
		public static void Reset()
		{
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				foreach (Component c in go.components)
				{
					c.destroyed = true;
				}
			}
			foreach (Coroutine co in coroutines)
			{
				co.Stop();
			}
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pendingStarts.Clear();
			timers.Clear();
			destroyQueue.Clear();
			pendingScene = null;
			phase = 0;
			CurrentScene = "";
			Application.loadedLevelName = "";
			Time.timeD = 0;
			Time.unscaledTimeD = 0;
			Time.deltaTime = FrameStep;
			Time.unscaledDeltaTime = FrameStep;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			MousePosition = Vector3.zero;
			Random.rng = new System.Random(0);
			Caching.cached.Clear();
			Resources.cache.Clear();
			WWW.Forget();
		}

		internal static void RequestScene(string name)
		{
			pendingScene = name;
		}

		static void LoadPendingScene()
		{
			if (pendingScene == null)
			{
				return;
			}
			string name = pendingScene;
			pendingScene = null;
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.destroyed && !go.isPrefab && !go.dontDestroy && (object)go.m_transform.m_parent == null)
				{
					DestroyObject(go);
				}
			}
			CurrentScene = name;
			Application.loadedLevelName = name;
			Say("[scene] " + name);
			if (SceneLoader != null)
			{
				try
				{
					SceneLoader(name);
				}
				catch (Exception e)
				{
					LogException(e);
				}
			}
		}

		// ---- life cycle ----

		static void RunStarts()
		{
			for (int round = 0; round < 100 && pendingStarts.Count > 0; round++)
			{
				Component[] list = pendingStarts.ToArray();
				pendingStarts.Clear();
				foreach (Component c in list)
				{
					c.startQueued = false;
					if (c.destroyed || c.started || !c.enableCalled)
					{
						continue;
					}
					c.started = true;
					Call(c, "Start");
				}
			}
		}

		// Brings a behaviour's messages in line with its state: Awake on first being active, OnEnable/OnDisable, Start queued.
		internal static void RefreshComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || c.destroyed)
			{
				return;
			}
			GameObject go = c.m_gameObject;
			if (!c.awoken && !go.dying && go.activeInHierarchy)
			{
				c.awoken = true;
				Call(c, "Awake");
			}
			bool on = !c.destroyed && !go.dying && mb.m_enabled && go.activeInHierarchy;
			if (on && !c.enableCalled)
			{
				c.enableCalled = true;
				Call(c, "OnEnable");
				if (!c.started && !c.startQueued)
				{
					c.startQueued = true;
					pendingStarts.Add(c);
				}
			}
			else if (!on && c.enableCalled)
			{
				c.enableCalled = false;
				Call(c, "OnDisable");
			}
		}

		internal static void RefreshTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				RefreshComponent(c);
			}
			foreach (Transform t in go.m_transform.m_children.ToArray())
			{
				RefreshTree(t.m_gameObject);
			}
		}

		// The objects of the tree that are active in the hierarchy now.
		internal static List<GameObject> ActiveIn(GameObject go)
		{
			List<GameObject> list = new List<GameObject>();
			CollectActive(go, list);
			return list;
		}

		static void CollectActive(GameObject go, List<GameObject> list)
		{
			if (!go.activeInHierarchy)
			{
				return;
			}
			list.Add(go);
			foreach (Transform t in go.m_transform.m_children)
			{
				CollectActive(t.m_gameObject, list);
			}
		}

		// Going inactive stops an object's coroutines.
		internal static void StopInactive(List<GameObject> wereActive)
		{
			foreach (GameObject go in wereActive)
			{
				if (!go.activeInHierarchy)
				{
					foreach (Component c in go.components)
					{
						if (c is MonoBehaviour)
						{
							StopCoroutinesOf((MonoBehaviour)c);
						}
					}
				}
			}
		}

		internal static void StopCoroutinesOf(MonoBehaviour mb)
		{
			foreach (Coroutine co in mb.running)
			{
				co.Stop();
			}
			mb.running.Clear();
		}

		// A private or public method of the type or its bases, by name and number of parameters.
		internal static MethodInfo FindMethod(Type type, string name, int paramCount)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition)
					{
						return m;
					}
				}
			}
			return null;
		}

		static MethodInfo Message(Type type, string name)
		{
			Dictionary<string, MethodInfo> byName;
			if (!messages.TryGetValue(type, out byName))
			{
				byName = new Dictionary<string, MethodInfo>();
				messages[type] = byName;
			}
			MethodInfo m;
			if (!byName.TryGetValue(name, out m))
			{
				m = FindMethod(type, name, 0);
				byName[name] = m;
			}
			return m;
		}

		// Calls a message by reflection; an exception is logged and the player goes on, as Unity does.
		static void Call(Component c, string name)
		{
			MethodInfo m = Message(c.GetType(), name);
			if (m == null)
			{
				return;
			}
			object result;
			try
			{
				result = m.Invoke(c, null);
			}
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException ?? e);
				return;
			}
			IEnumerator routine = result as IEnumerator;
			if (routine != null)
			{
				((MonoBehaviour)c).StartCoroutine(routine);
			}
		}

		// ---- timers (Invoke, Destroy with a delay) ----

		internal static void AddTimer(MonoBehaviour target, string method, Object destroyTarget, float time)
		{
			Timer t = new Timer();
			t.target = target;
			t.method = method;
			t.destroyTarget = destroyTarget;
			t.due = Time.timeD + time;
			timers.Add(t);
		}

		static void RunTimers()
		{
			foreach (Timer t in timers.ToArray())
			{
				if (Time.timeD + 1e-6 < t.due)
				{
					continue;
				}
				timers.Remove(t);
				if ((object)t.destroyTarget != null)
				{
					QueueDestroy(t.destroyTarget);
					continue;
				}
				if (Object.IsNull(t.target))
				{
					continue;
				}
				MethodInfo m = FindMethod(t.target.GetType(), t.method, 0);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + t.target.GetType().Name + "." + t.method + " couldn't be called.");
					continue;
				}
				try
				{
					m.Invoke(t.target, null);
				}
				catch (TargetInvocationException e)
				{
					LogException(e.InnerException ?? e);
				}
			}
		}

		// ---- destroying ----

		internal static void QueueDestroy(Object obj)
		{
			if (Object.IsNull(obj) || obj.destroyQueued)
			{
				return;
			}
			obj.destroyQueued = true;
			destroyQueue.Add(obj);
		}

		static void RunDestroyQueue()
		{
			for (int round = 0; round < 100 && destroyQueue.Count > 0; round++)
			{
				Object[] list = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object obj in list)
				{
					DestroyNow(obj);
				}
			}
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			if ((object)go != null)
			{
				DestroyObject(go);
				return;
			}
			Component c = obj as Component;
			if ((object)c != null)
			{
				if (c is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					return;
				}
				if (c.enableCalled)
				{
					c.enableCalled = false;
					Call(c, "OnDisable");
				}
				EndComponent(c);
				RemoveRef(c.m_gameObject.components, c);
				return;
			}
			obj.destroyed = true;
		}

		// Destroys the object and its children now: OnDisable, then OnDestroy, then they are null.
		static void DestroyObject(GameObject go)
		{
			if (go.destroyed)
			{
				return;
			}
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go, tree);
			foreach (GameObject g in tree)
			{
				g.dying = true;
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.components.ToArray())
				{
					if (c.enableCalled)
					{
						c.enableCalled = false;
						Call(c, "OnDisable");
					}
				}
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.components.ToArray())
				{
					EndComponent(c);
				}
				g.destroyed = true;
			}
			Transform p = go.m_transform.m_parent;
			if ((object)p != null)
			{
				RemoveRef(p.m_children, go.m_transform);
			}
		}

		static void CollectTree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform t in go.m_transform.m_children.ToArray())
			{
				CollectTree(t.m_gameObject, list);
			}
		}

		static void EndComponent(Component c)
		{
			if (c.destroyed)
			{
				return;
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				StopCoroutinesOf(mb);
				timers.RemoveAll(t => (object)t.target == mb);
				if (c.awoken)
				{
					Call(c, "OnDestroy");
				}
			}
			c.destroyed = true;
		}

		// Removes by reference (a destroyed object equals every null, so List.Remove could take another).
		internal static void RemoveRef<T>(List<T> list, T item) where T : class
		{
			int i = list.FindIndex(x => ReferenceEquals(x, item));
			if (i >= 0)
			{
				list.RemoveAt(i);
			}
		}

		// ---- transcript ----

		internal static string PathOf(GameObject go)
		{
			string path = go.m_name;
			for (Transform t = go.m_transform.m_parent; (object)t != null; t = t.m_parent)
			{
				path = t.m_gameObject.m_name + "/" + path;
			}
			return path;
		}

		// One transcript line (line breaks in it are written as \n).
		internal static void Say(string line)
		{
			if (Transcript != null)
			{
				Transcript.WriteLine(line.Replace("\r", "").Replace("\n", "\\n"));
			}
		}

		// An exception the game did not catch: logged as [error] (also on stderr), and the player goes on.
		internal static void LogException(Exception e)
		{
			string line = "[error] " + e.GetType().Name + ": " + e.Message;
			string stack = e.StackTrace;
			if (!string.IsNullOrEmpty(stack))
			{
				string first = stack.Split('\n')[0].Trim();
				int i = first.IndexOf(" in ");
				int j = first.LastIndexOf(':');
				if (i >= 0 && j > i)
				{
					first = first.Substring(0, i) + " in " + Path.GetFileName(first.Substring(i + 4, j - i - 4)) + first.Substring(j);
				}
				line += " (" + first + ")";
			}
			Say(line);
			Console.Error.WriteLine(line);
		}
	}
}
