// Stand-in for the scenes and prefabs (not written): blank objects for the serialized references they held, and Instantiate's copy of an object tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class SceneData
	{
		static Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();

		// Unity's own types hold no scene references of the game's.
		static bool IsEngineType(Type t)
		{
			return t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
		}

		// Public non-readonly instance fields without [NonSerialized], and non-public ones with [SerializeField], of the type and its bases.
		static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] fields;
			if (serialized.TryGetValue(type, out fields))
			{
				return fields;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
					{
						continue;
					}
					if (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
					{
						list.Add(f);
					}
				}
			}
			fields = list.ToArray();
			serialized[type] = fields;
			return fields;
		}

		// ---- blank references (what the scene held) ----

		// Fills the component's null serialized references to Unity objects with blanks.
		internal static void Fill(Component c)
		{
			if (IsEngineType(c.GetType()))
			{
				return;
			}
			foreach (FieldInfo f in SerializedFields(c.GetType()))
			{
				Type ft = f.FieldType;
				if (ft.IsArray && ft.GetArrayRank() == 1 && typeof(Object).IsAssignableFrom(ft.GetElementType()))
				{
					Type et = ft.GetElementType();
					if (!CanBlank(et))
					{
						continue;
					}
					Array arr = (Array)f.GetValue(c);
					if (arr == null)
					{
						arr = Array.CreateInstance(et, 8);
						f.SetValue(c, arr);
					}
					for (int i = 0; i < arr.Length; i++)
					{
						if (arr.GetValue(i) == null)
						{
							arr.SetValue(Blank(c, et, f.Name + "[" + i + "]"), i);
						}
					}
				}
				else if (typeof(Object).IsAssignableFrom(ft) && CanBlank(ft))
				{
					if (f.GetValue(c) == null)
					{
						f.SetValue(c, Blank(c, ft, f.Name));
					}
				}
				else if (ft == typeof(string) && f.GetValue(c) == null)
				{
					// Unity's serializer never leaves a string null.
					f.SetValue(c, "");
				}
			}
		}

		static bool CanBlank(Type t)
		{
			return !t.IsAbstract && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour);
		}

		static Object Blank(Component owner, Type type, string name)
		{
			GameObject go = owner.m_gameObject;
			if (type == typeof(GameObject))
			{
				if (name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					return Prefab(name);
				}
				// A panel the code shows; a scroll area (the code never shows it) is shown by the scene.
				return ChildOf(go, name, name.StartsWith("scroll"));
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (IsEngineType(type))
				{
					GameObject child = ChildOf(go, name, true);
					return child.GetComponent(type);
				}
				// The game's own managers: the live one, else a new inactive root holding one.
				foreach (GameObject o in Player.objects)
				{
					if (o.destroyed || o.isPrefab)
					{
						continue;
					}
					foreach (Component c in o.components)
					{
						if (!c.destroyed && c.GetType() == type)
						{
							return c;
						}
					}
				}
				GameObject root = new GameObject(type.Name, false, false);
				root.autoMade = true;
				return root.AddComponent(type);
			}
			Object asset = (Object)Activator.CreateInstance(type, true);
			asset.m_name = name;
			return asset;
		}

		// The named direct child, made when absent.
		static GameObject ChildOf(GameObject parent, string name, bool active)
		{
			foreach (Transform t in parent.m_transform.m_children)
			{
				if (t.m_gameObject.m_name == name && !t.destroyed)
				{
					return t.m_gameObject;
				}
			}
			return MakeChild(parent, name, active);
		}

		internal static GameObject MakeChild(GameObject parent, string name, bool active)
		{
			GameObject child = new GameObject(name, false, parent.isPrefab);
			child.m_transform.m_parent = parent.m_transform;
			parent.m_transform.m_children.Add(child.m_transform);
			if (active)
			{
				child.SetActiveQuiet(true);
			}
			return child;
		}

		// A detached prefab: not in the scene, active, no components.
		internal static GameObject Prefab(string name)
		{
			return new GameObject(name, true, true);
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (Object.IsNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if ((object)go == null && (object)comp == null)
			{
				Object asset = (Object)Activator.CreateInstance(original.GetType(), true);
				// Every field of the asset is copied as it stands, serialized or not, and arrays
				// and lists are shared with the original; Unity's Instantiate copies only
				// serialized data into the new instance, giving it its own collections.
				CopyEngineFields(original, asset, original.GetType(), typeof(Object), null);
				asset.m_name = original.m_name + "(Clone)";
				return asset;
			}
			GameObject source = (object)go != null ? go : comp.m_gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject copy = CopyTree(source, null, map, pairs);
			copy.m_name = source.m_name + "(Clone)";
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				CopyFields(p.Key, p.Value, map);
			}
			if (position.HasValue)
			{
				copy.m_transform.localPosition = position.Value;
			}
			if (rotation.HasValue)
			{
				copy.m_transform.rotation = rotation.Value;
			}
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				Fill(p.Value);
			}
			copy.m_active = source.m_active;
			Player.RefreshTree(copy);
			return (object)go != null ? (Object)copy : (Object)map[comp];
		}

		// The objects and blank components of the copy; the root stays inactive until the fields are set.
		static GameObject CopyTree(GameObject source, GameObject parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject copy = new GameObject(source.m_name, (object)parent != null && source.m_active, false);
			copy.tag = source.tag;
			map[source] = copy;
			if ((object)parent != null)
			{
				copy.m_transform.m_parent = parent.m_transform;
				parent.m_transform.m_children.Add(copy.m_transform);
			}
			foreach (Component c in source.components)
			{
				if (c.destroyed)
				{
					continue;
				}
				Component n = c is Transform ? copy.m_transform : copy.AttachNew(c.GetType());
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (Transform t in source.m_transform.m_children)
			{
				if (!t.destroyed)
				{
					CopyTree(t.m_gameObject, copy, map, pairs);
				}
			}
			return copy;
		}

		static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			Behaviour b = from as Behaviour;
			if (b != null)
			{
				((Behaviour)to).m_enabled = b.m_enabled;
			}
			if (IsEngineType(from.GetType()))
			{
				Type stop = from is MonoBehaviour ? typeof(MonoBehaviour) : from is Behaviour ? typeof(Behaviour) : typeof(Component);
				if (from is Transform)
				{
					Transform ft = (Transform)from;
					Transform tt = (Transform)to;
					tt.localPosition = ft.localPosition;
					tt.localScale = ft.localScale;
					tt.localEulerAngles = ft.localEulerAngles;
					tt.eulerAngles = ft.eulerAngles;
					tt.rotation = ft.rotation;
					tt.localRotation = ft.localRotation;
					stop = typeof(Transform);
				}
				CopyEngineFields(from, to, from.GetType(), stop, map);
				return;
			}
			// The game's components: what Unity serializes (other fields keep the constructor's values).
			foreach (FieldInfo f in SerializedFields(from.GetType()))
			{
				object v;
				if (CopyValue(f.GetValue(from), map, 0, out v))
				{
					f.SetValue(to, v);
				}
			}
		}

		// All fields of the engine's own types below stop; events start empty.
		static void CopyEngineFields(object from, object to, Type type, Type stop, Dictionary<object, object> map)
		{
			for (Type t = type; t != null && t != stop && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object v = f.GetValue(from);
					if (v is Events.UnityEventBase)
					{
						// A UnityEvent field gets a fresh, empty event, so listeners set on the
						// original are not carried over; Unity's Instantiate copies an event's
						// persistent (serialized) listeners.
						v = Activator.CreateInstance(v.GetType(), true);
					}
					else if (map != null && v is Object && map.ContainsKey(v))
					{
						v = map[v];
					}
					f.SetValue(to, v);
				}
			}
		}

		// A serialized value for the copy; references inside the copied tree point to their copies. False: not serialized, leave it.
		static bool CopyValue(object v, Dictionary<object, object> map, int depth, out object result)
		{
			result = v;
			// A null value stays null in the copy; Unity's serializer does not keep null for a
			// string or for a [Serializable] class of the game's, giving an empty string or a new
			// instance instead.
			if (v == null)
			{
				return true;
			}
			Type t = v.GetType();
			if (v is Object)
			{
				object mapped;
				if (map.TryGetValue(v, out mapped))
				{
					result = mapped;
				}
				return true;
			}
			if (t.IsValueType || v is string)
			{
				return true;
			}
			if (depth > 8)
			{
				return false;
			}
			if (v is Events.UnityEventBase)
			{
				// The copy's event starts with no listeners, unlike Unity, which copies its
				// persistent listeners.
				result = Activator.CreateInstance(t, true);
				return true;
			}
			if (t.IsArray && t.GetArrayRank() == 1)
			{
				Array a = (Array)v;
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object e;
					if (CopyValue(a.GetValue(i), map, depth + 1, out e))
					{
						n.SetValue(e, i);
					}
				}
				result = n;
				return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList a = (IList)v;
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object item in a)
				{
					object e;
					n.Add(CopyValue(item, map, depth + 1, out e) ? e : null);
				}
				result = n;
				return true;
			}
			// A [Serializable] class of the game's is copied field by field.
			if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System"))
			{
				object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true)
					: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				foreach (FieldInfo f in SerializedFields(t))
				{
					object e;
					if (CopyValue(f.GetValue(v), map, depth + 1, out e))
					{
						f.SetValue(n, e);
					}
				}
				result = n;
				return true;
			}
			return false;
		}
	}
}
