/*
 * Shows the chosen player name, sex and body-type portrait for confirmation, then registers the
 * account when Start is pressed. Open activates the panel, turns on the loading display and runs
 * ShowImage, which loads the portrait and backgrounds from bundles, offsets the portrait by body
 * type, plays a voice and then clears the loading display. AfterStartClick queues the register API
 * call and runs it. On success it refreshes user data, prepares the first quest selection and
 * tutorial progress, and loads either Home or, after battle start succeeds, the Adv scene. Cancel
 * hands control back to playerSelectManager and hides this panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PlayerConfirmationManager : MonoBehaviour {
	public PlayerSelectManager playerSelectManager;
	
	public Image bgImage;
	public Image confirmationWindowImage;
	public Image playerFgImage;
	public Text playerNameText;
	public Text playerSexText;

	//===================================
	// 初期化
	//===================================
	
	// 開く
	public void Open(){
		gameObject.SetActive(true);
		// The loading display stays on until ShowImage has finished all of its bundle loads.
		DataManager.Instance.ShowNowDownloadingObjects(true);		// ローディング表示
		// プレイヤーの情報を反映する
		playerNameText.text = DataManager.Instance.user_Player.playerName;
		// Codes 1 and 2 have their own labels; any other value falls to the default label.
		switch(DataManager.Instance.user_Player.sex){
		case 1: playerSexText.text = "男"; break;
		case 2: playerSexText.text = "女"; break;
		default: playerSexText.text = "他"; break;
		}

		StartCoroutine( ShowImage() );
	}


	// 主人公画像出力
	public IEnumerator ShowImage () {

		// ボディタイプ配列
		int[] playerBodytypes = new int[]{CSDEF.PLAYER_BODYTYPE1, CSDEF.PLAYER_BODYTYPE2, CSDEF.PLAYER_BODYTYPE3, CSDEF.PLAYER_BODYTYPE4, 
			CSDEF.PLAYER_BODYTYPE5};
		
		// 主人公のボディタイプに行った画像をセットする
		string imageName = "fg_player01_bodytype" + DataManager.Instance.user_Player.bodyType;
		// The portrait is loaded before its position is adjusted.
		yield return StartCoroutine( DataManager.Instance.GetSpriteOnImageFromBundle(imageName, playerFgImage) );

		//--------------------------------
		// 立ち絵位置修正
		//--------------------------------

		// 位置y
		int imageLocalPosition_y = 0;
		// 特殊　上方向
		switch(DataManager.Instance.user_Player.bodyType){
		// The body-type shift is scaled by the image's x scale, truncated to int and added to a
		// fixed y of -80; for example, a shift of 50 at scale 0.9 adds 45. Body types other than 1
		// to 4 use the fifth shift.
		case 1: imageLocalPosition_y += (int)(CSDEF.PLAYER_CARD1_BODYTYPE1_SHIFTY*playerFgImage.GetComponent<RectTransform>().localScale.x); break;
		case 2: imageLocalPosition_y += (int)(CSDEF.PLAYER_CARD1_BODYTYPE2_SHIFTY*playerFgImage.GetComponent<RectTransform>().localScale.x); break;
		case 3: imageLocalPosition_y += (int)(CSDEF.PLAYER_CARD1_BODYTYPE3_SHIFTY*playerFgImage.GetComponent<RectTransform>().localScale.x); break;
		case 4: imageLocalPosition_y += (int)(CSDEF.PLAYER_CARD1_BODYTYPE4_SHIFTY*playerFgImage.GetComponent<RectTransform>().localScale.x); break;
		default: imageLocalPosition_y += (int)(CSDEF.PLAYER_CARD1_BODYTYPE5_SHIFTY*playerFgImage.GetComponent<RectTransform>().localScale.x); break;
		}
		// 座標セット
		playerFgImage.GetComponent<RectTransform>().anchoredPosition = new Vector3(245,-80 + imageLocalPosition_y);

		// 背景画像
		yield return StartCoroutine( DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_playerConfirmation", confirmationWindowImage) );
		// Backgrounds load one after the other, after the portrait.
		yield return StartCoroutine( DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_system", bgImage) );

		// ボイス再生
		BGMManager.Instance.PlayVoice("voice_player"+DataManager.Instance.user_Player.voiceType+"_turn");

		// This is cleared only after every wait above and the voice start.
		DataManager.Instance.ShowNowDownloadingObjects(false);			// ローディング解除
		yield return null;
	}

	//==========================
	// ボタン関数
	//==========================

	// スタートボタン管理関数
	public void OnClickStart(){
		BGMManager.Instance.PlaySE("se_ping");
		// The coroutine is started by its name string, so StopCoroutine with the same string can
		// stop it.
		StartCoroutine("AfterStartClick");
	}
	
	// スタートボタンを押したあとの処理
	private IEnumerator AfterStartClick(){

		// 送信するパラメータ
		string playerName = DataManager.Instance.user_Player.playerName;
		int bodyType = DataManager.Instance.user_Player.bodyType;
		int gender = DataManager.Instance.user_Player.sex;
		int voiceType = DataManager.Instance.user_Player.voiceType;
		
		// APIに送信するオプション
		Dictionary <string, string> option = new Dictionary <string, string> {
			{"voice_id",voiceType+""}};
		
		// プレイヤー登録APIを呼ぶ
		bool registerResult = false;
		// The success callback sets registerResult, and the check below runs after the APICall
		// yield; if the callback never runs, the flag stays false.
		DataManager.Instance.AddCallAPI(HousamoAPIFactory.PostAccountRegister(playerName,bodyType,gender,option).setFuncSuccess(
			(json)=>{
				bool saveKeyResult = false;
				// Saving the auth key is tried up to five times and stops at the first success;
				// registration counts as successful only if a save worked.
				for (int i = 0; i < 5; i++) {
					if (HousamoAPI.SaveAuthKey(json["authKey"].Value)) {
						saveKeyResult = true;
						break;
					}
				}
				if (!saveKeyResult) {
					Debug.LogError("auth key save error");
				}
				registerResult = saveKeyResult;
				return true;
			}
		)); 

		// プレイヤー登録APIの結果を待つ
		yield return DataManager.Instance.APICall();

		// プレイヤー登録成功時の処理
		if(registerResult){

			// プレイヤーの情報を更新する
			yield return StartCoroutine( DataManager.Instance.GetUserData() );

			// クエスト1-1をセットする
      int firstQuestId = 10001;
			// The shared quest selection is reset, then set to the first quest with team 1 and
			// support 0; PostBattleStart below reads these values.
			User_QuestSelect userQuestSelect = DataManager.Instance.user_QuestSelect;
			userQuestSelect.Init();
			userQuestSelect.questId = firstQuestId;
			userQuestSelect.teamId = 1;
			userQuestSelect.supportId = 0;
			DataManager.Instance.getQuest(userQuestSelect.questId);
			
			// チュートリアル開始のAPIを叩く
			yield return StartCoroutine( DataManager.Instance.PostSetTutorialProgress(1) );
			
			// With the develop-test flag on, the tutorial is marked finished straight away and
			// battle start is skipped.
			if(DataManager.Instance.enableDevelopTest){
				// 開発用テストONの場合はチュートリアル終了済みとして扱う
				yield return StartCoroutine( DataManager.Instance.PostSetTutorialProgress(CSDEF.TUTORIAL_FINISHED) );
				SceneManager.LoadScene("Home");
			} else {
				// バトル情報送信
				DataManager.Instance.user_Quest.isReady = false; // バトル情報取得フラグの状態を戻す
				// Battle start is resent every 5 seconds until user_Quest.isReady is true; the
				// flag is cleared just before the loop so an earlier true cannot end it early.
				do {
					yield return StartCoroutine( DataManager.Instance.PostBattleStart(
														userQuestSelect.questId,
														userQuestSelect.teamId,
														userQuestSelect.supportId));
					// バトル情報が取得できない場合は5秒後に再送信
					if (!DataManager.Instance.user_Quest.isReady) {
						yield return new WaitForSeconds(5f);
					}
				} while(!DataManager.Instance.user_Quest.isReady);
				
				BGMManager.Instance.Stop ();
				SceneManager.LoadScene("Adv");
			}
		}else{
			// On failure the coroutine only waits 3 seconds and ends, leaving this panel open.
			yield return new WaitForSeconds(3f);
		}
	}

	// キャンセルボタン管理関数
	public void OnClickCancel(){
		// The select panel is opened before this one is hidden.
		playerSelectManager.Open();
		Close();
	}


	//===================================
	// 終了
	//===================================
	
	// 閉じる
	public void Close(){
		gameObject.SetActive(false);
	}
}
