/*
 * Drives a Slider as a countdown bar: while PieceManager counts time, timeRemaining falls from 3
 * seconds in unscaled time, and the slider shows its fraction of the maximum.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoveSlider : MonoBehaviour {

    private Slider slider;
	private const float TIME_MAX = 3.0f;
	private float timeMax = TIME_MAX;

	public float timeRemaining;

	// Use this for initialization
	void Start () {
        slider = GetComponent<Slider>();
        slider.value = 0.0f;
	}

	// Update is called once per frame
	public void Update () {
		if (PieceManager.Instance.isCountingTime) {
			if (timeRemaining > 0) {
				timeRemaining -= Time.unscaledDeltaTime;		
			} else if (timeRemaining < 0) {
				timeRemaining = timeMax;
				PieceManager.Instance.isCountingTime = false;
			}

		} else {
			timeRemaining = timeMax;
		}
		slider.value = timeRemaining / timeMax;
	}
}
