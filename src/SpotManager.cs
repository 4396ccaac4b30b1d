/*
 * On start, shows the current quest's spot name and opens the tutorial panel for quests whose
 * label contains "main1-1", except when returning from a battle.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpotManager : MonoBehaviour {
	
	public Text spotText;
	public GameObject tutorialObject;

	// Use this for initialization
	void Start () {
		spotText.text = DataManager.Instance.user_Quest.spotName;
		if (DataManager.Instance.user_Quest.label.Contains(@"main1-1") && DataManager.Instance.afterBattleFlag == false) {
			tutorialObject.SetActive (true);
		}
	}

	public void OnClicktutorialObjectClose () {
		tutorialObject.SetActive (false);
	}
}
