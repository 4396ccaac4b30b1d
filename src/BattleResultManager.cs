/*
 * Shows the result screen after a won battle in two steps. Open writes the result text from the
 * server's clear info and, for an accepted clear, also adds the rank and card exp locally. It then
 * lays out one icon per drop and starts ShowImage, which loads every sprite and the background
 * before it hides the loading indicator and shows Next. Open fills dropClone and drop_imageName,
 * and ShowImage and Close read them. OnClickNext closes the screen and goes on to either the
 * first-clear bonus or its end handler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Battle result screen after a win: the clear result from the server (user_Quest.clearInfo), the
/// quest's exp, the level-ups and the drops. Next goes to the first-clear bonus, or routes on as
/// BattleResultFirstClearBonusManager does.
/// </summary>
public class BattleResultManager : MonoBehaviour {

	public Image bgImage;
	public Text resultText;
	public GameObject dropObject;
	public GameObject iconPrefab_item;
	public GameObject nextButton;

	public BattleResultFirstClearBonusManager battleResultFirstClearBonusManager;

	/// <summary>
	/// These two arrays run in parallel and are sized to dropedList. Drops of any type other than
	/// card or item are skipped without a slot, so the slots at the end stay null.
	/// </summary>
	GameObject[] dropClone;
	string[] drop_imageName;
	/// <summary>
	/// When no own leader is found it stays 0, and ShowImage plays no win voice.
	/// </summary>
	int leaderCardId;

	public void Open() {
		DataManager.Instance.ShowNowDownloadingObjects(true);

		gameObject.SetActive(true);
		// Next stays hidden until ShowImage has loaded every sprite and turned off the loading
		// indicator.
		nextButton.SetActive(false);

		User_Quest quest = DataManager.Instance.user_Quest;
		User_Quest.QuestClear clearInfo = quest.clearInfo;

		leaderCardId = 0;
		// If several members match, the last one wins.
		foreach (User_Quest.PartyMember member in quest.partyMemberList) {
			if (member.isLeader && !member.isSupport) {
				leaderCardId = member.cardId;
			}
		}

		// A clear the server did not accept (or never got) grants nothing.
		if (!clearInfo.result) {
			string message = clearInfo.errorMessage;
			// An empty server message falls back to a fixed notice.
			if (message.Length == 0) message = "クリア情報を取得できませんでした。";
			resultText.text = "クエストクリア\n" + message;
		} else {
			resultText.text = "クエストクリア！\n";
			resultText.text += "プレイヤー経験値 +" + quest.rankExp + "\n";
			resultText.text += "カード経験値 +" + quest.exp + "\n";

			// The server has granted these; the local values follow until the next refresh. A rank
			// row without rankExpMax would rank up for no exp in AddRankExp, so it is skipped.
			int addedRank = 0;
			if (DataManager.Instance.getMaster_Rank(DataManager.Instance.user_Player.playerRank).rankExpMax > 0) {
				addedRank = DataManager.Instance.AddRankExp(quest.rankExp);
			}
			// playerRank is read after AddRankExp, so the line shows the new rank. The server's
			// isRankup flag alone is also enough to show it.
			if (addedRank > 0 || clearInfo.isRankup) {
				resultText.text += "ランクアップ！ Rank " + DataManager.Instance.user_Player.playerRank + "\n";
			}

			// Own cards only; the support card is the other player's.
			List<int> addedCardIds = new List<int>();
			foreach (User_Quest.PartyMember member in quest.partyMemberList) {
				// A card that appears twice in the party gets exp only once. For example, with
				// party 100101, 100101, 100205, two cards gain exp.
				if (member.isSupport || addedCardIds.Contains(member.cardId)) continue;
				addedCardIds.Add(member.cardId);
				// AddCardExp returns the levels gained; when it returns 0, no line is written.
				int addedLv = DataManager.Instance.AddCardExp(member.cardId, quest.exp);
				if (addedLv > 0) {
					resultText.text += DataManager.Instance.getMaster_Card(member.cardId).name + " Lv+" + addedLv + "\n";
				}
			}

			foreach (User_Quest.QuestClear.DropOverflow over in clearInfo.overflow) {
				resultText.text += DataManager.Instance.getMaster_Item(over.id).name + "×" + over.num + "は持ちきれませんでした。\n";
			}
		}

		// ドロップ表示（BattleMenuManagerと同じ並び）
		dropObject.SetActive(true);
		int index = 0;
		dropClone = new GameObject[quest.dropedList.Count];
		drop_imageName = new string[quest.dropedList.Count];
		foreach (User_Quest.Phase.Drop drop in quest.dropedList) {
			// Icons go four to a row, 160 apart, with the grid's origin moved by half the
			// background size. For example, index 5 falls in column 1, row 1, giving addX = 360 -
			// SIZE_BG_X/2 and addY = 240 - SIZE_BG_Y/2.
			int addX = 200 + (index % 4) * 160 - CSDEF.SIZE_BG_X / 2;
			int addY = 400 - (index / 4) * 160 - CSDEF.SIZE_BG_Y / 2;
			string image = "icon_none";
			if (drop.type == User_Quest.Phase.Drop.Type.CARD) {
				image = "icon_" + DataManager.Instance.getMaster_Card(drop.itemId).filename;
			} else if (drop.type == User_Quest.Phase.Drop.Type.ITEM) {
				string filename = DataManager.Instance.getMaster_Item(drop.itemId).filename;
				if (filename.IndexOf("coin") != -1) {
					image = "icon_item_coin";
				} else if (filename.IndexOf("stone") != -1) {
					image = "icon_item_stone";
				} else {
					image = "icon_item_" + filename;
				}
			} else {
				// The continue skips index++, so a skipped drop leaves no gap in the grid.
				continue;
			}
			GameObject obj = Instantiate(iconPrefab_item, new Vector3(addX, addY, 0f), Quaternion.identity);
			// Passing false makes the position given to Instantiate act as the offset inside
			// dropObject.
			obj.transform.SetParent(dropObject.transform, false);
			obj.transform.FindChild("BattleResultIconText").GetComponent<Text>().text = "+" + drop.num;
			dropClone[index] = obj;
			drop_imageName[index] = image;
			index++;
		}

		// The coroutine needs this object active, which Open already did above.
		StartCoroutine(ShowImage());
	}

	private IEnumerator ShowImage() {
		for (int i = 0; i < dropClone.Length; i++) {
			if (dropClone[i] == null) continue;
			// Sprites load one after another, each waiting for the last, and empty slots are
			// skipped.
			yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(drop_imageName[i], dropClone[i].GetComponent<Image>()));
		}
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_system", bgImage));

		DataManager.Instance.ShowNowDownloadingObjects(false);

		if (leaderCardId != 0) {
			DataManager.Instance.PlayCardVoice(leaderCardId, "battlewin");
		}
		nextButton.SetActive(true);
	}

	/// <summary>
	/// Destroying the clones keeps a later Open from stacking icons. dropClone is null until the
	/// first Open.
	/// </summary>
	public void Close() {
		// ドロップ表示を消す
		if (dropClone != null) {
			foreach (GameObject obj in dropClone) {
				if (obj != null) Destroy(obj);
			}
		}
		gameObject.SetActive(false);
	}

	public void OnClickNext() {
		Close();
		// 初回クリアなら報酬表示へ
		if (DataManager.Instance.user_Quest.clearInfo.result && DataManager.Instance.user_Quest.clearInfo.isBonus) {
			battleResultFirstClearBonusManager.Open();
		} else {
			battleResultFirstClearBonusManager.OnClickBattleResultEnd();
		}
	}
}
