// Stand-in for iTween (tweening): no animation; each tween applies its end state at once and then calls its "onupdate"/"oncomplete" methods by name on the target's components, as iTween's messages do.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad,
		easeOutQuad,
		easeInOutQuad,
		easeInCubic,
		easeOutCubic,
		easeInOutCubic,
		easeInQuart,
		easeOutQuart,
		easeInOutQuart,
		easeInQuint,
		easeOutQuint,
		easeInOutQuint,
		easeInSine,
		easeOutSine,
		easeInOutSine,
		easeInExpo,
		easeOutExpo,
		easeInOutExpo,
		easeInCirc,
		easeOutCirc,
		easeInOutCirc,
		linear,
		spring,
		easeInBounce,
		easeOutBounce,
		easeInOutBounce,
		easeInBack,
		easeOutBack,
		easeInOutBack,
		easeInElastic,
		easeOutElastic,
		easeInOutElastic,
		punch
	}

	public static Hashtable Hash(params object[] args)
	{
		Hashtable hashTable = new Hashtable(args.Length / 2);
		if (args.Length % 2 != 0)
		{
			Debug.LogError("Tween Error: Hash requires an even number of arguments!");
			return null;
		}
		for (int i = 0; i < args.Length - 1; i += 2)
		{
			hashTable[args[i]] = args[i + 1];
		}
		return hashTable;
	}

	// "position" (a Vector3 or a Transform), or "x"/"y"/"z"; "islocal" moves the local position.
	public static void MoveTo(GameObject target, Hashtable args)
	{
		if (target == null || args == null)
			return;
		bool isLocal = IsLocal(args);
		Vector3 pos = isLocal ? target.transform.localPosition : target.transform.position;
		if (args.Contains("position"))
		{
			if (args["position"] is Transform)
				pos = ((Transform)args["position"]).position;
			else
				pos = (Vector3)args["position"];
		}
		pos = WithAxes(pos, args);
		if (isLocal)
			target.transform.localPosition = pos;
		else
			target.transform.position = pos;
		Complete(target, args);
	}

	// "rotation" (Euler angles as a Vector3, or a Transform), or "x"/"y"/"z".
	public static void RotateTo(GameObject target, Hashtable args)
	{
		if (target == null || args == null)
			return;
		bool isLocal = IsLocal(args);
		Vector3 euler = isLocal ? target.transform.localEulerAngles : target.transform.eulerAngles;
		if (args.Contains("rotation"))
		{
			if (args["rotation"] is Transform)
				euler = ((Transform)args["rotation"]).eulerAngles;
			else
				euler = (Vector3)args["rotation"];
		}
		euler = WithAxes(euler, args);
		// The stand-in Transform keeps both angles apart, so both are set (parents' angles simply add up).
		Transform parent = target.transform.parent;
		Vector3 parentEuler = (parent == null) ? Vector3.zero : parent.eulerAngles;
		if (isLocal)
		{
			target.transform.localEulerAngles = euler;
			target.transform.eulerAngles = parentEuler + euler;
		}
		else
		{
			target.transform.eulerAngles = euler;
			target.transform.localEulerAngles = euler - parentEuler;
		}
		Complete(target, args);
	}

	// Calls "onupdate" once with the "to" value, then "oncomplete".
	public static void ValueTo(GameObject target, Hashtable args)
	{
		if (target == null || args == null)
			return;
		if (!args.Contains("from") || !args.Contains("to"))
		{
			Debug.LogError("Tween Error: ValueTo() requires a 'from' and 'to' value.");
			return;
		}
		object to = args["to"];
		if (to is int || to is double)
			to = Convert.ToSingle(to);
		object onUpdate = args["onupdate"];
		if (onUpdate is Action<object>)
		{
			((Action<object>)onUpdate)(to);
		}
		else if (onUpdate is string)
		{
			GameObject updateTarget = args["onupdatetarget"] as GameObject;
			SendTo(updateTarget != null ? updateTarget : target, (string)onUpdate, to);
		}
		Complete(target, args);
	}

	private static bool IsLocal(Hashtable args)
	{
		return args.Contains("islocal") && (bool)args["islocal"];
	}

	private static Vector3 WithAxes(Vector3 v, Hashtable args)
	{
		if (args.Contains("x"))
			v.x = Convert.ToSingle(args["x"]);
		if (args.Contains("y"))
			v.y = Convert.ToSingle(args["y"]);
		if (args.Contains("z"))
			v.z = Convert.ToSingle(args["z"]);
		return v;
	}

	private static void Complete(GameObject target, Hashtable args)
	{
		object onComplete = args["oncomplete"];
		if (onComplete is Action<object>)
		{
			((Action<object>)onComplete)(args["oncompleteparams"]);
		}
		else if (onComplete is string)
		{
			GameObject completeTarget = args["oncompletetarget"] as GameObject;
			SendTo(completeTarget != null ? completeTarget : target, (string)onComplete, args["oncompleteparams"]);
		}
	}

	// Like SendMessage: every component of the object with a method of that name gets the call,
	// private methods included; a method without parameters is called without the value.
	private static void SendTo(GameObject target, string methodName, object value)
	{
		foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
		{
			for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo found = null;
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != methodName)
						continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 || (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))))
					{
						found = m;
						break;
					}
				}
				if (found != null)
				{
					found.Invoke(mb, found.GetParameters().Length == 0 ? null : new object[] { value });
					break;
				}
			}
		}
	}
}
