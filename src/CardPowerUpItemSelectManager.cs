/*
 * Shows a selectable grid of owned items of one item type, for use in a card power-up. Open
 * records the type and card, builds a sorted list of IDs filtered by type and element, creates one
 * icon per owned unit not already selected, and then loads the sprites and the count text.
 * Clicking an icon records the item in DataManager, closes this screen and reopens
 * CardPowerUpManager. The filter and sort controls change the shared state and then call Close and
 * Open to rebuild the grid from scratch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class CardPowerUpItemSelectManager : MonoBehaviour
{    
    public Image bgImage;
    public GameObject iconPrefab;

    public CardManager cardManager;
    public CardSelectManager cardSelectManager;
    public CardPowerUpManager cardPowerUpManager;
    public HomeHelpManager homeHelpManager;
    public Text totalItemNText;

    private bool isCompleted;
    private int cardId;
    private int upProbs;
    /// <summary>
    /// Holds the icons created by the last ShowSelectItemIcon call, each paired with the bundle
    /// image name to load onto it.
    /// </summary>
    private List<ImageGameObject> clone_selectItem = new List<ImageGameObject>();
    private int[] itemId = new int[5];
    private List<ImageGameObject> imageObjects = new List<ImageGameObject>();

    /// <summary>
    /// Sorted item IDs that pass the type and element filters; rebuilt on every Open.
    /// </summary>
    private int[] enableItemIdList;

    private int itemType;

    public GameObject scrollRect;

    //==============================================
    //============ ここからソートフィルター ============

    /// <summary>
    /// フィルター用
    /// </summary>
    public GameObject setFilterObject;
    /// <summary>
    /// Indexed by Master_Item.element, so element values must lie between 0 and 5. A true entry
    /// hides that element.
    /// </summary>
    public bool[] isFilteredElement = new bool[6];
    public Button[] setFilterButton = new Button[6];
    public Button sortOrderButton;
    public bool isAscendingSort = true;

    public void Open(int powerUpCardId, int inputItemType)
    {
        gameObject.SetActive(true);

        //アイテム種別を設定
        itemType = inputItemType;
        // The list depends on itemType, so itemType has to be set before this call.
        CalcEnableItemIdList();
        cardId = powerUpCardId;

        //セレクトアイテムアイコンを用意
        ShowSelectItemIcon();

        // The icons must exist before ShowImage runs, because it loads a sprite onto each one.
        StartCoroutine(ShowImage());
    }

    /// <summary>
    /// 使用条件を満たすアイテム一覧を生成
    /// </summary>
    private void CalcEnableItemIdList()
    {
        List<Master_Item> itemList = new List<Master_Item>();
        foreach (var masterItem in DataManager.Instance.getAllMaster_Item()) {
            if (masterItem.type != itemType)
                continue;
            // 表示しないelementならスキップ
            if (isFilteredElement[masterItem.element])
                continue;

            // Items whose type does not match or whose element is filtered out never reach the
            // sort or the grid.
            itemList.Add(masterItem);
        }
        itemList.Sort((x, y) =>
        {
            // An item missing from the master lookup sorts after all found items. isAscendingSort
            // is consulted only when both items are missing; every other key always sorts
            // ascending.
            var _x = DataManager.Instance.getMaster_Item(x.itemId);
            var _y = DataManager.Instance.getMaster_Item(y.itemId);
            
            if (_x == null && _y == null) {
                if (isAscendingSort) {
                    return x.itemId - y.itemId;
                }
                return y.itemId - x.itemId;
            } else if (_x == null) {
                return 1;
            } else if (_y == null) {
                return -1;
            }

            //レア度昇順
            if (x.rarity != y.rarity) {
                // Rarity is compared first, then weaponId, then itemId. Example: two items of
                // equal rarity with weaponId 3 and 1 put the weaponId 1 item first.
                return x.rarity - y.rarity;
            }

            //武器バラバラ
            if (x.weaponId != y.weaponId)
            {
                return x.weaponId - y.weaponId;
            }

            return x.itemId - y.itemId;
        });

        enableItemIdList = new int[itemList.Count];
        var index = 0;
        foreach (var masterItem in itemList) {
            enableItemIdList[index] = masterItem.itemId;
            index++;
        }
    }

    /// <summary>
    /// セレクトアイテムアイコンを用意
    /// </summary>
    private void ShowSelectItemIcon()
    {
        // Destroys the icons from the previous build so that a reopen does not stack a second grid
        // on top.
        foreach (ImageGameObject imageObj in clone_selectItem)
        {
            Destroy(imageObj.gameObject);
        }
        clone_selectItem.Clear();

        foreach (var enableItemId in enableItemIdList)
        {
            var master_item = DataManager.Instance.getMaster_Item(enableItemId);

            if (master_item.type != itemType)
                continue;
            
            // The available count is the owned count minus each time this ID already appears in
            // the selected-item list. Example: 3 owned with 2 already selected leaves 1 icon.
            int hasNum = DataManager.Instance.getUser_Item(enableItemId).haveN;
            for (int i = 0; i < DataManager.Instance.getSelectedItem().Length; i++)
            {
                if (DataManager.Instance.getSelectedItem()[i] == enableItemId)
                {
                    hasNum--;
                }
            }
            if (hasNum < 1) {
                continue;
            }

            for (int k = 0; k < hasNum; k++)
            {
                // Six columns 130 units apart starting at x = -300, and rows 120 units apart
                // starting at y = 100. Example: the 8th icon (Count 7) lands in column 1, row 1,
                // at (-170, -20).
                int distance_item_x = -300 + (clone_selectItem.Count % 6) * 130;
                int distance_item_y = 100 + Mathf.FloorToInt(clone_selectItem.Count / 6) * -120;

                GameObject clone_object = Instantiate(iconPrefab, new Vector3(distance_item_x, distance_item_y, 0), Quaternion.identity);
                // Passing false keeps the computed position as a local position inside the scroll
                // content.
                clone_object.transform.SetParent(this.scrollRect.transform, false);

                string imageName = "icon_item_" + master_item.filename;
                var user_item = DataManager.Instance.getUser_Item(enableItemId);
                int haveN = user_item.haveN;
                // 今回のメンバーで付けている分は減らしておく
                int[] selectedItems = DataManager.Instance.getSelectedItem();
                for (int i = 0; i < DataManager.Instance.getSelectedItem().Length; i++)
                {
                    if (enableItemId == selectedItems[i])
                    {
                        haveN--;
                    }
                }
                clone_object.transform.FindChild("IconButtonText").GetComponent<Text>().text = "";

                // Copies the ID into a local variable so that each listener keeps its own item ID.
                int _enableItemId = enableItemId;
                clone_object.GetComponent<Button>().onClick.AddListener(() => OnClickSelectItem(_enableItemId));
                clone_selectItem.Add(new ImageGameObject(imageName, clone_object));
            }
        }
    }

    /// <summary>
    /// 画像を表示
    /// </summary>
    private IEnumerator ShowImage()
    {
        int totalItemN = 0;
        // アイテムアイコンを貼る
        foreach (ImageGameObject obj in clone_selectItem)
        {
            // Unity reports destroyed objects as null, so icons already removed by
            // DeleteItemButtons are skipped.
            if (obj.gameObject == null) { continue; }

            // The icon sprite loads are started without waiting; only the background load below is
            // awaited.
            StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(obj.imageName, obj.gameObject.transform.FindChild("IconButtonCharaImage").GetComponent<Image>()));
            totalItemN++;
        }

        // 背景貼る
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_system", bgImage));

        // The count is the number of icons built, that is available units and not distinct items,
        // shown against 99.
        if (itemType == CSDEF.ITEM_CARDLVUP)
        {
            totalItemNText.text = "経験値アイテム " + totalItemN + "/ 99個";
        }
        else
        {
            totalItemNText.text = "スキル強化アイテム " + totalItemN + "/ 99個";
        }

        // 完了
        isCompleted = true;
        // The help screen is opened only after the grid and the text are ready.
        homeHelpManager.Open("cardPowerUpItemSelect");

        yield return null;
    }

    /// <summary>
    /// アイテム選択
    /// </summary>
    /// <param name="useItemId">使用するアイテムのID</param>
    public void OnClickSelectItem(int useItemId)
    {
        // The selection is stored in DataManager, and CardPowerUpManager reads it when it opens
        // for the same card and item type.
        DataManager.Instance.setSelectedItem(useItemId);
        Close();
        cardPowerUpManager.Open(cardId, itemType);
    }

    public void Close()
    {
        DeleteItemButtons();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// もどるボタンのコールバック
    /// </summary>
    public void OnClickBack()
    {
        // Clears the local item ID slots before leaving without a selection.
        for (int i = 0; i < itemId.Length; i++)
        {
            itemId[i] = 0;
        }
        Close();
        Jump();
    }

    /// <summary>
    /// 各ボタン削除
    /// </summary>
    private void DeleteItemButtons()
    {
        // Destroys every object in the scene tagged IconButton, not only the icons in
        // clone_selectItem.
        GameObject[] obj = GameObject.FindGameObjectsWithTag("IconButton");
        foreach (GameObject g in obj)
        {
            Destroy(g);
        }
    }
    /// <summary>
    /// 戻り先の画面を開く
    /// </summary>
    private void Jump()
    {
        // No other screen is opened unless the current select mode contains "TeamMemberSelect".
        if (DataManager.Instance.currentSelectMode.Contains("TeamMemberSelect")) {
            cardSelectManager.Open(1);
        }
    }



    /// <summary>
    /// フィルターのやつの制御
    /// </summary>
    public void OnClickFilter(int orderN)
    {
        // Toggling only changes the flag and dims the button to 0.3 alpha; the grid is rebuilt
        // when the filter panel closes.
        if (isFilteredElement[orderN])
        {
            isFilteredElement[orderN] = false;
            setFilterButton[orderN].gameObject.GetComponent<Image>().color = new Color(1, 1, 1, 1);
        }
        else
        {
            isFilteredElement[orderN] = true;
            setFilterButton[orderN].gameObject.GetComponent<Image>().color = new Color(1, 1, 1, 0.3f);
        }
    }

    public void OnClickOpenFilter()
    {
        setFilterObject.SetActive(true);
    }
    public void OnClickCloseFilter()
    {
        setFilterObject.SetActive(false);
        Close();
        // Close and Open rebuild the list and the grid with the updated filter flags.
        Open(cardId, itemType);
    }

    public void OnClickChangeSort()
    {
        if (isAscendingSort)
        {
            isAscendingSort = false;
            // The button sprite is loaded from Resources, not from a bundle, to show the new
            // order.
            sortOrderButton.GetComponent<Image>().sprite = Resources.Load("CardSelect/sprite_btn_order2", typeof(Sprite)) as Sprite;
        }
        else
        {
            isAscendingSort = true;
            sortOrderButton.GetComponent<Image>().sprite = Resources.Load("CardSelect/sprite_btn_order1", typeof(Sprite)) as Sprite;
        }
        Close();
        Open(cardId, itemType);
    }

    /// <summary>
    /// Pairs the bundle image name with the icon object it will be drawn onto.
    /// </summary>
    public class ImageGameObject {
        public string imageName;
        public GameObject gameObject;
        public ImageGameObject(string imageName, GameObject gameObject) {
            this.imageName = imageName;
            this.gameObject = gameObject;
        }
    }
}
