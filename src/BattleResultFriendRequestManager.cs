/*
 * Offers to send a friend request to the support player used in the finished quest. Open activates
 * the panel and runs ShowImage. ShowImage reads the support player id from the battle info and
 * fetches that player's status through the API queue. It then builds a support card with name,
 * rank, leader level, last login, weapon and element icons, and the leader card icon. If no player
 * could be fetched, it goes straight to NextScene. OnClickFriendRequestOK posts the request
 * through SendFriendRequest and moves on only when it succeeds, while OnClickFriendRequestNo moves
 * on at once.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using SimpleJSON;
using UnityEngine.SceneManagement;

public class BattleResultFriendRequestManager : MonoBehaviour {

  public Image bgImage;
  public GameObject iconPrefab_card;
  public GameObject supportBtnPrefab;

  private bool isCompleted = false;
  /// <summary>
  /// Set in ShowImage and reused by OnClickFriendRequestOK as the request target. It stays 0 when
  /// there is no battle manager or battle info.
  /// </summary>
  private int supportPlayerId;

  public void Open() {
    this.gameObject.SetActive(true);
    StartCoroutine(ShowImage());
  }

  private IEnumerator ShowImage() {


    supportPlayerId = 0;
    if (PieceManager.Instance.battleManager != null && PieceManager.Instance.battleManager.battleInfo != null) {
      supportPlayerId = PieceManager.Instance.battleManager.battleInfo.questInfo.supportPlayer.playerId;
    }

    User_SupportPlayer support = null;
    int retryCnt = 0;
    if (supportPlayerId != 0) {
      // The error handler counts failures in retryCnt, returning false for the first five and true
      // from the sixth on.
      DataManager.Instance.AddCallAPI(HousamoAPIFactory.GetUserStatus(supportPlayerId).setFuncError((www, errorCode, errorMsg) => {
        if (retryCnt < 5) {
          retryCnt++;
          return false;
        }

        return true;
      }).setFuncSuccess((JSONNode json) => {
        if (json == null) return true;

        // A response counts as a player only when its playerId is present and non-zero; otherwise
        // support stays null.
        if (json["playerId"] != null && json["playerId"].AsInt != 0) {
          support = new User_SupportPlayer(json);
        }
        return true;
      }));
      yield return StartCoroutine(DataManager.Instance.APICall());
    }


    yield return null;

    // support is null when there was no player id, the response was empty or the call failed, and
    // in each case the screen is skipped via NextScene.
    if (support == null) {
      OnClickFriendRequestNo();
      yield break;
    }

    int cardId = support.leaderCardId;
    string imageName = "icon_none";

    Master_Card masterCard = DataManager.Instance.getMaster_Card(cardId);
    GameObject clone = Instantiate(supportBtnPrefab, new Vector3(0, 0, 0), Quaternion.identity);
    clone.transform.SetParent(this.transform, false);

    // The player's own character gets a body-type specific icon resource name. Other cards use
    // "icon_" plus the master filename.
    if (masterCard.charaId == CSDEF.PLAYER_CHARA_ID) {
      imageName = DataManager.getPlayerBodyTypeResourceName("icon_" + masterCard.filename, support.playerBodyType);
    } else {
      imageName = "icon_" + masterCard.filename;
    }

    clone.transform.FindChild("SupporPlayerNameText").GetComponent<Text>().text = support.playerName;
    clone.transform.FindChild("SupportPlayerRankText").GetComponent<Text>().text = "Rank " + support.playerRank;
    clone.transform.FindChild("SupportTypeText").GetComponent<Text>().text = "戦友";
    clone.transform.FindChild("SupportLvText").GetComponent<Text>().text = "" + support.leaderCardLv;
    clone.transform.FindChild("SupportTypeText").GetComponent<Text>().text = string.Empty;
    clone.transform.FindChild("SupportLastPlayTimeWakuImage/SupportLastPlayTimeWakuText").GetComponent<Text>().text = "最終ログイン" + User_SupportPlayer.CalcLastLoginString(support.lastLoginTime);

    int weaponId = masterCard.weaponId;
    // Weapon and element icons load synchronously from Resources, while the card icon and
    // background below come from asset bundles.
    string weaponImageName = "icon_weapon_" + DataManager.Instance.master_Weapon[weaponId].filename;
    clone.transform.FindChild("SupportWeaponTypeImage").GetComponent<Image>().sprite = Resources.Load("Icons/Weapon/" + weaponImageName, typeof(Sprite)) as Sprite;

    int elementId = masterCard.elementId;
    clone.transform.FindChild("SupportElementWakuImage").GetComponent<Image>().sprite = Resources.Load("Icons/Element/icon_element_" + DataManager.Instance.getMaster_Element(elementId).filename, typeof(Sprite)) as Sprite;

    //フレンドポイントの表示を隠す
    clone.transform.FindChild("SupportFriendPointWakuImage").gameObject.SetActive(false);
    //鍵マークを隠す
    clone.transform.FindChild("SupportLockButton").gameObject.SetActive(false);

    // The card icon load finishes before the background load starts.
    yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageName, clone.transform.FindChild("SupportCardIconImage").GetComponent<Image>()));


    yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_system", bgImage));

    isCompleted = true;

    yield return null;
  }

  public void OnClickFriendRequestOK() {
    StartCoroutine(SendFriendRequest(supportPlayerId, delegate (bool result) {
      if (result) {
        NextScene();
      }
    }));
  }

  public void OnClickFriendRequestNo() {
    NextScene();
  }

  /// <summary>
  /// result starts false and becomes true only when the response's "result" is true. Each other
  /// path shows a popup and leaves it false, and the callback receives result once the API call has
  /// completed.
  /// </summary>
  private IEnumerator SendFriendRequest(int playerId, Action<bool> callable) {
    bool result = false;

    DataManager.Instance.AddCallAPI(HousamoAPIFactory.PostFriendSendRequest(playerId).setFuncError((www, errorCode, errorMsg) => {
      result = false;
      PopupWindowManager pwm = PopupWindowManager.CreateWindow();
      pwm.AddMessage("通信エラーが発生しました");
      pwm.AddButton("CLOSE", null);
      pwm.Show();

      return true;
    }).setFuncSuccess((JSONNode json) => {
      if (json["result"] == null) {
        PopupWindowManager pwm = PopupWindowManager.CreateWindow();
        pwm.AddMessage("通信エラーが発生しました");
        pwm.AddButton("CLOSE", null);
        pwm.Show();
        result = false;
        return true;
      } else if (json["result"].AsBool == true) {
        result = true;
        return true;
      } else {
        // When the target's friend list is full, closing the popup advances through
        // OnClickFriendRequestNo. Other failures keep this screen open, so the request can be
        // tried again.
        if (json["isFull"] != null && json["isFull"].AsBool == true) {
          PopupWindowManager pwm = PopupWindowManager.CreateWindow();
          pwm.AddMessage("相手の戦友数が上限に達していた為、申請できませんでした。");
          pwm.AddButton("CLOSE", delegate (string val) {
            OnClickFriendRequestNo();
          });
          pwm.Show();
          result = false;
        } else {
          PopupWindowManager pwm = PopupWindowManager.CreateWindow();
          pwm.AddMessage("通信エラーが発生しました");
          pwm.AddMessage(json["errorMessage"].Value);
          pwm.AddButton("CLOSE", null);
          pwm.Show();
          result = false;
        }
        return true;
      }
    }));
    yield return DataManager.Instance.APICall();

    //プレイヤーIDを指定しての一回きりのAPIなので、リクエスト送信用にAPICallしたあとは
    //フレンドデータをリフレッシュさせて再読み込みさせる
    DataManager.Instance.user_FriendPlayer = null;
    DataManager.Instance.user_FriendRequest = null;

    // callable may be null. OnClickFriendRequestOK passes a delegate that calls NextScene only on
    // success.
    if (callable != null) {
      callable(result);
    }
  }

  /// <summary>
  /// Goes to Adv for main-story quests of the PLAYER_CARD1_ID character or any "love" quest.
  /// Otherwise it clears afterBattleFlag and loads Home.
  /// </summary>
  public void NextScene() {
    if (DataManager.Instance.user_Quest.label.Contains("main") && DataManager.Instance.user_Quest.charaId == DataManager.Instance.getMaster_Card(CSDEF.PLAYER_CARD1_ID).charaId) {
      SceneManager.LoadScene("Adv");
    } else if (DataManager.Instance.user_Quest.label.Contains("love")) {
      SceneManager.LoadScene("Adv");
    } else {
      DataManager.Instance.afterBattleFlag = false;
      SceneManager.LoadScene("Home");
    }
  }

}
