/*
 * Runs the account-transfer screen. It loads three sprites behind the downloading indicator, sends
 * the entered code and password to the server, and reports the outcome by opening a message window
 * with a success or a failure text. On success the returned authKey is saved on the device.
 * OnClickTransferEnd hides both texts and the window before closing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using P31RestKit;

public class TransferAccountManager : MonoBehaviour {

	public GameObject messageObject;
	public GameObject messageObject_success;
	public GameObject messageObject_failed;
	public Text inputInheritingCode;
	public Text inputPassword;

	public Image bgImage;
	public Image titleImage;
	public Image windowImage;

	public void Open()
	{
		DataManager.Instance.ShowNowDownloadingObjects(true, string.Empty);
		gameObject.SetActive(true);
		StartCoroutine(ShowImage());
	}

	public IEnumerator ShowImage()
	{
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(
			"sprite_bg_accountTransfer_title",
			titleImage
		));

		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(
			"sprite_bg_accountTransfer",
			windowImage
		));

		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(
			"sprite_bg_system",
			bgImage
		));

		DataManager.Instance.ShowNowDownloadingObjects(false, string.Empty);
	}

	/// <summary>
	/// 引き継ぎ画面を閉じる
	/// <summary>
	public void Close()
	{
		gameObject.SetActive(false);
	}
	/// <summary>
	/// ボタンのイベント
	/// <summary>

	// 引き継ぎを実行
	public void OnClickStart()
	{
		// The two values are read from the displayed Text components at the moment of the click.
		string inheritingCode = inputInheritingCode.text;
		string password = inputPassword.text;
		StartCoroutine(SendTransferAccount(inheritingCode, password));
	}

	// ************************
	//  アカウント引き継ぎ機能（特殊チェック）
	// ************************
	private IEnumerator SendTransferAccount(string inheritingCode, string password)
	{
		DataManager.Instance.AddCallAPI(
			HousamoAPIFactory
				.PostAccountReconnection(inheritingCode, password)
				.setFuncError((www, errorCode, errorMsg) => {
					messageObject.SetActive(true); // メッセージウインドウを開く
					messageObject_failed.SetActive(true); // 引き継ぎ失敗テキストを開く
					Debug.LogError(errorMsg);
					return true;
				})
				.setFuncSuccess((json) => {
					// A null result means the reply had no result field. A false result adds the
					// server's errorMessage to the popup, and every callback returns true.
					if(json["result"] == null)
					{
						messageObject.SetActive(true); // メッセージウインドウを開く
						/* ウインドウにエラーメッセージを追加 */
						messageObject_failed.SetActive(true); // 引き継ぎ失敗テキストを開く
						PopupWindowManager popManager = PopupWindowManager.CreateWindow();
						popManager.AddMessage("通信エラーが発生しました。");
						popManager.AddButton("CLOSE", null);
						popManager.Show();
						return true;
					}

					if(!json["result"].AsBool)
					{

						messageObject.SetActive(true); // メッセージウインドウを開く
						/* ウインドウにエラーメッセージを追加 */
						messageObject_failed.SetActive(true); // 引き継ぎ失敗テキストを開く
						PopupWindowManager popManager = PopupWindowManager.CreateWindow();
						popManager.AddMessage("通信エラーが発生しました。");
						popManager.AddMessage(json["errorMessage"].Value);
						popManager.AddButton("CLOSE", null);
						popManager.Show();
						return true;
					}

					bool isSucceeded = false;
					// Saving the authKey is tried up to 10 times and stops at the first success.
					// If all 10 fail, the failure text shows even though the server accepted the
					// transfer.
					for(int i = 0; i < 10; i++)
					{
						if(HousamoAPI.SaveAuthKey(json["authKey"].Value))
						{
							isSucceeded = true;
							break;
						}
					}

					if(isSucceeded)
					{
						messageObject.SetActive(true); // メッセージウインドウを開く
						messageObject_success.SetActive(true); // 引き継ぎ完了テキストを開く
					}
					else
					{
						Debug.LogError("アカウント情報の端末保存に失敗しました。");
						messageObject.SetActive(true); // メッセージウインドウを開く
						messageObject_failed.SetActive(true); // 引き継ぎ失敗テキストを開く
					}
					return true;
				})
		);
		yield return DataManager.Instance.APICall();
	}
			
	// アカウント引き継ぎ機能（クリック系）

	public void OnClickBack()
	{
		Close();
	}
	public void OnClickTransferEnd() {
		messageObject_failed.SetActive(false); // 引き継ぎ失敗テキストを閉じる
		messageObject_success.SetActive(false); // 引き継ぎ完了テキストを閉じる
		// Hiding both texts stops a later attempt from showing an old result next to the new one.
		messageObject.SetActive (false);
		Close ();
	}
}
