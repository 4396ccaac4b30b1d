/*
 * Browses scenario recollections from the option screen. Open starts a coroutine that queues a
 * quest-list request and collects the ids the server marks cleared into clearedQuestIds, and it
 * draws a grid of quest-type buttons from master data straight away. Picking a type switches the
 * grid to one column of cleared quests of that type that have a character. Picking a quest sets
 * memory mode on DataManager and loads the Adv scene. Each redraw and Close first destroys the
 * current buttons, both the tracked ones and any found by tag.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;




public class OptionMemoryManager : MonoBehaviour {

    public OptionManager optionManager;
    public GameObject scrollRect;

    public GameObject questTypeButtonPrefab;
    public GameObject questButtonPrefab;


    List<GameObject> questList = new List<GameObject>();

    private bool isReady = false;

    List<int> clearedQuestIds = new List<int>();

    public void Open() {
        gameObject.SetActive(true);

        // The request is only queued before the type list is drawn, so clearedQuestIds may still
        // be empty, or still filling, when a type is picked; such a pick is ignored until isReady.
        StartCoroutine(Connect_QuestList());
        ShowQuestTypeList();
    }

    private IEnumerator Connect_QuestList() {
        // Reset on every Open, so ids from an earlier visit are dropped and type picks wait for
        // the fresh list.
        isReady = false;

        clearedQuestIds.Clear();

        DataManager.Instance.AddCallAPI(
            HousamoAPIFactory.GetQuestQuestList()
            .setFuncError((www, errorCode, errorMsg) => false)
            .setFuncSuccess(json =>
            {
                foreach (SimpleJSON.JSONNode qJson in json["quests"].Childs)
                {
                    // Only entries flagged isCleared are kept, and only their questId is read.
                    if (qJson["isCleared"].AsBool)
                    {
                        clearedQuestIds.Add(qJson["questId"].AsInt);
                    }
                }

                return true;
            })
        );

        yield return StartCoroutine(DataManager.Instance.APICall());

        // Set once the API call coroutine has run to its end.
        isReady = true;
    }

    public void ShowQuestTypeList() {

        // レイアウトの変更
        scrollRect.GetComponent<GridLayoutGroup>().cellSize = new Vector2(300, 164);
        scrollRect.GetComponent<GridLayoutGroup>().constraintCount = 2;

        DestroyAllButtons();

        foreach (Master_QuestType type in DataManager.Instance.master_QuestType) {

            //クエスト種別（キャラ以外）は除外。
            if (type.memoryName == null) continue;
            if (type.questTypeId == 0) continue;
            if (type.questTypeId == 4) continue;
            if (type.questTypeId == 5) continue;
            if (type.questTypeId == 7) continue;

            // Buttons follow master_QuestType order, and their art is loaded from Resources by
            // type id, so type 2 uses Quests/sprite_btn_memory_questType2.
            var questTypeButton = Instantiate(questTypeButtonPrefab);
            questTypeButton.GetComponent<Image>().sprite = Resources.Load("Quests/sprite_btn_memory_questType" + type.questTypeId, typeof(Sprite)) as Sprite;

            // Copied so that each listener passes its own type id.
            int questTypeId = type.questTypeId;
            questTypeButton.GetComponent<Button>().onClick.AddListener(delegate {
                this.OnClickQuestType(questTypeId);
            });
            questTypeButton.transform.SetParent(scrollRect.transform, false);
            questList.Add(questTypeButton);
        }
    }

    public void ShowQuestList(int questTypeId) {

        // レイアウトの変更
        scrollRect.GetComponent<GridLayoutGroup>().cellSize = new Vector2(648, 100);
        scrollRect.GetComponent<GridLayoutGroup>().constraintCount = 1;

        // デバッグ用
        Debug.Log("ShowQuestList...questTypeId: " + questTypeId);

        DestroyAllButtons();

        List<Master_Quest> quests = new List<Master_Quest>();

        // The list is built from cleared ids rather than master data, so uncleared quests never
        // appear. Ids with no master entry, quests with charaId 0 and quests of other types are
        // skipped.
        foreach (int qId in clearedQuestIds)
        {
            Debug.Log("SHOW? questId: " + qId);

            Master_Quest quest = DataManager.Instance.getMaster_Quest(qId);
            if (quest == null) { continue; }

            if (quest.charaId == 0) continue;

            if (quest.questType != questTypeId) continue;

            quests.Add(quest);
        }

        // Sorted by ascending questId, because clearedQuestIds keeps the order of the response.
        quests.Sort((a, b) => a.questId - b.questId);

        foreach (Master_Quest quest in quests) {
            var questButton = Instantiate(questButtonPrefab);
            string questTypeName = Master_QuestInfo.ConvertQuestTypeToString(quest.questType);

            questButton.GetComponent<Image>().sprite = Resources.Load("Quests/sprite_questBtn", typeof(Sprite)) as Sprite;
            questButton.transform.FindChild("QuestNameText").GetComponent<Text>().text = quest.name;
            questButton.transform.FindChild("QuestSpotNameText").GetComponent<Text>().text = quest.spotName;
            questButton.transform.FindChild("QuestLvText").GetComponent<Text>().text = "--";
            questButton.transform.FindChild("QuestApCostText").GetComponent<Text>().text = "--";
            // The icon path is the character's filename plus 01, so a filename abc loads
            // Icons/icon_abc01.
            questButton.transform.FindChild("QuestIconMaskImage/QuestIconImage").GetComponent<Image>().sprite = Resources.Load("Icons/icon_" + DataManager.Instance.getMaster_Chara(quest.charaId).filename + "01", typeof(Sprite)) as Sprite;

            int questId = quest.questId;
            // Each listener captures its own copy of the quest id.
            questButton.GetComponent<Button>().onClick.AddListener(delegate {
                this.OnClickQuest(questId);
            });
            questButton.transform.SetParent(scrollRect.transform, false);
            questList.Add(questButton);
        }
    }

    public void OnClickQuestType(int questTypeId) {

        // デバッグ用
        Debug.Log("OnClickQuestType");

        // Picks made before the quest-list coroutine finishes do nothing, and the type grid stays
        // as it is.
        if (isReady == false) return;
        ShowQuestList(questTypeId);
    }

    public void OnClickQuest(int questId) {

        // bgm節
        BGMManager.Instance.Stop();

        Master_Quest quest = DataManager.Instance.getQuest(questId);
        // Both values are set on DataManager before LoadScene, so they are already in place when
        // the Adv scene loads.
        DataManager.Instance.set_scenarioMemoryFlag(true);
        DataManager.Instance.currentSelectMode = "QuestMemory";
        SceneManager.LoadScene("Adv");
    }

    public void DestroyAllButtons() {
        // Destroys every object tagged QuestButton or IconButton anywhere in the scene, not only
        // those in this grid, and then the tracked buttons.
        var questButtons = GameObject.FindGameObjectsWithTag("QuestButton");
        foreach (GameObject childButton in questButtons) {
            Destroy(childButton);
        }

        var iconButtons = GameObject.FindGameObjectsWithTag("IconButton");
        foreach (GameObject iconButton in iconButtons) {
            Destroy(iconButton);
        }

        foreach (GameObject quest in questList) {
            Destroy(quest);
        }
        questList.Clear();
    }

    public void Close() {
        // Buttons are removed before the option manager reopens and this panel hides.
        DestroyAllButtons();
        optionManager.Open();
        gameObject.SetActive(false);
    }
}
