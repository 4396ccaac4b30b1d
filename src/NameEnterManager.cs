/*
 * Runs the name-entry step of character making. Open shows the panel, raises the downloading
 * indicator and starts ShowImage, which loads the body-type portrait and three UI sprites from
 * asset bundles one after another. The sex buttons write the chosen id straight into the shared
 * player record on DataManager, and Update re-tints the three buttons every frame from that
 * record, so the highlight always follows the stored value. The start button either shows the
 * error panel or stores the typed text as both name and nickname, then passes control to the
 * confirmation panel.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;


public class NameEnterManager : MonoBehaviour {

    public Image bgImage;
    public Image titleImage;
    public Image windowImage;
    public Image playerFgImage;

    public Text playerNicknameField;
    public PlayerConfirmationManager playerConfirmationManager;

    public GameObject SexMaleButton;
    public GameObject SexFemaleButton;
    public GameObject SexOtherButton;
    public GameObject SexHelpGameObject;

    public GameObject NameEnterErrorObject;



    public void Open() {
        gameObject.SetActive(true);

        DataManager.Instance.ShowNowDownloadingObjects(true, String.Empty);
        StartCoroutine(ShowImage());
    }

    public IEnumerator ShowImage() {
        string sexText = DataManager.Instance.getMaster_Sex(DataManager.Instance.user_Player.sex).name;
        // The portrait name ends with the body type number, so bodyType 2 gives
        // fg_player01_bodytype2.
        string imageName = "fg_player01_bodytype" + DataManager.Instance.user_Player.bodyType;
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageName, playerFgImage));

        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_title_characterMaking", titleImage));
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_system", bgImage));
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_window_nameenter", windowImage));

        // This runs only after all four loads have been awaited in turn, so the indicator stays up
        // until the last sprite is placed.
        DataManager.Instance.ShowNowDownloadingObjects(false, String.Empty);
    }

    // Use this for update
    void Update() {

        // Sex 1 lights the male button and 2 lights the female one. Any other value, including 0,
        // lights the other button.
        switch (DataManager.Instance.user_Player.sex) {
            case 1:
                SexMaleButton.GetComponent<Image>().color = Color.white;
                SexFemaleButton.GetComponent<Image>().color = Color.gray;
                SexOtherButton.GetComponent<Image>().color = Color.gray;
                break;

            case 2:
                SexMaleButton.GetComponent<Image>().color = Color.gray;
                SexFemaleButton.GetComponent<Image>().color = Color.white;
                SexOtherButton.GetComponent<Image>().color = Color.gray;
                break;

            default:
                SexMaleButton.GetComponent<Image>().color = Color.gray;
                SexFemaleButton.GetComponent<Image>().color = Color.gray;
                SexOtherButton.GetComponent<Image>().color = Color.white;
                break;
        }

    }

    /// <summary>
    /// The id comes from whichever button was pressed and is stored without a range check. Update
    /// then decides which button looks selected.
    /// </summary>
    public void sexChange(int sexSerialId) {
        BGMManager.Instance.PlaySE("se_ping");
        DataManager.Instance.user_Player.sex = sexSerialId;
        Debug.Log("プレイヤーの性別が" + DataManager.Instance.user_Player.sex + "に設定されました。");
    }

    public void OnClickStart() {
        BGMManager.Instance.PlaySE("se_ping");
        StartCoroutine("AfterStartClick");
    }

    private IEnumerator AfterStartClick() {

        // Accepts 1 to 10 characters. An empty entry or an 11-character one opens the error panel
        // and leaves the player record unchanged.
        if (playerNicknameField.text.Length < 1 || playerNicknameField.text.Length > 10) {
            OpenErrorObject();
        } else {
            DataManager.Instance.user_Player.playerName = playerNicknameField.text;
            DataManager.Instance.user_Player.playerNickname = playerNicknameField.text;
            Debug.Log("プレイヤーの名前が" + DataManager.Instance.user_Player.playerName + "に設定されました。");

            // This panel is hidden before the confirmation panel opens.
            Close();
            playerConfirmationManager.Open();
        }

        return null;
    }
    
    public void Close() {
        gameObject.SetActive(false);
    }

    public void OnClickOpenHelp() {
        SexHelpGameObject.SetActive(true);
    }

    public void OpenErrorObject() {
        NameEnterErrorObject.SetActive(true);
    }

    public void OnClickCloseErrorObject() {
        NameEnterErrorObject.SetActive(false);
    }

    public void CloseHelp() {
        SexHelpGameObject.SetActive(false);
    }
}
