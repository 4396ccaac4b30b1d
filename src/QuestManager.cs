/*
 * Drives the quest confirmation screen. Open writes warning text and shows or hides the start
 * button from quest and player data held in DataManager. A coroutine then loads the background and
 * opens the team view, and sets isCompleted when both are done. Switching teams waits on
 * isCompleted before changing currentPartyId and reopening the team view. Starting and closing
 * both check the team's total cost against the rank limit and save a changed team first. Starting
 * then posts the battle start and loads a scene; closing destroys tagged buttons and returns to
 * the quest list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class QuestManager : MonoBehaviour {
	// Fields
	public QuestListManager questListManager;
	/// <summary>
	/// Besides showing members, it displays the cost error and saves a changed team before a start
	/// or close.
	/// </summary>
	public TeamManager teamManager;		// ReadOnlyチームメンバー表示
	public Text questText;
	public Button questStartButton;
	public Image bgImage;

	public GameObject cardButtonPrefab;
	public GameObject questButtonPrefab;

	// catchedObject
	private GameObject[] clone;
	private string[] imageName;			// 画像名


	private GameObject[] cardSimpleInfoClone;

	/// <summary>
	/// Open clears this and ShowImage sets it at its end, so a team switch waits until the screen
	/// has finished loading.
	/// </summary>
	private bool isCompleted;			// 通信物の処理が終わったかどうか
	private bool isViewSkip;

	// Methodds
	/**********
	 * 表示系
	 **********/
	// Openで必要なオブジェクトを生成して表示。
	public void Open(int questId, int supportPlayerId){
		Debug.Log("DataManager.Instance.getCurrentUser_Team().cardId[3]: " + DataManager.Instance.getCurrentUser_Team().cardId[3] + "！！！！！！！！！！！！！！！！！！！！！！！！！！！！！！！！！！！！！！！！！！！！！！");
		// The indicator stays up until ShowImage hides it after the background and team view are
		// ready.
		DataManager.Instance.ShowNowDownloadingObjects(true, string.Empty);
		this.gameObject.SetActive(true);

		isCompleted = false;						// 通信オブジェクトのcompletedをチェックするbool型
		DataManager.Instance.ShowItemAlertObjects();

		// クエストの下の方に出る注意文
		questText.text = string.Empty;
		// Warnings are appended rather than assigned, so both warnings can appear together.
		if(DataManager.Instance.user_Quest.label.Contains("love")    // すなわち、特別ストーリーで、
		   && DataManager.Instance.getMaster_Card(DataManager.Instance.getCurrentUser_Team().cardId[1]).charaId	// チームリーダーのキャラクタIDが、
		   == DataManager.Instance.user_Quest.charaId)									// 問題のクエストの対象キャラに等しい場合
		{
			questText.text += "注意！チームリーダーと対象キャラが同一です。\n";
		}
		// Example: apCost 10 with playerAp 9 hides the button, while apCost 10 with playerAp 10
		// still allows a start.
		if(DataManager.Instance.user_Quest.apCost > DataManager.Instance.user_Player.playerAp){	// 必要APが足りない場合
			questText.text += "スタミナが足りないので、クエストを開始出来ません。\n";
			questStartButton.gameObject.SetActive(false);
		}else{
			questStartButton.gameObject.SetActive(true);
		}

		// The coroutine finishes after Open returns, so isCompleted stays false for at least that
		// long.
		StartCoroutine(ShowImage());
	}

	// 画像の読み込んで表示する
	private IEnumerator ShowImage(){
		// The background loads first, then the team view, and only after both is the loading flag
		// set.
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_system", bgImage));

		yield return ShowTeamInfo();

		DataManager.Instance.ShowNowDownloadingObjects(false, string.Empty);
		isCompleted = true;

		yield return null;
	}

	// 上の方に出る「メインストーリー」ボタンを表示する。
	private IEnumerator ShowQuestInfo(){
		GameObject questClone = UnityEngine.Object.Instantiate(questButtonPrefab, new Vector3(200.0f, 245.0f, 0), Quaternion.identity);			// ボタンを生成
		questClone.transform.SetParent(this.transform, false);																		// 親子関係
		// QuestImage
		questClone.GetComponent<Image>().sprite = Resources.Load("Quests/questList_main", typeof(Sprite)) as Sprite;	// リソースをとってきて、セット
		// quest名Text
		questClone.transform.FindChild("QuestNameText").GetComponent<Text>().text = DataManager.Instance.user_Quest.name;	
		// questのスポット名
		questClone.transform.FindChild("QuestSpotNameText").GetComponent<Text>().text = DataManager.Instance.user_Quest.spotName;	
		// questのコスト名
		questClone.transform.FindChild("QuestApCostText").GetComponent<Text>().text = "" + DataManager.Instance.user_Quest.apCost;	
		// リーダーのアイコン
		string icon_imageName = "icon_" + DataManager.Instance.getMaster_Chara(DataManager.Instance.user_Quest.charaId).filename + "01";
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(icon_imageName, questClone.transform.FindChild("QuestIconMaskImage/QuestIconImage").GetComponent<Image>()));
			
		yield return null;
	}



	// チーム情報を表示する
	private IEnumerator ShowTeamInfo(){
		// The mode string is stored in DataManager before the team view is opened.
		DataManager.Instance.currentSelectMode = "BeforeQuest";
		teamManager.Open();
		yield return null;
	}


	// クエスト画面を閉じる
	public void Close(){
		// iconボタン破棄
		GameObject[] iconObject = GameObject.FindGameObjectsWithTag("IconButton");				// オブジェクトを入れる	
		// The tag search covers the whole scene, not just children of this screen.
		foreach (GameObject iconBtn in iconObject) {										// 配列を回してみて
			Destroy(iconBtn);																// 本体を破壊する
		}

		// カードボタン破棄
		GameObject[] cardObject = GameObject.FindGameObjectsWithTag("CardButton");				// オブジェクトを入れる	
		foreach (GameObject cardBtn in cardObject) {										// 配列を回してみて
			Destroy(cardBtn);																// 本体を破壊する
		}

		// questボタン破棄
		GameObject[] questObject = GameObject.FindGameObjectsWithTag("QuestButton");				// オブジェクトを入れる	
		foreach (GameObject questBtn in questObject) {										// 配列を回してみて
			Destroy(questBtn);																// 本体を破壊する
		}

		gameObject.SetActive(false);
		// Returns to the quest list for the region of the quest that was shown.
		questListManager.Open(DataManager.Instance.user_Quest.regionId); // questsのリスト、つまりエリアを指す
	}

	/**********
	 * ボタン確認
	 **********/

	public void OnClickTeamNChange(int teamNChangeN) {	// チーム切り替えボタン
		StartCoroutine(OnClickTeamNChange_co(teamNChangeN));
	}

	// 前後のチームに切り替えて表示し直す
	private IEnumerator OnClickTeamNChange_co(int teamNChangeN) {	// teamNChangeNは-1か+1
		isViewSkip = true;
		// Polls once per end of frame until Open's loading coroutine sets isCompleted.
		while (!isCompleted){
			yield return new WaitForEndOfFrame();
		}

		// Keeps the party number between 1 and user_Team.Length. For example, with Length 6
		// and party 6, +1 stays at 6; with party 1, -1 stays at 1.
		int setTeamN = Mathf.Min(Mathf.Max(DataManager.Instance.currentPartyId + teamNChangeN, 1), DataManager.Instance.user_Team.Length);	// 前　後　スイッチ
		Debug.Log("setTeamN " + setTeamN + " : " + DataManager.Instance.currentPartyId);
		// When clamping leaves the number unchanged, for example -1 on party 1, nothing is
		// reloaded.
		if (setTeamN != DataManager.Instance.currentPartyId) {	// チーム番号が変わる場合
			DataManager.Instance.currentPartyId = setTeamN;		// そのチーム番号になる。
			// After a party change, the support player is reapplied from the player's
			// currentSupportID before the team view is rebuilt.
			DataManager.Instance.setSupportPlayer(DataManager.Instance.user_Player.currentSupportID);	// サポーターもついてくる。
			yield return ShowTeamInfo();		// はじめから設定し直し
		}
	}

	/* startボタンが押された時。出撃ではない。 */
	public void OnClickQuestStart() {
		// getTeamTotalCost takes a zero-based index, so party 1 is checked as team 0. A total
		// above the rank's costMax shows the error and starts nothing.
		if (DataManager.Instance.getTeamTotalCost(DataManager.Instance.currentPartyId - 1) > DataManager.Instance.getMaster_Rank(DataManager.Instance.user_Player.playerRank).costMax){
			teamManager.SetActiveErrorObject(true);	// errorを表示させます
			return;
		}
		DataManager.Instance.afterBattleFlag = false;
		StartCoroutine (OnClickQuestStart_co());
	}

	/* ↑で呼ばれる */
	private IEnumerator OnClickQuestStart_co() {
		// チームに変更がある場合、クエスト開始の直前にセーブする
		User_Team beforeTeam = DataManager.Instance.getCurrentUser_Team();	// 返すだけ・・・DataManager.Instance.user_Team[(currentPartyId - 1)]（のリファレンス）だ。
		// The save finishes before the start request is sent.
		if (beforeTeam.isChanged == true){
			yield return StartCoroutine(teamManager.saveTeamInfo(beforeTeam));
		}

		// teamId stores the one-based party number, unlike the zero-based index used in the cost
		// check.
		DataManager.Instance.user_QuestSelect.teamId = DataManager.Instance.currentPartyId;
		yield return StartCoroutine(Connect_QuestStart());
		// If the post leaves the quest not ready, the screen stays as it is and the BGM keeps
		// playing.
		if (!DataManager.Instance.user_Quest.isReady){ 									// 準備されきってなかったら
			Debug.LogError("USER_QUEST READY IS FALSE!!!");	
			yield break;
		}
		BGMManager.Instance.Stop();

		// Labels are matched by substring: "main" or "love" goes to the Adv scene, and any other
		// label goes to Battle.
		if(DataManager.Instance.user_Quest.label.Contains("main") || DataManager.Instance.user_Quest.label.Contains("love")){
			SceneManager.LoadScene("Adv");	// アドベンチャーシーンにシーンチェンジする
		}else{
			SceneManager.LoadScene("Battle");	// バトルシーンにシーンチェンジする
		}
	}

	// OnClickQuestStart_coで呼ばれる
	public IEnumerator Connect_QuestStart(){
		User_QuestSelect userQuestSelect = DataManager.Instance.user_QuestSelect;
		// Sends the questId, teamId and supportId held in user_QuestSelect; teamId was set just
		// before this call.
		yield return StartCoroutine(DataManager.Instance.PostBattleStart(userQuestSelect.questId, userQuestSelect.teamId, userQuestSelect.supportId));
		yield return null;
	}

	/// <summary>
	/// The cost check matches OnClickQuestStart, so an over-cost team can neither start nor leave
	/// this screen.
	/// </summary>
	public void OnClickClose() {
		// コストが上限を超えている場合は閉じない
		if (DataManager.Instance.getTeamTotalCost(DataManager.Instance.currentPartyId - 1) > DataManager.Instance.getMaster_Rank(DataManager.Instance.user_Player.playerRank).costMax){
			teamManager.SetActiveErrorObject(true);	// errorを表示させます
			return;
		}

		//　閉じる
		StartCoroutine (Co_OnClickClose());
	}

	private IEnumerator Co_OnClickClose(){
		// チームに変更がある場合、閉じる前にセーブする
		User_Team beforeTeam = DataManager.Instance.getCurrentUser_Team();	// 返すだけ・・・DataManager.Instance.user_Team[(currentPartyId - 1)]（のリファレンス）だ。
		if (beforeTeam.isChanged == true){
			yield return StartCoroutine(teamManager.saveTeamInfo(beforeTeam));
		}

		// The team view closes first, then Close destroys the tagged buttons and reopens the quest
		// list.
		teamManager.Close();
		Close();
	}
}
