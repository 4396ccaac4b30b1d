using UnityEngine;

/// <summary> Setting UpDirection. </summary>
public class BillBoard : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Copies the main camera's rotation every frame so the object always faces the same way as
		// the view.
		transform.rotation = Camera.main.transform.rotation;
	}
}
