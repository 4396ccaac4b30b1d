using UnityEngine;
using UnityEngine.UI;

public class PowerSliderManager : MonoBehaviour {

	public int teamMemberN;
	Slider slider;



	// Use this for initialization
	void Start () {
		// Starts empty; teamMemberN is not read here.
		slider = GetComponent<Slider>();
		slider.value = 0;	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
