/*
 * Lists the quests of one region as buttons and starts the chosen quest. Open removes the previous
 * buttons, then makes a button for each open, playable quest, plus a banner before the first
 * non-main quest when no main quest came first (outside the weekday region) and a "none" banner
 * when the region has no quest. ShowImage starts the icon and region-title sprite loads and sets
 * isCompleted. A click runs OnClickQuest_co after isCompleted: with too little AP it shows the
 * recovery dialog; otherwise it opens the support selection screen or goes straight to the quest
 * screen with no support.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class QuestListManager : MonoBehaviour {

    public StageSelectManager stageSelectManager;
    public ShopManager shopManager;
    public Image regionNameImage;
    public GameObject questButtonPrefab;
    public GameObject questCharaIconBtnPrefab;
    public QuestSupportManager questSupportManager;
    public QuestManager questManager;
    public GameObject scrollRect;
    public GameObject apShortBox;

    /// <summary>
    /// Every button made by Open, with the icon sprite name ShowImage loads into it; placeholders
    /// use "icon_none".
    /// </summary>
    private List<QuestInfo> _clone = new List<QuestInfo>();

    class QuestInfo
    {
        public GameObject gameObject;
        public string imageName;
        public QuestInfo(GameObject obj, string imageName)
        {
            gameObject = obj;
            this.imageName = imageName;
        }
    }

    bool isCompleted = false;

    int regionId;

    public void Open(int inputRegionId)
    {
        DataManager.Instance.ShowNowDownloadingObjects( true );

        regionId = inputRegionId;

        this.gameObject.SetActive(true);

        int questCount = 0;
        // 以前のクエストを削除しておく
        foreach (var obj in _clone)
            Destroy(obj.gameObject);
        _clone.Clear();

        // Objects tagged QuestButton or IconButton are removed scene-wide as well, not only those
        // in _clone.
        GameObject[] questButtonObjects = GameObject.FindGameObjectsWithTag("QuestButton");
        foreach (GameObject questButtonObject in questButtonObjects)
        {
            Destroy(questButtonObject);
        }

        GameObject[] iconButtonObjects = GameObject.FindGameObjectsWithTag("IconButton");
        foreach (GameObject iconButtonObject in iconButtonObjects)
        {
            Destroy(iconButtonObject);
        }
        bool isHasMain = false;
        bool hasQuest = false;
        foreach (Master_QuestInfo questInfo in DataManager.Instance.getMaster_QuestInfoByRegionId(inputRegionId))
        {
            if (!questInfo.isOpen)
                continue;
            if (!DataManager.Instance.GetIsQuestPlayable(questInfo.questId))
            {
                continue;
            }

            hasQuest = true;

            Master_Quest quest =  DataManager.Instance.getMaster_Quest(questInfo.questId);
            Debug.Log(string.Format("quest.questType: {0}, quest.name: {1}", quest.questType, quest.name));
            if (quest.questType == CSDEF.QUESTTYPE_MAIN)
            {
                isHasMain = true;
            }
            else if (quest.questType != CSDEF.QUESTTYPE_MAIN && !isHasMain && regionId != CSDEF.REGION_YOUBI)
            {
                Debug.Log("NO MAIN QUEST!");
                var btnObj_noneMain =  Instantiate(questButtonPrefab);
                btnObj_noneMain.transform.SetParent(scrollRect.transform, false);
                btnObj_noneMain.GetComponent<Image>().sprite = Resources.Load("Quests/questList_main_end", typeof(Sprite)) as Sprite;

                btnObj_noneMain.transform.FindChild("QuestNameText").GetComponent<Text>().text = "";
                btnObj_noneMain.transform.FindChild("QuestTypeText").GetComponent<Text>().text = "";
                btnObj_noneMain.transform.FindChild("QuestLvText").GetComponent<Text>().text = "";
                btnObj_noneMain.transform.FindChild("QuestSpotNameText").GetComponent<Text>().text = "";
                btnObj_noneMain.transform.FindChild("QuestApCostText").GetComponent<Text>().text = "";
                _clone.Add(new QuestInfo(btnObj_noneMain, "icon_none"));
                btnObj_noneMain.gameObject.transform.FindChild("QuestIconMaskImage").gameObject.SetActive(false);

                isHasMain = true;
            }

            var btnObj = Instantiate(questButtonPrefab);
            // Parented to this object first and moved under the scroll view further down;
            // SetParent with false keeps its local layout.
            btnObj.transform.SetParent(base.transform, false);
            string imageName = "";
            {
                btnObj.transform.FindChild("QuestNameText").GetComponent<Text>().text = quest.name;
                switch (quest.questType)
                {
                    case CSDEF.QUESTTYPE_MAIN:
                        btnObj.transform.FindChild("QuestTypeText").GetComponent<Text>().text = "メイン";
                        break;
                    case CSDEF.QUESTTYPE_CHARA:
                        btnObj.transform.FindChild("QuestTypeText").GetComponent<Text>().text = "キャラ";
                        break;
                    case CSDEF.QUESTTYPE_DATE:
                        btnObj.transform.FindChild("QuestTypeText").GetComponent<Text>().text = "デート";
                        break;
                    case CSDEF.QUESTTYPE_FREE:
                        btnObj.transform.FindChild("QuestTypeText").GetComponent<Text>().text = "フリー";
                        break;
                    case CSDEF.QUESTTYPE_YOUBI:
                        btnObj.transform.FindChild("QuestTypeText").GetComponent<Text>().text = "曜日";
                        break;
                    case CSDEF.QUESTTYPE_LIMITED:
                        btnObj.transform.FindChild("QuestTypeText").GetComponent<Text>().text = "限定";
                        break;
                    default:
                        btnObj.transform.FindChild("QuestTypeText").GetComponent<Text>().text = "？？？";
                        break;
                }

                btnObj.transform.FindChild("QuestLvText").GetComponent<Text>().text = "" + quest.lv;
                btnObj.transform.FindChild("QuestSpotNameText").GetComponent<Text>().text = quest.spotName;
                btnObj.transform.FindChild("QuestApCostText").GetComponent<Text>().text = "" + quest.apCost;

                // Unplayed quests show the New badge; played and cleared ones show the Cleared
                // badge; played but uncleared show neither.
                if (!questInfo.isPlayed)
                {
                    btnObj.transform.FindChild("QuestNewImage").gameObject.SetActive(true);
                }
                else if (questInfo.isCleared)
                {
                    btnObj.transform.FindChild("QuestClearedImage").gameObject.SetActive(true);
                }
                imageName = "icon_" + DataManager.Instance.getMaster_Chara(quest.charaId).filename + "01";
            }
            btnObj.transform.SetParent(scrollRect.transform, false);
            // Compared with the rank's maximum AP, not the current AP: a quest costing more than
            // the maximum is grayed and gets no click listener.
            if (quest.apCost <= DataManager.Instance.getMaster_Rank(DataManager.Instance.user_Player.playerRank).apMax)
            {
                // Copied to a local so each listener captures its own quest id.
                int qId = quest.questId;
                btnObj.GetComponent<Button>().onClick.AddListener(() =>
                {
                    Debug.Log("questId : " + qId + " ... " + DataManager.Instance.getMaster_Quest(qId).name);

                    OnClickQuest(qId);
                });
            }
            else
            {
                btnObj.GetComponent<Image>().color = Color.gray;
            }
            _clone.Add(new QuestInfo(btnObj, imageName));

            questCount++;
        }

        // hasQuest is false only when every quest in the region was closed or not playable, or the
        // region had none.
        if (!hasQuest)
        {
            Debug.Log("NO Any QUEST!");
            var btnObj_noneMain =  Instantiate(questButtonPrefab);
            btnObj_noneMain.transform.SetParent(scrollRect.transform, false);
            btnObj_noneMain.GetComponent<Image>().sprite = Resources.Load("Quests/questList_none", typeof(Sprite)) as Sprite;

            btnObj_noneMain.transform.FindChild("QuestNameText").GetComponent<Text>().text = "";
            btnObj_noneMain.transform.FindChild("QuestTypeText").GetComponent<Text>().text = "";
            btnObj_noneMain.transform.FindChild("QuestLvText").GetComponent<Text>().text = "";
            btnObj_noneMain.transform.FindChild("QuestSpotNameText").GetComponent<Text>().text = "";
            btnObj_noneMain.transform.FindChild("QuestApCostText").GetComponent<Text>().text = "";
            _clone.Add(new QuestInfo(btnObj_noneMain, "icon_none"));
            btnObj_noneMain.gameObject.transform.FindChild("QuestIconMaskImage").gameObject.SetActive(false);
        }

        StartCoroutine(ShowImage());
    }

    IEnumerator ShowImage()
    {
        // Regionの文字画像情報を読み込む
        string regionImageName = "sprite_regionImage_" + DataManager.Instance.getMaster_Region(regionId).filename;
        // The loads are started but not awaited, so isCompleted and the loading indicator change
        // in the same frame the loads begin.
        StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(regionImageName, regionNameImage));
        foreach (var obj in _clone)
        {
            StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(obj.imageName, obj.gameObject.transform.FindChild("QuestIconMaskImage/QuestIconImage").GetComponent<Image>()));
        }

        isCompleted = true;

        DataManager.Instance.ShowNowDownloadingObjects( false );

        yield return null;
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    public void OnClickQuest(int questId)
    {
        StartCoroutine(OnClickQuest_co(questId));
    }

	IEnumerator OnClickQuest_co(int questId)
	{
        // Clicks made before ShowImage has run wait here frame by frame.
        while (!isCompleted)
        {
            yield return new WaitForEndOfFrame();
        }

        DataManager.Instance.user_QuestSelect.questId = questId;
        DataManager.Instance.user_QuestSelect.supportId = 0;	// 0: サポート未編成

        // 前提データの取得：クエストデータ
        DataManager.Instance.getQuest(questId);

        Master_Quest quest = DataManager.Instance.getMaster_Quest(questId);
        // Current AP is checked here; the button check in Open used only the rank's maximum AP.
        if (DataManager.Instance.user_Player.playerAp < quest.apCost)
        {
            DataManager.Instance.ShowRecoverAPObjects(true);

            // AP不足のため「クエスト開始」できない
            yield break; // ダイアログを表示するのみ。
        }

        Debug.Log("[" + DataManager.Instance.user_Quest.questId.ToString() + "] supportOK:" + DataManager.Instance.user_Quest.supportOK.ToString());

        // supportOK is read from user_Quest after getQuest(questId) has been called for this
        // quest.
        if (DataManager.Instance.user_Quest.supportOK == CSDEF.TRUE)
        {
            // サポートリスト取得
            {
                yield return DataManager.Instance.GetQuestSupportList(questId);
            }

            // クエストサポート編成
            questSupportManager.Open(questId);

            // ステージ画面を隠す
            this.gameObject.SetActive(false);
        }
        else
        {
            DataManager.Instance.user_Player.currentSupportID = 0;  // クエスト ユーザーのサポートは未設定
            // supportPosition is one-based, hence the -1 when clearing the team's support card
            // slot.
            DataManager.Instance.getCurrentUser_Team().cardId[DataManager.Instance.getCurrentUser_Team().supportPosition - 1] = 0;  //プレイヤーTeamのサポートを外す

            // 0 is passed as the support id, matching the supportId of 0 stored above.
            questManager.Open(questId, 0);

            this.Close();
        }

	}

    public void OnClickClose()
    {
        // Going back reopens the stage select screen before this list is hidden.
        stageSelectManager.Open();
        this.Close();
    }

    public void OnClickJump2ApRecover()
    {
        this.Close();
        stageSelectManager.Close();
        // Both list and stage select are hidden so the shop opens alone.
        shopManager.Open();
    }

    public void OnClickApShortBoxClose()
    {
        apShortBox.SetActive( false );
    }
}
