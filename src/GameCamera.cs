/*
 * Fits the camera viewport to the 1136 by 640 aspect, with bars at the sides when the window is
 * wider and bars above and below when it is taller.
 */
using UnityEngine;

public class GameCamera : MonoBehaviour {

    // Canvasと同じ解像度を指定
	public float gameWidth = 1136.0f;
	public float gameHeight = 640.0f;
 
	void Start () {
		float targetAspect = gameHeight / gameWidth;
		float windowAspect = (float)Screen.height / Screen.width ;
		float scaleHeight;
 
		Camera cam = GetComponent<Camera>();
 
		if (targetAspect > windowAspect)
		{
			scaleHeight = windowAspect / targetAspect;
			cam.rect = new Rect(0.5f - scaleHeight / 2.0f, 0f, scaleHeight, 1.0f);
		}
		else
		{
			scaleHeight = targetAspect / windowAspect;
			cam.rect = new Rect(0f, 0.5f - scaleHeight / 2.0f, 1.0f, scaleHeight);
		}
	}

}
