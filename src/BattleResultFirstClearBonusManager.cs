/*
 * Shows the first-clear reward screen after a battle. Open spawns one reward icon, picks its
 * sprite name and caption from the current quest's master data, then starts ShowImage. ShowImage
 * loads the icon and background sprites from asset bundles and hands off to ActionImage, which
 * plays a grow-and-shrink animation and ends by revealing the next button. The downloading overlay
 * turned on in Open stays up until ActionImage starts. OnClickBattleResultEnd routes onward: to
 * the friend-request screen when a support player was used who is not yet a friend, otherwise to
 * the Adv or Home scene by quest label.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using SimpleJSON;
using UnityEngine.SceneManagement;

public class BattleResultFirstClearBonusManager : MonoBehaviour {

  public Image bgImage;
  public GameObject iconPrefab_item;

  public BattleResultFriendRequestManager battleResultFriendRequestManager;

  public GameObject nextButton;

  /// <summary>
  /// dropClone and drop_imageName are set in Open and read by ShowImage and ActionImage, so Open
  /// must run before either coroutine.
  /// </summary>
  private GameObject dropClone;
  private string drop_imageName;
  private bool isCompleted = false;

  public void Open() {

    // The overlay stays visible through both sprite loads; ActionImage hides it once they finish.
    DataManager.Instance.ShowNowDownloadingObjects(true, string.Empty);

    this.gameObject.SetActive(true);
    dropClone = Instantiate(iconPrefab_item, new Vector3(0, 0, 0), Quaternion.identity);
    // Default sprite name, replaced by whichever branch below runs.
    drop_imageName = "icon_item_coin";
    dropClone.transform.SetParent(this.transform, false);

    User_Quest.FirstClearPrise firstClearPrise = DataManager.Instance.user_Quest.firstClearPrise;

    string dropKind = "ITEM";
    // Reward id and count come from the quest master row for the current quest id, not from
    // firstClearPrise.
    int dropId = DataManager.Instance.getMaster_Quest(DataManager.Instance.user_Quest.questId).itemId1st;
    int dropValue = DataManager.Instance.getMaster_Quest(DataManager.Instance.user_Quest.questId).itemN1st;

    if (dropKind.Contains("CARD")) {
      int cardId = DataManager.Instance.getMaster_Card(firstClearPrise.id).cardId;
      drop_imageName = "icon_" + DataManager.Instance.getMaster_Card(cardId).filename;
      if (DataManager.Instance.getUser_Card(cardId).have != 0) {
        dropClone.transform.FindChild("BattleResultIconText").GetComponent<Text>().text = "神器Lv+";
      } else {
        dropClone.transform.FindChild("BattleResultIconText").GetComponent<Text>().text = "GET!";
      }
    } else {
      int itemId = dropId;
      string itemImageName = DataManager.Instance.getMaster_Item(itemId).filename;
      // Every item whose filename contains "coin" shares the single coin icon; a filename of "gem"
      // would give "icon_item_gem".
      if (itemImageName.IndexOf("coin") != -1) {
        drop_imageName = "icon_item_coin";
      } else {
        drop_imageName = "icon_item_" + itemImageName;
      }

      // The caption is the count with a plus sign, so a dropValue of 300 shows "+300".
      dropClone.transform.FindChild("BattleResultIconText").GetComponent<Text>().text = "+" + dropValue;
    }


    StartCoroutine(ShowImage());
  }

  private IEnumerator ShowImage() {

    // The icon sprite loads before the background, and each yield waits for that load coroutine to
    // finish.
    yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(drop_imageName, dropClone.GetComponent<Image>()));
    yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_system", bgImage));

    isCompleted = true;

    StartCoroutine(ActionImage());

    yield return null;
  }

  private IEnumerator ActionImage() {

    DataManager.Instance.ShowNowDownloadingObjects(false, string.Empty);

    float startScale = 1f, scale = 0f;
    float scaleMax = 2f, coeff = 5f;

    //イニシャル
    while (scale > scaleMax) {
      float increment = coeff * Time.deltaTime;
      scale -= increment;
      dropClone.GetComponent<Image>().rectTransform.localScale = new Vector3(scale, scale, scale);
      yield return null;
    }

    // Scale grows from 0 by coeff times frame time (5 per second) until it passes 2, about 0.4
    // seconds. The next loop brings it back down to at most 1 in about 0.2 seconds, so it can end
    // one frame's step below 1.
    while (scale <= scaleMax) {
      float increment = coeff * Time.deltaTime;
      scale += increment;
      dropClone.GetComponent<Image>().rectTransform.localScale = new Vector3(scale, scale, scale);
      yield return null;
    }

    while (scale > startScale) {
      float increment = coeff * Time.deltaTime;
      scale -= increment;
      dropClone.GetComponent<Image>().rectTransform.localScale = new Vector3(scale, scale, scale);
      yield return null;
    }

    // The next button appears only after the animation has finished.
    nextButton.SetActive(true);

    yield return null;
  }

  public void Close() {
    this.gameObject.SetActive(false);
  }

  public void OnClickBattleResultEnd() {

    // afterBattleFlag stays true on the Adv and friend-request routes; only the Home route clears
    // it.
    DataManager.Instance.afterBattleFlag = true;

    int playerId = 0;
    bool hasFriend = false;
    // Any exception while reading the support data falls back to offering no friend request.
    try {
      //サポートプレイヤーありでクエスト終了したとき
      if (DataManager.Instance.user_Quest.supportOK == 1) {
        playerId = DataManager.Instance.user_Quest.supportPlayer.playerId;
        hasFriend = DataManager.Instance.user_Quest.hasFriend();
      }
    } catch {
      playerId = 0;
      hasFriend = false;
    }

    // The friend-request screen opens only when a support player id was recorded and that player
    // is not already a friend.
    if (playerId != 0 && !hasFriend) {
      Close();
      battleResultFriendRequestManager.Open();
    } else {
      // Main-story quests for the character of card PLAYER_CARD1_ID, and any quest whose label
      // contains "love", continue to Adv. BattleResultFriendRequestManager.NextScene repeats this
      // same routing.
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

}
