/*
 * Runs a three-tab friend screen (friend list, incoming requests and player search) as a Unity
 * component. Open shows the downloading indicator and goes to the tab held in openType; each tab
 * handler sets openType, removes old rows, switches panels and highlights its button. The list and
 * request tabs load data through DataManager, build one supportBtnPrefab row per entry, and record
 * each row in clones so ShowImage can load its icons. Actions such as sending, rejecting or
 * leaving queue an API call, run DataManager.APICall, drop the cached friend and request data, and
 * often Close then Open to rebuild the current tab.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class FriendManager : MonoBehaviour
{
		/// <summary>
		/// Background image that ShowImage fills with the "sprite_bg_system" bundle sprite each
		/// time a list is shown.
		/// </summary>
		public Image bgImage;

		/// <summary>
		/// Screen reopened by OnClickBack after this one closes.
		/// </summary>
		public StageSelectManager stage;
		public GameObject friendListStage;
		public GameObject friendSearchStage;
		public GameObject friendApprovalStage;
		public GameObject friendListBtn;
		public GameObject friendSearchBtn;
		public GameObject friendApprovalBtn;
		public GameObject supportBtnPrefab;
		/// <summary>
		/// Parent for rows built by the friend list and request tabs; search results go under
		/// FriendSearchResults instead.
		/// </summary>
		public GameObject scrollRect;

		public GameObject friendDeleteConfirmResults;
		public GameObject FriendSearchResults;
		public Text FriendSearchResultsText;
		public Text friendSearchPlayerIdText;
		public InputField FriendSearchMyPlayerId;
		public GameObject confirmApprovalObject;
		public Text confirmApprovalText;

		/// <summary>
		/// Player id carried from OnClickFriendDeleteOK to OnClickFriendDeleteConfirmOK, so the
		/// confirm handler must run after the prompt handler has stored the id; the approve and
		/// reject handlers also overwrite it.
		/// </summary>
		private int targetPlayerId = 0;
		/// <summary>
		/// Survives Close, so Close followed by Open rebuilds whichever tab was last shown; its
		/// default value is FRIEND_LIST, the first enum member.
		/// </summary>
		private OPEN_TYPE openType;
		/// <summary>
		/// Rows built by this component, paired with their icon sprite names; FlushGameObjects
		/// destroys and empties them and ShowImage loads icons for them.
		/// </summary>
		private List<ImageGameObject> clones  = new List<ImageGameObject>();

		public void Open ()
		{
				// The indicator turned on here is turned off by ShowImage for the list tabs and by
				// OnClickFriendSearch for the search tab.
				DataManager.Instance.ShowNowDownloadingObjects (true, string.Empty);
				this.gameObject.SetActive (true);

				switch (openType) {
				case OPEN_TYPE.FRIEND_LIST:
						OnClickFriendList ();
						break;
				case OPEN_TYPE.REQUEST_LIST:
						OnClickFriendApproval ();
						break;
				case OPEN_TYPE.PLAYER_SEARCH:
						OnClickFriendSearch ();
						break;
				default:
						OnClickFriendList ();
						break;
				}
		}

		/// <summary>
		/// フレンドマネージャー自身をクローズする
		/// </summary>
		public void Close ()
		{
				friendListStage.SetActive (false);
				friendSearchStage.SetActive (false);
				friendApprovalStage.SetActive (false);

				this.gameObject.SetActive (false);
		}

		/// <summary>
		/// 戻るボタンのクリック時の処理
		/// </summary>
		public void OnClickBack ()
		{
				// Drops the cached friend and request dictionaries before returning to the stage
				// screen.
				DataManager.Instance.user_FriendPlayer = null;
				DataManager.Instance.user_FriendRequest = null;
				this.Close ();
				this.stage.Open ();
		}

		/// <summary>
		/// フレンドリストボタンの処理→フレンドリストの表示
		/// </summary>
		public void OnClickFriendList ()
		{
				openType = OPEN_TYPE.FRIEND_LIST;
				// Removes tagged rows left by the previous tab before the new one is built.
				DestroyItem ();
				friendListStage.SetActive (true);
				friendSearchStage.SetActive (false);
				friendApprovalStage.SetActive (false);
				// The selected tab's button is tinted yellow and the other two white; the other
				// tab handlers follow the same pattern.
				friendListBtn.GetComponent<Image> ().color = Color.yellow;
				friendSearchBtn.GetComponent<Image> ().color = Color.white;
				friendApprovalBtn.GetComponent<Image> ().color = Color.white;
				StartCoroutine (ShowFriendList ());
		}

		/// <summary>
		/// 戦友申請ボタンの処理→申請一覧の表示
		/// </summary>
		public void OnClickFriendApproval ()
		{
				openType = OPEN_TYPE.REQUEST_LIST;
				DestroyItem ();
				friendListStage.SetActive (false);
				friendSearchStage.SetActive (false);
				friendApprovalStage.SetActive (true);
				friendListBtn.GetComponent<Image> ().color = Color.white;
				friendSearchBtn.GetComponent<Image> ().color = Color.white;
				friendApprovalBtn.GetComponent<Image> ().color = Color.yellow;
				StartCoroutine (ShowFriendRequest ());
		}

		/// <summary>
		/// フレンド検索ボタンが押された時の処理→画面の表示(自分のプレイヤーIDを入れる)
		/// </summary>
		public void OnClickFriendSearch ()
		{
				openType = OPEN_TYPE.PLAYER_SEARCH;
				DestroyItem ();
				friendListStage.SetActive (false);
				friendApprovalStage.SetActive (false);
				friendSearchStage.SetActive (true);
				friendListBtn.GetComponent<Image> ().color = Color.white;
				friendSearchBtn.GetComponent<Image> ().color = Color.yellow;
				friendApprovalBtn.GetComponent<Image> ().color = Color.white;
				// Shows the player's own id grouped in threes, for example 123456789 becomes
				// "123,456,789".
				FriendSearchMyPlayerId.text = ParseCombineString (DataManager.Instance.user_Player.playerId.ToString (), ",", 3);	// 自分のプレイヤーIDを入れる
				// The search tab loads nothing on open, so the indicator started by Open is hidden
				// here directly.
				DataManager.Instance.ShowNowDownloadingObjects (false, string.Empty);
		}

		/// <summary>
		/// Cuts inStr into pieces of parseLength characters from the left and joins them with
		/// addStr. For "123456789" with length 3 the loop adds "123", "456" and "789", and the
		/// result is "123,456,789".
		/// </summary>
		private string ParseCombineString (string inStr, string addStr, int parseLength)
		{
				List<string> outList = new List<string> ();
				// Each pass takes the next parseLength characters, then drops them from inStr
				// until nothing is left.
				for (; inStr.Length > 0; inStr = inStr.Substring (parseLength)) {
						outList.Add (inStr.Substring (0, parseLength));
				}
				return string.Join (addStr, outList.ToArray ());
		}

		/// <summary>
		/// ユーザー検索ボタンが押された時の処理→プレイヤーIDを元に、プレイヤー情報を取得して表示。申請が出来るようになる。
		/// </summary>
		public void OnClickFriendSearchExecute ()
		{
				Debug.Log ("OnClickFriendSearchExecuteを実行");
				StartCoroutine (PlayerSearch_Coroutine ());
		}

		/// <summary>
		/// ユーザー検索の実行
		/// </summary>
		/// <returns>The search_ coroutine.</returns>
		private IEnumerator PlayerSearch_Coroutine ()
		{
				//ダウンロードイメージ削除
				this.FlushGameObjects ();

				//フレンドリストとフレンド申請リストを先に取っておく(フレンドか否かを携帯情報から取るため)→コールバック追加
				yield return DataManager.Instance.InitUser_FriendPlayer ();
				// Both lists are loaded before the search so getIsFriend and the request lookup in
				// the success callback see current data.
				yield return DataManager.Instance.InitUser_FriendRequest ();

				bool searchResult = false;
				bool isReceiveRequest = false;
				int targetId = 0;
				User_SupportPlayer searchPlayer = new User_SupportPlayer ();
				// Strips the grouping commas, so pasting "123,456,789" parses as 123456789.
				string searchText = friendSearchPlayerIdText.text.Replace (",", string.Empty);	//カンマがあった場合は削除
				// Only a number strictly between 100000000 and 999999999 that is not the player's
				// own id is searched; anything else goes straight to the not-found message.
				if (int.TryParse (searchText, out targetId) && targetId > 100000000 && targetId < 999999999 && targetId != DataManager.Instance.user_Player.playerId) {
						Debug.Log ("targetPlayerId=" + targetId + "の検索実行");

						//ユーザーステータスを確認
						DataManager.Instance.AddCallAPI (HousamoAPIFactory.GetUserStatus (targetId).setFuncError ((www, errorCode, errorMsg) => {
								// A failed request leaves searchResult false, so the not-found
								// message is shown.
								Debug.LogError ("ERROR!! " + errorCode.ToString () + " : " + errorMsg);
								searchResult = false;		// 検索結果イマイチ
								return true;
						}).setFuncSuccess ((json) => {
								//戻るがfalseの時も終了
								if (json ["result"] != null && !json ["result"].AsBool) {
										searchResult = false;
										Debug.LogError ("JSON ERROR!! " + json ["errorMessage"].Value);
										return true;
								}

								// A playerId of 0 in the reply is treated as no such player.
								if (json ["playerId"].AsInt == 0) {
										searchResult = false;		// 検索結果イマイチ
										return true;
								}
								// From here the reply is copied into searchPlayer, which the code
								// after APICall reads to build the result row.
								searchResult = true;		// 検索結果OK

								searchPlayer.playerId = json ["playerId"].AsInt;
								searchPlayer.playerRank = json ["rank"].AsInt;
								searchPlayer.playerBodyType = json ["bodyType"].AsInt;
								searchPlayer.playerVoiceId = json ["voiceId"].AsInt;
								searchPlayer.playerName = json ["playerName"].Value;
								searchPlayer.leaderCardId = json ["leaderCard"].AsInt;
								searchPlayer.leaderCardLv = json ["leaderCardLv"].AsInt;
								searchPlayer.leaderCardSkillLv = json ["leaderSkillLv"].AsInt;
								searchPlayer.leaderCardWeaponLv = json ["leaderWeaponLv"].AsInt;
								searchPlayer.lastLoginTime = json ["lastLoginAt"].AsInt;

								// フレンドリストとフレンド申請リストからどのステータスにあるか取得  ※自分はフレンドでは無い&申請してない と初期化
								searchPlayer.isFriend = DataManager.Instance.getIsFriend (searchPlayer.playerId);
								if (!searchPlayer.isFriend) {	//フレンドでは無かった場合はリクエストが来ているか確認
										isReceiveRequest = DataManager.Instance.user_FriendRequest.ContainsKey (searchPlayer.playerId);
								}
								return true;
						}));

						// Runs the queued status call; the callbacks above have set searchResult
						// and searchPlayer by the time this returns.
						yield return DataManager.Instance.APICall ();

						if (searchResult) {
								FriendSearchResultsText.text = "ユーザーが見つかりました。";
								this.FlushGameObjects ();

								//生成したUIパーツにデータを登録
								GameObject clone = Instantiate (supportBtnPrefab, new Vector3 (0, 100, 0), Quaternion.identity);
								string imageName = "icon_" + DataManager.Instance.getMaster_Card (searchPlayer.leaderCardId).filename;
								Master_Card leaderCard = DataManager.Instance.getMaster_Card (searchPlayer.leaderCardId);

								// UI情報更新
								clone.transform.FindChild ("SupporPlayerNameText").GetComponent<Text> ().text = searchPlayer.playerName;	// プレイヤー名
								clone.transform.FindChild ("SupportPlayerRankText").GetComponent<Text> ().text = "Rank " + searchPlayer.playerRank;	// プレイヤーランク
								// Friends are labelled "戦友", everyone else "戦友申込".
								if (searchPlayer.isFriend) {	//　フレンドステータス
										clone.transform.FindChild ("SupportTypeText").GetComponent<Text> ().text = "戦友";
								} else {
										clone.transform.FindChild ("SupportTypeText").GetComponent<Text> ().text = "戦友申込";
								}
								clone.transform.FindChild ("SupportLvText").GetComponent<Text> ().text = "" + searchPlayer.leaderCardLv;	// LEADERカードLv
								clone.transform.FindChild ("SupportLastPlayTimeWakuImage/SupportLastPlayTimeWakuText").GetComponent<Text> ().text = "最終ログイン" + User_SupportPlayer.CalcLastLoginString (searchPlayer.lastLoginTime);	// 最終プレイ時間
								clone.transform.FindChild ("SupportFriendPointWakuImage").gameObject.SetActive (false);		// フレンドポイントは非表示
								clone.transform.FindChild ("SupportActionButton").gameObject.SetActive (true);		// アクションは表示
								clone.transform.FindChild ("SupportCancelButton").gameObject.SetActive (false);		// キャンセルボタンは非表示(承認された時にCANCELになる、否認の時はSUCCESS)
								clone.transform.FindChild ("SupportLockButton").gameObject.SetActive (false);		// ロックは非表示
								clone.transform.FindChild ("SupportActionButton/SupportActionButtonText").GetComponent<Text> ().text = "申請";	// ボタンテキスト
								int weaponId = leaderCard.weaponId;
								string weaponImageName = "icon_weapon_" + DataManager.Instance.master_Weapon [weaponId].filename;
								clone.transform.FindChild ("SupportWeaponTypeImage").GetComponent<Image> ().sprite = Resources.Load ("Icons/Weapon/" + weaponImageName, typeof(Sprite)) as Sprite;	// リーダーカードの武器
								int elementId = leaderCard.elementId;
								clone.transform.FindChild ("SupportElementWakuImage").GetComponent<Image> ().sprite = Resources.Load ("Icons/Element/icon_element_" + DataManager.Instance.getMaster_Element (elementId).filename, typeof(Sprite)) as Sprite;
								// The row is placed in the search results panel, not in
								// scrollRect.
								clone.transform.SetParent (FriendSearchResults.transform, false);

								//フレンドでは無い場合だけ表示させる
								if (!searchPlayer.isFriend) {
										// フレンド申請承認OKイベント
										int playerId = searchPlayer.playerId;
										// Binds the found id to the button, so pressing "申請" sends
										// a friend request to that player.
										clone.transform.FindChild ("SupportActionButton").gameObject.GetComponent<Button> ().onClick.AddListener (() => OnClickFriendSearchRequestOK (playerId));		//フレンド申請承認ボタンのラッパー
								}
								// Tracked in clones so ShowImage loads its card icon and the next
								// flush removes it.
								clones.Add (new ImageGameObject (imageName, clone));
								// 画像ロード
								StartCoroutine (ShowImage ());
						} else {
								FriendSearchResultsText.text = "ユーザーが見つかりませんでした。\nプレイヤーIDを再確認して下さい。";
						}
				} else {	//数値でない or 適切なレンジに無い or  自身のプレイヤーID の場合
						FriendSearchResultsText.text = "ユーザーが見つかりませんでした。\nプレイヤーIDを再確認して下さい。";
				}
				// The results panel opens in every case, showing either the row or the not-found
				// text.
				FriendSearchResults.SetActive (true);
		}

		/// <summary>
		/// 検索結果を閉じる際の処理。多分GridはFlush呼ばないと邪魔になる
		/// </summary>
		public void OnClickFriendSearchResultsClose ()
		{
				FriendSearchResults.SetActive (false);
				// Removes the shown result row along with any other tagged rows.
				DestroyItem ();
		}

		/// <summary>
		/// IdInputFieldにあるテキストをクリップボードにコピーする
		/// </summary>
		public void OnClickMyUserIdCopy ()
		{
				// Passes the grouped id string, commas included, to SetClipBoard.
				SetClipBoard (FriendSearchMyPlayerId.text);
		}

		/// <summary>
		/// フレンド申請を送る(訂正！動的にコールバックが追加できる仕様に変更)
		/// </summary>
		/// <param name="playerId">Player identifier.</param>
		private IEnumerator SendFriendRequest (int playerId)
		{
				// Same as the two-argument form with no callback.
				yield return SendFriendRequest (playerId, null);
		}
		/// <summary>
		/// Queues the send-request API call, runs it, drops both cached friend dictionaries and
		/// then passes the outcome to callable. result is true only when the reply has a true
		/// "result"; every other path leaves it false.
		/// </summary>
		private IEnumerator SendFriendRequest (int playerId, System.Action<bool> callable)
		{
				bool result = false;
				DataManager.Instance.AddCallAPI (HousamoAPIFactory.PostFriendSendRequest (playerId).setFuncError ((www, errorCode, errorMsg) => {
						result = false;
						return true;
				}).setFuncSuccess ((json) => {
						// A reply without "result" is shown to the user as a communication error.
						if (json ["result"] == null) {
								var popup = PopupWindowManager.CreateWindow ();
								popup.AddMessage ("通信エラーが発生しました");
								popup.AddButton ("CLOSE", null);
								popup.Show ();
								result = false;
								return true;
						}
						if (!json ["result"].AsBool) {
								// A rejection with "isFull" set means the other player's friend
								// list is full; it is reported in the confirmApproval panel rather
								// than a popup.
								if (json ["isFull"] != null && json ["isFull"].AsBool) {
										this.confirmApprovalText.text = "相手の戦友数が上限に達していた為、申請できませんでした。";
										this.confirmApprovalObject.SetActive (true);
										result = false;
								} else {
										var popup = PopupWindowManager.CreateWindow ();
										popup.AddMessage ("通信エラーが発生しました");
										popup.AddMessage (json ["errorMessage"].Value);
										popup.AddButton ("CLOSE", null);
										popup.Show ();
										result = false;
								}
								return true;
						}

						result = true;

						return true;
				}));

				yield return StartCoroutine (DataManager.Instance.APICall ());
				// Cleared whatever the outcome, so cached friend data is not reused after a
				// possible change.
				DataManager.Instance.user_FriendPlayer = null;
				DataManager.Instance.user_FriendRequest = null;
				if (callable != null) {
						callable (result);
				}
		}

		/// <summary>
		/// Same as the two-argument form with no callback.
		/// </summary>
		private IEnumerator SendFriendLeave (int playerId)
		{
				yield return SendFriendLeave (playerId, null);
		}
		/// <summary>
		/// Queues the leave call used both to remove a friend and to reject a request, runs it,
		/// drops both cached dictionaries and then reports to callable. result turns true only when
		/// the reply's "result" is true.
		/// </summary>
		private IEnumerator SendFriendLeave (int playerId, System.Action<bool> callable)
		{
				bool result = false;
				DataManager.Instance.AddCallAPI (HousamoAPIFactory.PostFriendLeave (playerId).setFuncError ((www, errorCode, errorMsg) => {
						result = false;
						return true;
				}).setFuncSuccess ((json) => {
						if (json ["result"] != null && json ["result"].AsBool) {
								result = true;
						}
						Debug.Log ("json:" + json.ToString ());
						return true;
				}));

				yield return DataManager.Instance.APICall ();
				DataManager.Instance.user_FriendPlayer = null;
				DataManager.Instance.user_FriendRequest = null;
				if (callable != null) {
						callable (result);
				}
		}

		/// <summary>
		/// ユーザー検索時のフレンド申請時承認ボタンが押された時の処理
		/// </summary>
		public void OnClickFriendSearchRequestOK (int inputPlayerId)
		{
				Debug.Log ("OnClickFriendSearchRequestOKを実行");
				// Stored for shared use, though the request below is sent with the argument
				// directly.
				this.targetPlayerId = inputPlayerId;

				Debug.Log ("targetPlayerId=" + targetPlayerId + "のプレイヤーへのフレンド承認実行");
				// Whatever the outcome, the result row is removed and the panel closed; failures
				// have already been shown by SendFriendRequest.
				StartCoroutine (SendFriendRequest (inputPlayerId, (result) => {
						DestroyItem ();
						FriendSearchResults.SetActive (false);
				}));
		}

		/// <summary>
		/// フレンド承認が押されたときの処理
		/// </summary>
		public void OnClickFriendApprovalOK (User_FriendRequest request)
		{
				// Stored on the field so the callback below and other handlers share the same
				// target id.
				this.targetPlayerId = request.playerId;
				// Approving sends a friend request back to the requester. The confirmation text is
				// shown only on success, so a failure's notice from SendFriendRequest stays.
				StartCoroutine (SendFriendRequest (targetPlayerId, (result) => {
						DataManager.Instance.user_FriendRequest = null;
						Close ();
						Open ();
						if (result) {
								confirmApprovalText.text = request.playerName + "を戦友承認しました。";
								confirmApprovalObject.SetActive (true);
						}
				}));
		}

		/// <summary>
		/// フレンド申請却下を返す処理
		/// </summary>
		public void OnClickFriendRequestReject (User_FriendRequest request)
		{
				// The reject path reuses the leave call with the requester's id.
				this.targetPlayerId = request.playerId;
				// The panel is rebuilt even on failure, but the confirmation text is shown only
				// when the leave call reports success.
				StartCoroutine (SendFriendLeave (targetPlayerId, (result) => {
						DataManager.Instance.user_FriendRequest = null;
						Close ();
						Open ();
						if (result) {
								confirmApprovalText.text = request.playerName + "の戦友申請を却下しました。";
								confirmApprovalObject.SetActive (true);
						}
				}));
		}

		/// <summary>
		/// フレンド削除ボタンの「はい」が押された時の処理
		/// </summary>
		public void OnClickFriendDeleteOK (int inputPlayerId)
		{
				Debug.Log ("OnClickFriendDeleteOKを実行");
				this.targetPlayerId = inputPlayerId;
				Debug.Log ("targetPlayerId=" + targetPlayerId + "のプレイヤーのフレンドからの削除確認を行う");
				// Only shows the confirmation dialog; the leave call waits for
				// OnClickFriendDeleteConfirmOK, which reads the id stored here.
				friendDeleteConfirmResults.SetActive (true);
		}

		/// <summary>
		/// フレンド削除確認ボタンの「はい」が押された時の処理
		/// </summary>
		public void OnClickFriendDeleteConfirmOK ()
		{
				Debug.Log ("OnClickFriendDeleteConfirmOKを実行");
				Debug.Log ("targetPlayerId=" + targetPlayerId + "のプレイヤーのフレンドからの削除を実行");
				friendDeleteConfirmResults.SetActive (false);

				//載せ替え前の処理
				Debug.Log ("フレンドリストの再読み込みを行い、フレンドマネージャーを再OPEN");
				// Uses the id stored by OnClickFriendDeleteOK and rebuilds the screen whatever the
				// result; with openType still FRIEND_LIST the friend list is reloaded.
				StartCoroutine (SendFriendLeave (targetPlayerId, (result) => {
						Close ();
						Open ();
				}));
		}

		/// <summary>
		/// フレンド削除確認ボタンの「いいえ」が押された時の処理
		/// </summary>
		public void OnClickFriendDeleteConfirmCancel ()
		{
				Debug.Log ("OnClickFriendDeleteConfirmCancelを実行");
				// Closes the dialog only; targetPlayerId keeps the last value.
				friendDeleteConfirmResults.SetActive (false);
		}

		/// <summary>
		/// フレンドのプレイヤーリストの表示
		/// </summary>
		private IEnumerator ShowFriendList ()
		{
				//ダウンロードイメージ削除
				this.FlushGameObjects ();

				// Loads the friend dictionary; each value becomes one row in iteration order.
				yield return DataManager.Instance.InitUser_FriendPlayer ();
				foreach (User_FriendPlayer friend in DataManager.Instance.user_FriendPlayer.Values) {
						int cardId = friend.leaderCardId;
						GameObject clone = Instantiate (supportBtnPrefab);
						Master_Card masterCard = DataManager.Instance.getMaster_Card (cardId);
						string imageName = "icon_" + masterCard.filename;

						// UI情報更新
						clone.transform.FindChild ("SupportCardIconImage").GetComponent<Image> ().sprite = Resources.Load ("Icons/" + imageName, typeof(Sprite)) as Sprite;	// カードイメージ
						clone.transform.FindChild ("SupporPlayerNameText").GetComponent<Text> ().text = friend.playerName;	// プレイヤー名
						clone.transform.FindChild ("SupportPlayerRankText").GetComponent<Text> ().text = "Rank " + friend.playerRank;	// プレイヤーランク
						clone.transform.FindChild ("SupportTypeText").GetComponent<Text> ().text = "戦友";
						clone.transform.FindChild ("SupportLvText").GetComponent<Text> ().text = "" + friend.leaderCardLv;	// LEADERカードLv
						clone.transform.FindChild ("SupportLastPlayTimeWakuImage/SupportLastPlayTimeWakuText").GetComponent<Text> ().text = "最終ログイン" + User_SupportPlayer.CalcLastLoginString (friend.lastLoginTime);	// 最終プレイ時間
						clone.transform.FindChild ("SupportFriendPointWakuImage").gameObject.SetActive (false);		// フレンドポイントは非表示
						clone.transform.FindChild ("SupportActionButton").gameObject.SetActive (true);		// アクションは表示
						clone.transform.FindChild ("SupportLockButton").gameObject.SetActive (false);		// ロックは非表示
						// The action button is labelled "解除" and leads to the delete confirmation.
						clone.transform.FindChild ("SupportActionButton/SupportActionButtonText").GetComponent<Text> ().text = "解除";
						int weaponId = masterCard.weaponId;
						string weaponImageName = "icon_weapon_" + DataManager.Instance.master_Weapon [weaponId].filename;
						clone.transform.FindChild ("SupportWeaponTypeImage").GetComponent<Image> ().sprite = Resources.Load ("Icons/Weapon/" + weaponImageName, typeof(Sprite)) as Sprite;	// リーダーカードの武器
						int elementId = masterCard.elementId;
						clone.transform.FindChild ("SupportElementWakuImage").GetComponent<Image> ().sprite = Resources.Load ("Icons/Element/icon_element_" + DataManager.Instance.getMaster_Element (elementId).filename, typeof(Sprite)) as Sprite;
						// worldPositionStays false keeps the prefab's local layout under the
						// scroll content.
						clone.transform.SetParent (scrollRect.transform, false);

						// フレンド申請削除OKイベント
						Action<Button.ButtonClickedEvent, int> FriendDeleteAct = (onclk, friendId) => {
								onclk.AddListener (() => OnClickFriendDeleteOK (friendId));		//フレンド申請削除ボタンのラッパー
						};
						FriendDeleteAct (clone.transform.FindChild ("SupportActionButton").gameObject.GetComponent<Button> ().onClick, friend.playerId);

						clones.Add (new ImageGameObject (imageName, clone));
				}
				//ダウンロード
				yield return StartCoroutine (ShowImage ());
		}

		/// <summary>
		/// Starts the background sprite load and, for each row still alive, the card icon and lock
		/// icon loads. These run as separate coroutines that are not awaited, so the downloading
		/// indicator is hidden before they finish.
		/// </summary>
		private IEnumerator ShowImage ()
		{
				StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle ("sprite_bg_system", this.bgImage));
				foreach (ImageGameObject obj in clones) {
						// Rows already destroyed compare equal to null in Unity and are skipped.
						if (obj.gameObject == null) {
								continue;
						}
						StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle (obj.imageName, obj.gameObject.transform.FindChild ("SupportCardIconImage").GetComponent<Image> ()));
						StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle ("sprite_unlock", obj.gameObject.transform.FindChild ("SupportLockButton").GetComponent<Image> ()));
				}
				DataManager.Instance.ShowNowDownloadingObjects (false, string.Empty);
				yield return null;
		}

		/// <summary>
		/// 申請中リストの表示
		/// </summary>
		private IEnumerator ShowFriendRequest ()
		{
				//ダウンロードイメージ削除
				this.FlushGameObjects ();

				// Loads incoming requests; each value becomes a row with approve and reject
				// buttons.
				yield return DataManager.Instance.InitUser_FriendRequest ();
				foreach (User_FriendRequest request in DataManager.Instance.user_FriendRequest.Values) {
						int cardId = request.leaderCardId;
						GameObject clone = Instantiate (supportBtnPrefab);
						Master_Card masterCard = DataManager.Instance.getMaster_Card (cardId);
						string imageName = "icon_" + masterCard.filename;

						// UI情報更新
						clone.transform.FindChild ("SupporPlayerNameText").GetComponent<Text> ().text = request.playerName;	// プレイヤー名
						clone.transform.FindChild ("SupportPlayerRankText").GetComponent<Text> ().text = "Rank " + request.playerRank;	// プレイヤーランク
						clone.transform.FindChild ("SupportTypeText").GetComponent<Text> ().text = "戦友志願";
						clone.transform.FindChild ("SupportLvText").GetComponent<Text> ().text = "" + request.leaderCardLv;	// LEADERカードLv
						clone.transform.FindChild ("SupportLastPlayTimeWakuImage/SupportLastPlayTimeWakuText").GetComponent<Text> ().text = "最終ログイン" + User_SupportPlayer.CalcLastLoginString (request.lastLoginTime);	// 最終プレイ時間
						clone.transform.FindChild ("SupportFriendPointWakuImage").gameObject.SetActive (false);		// フレンドポイントは非表示
						clone.transform.FindChild ("SupportActionButton").gameObject.SetActive (true);		// アクションは表示
						// The cancel button is shown here and relabelled "却下" as the reject
						// action.
						clone.transform.FindChild ("SupportCancelButton").gameObject.SetActive (true);		// キャンセル(相手目線で見ると否認になる)
						clone.transform.FindChild ("SupportLockButton").gameObject.SetActive (false);		// ロックは非表示
						clone.transform.FindChild ("SupportActionButton/SupportActionButtonText").GetComponent<Text> ().text = "承認";
						clone.transform.FindChild ("SupportCancelButton/SupportCancelButtonText").GetComponent<Text> ().text = "却下";
						int weaponId = masterCard.weaponId;
						string weaponImageName = "icon_weapon_" + DataManager.Instance.master_Weapon [weaponId].filename;
						clone.transform.FindChild ("SupportWeaponTypeImage").GetComponent<Image> ().sprite = Resources.Load ("Icons/Weapon/" + weaponImageName, typeof(Sprite)) as Sprite;	// リーダーカードの武器
						int elementId = masterCard.elementId;
						clone.transform.FindChild ("SupportElementWakuImage").GetComponent<Image> ().sprite = Resources.Load ("Icons/Element/icon_element_" + DataManager.Instance.getMaster_Element (elementId).filename, typeof(Sprite)) as Sprite;
						clone.transform.SetParent (scrollRect.transform, false);

						// フレンド申請承認OKイベント
						Action<Button.ButtonClickedEvent, User_FriendRequest> ApprovalOK = (onclk, f_req) => {
								// The listener is given a new User_FriendRequest built from this
								// row's request rather than the dictionary entry itself.
								User_FriendRequest friend = new User_FriendRequest (f_req);
								onclk.AddListener (() => OnClickFriendApprovalOK (friend));		//フレンド申請承認ボタンのラッパー
						};

						// フレンド申請キャンセルNGイベント
						Action<Button.ButtonClickedEvent, User_FriendRequest> ApprovalNG = (onclk, f_req) => {
								User_FriendRequest friend = new User_FriendRequest (f_req);
								onclk.AddListener (() => OnClickFriendRequestReject (friend));		//フレンド申請キャンセルボタンのラッパー
						};
						// The action button approves and the cancel button rejects, each bound to
						// this row's request.
						ApprovalOK (clone.transform.FindChild ("SupportActionButton").gameObject.GetComponent<Button> ().onClick, request);
						ApprovalNG (clone.transform.FindChild ("SupportCancelButton").gameObject.GetComponent<Button> ().onClick, request);

						clones.Add (new ImageGameObject (imageName, clone));
				}
				// Waits for ShowImage, which also hides the downloading indicator.
				yield return StartCoroutine (ShowImage ());
		}

		/// <summary>
		/// GameObjectを全てFlushをかける
		/// </summary>
		private void FlushGameObjects ()
		{
				//ダウンロードイメージを消す
				if (clones == null) {
						// Reached only if clones was set to null; the list is recreated empty.
						clones = new List<ImageGameObject> ();
				} else {
						foreach (ImageGameObject clone in clones) {
								// Destroys each tracked row; clearing the list afterwards keeps
								// ShowImage from touching them again.
								Destroy (clone.gameObject);
						}
						clones.Clear ();
				}
		}


		//承認完了したらゲームオブジェクトを非表示にするイベント
		public void OnClickConfirmApprovalObject ()
		{
				// Dismisses the notice shown after an approval, a rejection or a full friend list.
				confirmApprovalObject.SetActive (false);
		}

		/// <summary>
		/// シーン上にある表示アイテムを全て削除する
		/// </summary>
		private void DestroyItem ()
		{
				GameObject[] showItems;
				// FindGameObjectsWithTag returns only active objects with the tag, so inactive
				// tagged objects are not removed here.
				showItems = GameObject.FindGameObjectsWithTag ("SupportButton");
				foreach (var item in showItems) {
						Destroy (item);
				}
		}

		/// <summary>
		/// クリップボードに引き渡された文字列を張り付ける
		/// </summary>
		/// <returns><c>true</c>, if clip board was set, <c>false</c> otherwise.</returns>
		/// <param name="text">Text.</param>
		private bool SetClipBoard (string text)
		{
				return false;
		}

		/// <summary>
		/// Pairs a row with the bundle sprite name for its card icon, so ShowImage can load it
		/// after the row is built.
		/// </summary>
		private class ImageGameObject
		{
				public string imageName = null;
				public GameObject gameObject = null;
				public ImageGameObject (string imageName, GameObject gameObject)
				{
						this.imageName = imageName;
						this.gameObject = gameObject;
				}
		}

		/// <summary>
		/// Which tab Open shows; its first member, FRIEND_LIST, is also the default.
		/// </summary>
		private enum OPEN_TYPE
		{
				FRIEND_LIST,
				REQUEST_LIST,
				PLAYER_SEARCH
		}
}
