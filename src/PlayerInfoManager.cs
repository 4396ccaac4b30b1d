/*
 * Drives the home screen's player panel. ShowImage loads the player icon, a character image, two
 * banners and the magic-circle images from bundles, hides the banners while the tutorial is
 * unfinished, sets the leader frame, draws rank and AP, and starts CountApTime_co. That coroutine
 * ticks every 0.1 seconds. Once nearRestApTime passes, it adds recovered AP into the shared
 * user_Player, moves that time forward and redraws through DrawPlayerInfo, and it shows the
 * minutes and seconds left until the next point. Open looks up the web view manager by tag for
 * OnClickOpenUrl.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine.UI;

//プレイヤーのリスト
//経験値などの画像
//プレイヤーの情報
public class PlayerInfoManager : MonoBehaviour {
	public MyWebViewManager myWebViewManager;
	public StageSelectManager stageSelectManager;

	public Image magicCircle_in;				//魔法陣 内側
	public Image magicCircle_out;				//魔法陣 外側
	public Text playerRankText;					//プレイヤーランク			font record
	public Text playerRankExpText;				//プレイヤーの次のランクまでの経験値		font record
	public Text playerApText;					//プレイヤーの行動力		font record
	public Text playerApTimeText;				//プレイヤーの行動力が全回復するまでの時間	font record
	public Slider playerApSlider;				//プレイヤーの行動力規定値を表すスライダー
	public Slider playerRankExpSlider;			//プレイヤーの次レベルまでの経験値規定値を表すスライダー
	public Image playerImage;					//プレイヤーのアイコン画像
	public Image playerWakuImage;				//プレイヤーのアイコン周りの縁
	public Image showCharaImage;				//キャラクター画像
	public Image showNewsButton;				//NEWS表示ボタン
	public Image showYoubiQuestButton;				//曜日クエスト表示ボタン

	//===================================
	// ゲームシステム
	//===================================

	// 開く
	public void Open(){
		gameObject.SetActive(true);
		// This replaces any inspector value with the object tagged MyWebView, so Open must run
		// before OnClickOpenUrl.
		myWebViewManager=GameObject.FindGameObjectWithTag("MyWebView").GetComponent<MyWebViewManager>();
	}

	// ホームで表示する画像
	public IEnumerator ShowImage () {

		// プレイヤーのアイコン
		// 主人公のボディタイプに行った画像をセットする
		string imageName = "icon_player01_bodytype" + DataManager.Instance.user_Player.bodyType;
		yield return StartCoroutine( DataManager.Instance.GetSpriteOnImageFromBundle( imageName , playerImage.GetComponent<Image>()) );

		// キャラクター画像
			imageName = "fg_ryouta01";
		yield return StartCoroutine( DataManager.Instance.GetSpriteOnImageFromBundle( imageName, showCharaImage) );

		// ホームバナーの画像
		yield return StartCoroutine( DataManager.Instance.GetSpriteOnImageFromBundle( "banner_home01", showNewsButton) );		// ニュースバナー
		yield return StartCoroutine( DataManager.Instance.GetSpriteOnImageFromBundle( "banner_home02", showYoubiQuestButton) );	// ユウビバナー

		//バナーを表示する
		showNewsButton.gameObject.SetActive(true);		// ニュースバナー
		showYoubiQuestButton.gameObject.SetActive(true);	// ユウビバナー

		//チュートリアル中はホーム画面のボタンを表示しない
		if(DataManager.Instance.tutorialProgress < CSDEF.TUTORIAL_FINISHED){
			// The banners are shown first and hidden again while tutorialProgress is below the
			// finished value, so they appear only once the tutorial is done.
			showNewsButton.gameObject.SetActive(false);
			showYoubiQuestButton.gameObject.SetActive(false);
		}

		// 魔法陣の画像
		yield return StartCoroutine( DataManager.Instance.GetSpriteOnImageFromBundle("sprite_magicCircle_In", magicCircle_in) );
		yield return StartCoroutine( DataManager.Instance.GetSpriteOnImageFromBundle("sprite_magicCircle_Out", magicCircle_out) );

		// ここまで画像処理------------------------------

		// プレイヤーの属性
		int playerElementId = CSDEF.ELEMENT_ID_ALL;

		// 無属性の場合は画像を変える必要があるので、マスタ取得
		Master_Element masterElement_player = DataManager.Instance.getMaster_Element(playerElementId);

		// The frame always uses the all-element master's filename, because the element id is fixed
		// here rather than taken from the player.
		string wakuImageName = "home_TeamLeaderWaku_" + masterElement_player.filename;
		playerWakuImage.GetComponent<Image>().sprite = Resources.Load("Home/"+wakuImageName, typeof(Sprite)) as Sprite;
	
		// プレイヤーの基本的な情報を表示
		DrawPlayerInfo();

		// 行動力復活をカウントするコルーチンスタート
		StartCoroutine(CountApTime_co());

		yield return null;
	}

	// プレイヤーの基本的な情報を表示
	public void DrawPlayerInfo(){
		// The rank master for the current rank supplies the exp threshold and the AP cap; for
		// example, exp 300 of a 500 maximum shows 200 to go and sets the slider to 0.6.
		Master_Rank master_PlayerRank = DataManager.Instance.getMaster_Rank(DataManager.Instance.user_Player.playerRank);
		playerRankText.text = string.Empty + DataManager.Instance.user_Player.playerRank;			// ランク
		playerRankExpText.text = (master_PlayerRank.rankExpMax-DataManager.Instance.user_Player.playerRankExp) + "";	// 次にレベルまでの経験値
		playerApText.text = string.Empty + DataManager.Instance.user_Player.playerAp +"/"+ master_PlayerRank.apMax;				//行動力
		playerRankExpSlider.value = (float)DataManager.Instance.user_Player.playerRankExp/master_PlayerRank.rankExpMax;	// 次のランクまでの経験値をスライダーで
		// Casting one operand to float keeps the ratio fractional; for example, 45 of 60 AP gives
		// 0.75.
		playerApSlider.value = DataManager.Instance.user_Player.playerAp/(float)master_PlayerRank.apMax;				// 行動力をスライダーで
	}

	// 行動力が次に全回復するまでの時間のカウント
	private IEnumerator CountApTime_co() {

		//行動力回復までの時間を定義する----------------------
		int timeToRecoverAp1 = CSDEF.SEC_RECOVER_AP;				// ターン経過ありなしで回復時間を分けたりできる

		// 行動力の最大値
		int apMax = DataManager.Instance.getMaster_Rank(DataManager.Instance.user_Player.playerRank).apMax;

		// ここから行動力の処理
		DateTime bef_time = DateTime.UtcNow.AddSeconds(-1);		// previous loop time

		// apMax is read once when the coroutine starts, so a rank change while it runs keeps the
		// old cap.
		while(true){

			DateTime now = DateTime.UtcNow;
			// Work runs only when the clock reading changes; bef_time starts one second back, so
			// the first pass always runs.
			if (now != bef_time) {

				bef_time = now;

				// 行動力が回復するタイミングのとき
				DateTime nearRest = DataManager.Instance.user_Player.nearRestApTime;
				if (now >= nearRest) {
					// 差分時間を取ってくる（秒）
					long overSec = (long)(now - nearRest).TotalSeconds;
					// The count is one point for reaching nearRest plus one for each full interval
					// after it. For example, with a 300-second interval and 650 seconds overdue,
					// integer division gives 2, so 3 points are added, and 650 % 300 = 50 leaves
					// 250 seconds until the next point. Because overSec is never negative, the
					// next wait falls between 1 second and the full interval.
					int addAp = Mathf.FloorToInt(overSec / timeToRecoverAp1) + 1;  // number of items added

					// next recover
					long nextRecoverSeconds = timeToRecoverAp1 - overSec % timeToRecoverAp1;
					if (nextRecoverSeconds <= 0) {
						nextRecoverSeconds = timeToRecoverAp1;
					}

					// 行動力が最大値に達してるときは回復しない
					if (DataManager.Instance.user_Player.playerAp < apMax) {
						// 得た数だけ行動力を増やす
						DataManager.Instance.user_Player.playerAp+=addAp;				// プレイヤーの行動力に足しこむ
						
						// 行動力が最大値を超えてる場合は、最大値に切り捨て
						if (DataManager.Instance.user_Player.playerAp > apMax) {
							// If the addition overshoots, AP is cut back to apMax; for example, 58
							// plus 3 with a cap of 60 becomes 60.
							DataManager.Instance.user_Player.playerAp = apMax;
						}
					}

					// 次のAPが回復する時間
					nearRest = now.AddSeconds(nextRecoverSeconds);
					// nearRest moves forward even when AP is already full, so the stored time
					// keeps pace with the clock.
					DataManager.Instance.user_Player.nearRestApTime = nearRest;
					
					// 行動力表示を更新する
					DrawPlayerInfo();
				}
				// 現在時刻を取得し、表示時間をを「分：秒」でセット
				if(DataManager.Instance.user_Player.playerAp >= apMax){
					// At or above the cap no countdown is shown.
					playerApTimeText.text = "0:00";
				}else{
					// The whole seconds left until nearRest are formatted as m:ss; for example,
					// 250 seconds shows 4:10.
					int nextSec = Mathf.Abs( (int)(nearRest - now).TotalSeconds );
					int min = Mathf.FloorToInt(nextSec / 60);
					int sec = nextSec % 60;
					playerApTimeText.text = string.Format("{0}:{1:00}", min, sec);
				}
			}
			
			// 0.1秒ごとに更新
			yield return new WaitForSeconds(0.1f);
		}
	}

	//====================
	// ボタン
	//====================

	// URLを開く
	public void OnClickOpenUrl(string openUrl){
		// The URL is passed straight to the web view manager found in Open.
		myWebViewManager.ClickOnWebOpen(openUrl);
	}

	// ユビーバナーのクリック時の処理
	public void OnClickOpenYoubi(){
		// The weekday banner reuses the stage select's region handler with the fixed weekday
		// region id.
		stageSelectManager.OnClickRegionButton(CSDEF.REGION_YOUBI);
	}

	//===================================
	// 終了
	//===================================
	
	// 閉じる
	public void Close(){
		gameObject.SetActive(false);
	}
}
