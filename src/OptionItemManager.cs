/*
 * Lists the items the player holds. Open collects the master entry for every user item with a
 * positive count and sorts them by type, then rarity, then id. It then destroys the rows from the
 * previous opening and builds one row per item showing the name, a wrapped note, the count and a
 * rarity star. Each row is kept in clones together with its icon name, and ShowImage starts a
 * bundle load for every icon. Clicking a row shows that item's full note in a separate panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class OptionItemManager : MonoBehaviour {

    public OptionManager optionManager;
    public Text itemNoteText;
    public GameObject itemNoteObject;
    public GameObject itemInListPrefab;
    public GameObject scrollRect;

    private List<ImageGameObject> clones = new List<ImageGameObject>();
    private bool isCompleted = false;

    public void Open() {
        gameObject.SetActive(true);

        List<Master_Item> sortItems = new List<Master_Item>();
        foreach (Master_Item item in DataManager.Instance.getAllMaster_Item()) {
            sortItems.Add(item);
        }

        String comment = "アイテム一覧を表示します。\n";

        int[] keys = DataManager.Instance.getUser_Item_Keys();
        List<Master_Item> lsItems = new List<Master_Item>();
        foreach (int item_id in keys) {
            User_Item item = DataManager.Instance.getUser_Item(item_id);
            // Zero or negative counts are dropped here, so only held items are sorted and shown.
            if (item.haveN <= 0) { continue; }
            Master_Item master = DataManager.Instance.getMaster_Item(item_id);

            lsItems.Add(master);
        }
        
        // 並び順　ItemType 順
        lsItems.Sort((x, y) => {
            if (x.type != y.type) {
                return x.type - y.type;
            }
            if (x.rarity != y.rarity) {
                return x.rarity - y.rarity;
            }
            return x.itemId - y.itemId;
        });

        if (clones == null) {
            clones = new List<ImageGameObject>();
        }
        // Rows from an earlier Open are destroyed before rebuilding, so reopening does not stack a
        // second copy of the list.
        foreach (var clone in clones) {
            Destroy(clone.obj);
        }
        clones.Clear();


        foreach (Master_Item item in lsItems) {
            User_Item uitem = DataManager.Instance.getUser_Item(item.itemId);
            if (uitem.haveN <= 0) { continue; }

            //表記処理-ここから---
            string imageName = "icon_item_" + item.filename;
            var obj = Instantiate(itemInListPrefab);
            obj.transform.SetParent(scrollRect.transform, false);
            obj.transform.FindChild("ItemNameText").GetComponent<Text>().text = (item.name + " ");
            // Notes fill at most two lines of 7 and 6 characters. A 10-character note becomes its
            // first 7 characters, a line break and the last 3. A 20-character note keeps 7 and 6
            // characters and ends with an ellipsis.
            if (item.note.Length <= 7) {
                obj.transform.FindChild("ItemText").GetComponent<Text>().text = item.note + "\n";
            } else if (item.note.Length > 7 && item.note.Length <= 13) {
                obj.transform.FindChild("ItemText").GetComponent<Text>().text = item.note.Substring(0, 7) + "\n" + item.note.Substring(7);
            } else {
                obj.transform.FindChild("ItemText").GetComponent<Text>().text = item.note.Substring(0, 7) + "\n" + item.note.Substring(7, 6) + "…";
            }
            obj.transform.FindChild("ItemHaveNText").GetComponent<Text>().text = uitem.haveN.ToString();

            //レアリティ表示
            obj.transform.FindChild("StarImage").GetComponent<Image>().sprite = Resources.Load("ThinCard/starImage_rarity" + item.rarity, typeof(Sprite)) as Sprite;
            //表記処理-ここまで--- 


            int itemId = item.itemId;
            // Each listener captures its own copy of the id and passes it to OnClickItemList.
            obj.GetComponent<Button>().onClick.AddListener(delegate {
                this.OnClickItemList(itemId);
            });

            clones.Add(new ImageGameObject(imageName, obj));
        }

        StartCoroutine(ShowImage());
    }

    /// <summary>
    /// Pairs a built row with the bundle sprite name that its ItemImage child should receive.
    /// </summary>
    public class ImageGameObject {
        public ImageGameObject(String imageName, GameObject obj) {
            this.imageName = imageName;
            this.obj = obj;
        }
        public String imageName;
        public GameObject obj;
    }


    /// <summary>
    /// Icon loads are started but not awaited, so isCompleted becomes true before the icons arrive.
    /// </summary>
    private IEnumerator ShowImage() {
        foreach (var clone in clones) {
            StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(clone.imageName, clone.obj.transform.FindChild("ItemImage").GetComponent<Image>()));
        }
        isCompleted = true;
        yield return null;
    }

    public void OnClickItemList(int itemId) {
        // An id of 0 opens nothing.
        if (itemId != 0) {
            itemNoteObject.SetActive(true);
            itemNoteText.text = DataManager.Instance.getMaster_Item(itemId).note;
        }
    }

    public void OnClickCloseItemList() {
        itemNoteObject.SetActive(false);
    }

    public void Close() {
        optionManager.Open();
        gameObject.SetActive(false);
    }
}
