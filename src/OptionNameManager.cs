/*
 * Lets the player edit surname, given name, nickname, sex, body type and voice on a private copy,
 * so the shared DataManager player record changes only after the server accepts the edit. Open
 * fills that copy and the input fields, then the click handlers change the copy and call Redraw to
 * recolor the choice buttons. Submitting checks the names, sends the copy through a queued API
 * call, and only its success handler writes the values back. Close returns to the OptionManager
 * panel without saving.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using SimpleJSON;

public class OptionNameManager : MonoBehaviour {
	public OptionManager optionManager;

	public Text playerSurnameField;
	public Text playerNameField;
	public Text playerNicknameField;
	public GameObject resultObject;
	public Text resultText;
	/// <summary>
	/// Slots map to choices differently: sex codes 1 and 2 use slots 0 and 1 with slot 2 for any
	/// other code, body types are 1-based, and voice types equal the slot index.
	/// </summary>
	public GameObject[] SexChangeButton = new GameObject[3];
	public GameObject[] BodytypeChangeButton = new GameObject[5];
	public GameObject[] voiceButton = new GameObject[6];
	/// <summary>
	/// Open overwrites these six fields from DataManager each time, so edits abandoned through
	/// Close are dropped.
	/// </summary>
	User_Player editPlayerData = new User_Player();

	public void Open() {
		//変更内容は、editPlayerDataで受け付け、OKボタンを押された時にDataManagerにコピーする。
		editPlayerData.playerSurname = DataManager.Instance.user_Player.playerSurname;
		editPlayerData.playerName = DataManager.Instance.user_Player.playerName;
		editPlayerData.playerNickname = DataManager.Instance.user_Player.playerNickname;
		editPlayerData.bodyType = DataManager.Instance.user_Player.bodyType;
		editPlayerData.voiceType = DataManager.Instance.user_Player.voiceType;
		editPlayerData.sex = DataManager.Instance.user_Player.sex;
		gameObject.SetActive(true);
        activateVoiceButton(true);
		playerSurnameField.GetComponent<InputField>().text = editPlayerData.playerSurname;
	    playerNameField.GetComponent<InputField>().text = editPlayerData.playerName;
        playerNicknameField.GetComponent<InputField>().text = editPlayerData.playerNickname;

        Redraw();
        StartCoroutine(ShowImage());
	}

    private void Redraw() {
        for (int i = 0; i < BodytypeChangeButton.Length; i++) {
            if(BodytypeChangeButton[i] == null) {
                continue;
            }

            // bodyType is 1-based: with bodyType 3, slot 2 turns white and the rest gray; a
            // bodyType of 0 leaves every slot gray.
            if (i == editPlayerData.bodyType - 1) {
                BodytypeChangeButton[i].transform.Find("IconButtonCharaImage").GetComponent<Image>().color = Color.white;
            } else {
                BodytypeChangeButton[i].transform.Find("IconButtonCharaImage").GetComponent<Image>().color = Color.gray;
            }
        }
        //－－－－これよりSexChangeButton[]のRedraw処理－－－－－
        switch(editPlayerData.sex) {
            case 1:
                SexChangeButton[0].GetComponent<Image>().color = Color.white;
                SexChangeButton[1].GetComponent<Image>().color = Color.gray;
                SexChangeButton[2].GetComponent<Image>().color = Color.gray;
                break;
            case 2:
                SexChangeButton[0].GetComponent<Image>().color = Color.gray;
                SexChangeButton[1].GetComponent<Image>().color = Color.white;
                SexChangeButton[2].GetComponent<Image>().color = Color.gray;
                break;
            default:
                SexChangeButton[0].GetComponent<Image>().color = Color.gray;
                SexChangeButton[1].GetComponent<Image>().color = Color.gray;
                SexChangeButton[2].GetComponent<Image>().color = Color.white;
                break;
        }
        //－－－－これより voiceButton[]のRedraw処理－－－－－
        for (int i = 0; i < voiceButton.Length; i++) {
            if (voiceButton[i] == null) {
                continue;
            }
            // voiceType is compared to the slot index directly, so voiceType 0 highlights slot 0.
            if (editPlayerData.voiceType == i) {
                voiceButton[i].GetComponent<Image>().color = Color.yellow;
            } else {
                voiceButton[i].GetComponent<Image>().color = Color.white;
            }
        }
    }

    public IEnumerator ShowImage() {
        // Each yield waits for one sprite load before the next starts; null slots are skipped but
        // keep their number, so slot 4 still loads bodytype5.
        for (int i = 0; i < this.BodytypeChangeButton.Length; i++) {
            if (this.BodytypeChangeButton[i] == null) {
                continue;
            }
            int bodyTypeN = i + 1;
            string imageName = "icon_player01_bodytype" + bodyTypeN;
            yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageName, BodytypeChangeButton[i].transform.Find("IconButtonCharaImage").GetComponent<Image>()));
        }
    }

    /// <summary>
    /// プレイヤー音声を変更できるようにするかどうか・ボタンは表示するかどうか。
    /// </summary>
    void activateVoiceButton(bool changeVoiceButton) {
        // Starts at 1, so slot 0 keeps whatever active state the scene gave it.
        for (int i = 1; i < voiceButton.Length; i++) {
            voiceButton[i].SetActive(changeVoiceButton);
        }
    }

    public void OnClickSexChange(int sexSerialId) {
        BGMManager.Instance.PlaySE("se_ping");
        editPlayerData.sex = sexSerialId;
        Debug.Log("プレイヤーの性別が" + editPlayerData.sex + "に設定されました。");
        Redraw();
    }

    public void OnClickBodytypeChange(int BodytypeSerialId) {
        BGMManager.Instance.PlaySE("se_ping");
        editPlayerData.bodyType = BodytypeSerialId;
        Debug.Log("プレイヤーの性別が" + editPlayerData.bodyType + "に設定されました。");
        Redraw();
    }

    /// <summary>
    /// プレイヤーのボイスを変更する。
    /// </summary>
    /// <param name="voiceOrderN">ボイスを変更したいプレイヤーのタイプです。</param>
    public void OnClickPlayerVoiceIdChange(int voiceOrderN) {
        BGMManager.Instance.PlaySE("se_ping");
        // Clicking the already selected voice previews its skill line; choosing another plays its
        // turn line, e.g. picking 2 while 1 is active plays voice_player2_turn.
        if (editPlayerData.voiceType == voiceOrderN) {
            BGMManager.Instance.PlayVoice("voice_player" + voiceOrderN + "_skill");
        } else {
            BGMManager.Instance.PlayVoice("voice_player" + voiceOrderN + "_turn");
        }
        editPlayerData.voiceType = voiceOrderN;
        Debug.Log(voiceOrderN + "番押下、" + editPlayerData.voiceType + "番のタイプへ、主人公のボイスを変更しました。");
        Redraw();
    }

	public void Close() {
		// Nothing is copied back here; unsubmitted changes live only in editPlayerData until the
		// next Open replaces them.
		optionManager.Open();
		gameObject.SetActive(false);
	}

	public void ClickOnSubmit() {
		// Lengths are checked before emptiness: surname and nickname allow 5 characters, the given
		// name 10, and all three share one message.
		if (playerSurnameField.text.Length > 5 || playerNameField.text.Length > 10 || playerNicknameField.text.Length > 5) {
			OpenResultObject("苗字＆名前は５文字以内で\n入力して下さい。");
			return;
		}
		// Only the given name must be non-empty; a blank surname or nickname is accepted.
		if (playerNameField.text.Length <= 0) {
			OpenResultObject("プレイヤー名が正しく\n入力されていません。");
			return;
		}
		// Names are copied only after both checks pass, so a rejected submit leaves editPlayerData
		// unchanged.
		editPlayerData.playerSurname = playerSurnameField.text;
		editPlayerData.playerName = playerNameField.text;
        editPlayerData.playerNickname = playerNicknameField.text;

		StartCoroutine( SendRequest_Coroutine() );
	}

	IEnumerator SendRequest_Coroutine() {
        Dictionary<string,string> sendParams = GetSendParams ();
		// Handlers are attached before the request is queued; the queue runs in the APICall yield
		// below, which this coroutine waits on.
		DataManager.Instance.AddCallAPI(
            HousamoAPIFactory.PostAccountEdit(sendParams)
				.setFuncError((www, errorCode, errorMsg) => {
                    OpenResultObject("通信エラーが発生しました。\n[" + errorMsg + "]");
					return true;
				})
				.setFuncSuccess((json) => {
					// A reply without a result key counts as a communication error, while a false
					// result shows the server's errorMessage text.
					if (json["result"] == null) {
                        OpenResultObject("通信エラーが発生しました。");
						return true;
					}
					if( !json["result"].AsBool ) {
                        OpenResultObject(json["errorMessage"].Value);
						return true;
					}

					// The label is only for the summary text; the server receives the numeric code
					// through GetSendParams.
					string sexString = string.Empty;
					switch (editPlayerData.sex) {
						case 1:
							sexString = "男";
							break;
						case 2:
							sexString = "女";
							break;
						default: 
							sexString = "他";
							break;
					}
					// The shared player record is written only here, after the server confirmed,
					// so a failed request leaves DataManager as it was.
					DataManager.Instance.user_Player.playerName = editPlayerData.playerName;
					DataManager.Instance.user_Player.playerSurname = editPlayerData.playerSurname;
					DataManager.Instance.user_Player.playerNickname = editPlayerData.playerNickname;
					DataManager.Instance.user_Player.sex = editPlayerData.sex;
					DataManager.Instance.user_Player.bodyType = editPlayerData.bodyType;
					DataManager.Instance.user_Player.voiceType = editPlayerData.voiceType;
					Debug.Log("playerName = " + DataManager.Instance.user_Player.playerName + ", playerSurname = " + DataManager.Instance.user_Player.playerSurname + ", playerNickname = " + DataManager.Instance.user_Player.playerNickname);
					// Placeholders run out of argument order: {1}, the given name, is printed
					// first and {0}, the surname, second.
					OpenResultObject(string.Format("以下の通り、設定を変更しました。\n" +
						"名前： {1}\n" + 
						"苗字： {0}\n" +
						"プレイヤー名＆あだ名： {2}\n" +
						"性自認： {3}\n" +
						"ボイスタイプ： {4}\n" +
						"外見タイプ： {5}",
						editPlayerData.playerSurname, editPlayerData.playerName, editPlayerData.playerNickname, sexString, editPlayerData.voiceType, editPlayerData.bodyType));
					return true;
				})
			);
		yield return DataManager.Instance.APICall ();
	}

	public void OnClickOKConfirm() {
        resultObject.SetActive(false);
	}

    Dictionary<string,string> GetSendParams() {
        Dictionary<string,string> sendParams = new Dictionary<string, string> ();
        sendParams["player_surname"] = editPlayerData.playerSurname;
        sendParams["player_name"] = editPlayerData.playerName;
        sendParams["player_nickname"] = editPlayerData.playerNickname;
        // Server keys differ from field names: sex goes as gender and voiceType as voice_id, each
        // number sent as a decimal string.
        sendParams["gender"] = editPlayerData.sex.ToString();
        sendParams["body_type"] = editPlayerData.bodyType.ToString();
        sendParams["voice_id"] = editPlayerData.voiceType.ToString();
        return sendParams;
    }

    void OpenResultObject(string text) {
        // One popup serves errors and the success summary, so a newer message replaces one still
        // shown.
        resultText.text = text;
        resultObject.SetActive(true);
    }
}
