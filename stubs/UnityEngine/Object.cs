// Stand-in for UnityEngine.Object: names, Unity's null for destroyed objects, Destroy, Instantiate, FindObjectOfType, and the attributes scripts put on fields.
using System;

namespace UnityEngine
{
	public class Object
	{
		internal string m_name = "";
		// Set when the object is really gone (end of frame after Destroy); it then == null.
		internal bool destroyed;
		internal bool destroyQueued;

		public string name
		{
			get
			{
				Component c = this as Component;
				if (c != null)
				{
					return c.m_gameObject != null ? c.m_gameObject.m_name : m_name;
				}
				return m_name;
			}
			set
			{
				Component c = this as Component;
				if (c != null && c.m_gameObject != null)
				{
					c.m_gameObject.m_name = value;
				}
				else
				{
					m_name = value;
				}
			}
		}

		// Unity's null: a destroyed object compares equal to null.
		internal static bool IsNull(Object o)
		{
			return (object)o == null || o.destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x);
			bool yNull = IsNull(y);
			if (xNull || yNull)
			{
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (other != null && (object)o == null)
			{
				return false;
			}
			return this == o;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			if (destroyed)
			{
				return "null";
			}
			return name + " (" + GetType().FullName + ")";
		}

		// Takes effect at the end of the frame.
		public static void Destroy(Object obj)
		{
			Player.QueueDestroy(obj);
		}

		public static void Destroy(Object obj, float t)
		{
			if (t <= 0f)
			{
				Player.QueueDestroy(obj);
			}
			else
			{
				Player.AddTimer(null, null, obj, t);
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component)
			{
				go = ((Component)target).m_gameObject;
			}
			if ((object)go != null)
			{
				// Here a child object marks its root and nothing is logged, unlike Unity, which
				// warns that DontDestroyOnLoad only works for root GameObjects.
				go.transform.root.gameObject.dontDestroy = true;
			}
		}

		public static Object Instantiate(Object original)
		{
			return SceneData.Clone(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return SceneData.Clone(original, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)SceneData.Clone(original, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)SceneData.Clone(original, position, rotation);
		}

		// An active live instance, or null; makes none.
		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in Player.objects)
			{
				if (go.destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					return go;
				}
				foreach (Component c in go.components)
				{
					if (!c.destroyed && type.IsInstanceOfType(c))
					{
						return c;
					}
				}
			}
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DisallowMultipleComponent : Attribute
	{
	}
}
