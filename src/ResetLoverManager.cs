/*
 * Screen for resetting a character's lover setting from a card. Open resolves the card's character
 * and its lover and writes the note. It hides the go button when there is no lover or no reset
 * item, and it loads the card view, item icon and background one after another. Go and Close both
 * destroy every object tagged Item. Confirming the result reopens the screen for the same card, so
 * the note is rebuilt.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 恋愛感情削除画面管理クラス
/// </summary>
public class ResetLoverManager : MonoBehaviour
{

	public GameObject resetLoverResult;
	public GameObject resetLoverGoButton;
	public Text noteText;
	public Image bgImage;
	public Image itemImage;
	public GameObject cardButtonPrefab;
	public CardSelectManager cardSelectManager;
	public CardManager cardManager;
	int cardId;
	int[] resetLoverItemId;
	int[] resetLoverItemUseN;
	int resetLoverItemTypeN;
	GameObject[] clone;
	string[] imageName;
	bool isCompleted = false;

	/// <summary>
	/// 恋愛感情削除画面を開く
	/// </summary>
	/// <param name="resetCardId">削除するカードID</param>
	public void Open (int resetCardId)
	{
		gameObject.SetActive (true);

		cardId = resetCardId;
		int resetCharaId = DataManager.Instance.getMaster_Card (resetCardId).charaId;
		int loverCharaId = DataManager.Instance.getUser_Chara (resetCharaId).loverCharaId;
		int haveItemN = DataManager.Instance.getUser_Item (CSDEF.ITEM_RESETLOVER).haveN;
		string resetCharaName = DataManager.Instance.getMaster_Chara (resetCharaId).name;
		//スペシャルカードなど　プレイヤーキャラ名を入れる
		//develop時のみの仕様
		if (DataManager.Instance.enableDevelopTest) {
			// When the develop flag is set, the stored lover id and item count are replaced by
			// fixed values before any name lookup.
			loverCharaId = 118;//karin
			haveItemN = 1;
		}
		// Ids below 100 show the player's own name instead of the master name, on both the reset
		// side and the lover side.
		if (resetCharaId < 100)
			resetCharaName = DataManager.Instance.user_Player.playerName;

		string loverCharaName = DataManager.Instance.getMaster_Chara (loverCharaId).name;
		if (loverCharaId < 100)
			loverCharaName = DataManager.Instance.user_Player.playerName;

		resetLoverGoButton.SetActive (true);
		noteText.text = resetCharaName + "から" + loverCharaName + "への恋愛感情をリセットします\n";

		// A lover id of 0 is checked first, so a card without a lover never reaches the
		// item-shortage message; this message uses the master name even for ids below 100.
		if (loverCharaId == 0) {
			noteText.text = DataManager.Instance.getMaster_Chara (resetCharaId).name + "からの恋愛感情は設定されていません。";
			resetLoverGoButton.SetActive (false);
		} else if (haveItemN < 1) {
			noteText.text = "アイテム不足のため、" + resetCharaName + "から" + loverCharaName + "への恋愛感情リセットはできません";
			resetLoverGoButton.SetActive (false);
		}
		StartCoroutine (ShowImage ());
	}

	private IEnumerator ShowImage ()
	{
		Debug.Log ("ShowImage Start!");
		yield return StartCoroutine (DataManager.Instance.ShowCardInfo (cardButtonPrefab, cardId));
		string imageName = "icon_item_resetLover";
		yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle (imageName, itemImage));
		yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle ("sprite_bg_system", bgImage));
		isCompleted = true;
		yield return null;
	}

	public void Close ()
	{
		DestroyItem ();
		gameObject.SetActive (false);
	}

	public void OnClickBack ()
	{
		Close ();
		// Returns to the card view when the current mode contains TeamMemberSelect, otherwise to
		// the card list opened with argument 1.
		if (DataManager.Instance.currentSelectMode.Contains ("TeamMemberSelect")) {
			cardManager.Open (cardId);
		} else {
			cardSelectManager.Open (1);
		}
	}

	public void OnClickGo ()
	{
		DestroyItem ();
		resetLoverResult.SetActive (true);
	}

	public void OnClickConfirmResult ()
	{
		resetLoverResult.SetActive (false);
		Open (cardId);
	}

	private void DestroyItem ()
	{
		GameObject[] destroyItem = GameObject.FindGameObjectsWithTag ("Item");
		foreach (GameObject item in destroyItem) {
			Destroy (item);
		}
	}
}
