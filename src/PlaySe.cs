/*
 * Plays one clip at the world origin each time the object is enabled, or on demand through
 * PlaySound.
 */
using UnityEngine;

public class PlaySe : MonoBehaviour
{
	public AudioClip	se;		//鳴らすSE

	public bool			isPlayOnEnable = true;	//OnEnable時に鳴らすか

	private void OnEnable()
	{
		if (isPlayOnEnable)
			PlaySound();
	}

	public void PlaySound()
	{
		if (se != null)
			AudioSource.PlayClipAtPoint(se, Vector3.zero);
	}
}
