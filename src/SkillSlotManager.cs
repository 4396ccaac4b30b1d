/*
 * Lets the player pick which skill fills one skill slot of a card. Open records the card and the
 * slot index, then showAllSkill builds an icon and a grid of skill buttons for each other owned
 * card of the same character. Clicking an unlocked skill button writes that card id and skill
 * position into the opened card's slot arrays, then returns to the card screen. Close destroys the
 * generated buttons by tag, so a later Open starts from an empty list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class SkillSlotManager : MonoBehaviour {

	public Image bgImage;
	public CardManager cardManager;

	public GameObject cardIconButtonPrefab;
	public GameObject skillSlotButtonPrefab;
	public GameObject alertMessage;

	private int cardId;
	private int skillSlotOrder;

	/// <summary>
	/// cardId and skillSlotOrder must be set before showAllSkill runs, since both it and
	/// OnClickSkillSlot read them.
	/// </summary>
	public void Open (int openCardId, int openSkillSlotOrder) {
		cardId = openCardId;
		skillSlotOrder = openSkillSlotOrder;
		alertMessage.SetActive (false);
		gameObject.SetActive (true);
		showAllSkill ();
		StartCoroutine (ShowImage ());
	}
	
	IEnumerator ShowImage () {
		yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle ("sprite_bg_system",bgImage));
		yield return null;
	}

	/// <summary>
	/// Lists other owned cards of the same character; index 0 of skillId is never
	/// used.
	/// </summary>
	void showAllSkill () {
		int count = 0;
		int targetCharaId = DataManager.Instance.getMaster_Card (cardId).charaId;
		Master_Card masterCard = DataManager.Instance.getMaster_Card (cardId);

		Master_CharaCardRelation charaCardRelation = DataManager.Instance.getMaster_CharaCardRelation(targetCharaId);
		for (int i = 0; i < charaCardRelation.cardIds.Length; i++) {
			if (charaCardRelation.cardIds[i] == cardId){
				continue;
			}
			// 持っているか(0:持っていない、1:持っている)
			if (DataManager.Instance.getUser_Card (charaCardRelation.cardIds[i]).have <= 0){
				continue;
			}
			User_Card userCard = DataManager.Instance.getUser_Card (charaCardRelation.cardIds[i]);
			Master_Card targetMasterCard = DataManager.Instance.getMaster_Card (charaCardRelation.cardIds[i]);
			Debug.Log ("showAllSkill...i: " + i + ", targetMasterCard.name: " + targetMasterCard.name);

			count++;

			int x = 150;
			int y = -200;
			// Every listed card's icon is created at the same fixed position.
			GameObject iconButton = Instantiate (cardIconButtonPrefab, new Vector3 (x, y, 0), Quaternion.identity);

			// CorrText...相性表示
			double corr = ToRoundDown(userCard.lv/99.0+userCard.weaponLv/99.0+userCard.skillLv/999.0, 2);
			GameObject CorrText = iconButton.transform.FindChild ("IconButtonCorrText").gameObject;
			CorrText.GetComponent<Text> ().text = "+"+corr.ToString()+"%";
			// レアリティ表示
			GameObject RarityText = iconButton.transform.FindChild ("IconButtonRarityText").gameObject;
			RarityText.GetComponent<Text> ().text = "★"+targetMasterCard.rarity;
			
			GameObject WakuImage = iconButton.transform.FindChild ("BattleIconWakuImage").gameObject;

			string iconPath = "icon_" + targetMasterCard.filename;
			iconButton.GetComponent<Image> ().sprite = Resources.Load ("Icons/" + iconPath, typeof(Sprite)) as Sprite;

			iconButton.transform.SetParent (transform, false);

			for (int j = 1; j < targetMasterCard.skillId.Length; j++){
				int rows = 2;
				int xj = 0;
				int yj = 0;
				// Places two buttons per row, 320 apart, with each row 75 lower: j=1 at (-75,150),
				// j=2 at (245,150), j=3 at (-75,75).
				xj = -75 + (j-1) % rows * 320;
				yj = 150 - (j-1) / rows * 75;
				GameObject skillSlotButton = Instantiate (skillSlotButtonPrefab, new Vector3 (xj, yj, 0), Quaternion.identity);

				// Per-iteration locals, so each click listener captures this card and slot
				// position rather than the loop variables' later values.
				int setSkillSlotCardId = charaCardRelation.cardIds[i];
				int setSkillSlotOrder = j;
				GameObject skillSlotButtonText = skillSlotButton.transform.FindChild ("SkillSlotButtonText").gameObject;
				// Slot j unlocks at limit break level j-1, so slot 1 is open at level 0 and slot 3
				// needs level 2; locked slots get no listener.
				if (userCard.limitBreakLv >= j-1){
					skillSlotButton.GetComponent<Image> ().color = new Color (255, 255, 255, 255);
					skillSlotButtonText.GetComponent<Text> ().text = string.Empty + DataManager.Instance.getMaster_Skill (targetMasterCard.skillId [j]).name;
					skillSlotButton.GetComponent<Button> ().onClick.AddListener (() => {
						OnClickSkillSlot (setSkillSlotCardId, setSkillSlotOrder);
					});
				}else{
					skillSlotButtonText.GetComponent<Text> ().text = @"×(要限界突破" + (j-1) + ")";
					skillSlotButton.GetComponent<Image> ().color = new Color (255, 0, 0, 255);
				}
				skillSlotButton.transform.SetParent (transform, false);
			}
		}
		if (count == 0) {
			alertMessage.SetActive (true);
			Debug.Log ("同一キャラ＆別カードがない");
		}
	}

	/// <summary>
	/// Truncates toward zero at iDigits decimals: 1.2379 becomes 1.23 and -1.237 becomes -1.23.
	/// </summary>
	public static double ToRoundDown(double dValue, int iDigits)
	{
		double dCoef = System.Math.Pow(10,iDigits);
		return dValue > 0 ? System.Math.Floor(dValue*dCoef)/dCoef :
			System.Math.Ceiling(dValue * dCoef)/dCoef;
	}

	public void OnClickSkillSlot (int setSkillSlotCardId, int setSkillSlotOrder) {
		// Index skillSlotOrder is the slot being edited; the stored order is the chosen card's
		// skill position j.
		DataManager.Instance.getUser_Card(cardId).skillSlotCardId[skillSlotOrder] = setSkillSlotCardId;
		DataManager.Instance.getUser_Card(cardId).skillSlotCardSkillOrder[skillSlotOrder] = setSkillSlotOrder;
		OnClickBack ();
	}

	public void Close () {
		// Finds matching active objects anywhere in the scene, not only under this panel.
		GameObject[] cardIconButtons = GameObject.FindGameObjectsWithTag ("IconButton");
		foreach (GameObject obj in cardIconButtons) {
			Destroy (obj);
		}
		GameObject[] skillSlotButtons = GameObject.FindGameObjectsWithTag ("SkillSlotButton");
		foreach (GameObject obj in skillSlotButtons) {
			Destroy (obj);
		}
		gameObject.SetActive (false);
	}
	
	public void OnClickBack () {
		Close ();
		cardManager.Open (cardId);
	}
}
