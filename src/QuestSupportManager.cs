/*
 * Builds the support-player selection list. Open destroys earlier buttons and takes DataManager's
 * support players, reversed for descending order. It skips players whose leader card's element is
 * filtered out and creates one button per remaining player, recording it with its icon name.
 * ShowFriendListIconImage then starts the icon loads, waits for the background and sets
 * isCompleted. Choosing a support or closing waits on that flag. Filter and sort changes rebuild
 * the whole list by calling Close and then Open with the stored questId.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuestSupportManager : MonoBehaviour {
    // Fields

    public Image bgImage;
    public QuestListManager questListManager;
    public CardManager cardManager;
    public QuestManager questManager;
    public GameObject supportBtnPrefab;
    /// <summary>
    /// Each created button is parented to this object's transform, so it holds the list content.
    /// </summary>
    public GameObject scrollRect;
    public Button sortOrderButton;
    public GameObject setFilterObject;
    public GameObject detailButtonPrefab;

    public Text totalFriendText;

    /// <summary>
    /// Set only at the end of ShowFriendListIconImage; the selection and close coroutines poll it.
    /// </summary>
    private bool isCompleted;
    /// <summary>
    /// Kept so filter and sort can reopen the same quest. Each button's listener reads this field
    /// at click time, not when the button was created.
    /// </summary>
    private int questId;

    public bool isAscendingSort = true;                                 // 昇順かどうか
    /// <summary>
    /// Indexed directly by a card's elementId, so every elementId must be 0 to 5. A true entry
    /// hides cards of that element.
    /// </summary>
    public bool[] isFilteredElement = new bool[6];     // 属性で絞り込むかどうか

    /// <summary>
    /// Uses the same index as isFilteredElement; a button's transparency reflects that entry.
    /// </summary>
    public Button[] setFilterButton = new Button[6];   // 属性で絞り込むボタン

    /// <summary>
    /// Holds one entry per created button, pairing it with the icon to load. resetImageObject
    /// empties it.
    /// </summary>
    private List<ImageGameObject> imageObjects = new List<ImageGameObject>();

    // Methodds

    // Openで必要なオブジェクトを生成して表示。
    public void Open(int inputQuestId) {
        DataManager.Instance.ShowNowDownloadingObjects(true, string.Empty);
        this.gameObject.SetActive(true);

        questId = inputQuestId;
        // Cleared before the list is built, so a support picked while loading waits until loading
        // is done.
        isCompleted = false;

        // Removes the buttons from any previous Open before new ones are added.
        resetImageObject();

        int friendNum = 0;
        // Ascending is the server's order; descending lists it from the end.
        List<User_SupportPlayer> supportPlayers = new List<User_SupportPlayer>(DataManager.Instance.user_SupportPlayer.Values);
        if (isAscendingSort == false) {
            supportPlayers.Reverse();
        }
        foreach (User_SupportPlayer user_SupportPlayer in supportPlayers) {
            GameObject supportButtonClone;
            // Both branches below replace this name before it is used.
            string imageName = "icon_none";

            int cardId = user_SupportPlayer.leaderCardId;
            Master_Card masterCard = DataManager.Instance.getMaster_Card(cardId);
            // 表示しないelementならスキップ (a friend still counts in the total)
            if (isFilteredElement[masterCard.elementId] == true) {
                if (user_SupportPlayer.isFriend == true) {
                    friendNum++;
                }
                continue;
            }
            supportButtonClone = Instantiate(supportBtnPrefab);                                     // ボタンを生成
            supportButtonClone.transform.FindChild("SupportLockButton").gameObject.SetActive(false);
            // Friends get a type label and "+25" point text; everyone else gets an empty label and
            // "+10".
            if (user_SupportPlayer.isFriend == true) {
                friendNum++;
                supportButtonClone.transform.FindChild("SupportTypeText").GetComponent<Text>().text = "戦友";
                supportButtonClone.transform.FindChild("SupportFriendPointWakuImage/SupportFriendPointWakuText").GetComponent<Text>().text = "戦友Pt +25";
            } else {
                supportButtonClone.transform.FindChild("SupportTypeText").GetComponent<Text>().text = string.Empty;
                supportButtonClone.transform.FindChild("SupportFriendPointWakuImage/SupportFriendPointWakuText").GetComponent<Text>().text = "戦友Pt +10";
            }
            // Player-character cards take an icon name based on body type. For other cards, rarity
            // 2 gives "icon_" + filename + "b", while rarity 3 and above leave the suffix off.
            if (masterCard.charaId == CSDEF.PLAYER_CHARA_ID) {
                imageName = DataManager.getPlayerBodyTypeResourceName("icon_" + masterCard.filename, user_SupportPlayer.playerBodyType);
            } else {
                imageName = "icon_" + masterCard.filename;
                if (masterCard.rarity < 3) {
                    imageName += "b";
                }
            }
            supportButtonClone.transform.FindChild("SupporPlayerNameText").GetComponent<Text>().text = user_SupportPlayer.playerName;
            supportButtonClone.transform.FindChild("SupportPlayerRankText").GetComponent<Text>().text = "Rank " + user_SupportPlayer.playerRank;
            supportButtonClone.transform.FindChild("SupportLvText").GetComponent<Text>().text = string.Empty + user_SupportPlayer.leaderCardLv;
            supportButtonClone.transform.FindChild("SupportLastPlayTimeWakuImage/SupportLastPlayTimeWakuText").GetComponent<Text>().text = "最終ログイン" + User_SupportPlayer.CalcLastLoginString(user_SupportPlayer.lastLoginTime);

            int weaponId = masterCard.weaponId;     // 武器ID
            // master_Weapon is indexed by weaponId directly. This icon loads synchronously from
            // Resources, unlike the card icon, which comes from a bundle later.
            string weaponImageName = "icon_weapon_" + DataManager.Instance.master_Weapon[weaponId].filename;
            supportButtonClone.transform.FindChild("SupportWeaponTypeImage").GetComponent<Image>().sprite = Resources.Load("Icons/Weapon/" + weaponImageName, typeof(Sprite)) as Sprite;

            // 属性の表示設定
            int elementId = masterCard.elementId;
            supportButtonClone.transform.FindChild("SupportElementWakuImage").GetComponent<Image>().sprite = Resources.Load("Icons/Element/icon_element_" + DataManager.Instance.getMaster_Element(elementId).filename, typeof(Sprite)) as Sprite;


            // ボタンにメソッドを登録
            int supportCardPlayerId = user_SupportPlayer.playerId;
            supportButtonClone.GetComponent<Button>().onClick.AddListener(() => { this.OnClickQuestSupport(questId, supportCardPlayerId); });

            // アイコンボタンの親をスクロールコンテクストに指定
            supportButtonClone.transform.SetParent(scrollRect.transform, false);

            // Icon loading is deferred until every button exists, in ShowFriendListIconImage.
            imageObjects.Add(new ImageGameObject(imageName, supportButtonClone));
        }
        // Example: 12 friends with a rank friendMax of 30 shows "12/30".
        totalFriendText.text = friendNum + "/" + DataManager.Instance.getMaster_Rank(DataManager.Instance.user_Player.playerRank).friendMax;
        StartCoroutine(ShowFriendListIconImage());
    }

    // 現在使用していない
    public void OnClickChara(int cardId) {
        Debug.Log("card: " + DataManager.Instance.getMaster_Card(cardId).name);
    }

    // タグの付いたボタンを破棄する
    private void DestroyItem() {
        // Destroys every scene object with these tags, in addition to the list entries removed by
        // resetImageObject.
        GameObject[] supportObjects = GameObject.FindGameObjectsWithTag("SupportButton");				// オブジェクトを入れる	
        foreach (GameObject supportObject in supportObjects) {										// 配列を回してみる
            Destroy(supportObject);
        }

        GameObject[] detailObjects = GameObject.FindGameObjectsWithTag("DetailButton");				// オブジェクトを入れる	
        foreach (GameObject detailObject in detailObjects) {										// 配列を回してみる
            Destroy(detailObject);
        }
    }

    // アイコン画像と背景を読み込んで表示する
    private IEnumerator ShowFriendListIconImage() {
        foreach (ImageGameObject imageObject in imageObjects) {
            // Entries whose object has been destroyed compare equal to null in Unity and are
            // skipped.
            if (imageObject == null) {
                continue;
            }
            if (imageObject.gameObject == null) {
                continue;
            }
            // The icon and unlock loads are started without waiting. Only the background is
            // awaited, so isCompleted can be set before the icons appear.
            StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageObject.imageName, imageObject.gameObject.transform.FindChild("SupportCardIconImage").GetComponent<Image>()));
            StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_unlock", imageObject.gameObject.transform.FindChild("SupportLockButton").GetComponent<Image>()));
        }
        // 背景の読み込み
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_system", bgImage));
        isCompleted = true;
        DataManager.Instance.ShowNowDownloadingObjects(false, string.Empty);
        yield return null;
    }

    // サポート選択画面を閉じる
    public void Close() {
        resetImageObject();
        DestroyItem();
        // Releases assets that the destroyed buttons no longer reference.
        Resources.UnloadUnusedAssets();
        gameObject.SetActive(false);
    }

    // クエストIDとサポーターのプレイヤーIDでクエスト画面を開く
    public void OnClickQuestSupport(int questId, int questSupportId) {
        Debug.Log("questSupportId: " + questSupportId);
        StartCoroutine(OnClickQuestSupport_co(questId, questSupportId));
    }

    private IEnumerator OnClickQuestSupport_co(int questId, int questSupportId) {
        while (isCompleted == false) {
            yield return new WaitForEndOfFrame();
        }
        // The support is set before questManager.Open builds its screen from DataManager; this
        // list closes afterwards.
        DataManager.Instance.setSupportPlayer(questSupportId);  // サポートプレイヤーを設定
        questManager.Open(questId, questSupportId);
        Close();
    }

    public void OnClickClose() {
        StartCoroutine(OnClickClose_co());
    }

    private IEnumerator OnClickClose_co() {
        while (isCompleted == false) {
            yield return new WaitForEndOfFrame();
        }
        // Shows the quest list object again without calling its Open.
        questListManager.gameObject.SetActive(true);
        Close();
    }

    private void resetImageObject() {
        if (imageObjects == null) {
            imageObjects = new List<ImageGameObject>();
        }
        foreach (ImageGameObject imageObject in imageObjects) {
            // Destroy takes effect at the end of the frame, but the list is cleared at once, so
            // the entries are never destroyed twice.
            Destroy(imageObject.gameObject);
        }
        imageObjects.Clear();
    }

    // 属性のフィルタ回り
    // フィルター設定の属性ボタンが押された時。
    public void OnClickFilter(int orderN) {
        // Only the flag and the button's transparency change here, with hidden elements dimmed to
        // 0.3 alpha. The list keeps its contents until OnClickCloseFilter rebuilds it.
        if (isFilteredElement[orderN] == true) {
            isFilteredElement[orderN] = false;
            setFilterButton[orderN].gameObject.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        } else {
            isFilteredElement[orderN] = true;
            setFilterButton[orderN].gameObject.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 0.3f);
        }
    }

    // フィルター設定ボタンが押されたとき
    public void OnClickOpenFilter() {
        setFilterObject.SetActive(true);
    }

    // フィルター設定から出たあとに、画面全体を再描
    public void OnClickCloseFilter() {
        // 情報を破棄して、再描画する
        setFilterObject.SetActive(false);
        // Open resets isCompleted and shows the loading indicator again, so clicks wait for the
        // rebuilt list.
        Close();
        Open(questId);
    }
    // フィルター回り終了。

    // ソートボタンが押されたときに再描画する
    public void OnClickChangeSort() {
        // The order1 sprite marks ascending order and order2 marks descending; the list is then
        // rebuilt in the new order.
        if (isAscendingSort == true) {
            isAscendingSort = false;
            sortOrderButton.GetComponent<Image>().sprite = Resources.Load("CardSelect/sprite_btn_order2", typeof(Sprite)) as Sprite;
        } else {
            isAscendingSort = true;
            sortOrderButton.GetComponent<Image>().sprite = Resources.Load("CardSelect/sprite_btn_order1", typeof(Sprite)) as Sprite;
        }
        Close();
        Open(questId);
    }

    // 画像名とゲームオブジェクトのセット
    public class ImageGameObject {
        // メンバ変数として初期値を指定する
        public GameObject gameObject;
        public string imageName = string.Empty;

        // コンストラクタを指定する
        public ImageGameObject(string imageName, GameObject gameObject) {
            this.imageName = imageName;
            this.gameObject = gameObject;
        }
    }
}
