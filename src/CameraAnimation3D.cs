using UnityEngine;

/// <summary>
/// The 3D home camera's move, played from its scene animation while StageSelectManager waits
/// before a battle. No code calls into it.
/// </summary>
public class CameraAnimation3D : MonoBehaviour {
}
