/*
 * Registers a password so the account can be carried over. The submit handler requires both fields
 * to be filled and to match, and reports any failure in the shared result panel. On success it
 * queues a set-password request on DataManager and runs the API call. The error and success
 * callbacks both write into the same resultText and show resultObject, which OnClickCloseResult
 * empties and hides.
 */
using SimpleJSON;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class OptionIdPassManager : MonoBehaviour {

    public OptionManager optionManager;

    public GameObject resultObject;
    public Text playerPasswdField1;
    public Text playerPasswdField2;
    public Text resultText;


    public void Open() {
        gameObject.SetActive(true);
    }

    public void Close() {
        optionManager.Open();
        gameObject.SetActive(false);
    }

    public void OnClickSubmitPlayerPasswd() {

        // デバッグ用
        Debug.Log("playerPasswdField1.text.Length: " + playerPasswdField1.text.Length + ", playerPasswdField2.text.Length: " + playerPasswdField2.text.Length);

        // The checks run in order. An empty first field is reported before an empty confirmation,
        // and a mismatch is only checked once both fields are filled.
        if (playerPasswdField1.text.Length <= 0) {
            resultText.text = "パスワードが\n正しく入力されていません。\nもう一度、入力して下さい。";
            resultObject.SetActive(true);
            return;
        } else if (playerPasswdField2.text.Length <= 0) {
            resultText.text = "再入力パスワードが\n正しく入力されていません。\nもう一度、入力して下さい。";
            resultObject.SetActive(true);
            return;
        } else if (String.Compare(playerPasswdField1.text, playerPasswdField2.text) != 0) {
            resultText.text = "パスワードと再入力が\n一致していません。\nもう一度、入力して下さい。";
            resultObject.SetActive(true);
            return;
        }

        StartCoroutine(SendPassword(playerPasswdField1.text));
    }

    IEnumerator SendPassword(string password)
    {

        // The request is only queued here. It is sent by the APICall that follows.
        DataManager.Instance.AddCallAPI(
            HousamoAPIFactory.PostAccountSetPassword(password)
            .setFuncError((www, errorCode, errorMsg) => {
                resultText.text = "引継ぎ登録に失敗しました。\n通信環境をご確認のうえ、再度お試しください。";
                resultObject.SetActive(true);

                Debug.LogError(errorCode + ":" + errorMsg);

                return true;
            })
            .setFuncSuccess(json =>
            {
                // If the result key is missing or false, the panel shows the server's errorMessage
                // instead of the inheriting code.
                if (json["result"] != null && json["result"].AsBool) {
                    resultText.text = "引き継ぎナンバーを発行しました。"
                    + "\n以下の番号をメモして保管して下さい。\n\n"
                    + "『" + json["inheritingCode"].Value + "』";
                } else {
                    resultText.text = "通信エラー\n" + json["errorMessage"].Value;
                }
                resultObject.SetActive(true);
                return true;
            })
        );

        yield return DataManager.Instance.APICall();
    }

    public void OnClickCloseResult() {
        resultText.text = string.Empty;
        resultObject.SetActive(false);
    }
}
