using UnityEngine;

/// <summary>
/// Rotates this object around its Z axis at a constant speed.
/// </summary>
public class AutoRotate : MonoBehaviour
{
	public float speed;

	// Update is called once per frame
	void Update ()
	{
		// Scaling by deltaTime makes speed degrees per second, so rotation is independent of frame
		// rate.
		var rotSpeed = speed * Time.deltaTime;
		transform.Rotate(new Vector3(0, 0, rotSpeed));
	}
}
