// Stand-in for UnityEngine.GameObject: name, tag, active state, components and a Transform tree; missing scene objects are made on request.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal Transform m_transform;
		internal bool m_active = true;
		// A detached asset (a prefab from Resources or a bundle): not in the scene, never runs.
		internal bool isPrefab;
		internal bool dontDestroy;
		// A blank manager root made for a serialized reference (scene data); Player.Spawn may take it over.
		internal bool autoMade;
		// Set while Destroy runs its callbacks.
		internal bool dying;
		// A child made hidden on request (Transform.Find) that the code has neither shown nor hidden yet.
		internal bool madeHidden;

		public string tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true, false)
		{
		}

		internal GameObject(string name, bool active, bool prefab)
		{
			m_name = name;
			m_active = active;
			isPrefab = prefab;
			// Every object has a RectTransform, so GetComponent<RectTransform>() finds it too.
			m_transform = new RectTransform();
			m_transform.m_gameObject = this;
			components.Add(m_transform);
			Player.objects.Add(this);
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return m_active; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || isPrefab || !m_active)
				{
					return false;
				}
				Transform p = m_transform.m_parent;
				return (object)p == null || p.m_gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			// A child made on request that the code hides was one the scene showed; one it shows, one the scene hid.
			if (!value)
			{
				Reached();
			}
			madeHidden = false;
			if (m_active == value || destroyed || dying)
			{
				return;
			}
			if (!isPrefab)
			{
				Player.Say((value ? "[show] " : "[hide] ") + Player.PathOf(this));
			}
			SetActiveQuiet(value, true);
		}

		// A child made on request that the code reaches into (a label, an image, a parent) is one the scene showed: shown, with its parents.
		internal void Reached()
		{
			if (madeHidden)
			{
				madeHidden = false;
				if ((object)m_transform.m_parent != null)
				{
					m_transform.m_parent.m_gameObject.Reached();
				}
				SetActiveQuiet(true);
			}
		}

		// SetActive without the transcript line (scene setup); shown by the code, the texts now in view are said first.
		internal void SetActiveQuiet(bool value, bool said = false)
		{
			if (m_active == value)
			{
				return;
			}
			List<GameObject> wasActive = Player.ActiveIn(this);
			m_active = value;
			if (value && said)
			{
				foreach (UI.Text t in GetComponentsInChildren<UI.Text>())
				{
					if (t.text.Length > 0)
					{
						Player.Say("[text] " + Player.PathOf(t.m_gameObject) + ": " + t.text);
					}
				}
			}
			Player.RefreshTree(this);
			Player.StopInactive(wasActive);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		// The first component of the type; when there is none, the scene is taken to have held one, so one is added.
		public Component GetComponent(Type type)
		{
			Reached();
			foreach (Component c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			if (destroyed || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Component) || type == typeof(Behaviour))
			{
				return null;
			}
			return AddComponent(type);
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components)
			{
				if (!c.destroyed && c is T)
				{
					list.Add((T)(object)c);
				}
			}
			return list.ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectInChildren(this, includeInactive, list);
			return list.ToArray();
		}

		static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (go.destroyed || (!includeInactive && !go.activeInHierarchy))
			{
				return;
			}
			foreach (Component c in go.components)
			{
				if (!c.destroyed && c is T)
				{
					list.Add((T)(object)c);
				}
			}
			foreach (Transform t in go.m_transform.m_children.ToArray())
			{
				CollectInChildren(t.m_gameObject, includeInactive, list);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		// Adds the component, fills its blank serialized references, then runs Awake/OnEnable when active.
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform) || type == typeof(RectTransform))
			{
				return m_transform;
			}
			Component c = AttachNew(type);
			SceneData.Fill(c);
			Player.RefreshComponent(c);
			return c;
		}

		// Creates and attaches a component without filling or life cycle.
		internal Component AttachNew(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour)
			{
				Player.behaviours.Add((MonoBehaviour)c);
			}
			return c;
		}

		// The active object with the tag; when there is none, a root object with that tag is made.
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in Player.objects)
			{
				if (go.tag == tag && go.activeInHierarchy)
				{
					return go;
				}
			}
			GameObject made = new GameObject(tag);
			made.tag = tag;
			return made;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in Player.objects)
			{
				if (go.tag == tag && go.activeInHierarchy)
				{
					list.Add(go);
				}
			}
			return list.ToArray();
		}
	}
}
