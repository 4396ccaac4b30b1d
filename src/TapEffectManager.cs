/*
 * On each press of the primary mouse button, spawns the tap effect 5 units in front of the main
 * camera at the pointer and destroys it after one second.
 */
using UnityEngine;

public class TapEffectManager : MonoBehaviour
{
	public GameObject tapEffectPrefab;

	void Update ()
	{
		if (Input.GetMouseButtonDown (0)) {
			Vector3 tapPoint = Camera.main.ScreenToWorldPoint (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 5f));
			GameObject obj = Instantiate (tapEffectPrefab, tapPoint, Quaternion.identity);
			Destroy (obj, 1f);
		}
	}
}
