/*
 * Shows the outcome of a card power-up: the stats before and after, a title image and a sound
 * effect, and then returns to the power-up screen. Open fills the texts according to PowerUpType;
 * limit breaks also fill a note listing what was unlocked. ShowImage then loads the background,
 * the card art and the title sprites and hides the loading indicator. Close clears the selected
 * items and reopens CardPowerUpManager for the same card, with the item type that matches the
 * power-up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class CardPowerUpResultManager : MonoBehaviour
{

    public CardPowerUpManager cardPowerUpManager;
    public Image bgImage;
    public Image cardImage;
    public Image gachaResultTitleImage;
    public Image gachaResultTitleImage2;
    public Text beforeParameterTitleText;
    public Text beforeParameterText;
    public Text afterParameterTitleText;
    public Text afterParameterText;

    public GameObject noteObject;
    public Text noteText;

    private string powerUpTypeName;
    private int successKind;
    private CardPowerUpManager.PowerUpResult result;


    public void Open(CardPowerUpManager.PowerUpResult result)
    {
        this.result = result;
        // successKind is kept in a field because ShowImage builds the level-up title sprite name
        // from it.
        successKind = result.successKind;

        // The loading indicator is hidden again at the end of ShowImage.
        DataManager.Instance.ShowNowDownloadingObjects(true, "");

        gameObject.SetActive(true);

        int cardId = result.cardId;
        if (result.powerUpType == CardPowerUpManager.PowerUpType.LvUp)
        {
            powerUpTypeName = "カードLv";

            beforeParameterTitleText.text = "Lv\nHP\nAtk\nExp";

            //前回のパラメータ
            int beforeCardLV = result.beforeLv;
            // The lines line up with the "Lv\nHP\nAtk\nExp" title column. HP and Atk are looked up
            // for the level before the power-up, and the experience slot shows a dash.
            beforeParameterText.text = beforeCardLV + "\n";
            beforeParameterText.text += DataManager.Instance.getCardHp(cardId, beforeCardLV) + "\n";
            beforeParameterText.text += DataManager.Instance.getCardAtk(cardId, beforeCardLV) + "\n";
            beforeParameterText.text += "――";

            //現在のパラメータ
            afterParameterTitleText.text = "Lv\nHP\nAtk\nExp";
            // The level after the power-up is the level before plus the number of levels gained.
            // Example: beforeLv 10 with lvUpNum 3 shows stats for level 13.
            int afterCardLv = result.beforeLv + result.lvUpNum;
            afterParameterText.text = afterCardLv + "\n";
            afterParameterText.text += DataManager.Instance.getCardHp(cardId, afterCardLv) + "\n";
            afterParameterText.text += DataManager.Instance.getCardAtk(cardId, afterCardLv) + "\n";
            // Experience comes from the stored user card rather than from the result.
            afterParameterText.text += DataManager.Instance.getUser_Card(cardId).exp;
        } else if (result.powerUpType == CardPowerUpManager.PowerUpType.SkillUp) {
            powerUpTypeName = "カードスキルLv";

            beforeParameterTitleText.text = "スキルLv";

            //前回のパラメータ
            var beforeCardSkillLv = result.beforeLv;
            beforeParameterText.text = beforeCardSkillLv.ToString();

            //現在のパラメータ
            afterParameterTitleText.text = "スキルLv";
            var afterCardSkillLv = result.beforeLv + result.lvUpNum;
            afterParameterText.text = afterCardSkillLv.ToString();
        } else if (result.powerUpType == CardPowerUpManager.PowerUpType.LimitBreak) {
            powerUpTypeName = "カード限界突破";

            beforeParameterTitleText.text = "限界突破";

            //前回のパラメータ
            beforeParameterText.text = "";

            //現在のパラメータ
            afterParameterTitleText.text = "+1";
            // For limit breaks the stat columns stay empty; the details go into the note instead.
            afterParameterText.text = "";

            var currentLimitBreakLv = DataManager.Instance.getUser_Card(cardId).limitBreakLv;
            // skillId is indexed with the limit-break level plus one, so the card's skill array
            // must reach that index.
            var nextSkillId = DataManager.Instance.getMaster_Card(cardId).skillId[currentLimitBreakLv + 1];

            noteText.text = "以下の要素が解放されました！\n";

            // The max-level line compares the limit entries at the current limit-break level and
            // the one below it. Example: level 2 compares entries 1 and 2.
            var beforeMax = DataManager.Instance.getMaster_CardLimit(cardId, currentLimitBreakLv - 1);
            var afterMax = DataManager.Instance.getMaster_CardLimit(cardId, currentLimitBreakLv);
            noteText.text += "●最大Lv「" + beforeMax.lv +" → "+ afterMax.lv + "」" +"\n";
            noteText.text += "●スキル" + (currentLimitBreakLv + 1) + "「" + DataManager.Instance.getMaster_Skill(nextSkillId).name + "」" + "\n";

            int chara_questId = 0;
            // Levels 1, 2 and 3 each unlock a different character quest ID. Any other level leaves
            // the ID at 0, and the quest line is then left out.
            switch (currentLimitBreakLv) {
                case 1:
                    chara_questId = DataManager.Instance.getMaster_Chara(DataManager.Instance.getMaster_Card(cardId).charaId).chara1QuestId;
                    break;
                case 2:
                    chara_questId = DataManager.Instance.getMaster_Chara(DataManager.Instance.getMaster_Card(cardId).charaId).chara2QuestId;
                    break;
                case 3:
                    chara_questId = DataManager.Instance.getMaster_Chara(DataManager.Instance.getMaster_Card(cardId).charaId).loveQuestId;
                    break;
            }
            if (chara_questId != 0) {
                noteText.text += "●クエスト「" + chara_questId + "」";
            }
            // The note stays visible until OnClickCloseNote hides it.
            noteObject.SetActive(true);
        }

        StartCoroutine(ShowImage());
    }

    private IEnumerator ShowImage()
    {
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_system", bgImage));

        int imageSize_x = 640;
        int imageSize_y = 902;
        int imageLocalPosition_x = 0;
        int imageLocalPosition_y = -156;
        float imageScale_x = 1f; float imageScale_y = 1f;


        string imageName_card = "fg_" + DataManager.Instance.getMaster_Card(result.cardId).filename;
        // The same check as in the cut-in: "01" missing after the "fg_" prefix means a
        // non-standing pose.
        if (imageName_card.IndexOf("01") < 1)
        {
            //直立ポーズ以外
            Debug.Log("直立ポーズ以外であると判定");
            imageSize_x = 904;
            imageSize_y = 640;
            // A non-standing card is shifted by its own cardCenterX. Example: cardCenterX 50 puts
            // the image at x = -330.
            imageLocalPosition_x = -380 + DataManager.Instance.getMaster_Card(result.cardId).cardCenterX;
            imageLocalPosition_y = 0;
            imageScale_x = 1f; imageScale_y = 1f;

        }else{
            //直立ポーズ
            Debug.Log("直立ポーズであると判定");
            imageSize_x = 640;
            imageSize_y = 902;
            imageLocalPosition_x = -380;
            imageLocalPosition_y = -224;
            imageScale_x = 1f; imageScale_y = 1f;
        }

        cardImage.rectTransform.sizeDelta = new Vector2(imageSize_x, imageSize_y);
        cardImage.rectTransform.localPosition = new Vector2(imageLocalPosition_x, imageLocalPosition_y);
        cardImage.rectTransform.localScale = new Vector2(imageScale_x, imageScale_y);
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageName_card, cardImage.GetComponent<Image>()));

        // The parameter-up subtitle is loaded first; a failed skill-up replaces it below.
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_titleImage_parameterUp", gachaResultTitleImage2));

        if (result.powerUpType == CardPowerUpManager.PowerUpType.SkillUp)
        {
            // A skill-up that gained no levels counts as a failure and gets the failure title,
            // subtitle and sound.
            if (result.lvUpNum > 0)
            {
                yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_titleImage_cardPowerUpResult1", gachaResultTitleImage));
                BGMManager.Instance.PlaySE("se_getExp");
            }
            else 
            {
                yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_titleImage_cardPowerUpResult0", gachaResultTitleImage));
                yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_titleImage_noparameterUp", gachaResultTitleImage2));
                BGMManager.Instance.PlaySE("se_failure");
            }
        }else if (result.powerUpType == CardPowerUpManager.PowerUpType.LvUp) {
            // The level-up title sprite is chosen by successKind. Example: successKind 2 loads
            // "sprite_titleImage_cardPowerUpResult2".
            yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_titleImage_cardPowerUpResult"+successKind, gachaResultTitleImage));
            BGMManager.Instance.PlaySE("se_getExp");
        }
        else {
            // Any other type, which here is the limit break, always uses the success title.
            yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_titleImage_cardPowerUpResult1", gachaResultTitleImage));
            BGMManager.Instance.PlaySE("se_getExp");
        }


        DataManager.Instance.ShowNowDownloadingObjects(false, "");

        yield return null;
    }

    public void Close()
    {
        // Clears the items chosen for this power-up before returning to the power-up screen.
        DataManager.Instance.initializeSelectedItem();
        gameObject.SetActive(false);

        int itemType = 0;
        // Maps the power-up type back to the item type it uses. An unmatched type would pass 0.
        switch (result.powerUpType) {
            case CardPowerUpManager.PowerUpType.LvUp:
                itemType = CSDEF.ITEM_CARDLVUP;
                break;
            case CardPowerUpManager.PowerUpType.SkillUp:
                itemType = CSDEF.ITEM_CARDSKILLUP;
                break;
            case CardPowerUpManager.PowerUpType.LimitBreak:
                itemType = CSDEF.ITEM_CARDLIMITBREAK;
                break;
        }
        cardPowerUpManager.Open(result.cardId, itemType);
    }

    public void OnClickPowerUpResultEnd() {
        // Restarts the BGM that the cut-in stopped when it opened.
        BGMManager.Instance.Replay();
        Close();
    }
    public void OnClickCloseNote()
    {
        noteObject.SetActive(false);
    }
}
