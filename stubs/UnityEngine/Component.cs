// Stand-in for UnityEngine.Component, Behaviour, Transform and RectTransform: the parts on an object and its place in the tree (positions are plain values).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;
		// Life cycle state (see Player).
		internal bool awoken;
		internal bool enableCalled;
		internal bool started;
		internal bool startQueued;

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			get { return m_gameObject != null ? m_gameObject.m_transform : null; }
		}

		public string tag
		{
			get { return m_gameObject.tag; }
			set { m_gameObject.tag = value; }
		}

		public T GetComponent<T>()
		{
			return m_gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return m_gameObject.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return m_gameObject.GetComponents<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_gameObject.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentsInChildren<T>(includeInactive);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
				{
					return;
				}
				m_enabled = value;
				if (m_gameObject != null)
				{
					Player.RefreshComponent(this);
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; }
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();

		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Vector3 localEulerAngles;
		public Vector3 eulerAngles;
		public Quaternion rotation = Quaternion.identity;
		public Quaternion localRotation = Quaternion.identity;

		// The world position: the parents' local positions added up (no rotation or scale).
		public Vector3 position
		{
			get { return (object)m_parent == null ? localPosition : m_parent.position + localPosition; }
			set { localPosition = (object)m_parent == null ? value : value - m_parent.position; }
		}

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while ((object)t.m_parent != null)
				{
					t = t.m_parent;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public Transform GetChild(int index)
		{
			return m_children[index];
		}

		public IEnumerator GetEnumerator()
		{
			return m_children.ToArray().GetEnumerator();
		}

		// The named child (a path "a/b" walks down); one the scene held, so it is made when absent: hidden, as a badge
		// the code shows, until the code reaches into it (GameObject.Reached).
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				t.m_gameObject.Reached();
				Transform found = null;
				foreach (Transform c in t.m_children)
				{
					if (c.m_gameObject.m_name == part && !c.destroyed)
					{
						found = c;
						break;
					}
				}
				if ((object)found == null)
				{
					// Unity's Find returns null for a missing child; here one is made instead, so
					// Find does not return null and a null check after it never fires.
					found = SceneData.MakeChild(t.m_gameObject, part, false).m_transform;
					found.m_gameObject.madeHidden = true;
				}
				t = found;
			}
			return t;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		/// <summary>
		/// worldPositionStays is ignored: localPosition is kept, so the world position follows the
		/// new parent, whereas Unity with true adjusts localPosition to keep the world position.
		/// </summary>
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if ((object)p == (object)m_parent)
			{
				return;
			}
			GameObject go = m_gameObject;
			if ((object)p != null)
			{
				p.m_gameObject.Reached();
			}
			List<GameObject> wasActive = Player.ActiveIn(go);
			if ((object)m_parent != null)
			{
				Player.RemoveRef(m_parent.m_children, this);
			}
			m_parent = p;
			if ((object)p != null)
			{
				p.m_children.Add(this);
				SetPrefab(this, p.m_gameObject.isPrefab);
			}
			Player.RefreshTree(go);
			Player.StopInactive(wasActive);
		}

		static void SetPrefab(Transform t, bool prefab)
		{
			t.m_gameObject.isPrefab = prefab;
			foreach (Transform c in t.m_children)
			{
				SetPrefab(c, prefab);
			}
		}

		public void SetAsLastSibling()
		{
			if ((object)m_parent != null)
			{
				Player.RemoveRef(m_parent.m_children, this);
				m_parent.m_children.Add(this);
			}
		}

		public void SetAsFirstSibling()
		{
			if ((object)m_parent != null)
			{
				Player.RemoveRef(m_parent.m_children, this);
				m_parent.m_children.Insert(0, this);
			}
		}

		public void Rotate(Vector3 eulers)
		{
			// Only these Euler fields change; rotation and localRotation stay as they are, whereas
			// Unity's Rotate turns the rotation itself.
			eulerAngles = eulerAngles + eulers;
			localEulerAngles = localEulerAngles + eulers;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta;
		public Vector2 anchorMin;
		public Vector2 anchorMax;
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
	}
}
