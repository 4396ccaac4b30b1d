using UnityEngine;
using System.Collections;

/// <summary>
/// A short side-to-side shake of this object (the front camera), played once per Effect call.
/// </summary>
public class DamageEffect : MonoBehaviour {

	public float duration = 0.3f;
	public float magnitude = 10f;

	private float restTime = 0f;

	public void Effect() {
		// A call during a shake only lengthens it, so the rest position is kept.
		if (restTime <= 0f) {
			StartCoroutine(Shake());
		}
		restTime = duration;
	}

	private IEnumerator Shake() {
		Vector3 basePosition = transform.localPosition;
		float side = 1f;
		restTime = duration;
		while (restTime > 0f) {
			transform.localPosition = basePosition + new Vector3(side * magnitude, 0f, 0f);
			side = -side;
			restTime -= Time.deltaTime;
			yield return null;
		}
		transform.localPosition = basePosition;
	}
}
