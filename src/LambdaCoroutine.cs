/*
 * Delays an action by frames or seconds: each public call hands an iterator to one hidden Runner,
 * built with its own GameObject in the static constructor and kept across scene loads.
 */
using UnityEngine;
using System.Collections;

public class LambdaCoroutine
{
	static private readonly MonoBehaviour mMonoBehaviour;

	// The engine adds no bare MonoBehaviour, so the coroutines run on this one.
	private class Runner : MonoBehaviour
	{
	}

	static LambdaCoroutine()
	{
		GameObject gameObj = new GameObject ("LambdaCoroutine");
		GameObject.DontDestroyOnLoad (gameObj);
		mMonoBehaviour = gameObj.AddComponent<Runner> ();
	}

	static public void CallWaitForFrames(int frames, System.Action act)
	{
		mMonoBehaviour.StartCoroutine (_CallWaitForFrames (frames, act));
	}

	static private IEnumerator _CallWaitForFrames(int frames, System.Action act)
	{
		// With frames at 0 or less nothing is yielded, so act runs at once inside StartCoroutine,
		// before CallWaitForFrames returns.
		for (int i = 0; i < frames; i++) {
			yield return null;
		}
		act ();
	}

	static public void CallWaitForSeconds(float seconds, System.Action act)
	{
		mMonoBehaviour.StartCoroutine (_CallWaitForSeconds (seconds, act));
	}

	static private IEnumerator _CallWaitForSeconds(float seconds, System.Action act)
	{
		yield return new WaitForSeconds (seconds);
		act ();
	}
}
