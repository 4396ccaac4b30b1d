/*
 * Forwards clicks on this object's Button to the StageSelectManager on the object tagged
 * StageSelect, passing myRegionId; that object must exist at Start.
 */
using UnityEngine;

public class RegionButtonManager : MonoBehaviour {

	public GameObject stage;
	public int myRegionId;

	// Use this for initialization
	void Start () {
		stage = GameObject.FindGameObjectWithTag("StageSelect");
		gameObject.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => OnClickThisButton());
	}
	
	public void OnClickThisButton(){
		stage.GetComponent<StageSelectManager>().OnClickRegionButton(myRegionId);
	}
}
