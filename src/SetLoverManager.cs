/*
 * Sets up a screen showing two character icons, a character image and a system background, all
 * loaded from asset bundles, with a downloading indicator shown meanwhile. Awake reads the quest
 * character and the first card of the current team into fields, then starts a coroutine that reads
 * those fields. The coroutine waits for each bundle load before starting the next, so the four
 * images load one after another. The indicator is hidden only after the background finishes.
 * OnClickEnd returns to the Home scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;

public class SetLoverManager : MonoBehaviour
{
	public Image bgImage;
	public Image charaImage;
	public GameObject iconPrefab;
	private int chara1Id;
	private int chara2Id;
	private int card2Id;

	void Awake ()
	{
		DataManager.Instance.ShowNowDownloadingObjects (true, string.Empty);

		chara1Id = DataManager.Instance.user_Quest.charaId;
		// The second character is taken from slot 0 of the current team's card list, not from the
		// quest.
		card2Id = DataManager.Instance.getCurrentUser_Team ().cardId [0];
		// The card's master record gives the character id that the second icon is tied to.
		chara2Id = DataManager.Instance.getMaster_Card (card2Id).charaId;
		int loverSkillId = DataManager.Instance.getMaster_Chara (chara2Id).loverSkillId;
		StartCoroutine (ShowLoverCharasIcon ());
	}

	IEnumerator ShowLoverCharasIcon ()
	{
		GameObject clone1 = Instantiate (iconPrefab, new Vector3 (75.0f, 0.0f), Quaternion.identity);
		// The name adds the "01" suffix to the character's filename. For a filename "abc" this
		// gives "icon_abc01".
		string imageName_icon1 = "icon_" + DataManager.Instance.getMaster_Chara (chara1Id).filename + "01";
		yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle (imageName_icon1, clone1.GetComponent<Image> ()));

		//テキストを無しに設定
		clone1.transform.FindChild ("Text").GetComponent<Text> ().text = string.Empty;

		// Passing false keeps the local values, so the spawn point (75, 0) becomes the icon's
		// offset inside this object.
		clone1.transform.SetParent (this.transform, false);

		GameObject clone2 = Instantiate (iconPrefab, new Vector3 (300.0f, 0.0f), Quaternion.identity);
		// The second icon uses the card's own filename with no suffix, so it can differ from the
		// character icon.
		string imageName_icon2 = "icon_" + DataManager.Instance.getMaster_Card (card2Id).filename;
		yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle (imageName_icon2, clone2.GetComponent<Image> ()));

		//テキストを無しに設定
		clone2.transform.FindChild ("Text").GetComponent<Text> ().text = string.Empty;

		clone2.transform.SetParent (this.transform, false);

		// The foreground image uses the first character's filename with the "01b" suffix.
		string charaImageName = "fg_" + DataManager.Instance.getMaster_Chara (chara1Id).filename + "01b";
		yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle (charaImageName, charaImage));

		//SYSTEM画像表示
		yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle ("sprite_bg_system_setlover", bgImage));
		DataManager.Instance.ShowNowDownloadingObjects (false, string.Empty);
	}

	public void OnClickEnd ()
	{
		SceneManager.LoadScene ("Home");
	}
}
