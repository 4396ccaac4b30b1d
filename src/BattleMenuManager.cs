/*
 * Builds and drives the in-battle menu panel: when it opens, it shows debug buttons if development
 * testing is on, locks the give-up button during the tutorial, and lays out one icon for each drop
 * collected so far. Drop icons are placed in a grid, and their sprite names are stored in arrays
 * indexed in step with the icons. A coroutine then loads those sprites one at a time and raises
 * `isCompleted`, which the back button waits on before closing. The other handlers close the panel
 * and then hand off to the result screen, to the give-up confirmation or to the battle manager's
 * game-over path.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class BattleMenuManager : MonoBehaviour
{
    public BattleManager battleManager;
    public BattleResultManager battleResultManager;
    public BattleHelpManager battleHelpManager;
    public GameObject dropObject;
    public GameObject giveUpButton;
    public GameObject winDebugButton;
    public GameObject hpZeroDebugButton;
    public GameObject iconPrefab_item;
    public GameObject confirmGiveUpObject;
    GameObject[] dropClone;
    string[] drop_imageName;
    /// <summary>
    /// Stays false while drop sprites are still loading; `OnClickBack_co` polls it so the panel is
    /// not closed in the middle of a load.
    /// </summary>
    bool isCompleted = false;

    public void Open()
    {	
        //表示
        gameObject.SetActive(true);

        //開発テストしている場合は、hpZero,WinButtonを表示
        if (DataManager.Instance.enableDevelopTest)
        {
            winDebugButton.SetActive(true);
            hpZeroDebugButton.SetActive(true);
        }

        //チュートリアル中のとき
        if (DataManager.Instance.tutorialProgress <= 5)
        {
            //ボタンを使用不可にする。
            giveUpButton.GetComponent<UnityEngine.UI.Button>().enabled = false;
            giveUpButton.GetComponent<UnityEngine.UI.Image>().color = Color.gray;
        }
        else
        {
            //ボタンを使用可能にする。
            giveUpButton.GetComponent<UnityEngine.UI.Button>().enabled = true;
        }

        //配列の初期化
        int index = 0;
        // Both arrays are sized to the full drop count, but a slot is only filled when an icon is
        // created, so unused slots at the end stay null.
        dropClone = new GameObject[DataManager.Instance.user_Quest.dropedList.Count];
        drop_imageName = new string[DataManager.Instance.user_Quest.dropedList.Count];

        //ドロップ処理
        foreach (User_Quest.Phase.Drop drop in DataManager.Instance.user_Quest.dropedList)
        {
            GameObject obj = null;
            string image = string.Empty;

            //表示先
            int dis_i = index;
            int i = index;

            //位置調整
            int WNum = 4;
            int addX = 0;
            int addY = 0;
            // Grid of four icons per row, 160 units apart, shifted by half the background size.
            // For example, index 5 gives column 1 and row 1, so x = 360 - SIZE_BG_X/2 and y = 240
            // - SIZE_BG_Y/2.
            addX = 200 + (dis_i % WNum) * 160 - CSDEF.SIZE_BG_X / 2;
            addY = 400 - (dis_i / WNum) * 160 - CSDEF.SIZE_BG_Y / 2;

            // Only CARD and ITEM drops get an icon; for any other type `obj` stays null and
            // `index` does not advance, so the next drop reuses the same grid position and slot.
            if (drop.type == User_Quest.Phase.Drop.Type.CARD)
            {
                obj = Instantiate(iconPrefab_item, new Vector3(addX, addY, 0f), Quaternion.identity);
                obj.transform.SetParent(dropObject.transform, false);

                //テキスト初期化
                obj.transform.FindChild("BattleResultIconText").GetComponent<UnityEngine.UI.Text>().text = string.Empty;

                int itemId = drop.itemId;
                image = "icon_" + DataManager.Instance.getMaster_Card(itemId).filename;
                obj.transform.FindChild("BattleResultIconText").GetComponent<UnityEngine.UI.Text>().text = "+" + drop.num;

            }
            else if (drop.type == User_Quest.Phase.Drop.Type.ITEM)
            {
                obj = Instantiate(iconPrefab_item, new Vector3(addX, addY, 0f), Quaternion.identity);
                obj.transform.SetParent(dropObject.transform, false);

                //テキスト初期化
                obj.transform.FindChild("BattleResultIconText").GetComponent<UnityEngine.UI.Text>().text = string.Empty;

                int itemId = drop.itemId;
                string filename = DataManager.Instance.getMaster_Item(itemId).filename;
                // Coin and stone items share one icon each no matter what their exact filename is;
                // the coin check runs first, so a name containing both words uses the coin icon.
                if (filename.IndexOf("coin") != -1)
                {
                    image = "icon_item_coin";
                }
                else if (filename.IndexOf("stone") != -1)
                {
                    image = "icon_item_stone";
                }
                else
                {
                    image = "icon_item_" + filename;
                }
                obj.transform.FindChild("BattleResultIconText").GetComponent<UnityEngine.UI.Text>().text = "+" + drop.num;

            }

            //ドロップしたアイテムはとりあえず表示
            if (obj != null)
            {
                // Slots are filled in the same order as `index`, which keeps `dropClone` and
                // `drop_imageName` aligned for `ShowImage`.
                dropClone[i] = obj;
                drop_imageName[i] = image;
                index++;
            }
        }

        // Reset before loading starts so a reopened menu cannot be closed early by a flag left
        // over from the previous opening.
        isCompleted = false;
        StartCoroutine(ShowImage());
    }

    private IEnumerator ShowImage()
    {
        //icon_noneの時は処理しない

        //表示する画像の時はAsyncDownLoad

        for (int index = 0; index < dropClone.Length; index++)
        {
            // Skips the trailing null slots left by drops of other types.
            if (dropClone[index] == null) continue;
            if (drop_imageName[index].Contains("icon_none"))
            {
                continue;
            }

            // Each sprite load is awaited before the next one starts, so the icons fill in one by
            // one in grid order.
            yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(drop_imageName[index], dropClone[index].GetComponent<UnityEngine.UI.Image>()));
        }
        // Set only after every icon has been handled; this releases any waiting `OnClickBack_co`.
        isCompleted = true;
        yield return null;
    }

    // 戦闘メニューを閉じる
    public void Close()
    {
        //アイテムを削除する
        DestroyItem();
        //非表示
        gameObject.SetActive(false);
    }

    //ドロップアイテムを削除する
    private void DestroyItem()
    {
        // Destroys every active object tagged "Item" in the scene, not just the icons made by
        // `Open`; the references in `dropClone` are left in place and are overwritten the next
        // time the menu opens.
        UnityEngine.GameObject[] dropedItemList = UnityEngine.GameObject.FindGameObjectsWithTag("Item");
        foreach (UnityEngine.GameObject item in dropedItemList)
        {
            UnityEngine.GameObject.Destroy(item);
        }
    }

    // 戦闘メニューを戻る
    public void OnClickBattleMenuEnd()
    {
        Close();
    }

    // 戦闘メニューを戻る
    public void OnClickBattleEnd()
    {
        Close();

        BGMManager.Instance.Stop();

        // 戦闘リザルトを起動
        battleResultManager.Open();
    }

    // 味方ピースのHPを1減らす
    public void OnClickHPZero()
    {
        // Debug action: lowers the HP of each team piece by one through `getHp`/`setHp`. Null
        // entries and pieces without a `Piece` component are skipped.
        foreach (GameObject piece in battleManager.teamPieceList)
        {
            if (piece == null)
            {
                //ピースが存在しない場合は処理しない
            }
            else
            {
                Piece pieceScript = piece.GetComponent<Piece>();
                if (pieceScript == null)
                {
                    continue;
                }
                pieceScript.setHp(pieceScript.getHp() - 1);
            }
        }

        //戦闘メニュー閉じる
        Close();
    }

    // 戦闘終了する
    public void OnClickGameOverEnd()
    {
		// Giving up takes two steps: this only shows the confirmation panel, and the battle ends
		// in `OnClickConfirmGameOverEnd`.
		confirmGiveUpObject.SetActive(true);
    }

    // 戦闘終了を確定する
    public void OnClickConfirmGameOverEnd()
    {
        Close();

        // The menu is closed first, so the game-over handling runs with the drop icons already
        // destroyed.
        battleManager.OnClickGameOver();
    }

    // 戦闘終了をキャンセルする
    public void OnClickCancelGameOverEnd()
    {
        confirmGiveUpObject.SetActive(false);
    }

    //戻るボタン
    public void OnClickBack()
    {
        // Closing is deferred to a coroutine because the icon sprites may still be loading when
        // the button is pressed.
        StartCoroutine(OnClickBack_co(0));
    }

    private IEnumerator OnClickBack_co(int questSupportId)
    {
        // Polls once per frame until `ShowImage` sets `isCompleted`.
        while (!isCompleted)
        {
            yield return new WaitForEndOfFrame();
        }
        //こちらを表示
        Close();
    }
}
