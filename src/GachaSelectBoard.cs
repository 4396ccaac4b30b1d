/*
 * Shows the selected gacha's name. Close also restarts OpenAfterPlayBgm to rebuild the gacha
 * screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class GachaSelectBoard : MonoBehaviour {
	public GachaManager gachaManager;
	public Text gachaNameText;
	public Text gachaNoteText;

	public void Open(int gachaId){
		gameObject.SetActive(true);
		var gacha = DataManager.Instance.getGachaData(gachaId);
		// An unknown gacha closes the board at once.
		if(gacha == null) {
			Close();
			return;
		}
		gachaNameText.text = gacha["gachaName"].Value;
	}

	public void Close(){
		gachaManager.StartCoroutine(gachaManager.OpenAfterPlayBgm());
		gameObject.SetActive(false);
	}

	public void OnClickClose () {
		Close();
	}
}
