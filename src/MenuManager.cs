/*
 * Opens the main menu and, during the tutorial, disables and greys out the menu buttons except the
 * one the current tutorial step needs. Outside that range, or with enableDevelopTest set, every
 * button is enabled and white.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour {
	public GameObject messageBoxMenuButton;
	public GameObject teamMenuButton;
	public GameObject gachaMenuButton;
	public GameObject shopMenuButton;
	public GameObject friendMenuButton;
	public GameObject optionMenuButton;

	void Start () {
	}

	void Update () {
	}

	public void Open(){

		// Turning the object off then on makes Unity run its components' OnDisable and OnEnable
		// again even when it was already active.
		this.gameObject.SetActive (false);
		this.gameObject.SetActive (true);

		CheckTutorial ();
	}

	private void CheckTutorial(){
		//チュートリアル途中の場合は何もできないようにメニュー制御を設定します
		if (DataManager.Instance.tutorialProgress < CSDEF.TUTORIAL_FINISHED && DataManager.Instance.tutorialProgress >= 2 & !DataManager.Instance.enableDevelopTest) {
			messageBoxMenuButton.GetComponent<Button> ().enabled = false;
			teamMenuButton.GetComponent<Button> ().enabled = false;
			gachaMenuButton.GetComponent<Button> ().enabled = false;
			shopMenuButton.GetComponent<Button> ().enabled = false;
			friendMenuButton.GetComponent<Button> ().enabled = false;
			optionMenuButton.GetComponent<Button> ().enabled = false;

			messageBoxMenuButton.GetComponent<Image> ().color = Color.gray;
			teamMenuButton.GetComponent<Image> ().color = Color.gray;
			gachaMenuButton.GetComponent<Image> ().color = Color.gray;
			shopMenuButton.GetComponent<Image> ().color = Color.gray;
			friendMenuButton.GetComponent<Image> ().color = Color.gray;
			optionMenuButton.GetComponent<Image> ().color = Color.gray;

			// Step 6 frees the team button, step 5 the gacha button, step 4 keeps the team button
			// off, and steps 2 and 3 free the team button; any other step in range leaves all six
			// off.
			if (DataManager.Instance.tutorialProgress == 6) {
				teamMenuButton.GetComponent<Button> ().enabled = true;
				teamMenuButton.GetComponent<Image> ().color = Color.white;
			} else if (DataManager.Instance.tutorialProgress == 5) {
				gachaMenuButton.GetComponent<Button> ().enabled = true;
				gachaMenuButton.GetComponent<Image> ().color = Color.white;
			} else if (DataManager.Instance.tutorialProgress == 4) {
				teamMenuButton.GetComponent<Button> ().enabled = false;
				teamMenuButton.GetComponent<Image> ().color = Color.gray;
			} else if (DataManager.Instance.tutorialProgress < 4) {
				teamMenuButton.GetComponent<Button> ().enabled = true;
				teamMenuButton.GetComponent<Image> ().color = Color.white;
			}

		} else {
			// Resets every button, since an earlier call may have disabled them.
			messageBoxMenuButton.GetComponent<Button> ().enabled = true;
			teamMenuButton.GetComponent<Button> ().enabled = true;
			gachaMenuButton.GetComponent<Button> ().enabled = true;
			shopMenuButton.GetComponent<Button> ().enabled = true;
			friendMenuButton.GetComponent<Button> ().enabled = true;
			optionMenuButton.GetComponent<Button> ().enabled = true;

			messageBoxMenuButton.GetComponent<Image> ().color = Color.white;
			teamMenuButton.GetComponent<Image> ().color = Color.white;
			gachaMenuButton.GetComponent<Image> ().color = Color.white;
			shopMenuButton.GetComponent<Image> ().color = Color.white;
			friendMenuButton.GetComponent<Image> ().color = Color.white;
			optionMenuButton.GetComponent<Image> ().color = Color.white;
		}
	}

	public void Close(){
		this.gameObject.SetActive (false);
	}

}
