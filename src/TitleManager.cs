/*
 * Drives the title screen: it shows the logo and background, then on a tap logs in and sends the
 * player on. Without an account it reveals the post-load buttons. With an account it loads user
 * data and asks the server whether a battle was left reserved, keeping the quest, party and friend
 * ids in fields. The continue path restarts that battle, the cancel path gives it up, and
 * otherwise GotoNextScene picks a scene from tutorial progress.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using P31RestKit;
using System.Security.Cryptography;
using CodeStage.AntiCheat.ObscuredTypes;

public class TitleManager : MonoBehaviour {

	private MyWebViewManager myWebViewManager;
	public Image titleLogoImage;
	public Image bgImage;
	public PlayerSelectManager playerSelect;
	public TransferAccountManager transferAccountManager;
	public GameObject buttonAfterLoad;
	public GameObject buttonAfterDisagreeTermsOfUse;
	public GameObject quickStartButton;
	public GameObject resetBundleButton;
	public GameObject continueBattleObject;

	/// <summary>
	/// The reserve-check callback fills these, and the continue and cancel coroutines read them.
	/// They only hold real ids after that check has reported a battle.
	/// </summary>
	private int		reserveQuestId;
	private int		reservePartyNumber;
	private int		reserveFriendId;
	private bool	isDecidedContinuingBattle;

	void Awake ()
	{
		// The scene needs an object tagged MyWebView; OnClickOpenUrl hands links to it.
		myWebViewManager = GameObject.FindGameObjectWithTag("MyWebView").GetComponent<MyWebViewManager>();
		if(!DataManager.Instance.enableDevelopTest)
		{
			quickStartButton.SetActive(false);
			resetBundleButton.SetActive(false);
		}
	}

	/// <summary>
	/// タイトル画面を開く
	public void Open()
	{
		gameObject.SetActive(true);

		StartCoroutine(ShowImage());
	}

	public IEnumerator ShowImage()
	{

		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(
			"sprite_titlelogo",
			titleLogoImage
		));

		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(
			"sprite_bg_title",
			bgImage
		));
		BGMManager.Instance.PlaySE("se_gamestart");

		DataManager.Instance.ShowNowDownloadingObjects(false, string.Empty);
		yield return null;
	}

	/// <summary>
	/// タイトル画面を閉じる
	/// <summary>
	public void Close()
	{
		gameObject.SetActive(false);
	}
	private void OnCompleteClose()
	{
		gameObject.SetActive(false);
	}
	/// <summary>
	/// ボタンのイベント
	/// <summary>

	// タイトルレイヤークリック
	public void OnClickStage()
	{
		StartCoroutine(AfterTitleClick());
	}

	IEnumerator AfterTitleClick()
	{
		// This and OnClickQuickStart both reset DataManager before logging in, but only this one
		// waits for the whole flow.
		DataManager.Instance.InitializeData();
		yield return StartCoroutine(Coroutine_OnClickQuickStart());
	}

	// アカウント引継ぎクリック
	public void OnClickButtonToTransferAccount() {
		transferAccountManager.Open();
	}

	// ロード後のボタンクリック
	public void OnClickButton()
	{
		StartCoroutine("AfterLoadClick");
	}


	// ロードしたＢＧＭで戦況を開く
	IEnumerator AfterLoadClick() {
		playerSelect.Open(); // プレイヤーが存在する場合は戦況へ
		DataManager.Instance.ShowDownloadAllBundlesObjects();
		Close();
		yield return null;
	}
	public void OnClickOpenDisagreeTermsOfUse() {
		buttonAfterDisagreeTermsOfUse.SetActive(true);
	}
	public void OnClickCloseDisagreeTermsOfUse() {
		buttonAfterDisagreeTermsOfUse.SetActive(false);
	}
	// アセットバンドルのリセットをかける
	public void OnClickResetAssetBundles() {
		// The result of each delete only affects logging; the scene is reloaded whether or not
		// anything was removed.
		if(Caching.CleanCache())
		{
			Debug.Log("Cacheを消去しました。");
		}
		if(HousamoAPI.DeleteAuthKey())
		{
			Debug.Log("AuthKeyを消去しました。");
		}

		BGMManager.Instance.Stop();
		Destroy(DataManager.Instance.gameObject);
		SceneManager.LoadScene("Title");
	}
	public void OnClickOpenUrl(string openUrl)
	{
		myWebViewManager.ClickOnWebOpen(openUrl);
	}
	public void OnClickQuickStart()
	{
		DataManager.Instance.InitializeData();
		StartCoroutine(Coroutine_OnClickQuickStart());
	}
	public IEnumerator Coroutine_OnClickQuickStart()
	{
		yield return StartCoroutine(DataManager.Instance.GetAccountLogin());

		if(DataManager.Instance.hasAccount)
		{
			yield return StartCoroutine(DataManager.Instance.GetUserData());

			// The success callback sets this. A null or false result leaves it false, and only a
			// true result also stores the reserved ids.
			bool	haveStoppedBattle = false;
			DataManager.Instance.AddCallAPI(
				HousamoAPIFactory
					.GetBattleReserveCheck()
					.setFuncSuccess ((json) => {
						if(json["result"] == null)
						{
							haveStoppedBattle = false;
						}
						else if(json["result"].AsBool)
						{
							haveStoppedBattle = true;
							reserveQuestId = json["questId"].AsInt;
							reservePartyNumber = json["partyNumber"].AsInt;
							reserveFriendId = json["friendId"].AsInt;
						}
						return true;
					})
			);
			// Waits for the check to finish so that haveStoppedBattle is final before the branch.
			yield return DataManager.Instance.APICall();

			if(haveStoppedBattle)
			{
				continueBattleObject.SetActive(true);
			}
			else
			{
				yield return StartCoroutine(GotoNextScene());
			}
		}
		else
		{
			Debug.Log("buttonAfterLoad active");
			buttonAfterLoad.SetActive(true);
		}
	}

	public IEnumerator GotoNextScene()
	{
		// At progress 0 it first posts progress 1 and then starts the same battle as at 1: quest
		// 10001, team 1, no support. PostBattleStart is retried every 5 seconds until
		// user_Quest.isReady, and then Adv loads. Every other value loads Home.
		switch (DataManager.Instance.tutorialProgress) {
			case 0:
				yield return StartCoroutine (DataManager.Instance.PostSetTutorialProgress (1));
				User_QuestSelect questSelect = DataManager.Instance.user_QuestSelect;
				questSelect.Init ();
				questSelect.questId = 10001;
				questSelect.teamId = 1;
				questSelect.supportId = 0;
				DataManager.Instance.getQuest (questSelect.questId);
				DataManager.Instance.user_Quest.isReady = false;
				do {
					yield return StartCoroutine (DataManager.Instance.PostBattleStart (
						questSelect.questId, questSelect.teamId, questSelect.supportId
					));
					if (!DataManager.Instance.user_Quest.isReady) {
						yield return new WaitForSeconds (5);
					}
				} while (!DataManager.Instance.user_Quest.isReady);
				SceneManager.LoadScene ("Adv");
				break;
			case 1:
				questSelect = DataManager.Instance.user_QuestSelect;
				questSelect.Init ();
				questSelect.questId = 10001;
				questSelect.teamId = 1;
				questSelect.supportId = 0;
				DataManager.Instance.getQuest (questSelect.questId);
				DataManager.Instance.user_Quest.isReady = false;
				do {
					yield return StartCoroutine (DataManager.Instance.PostBattleStart (
						questSelect.questId, questSelect.teamId, questSelect.supportId
					));
					if (!DataManager.Instance.user_Quest.isReady) {
						yield return new WaitForSeconds (5);
					}
				} while (!DataManager.Instance.user_Quest.isReady);
				SceneManager.LoadScene ("Adv");
				break;
			case 2:
				SceneManager.LoadScene ("Home");
				break;
			case 3:
				SceneManager.LoadScene ("Home");
				break;
			case 4:
				SceneManager.LoadScene ("Home");
				break;
			case 5:
				SceneManager.LoadScene ("Home");
				break;
			case 6:
				SceneManager.LoadScene ("Home");
				break;
			case 7:
				SceneManager.LoadScene ("Home");
				break;
			case 8:
				SceneManager.LoadScene ("Home");
				break;
			default:
				SceneManager.LoadScene ("Home");
				break;
		}
	}

	public void OnClickContinueBattle()
	{
		StartCoroutine(Co_ContinueBattle());
	}
	public IEnumerator Co_ContinueBattle()
	{
		// Rebuilds the quest selection from the saved reserve ids and reloads user data. It then
		// runs the same retry loop as GotoNextScene but ends in the Battle scene.
		User_QuestSelect questSelect = DataManager.Instance.user_QuestSelect;
		questSelect.Init();
		questSelect.questId = reserveQuestId;
		questSelect.teamId = reservePartyNumber;
		questSelect.supportId = reserveFriendId;

		yield return StartCoroutine(DataManager.Instance.GetUserData());

		DataManager.Instance.getQuest(questSelect.questId);
		DataManager.Instance.user_Quest.isReady = false;
		do {
			yield return StartCoroutine(
				DataManager.Instance.PostBattleStart(
					questSelect.questId,
					questSelect.teamId,
					questSelect.supportId
				)
			);
			if(!DataManager.Instance.user_Quest.isReady)
			{
				yield return new WaitForSeconds(5);
			}
		} while(!DataManager.Instance.user_Quest.isReady);
		SceneManager.LoadScene("Battle");
	}
	public void OnClickCancelContinueBattle()
	{
		StartCoroutine(Co_CancelContinueBattle());
	}
	public IEnumerator Co_CancelContinueBattle()
	{
		// Gives up the reserved quest and, once the call returns, goes on as if no battle were
		// waiting.
		DataManager.Instance.AddCallAPI(
			HousamoAPIFactory
				.PostBattleGiveup(reserveQuestId)
		);
		yield return StartCoroutine(DataManager.Instance.APICall());
		isDecidedContinuingBattle = true;
		StartCoroutine(GotoNextScene());
	}
}
