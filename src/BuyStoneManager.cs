/*
 * Runs the paid-currency shop screen. Opening it resets the paid-amount tally when the stored
 * expiration value no longer matches the current one, asks for the player's age if none is stored,
 * and rebuilds one button for each stone package. Buttons that would push the tally past the
 * purchase limit are disabled. It also sets up Prime31 Google billing, and any purchases found in
 * the inventory query are saved as receipts, consumed and sent to the server. A purchase runs only
 * after the background sprite has loaded; it sets a shared flag that `Update` uses to show the
 * waiting overlay, adds the package price to the tally on success and then closes the screen.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using SimpleJSON;

public class BuyStoneManager : Prime31.MonoBehaviourGUI
{
    //背景
    public UnityEngine.UI.Image bgImage;

    //webview用
    public MyWebViewManager myWebViewManager;
    public GameObject stoneButtonPrefab;

    //購入中
    public GameObject buyStoneWaiting;
    public Text buyStoneWaitingText;

    //石購入一覧
    public GameObject buyStonebuttonObject;

    public GameObject buyStoneResult;
    public Text buyStoneResultText;

    public Text haveStoneText;
    public Text totalStoneNText;
    public Text stoneNText;
    public Text freeStoneNText;
    public Text priceText;

    public GameObject buyStoneError;
    public Text buyStoneErrorText;

    public GameObject confirmAgeObject;


    public GameObject showReceiptObject;
    public Text showReceiptText;

    //石のオブジェクト格納
    private List<GameObject> stoneObjList = new List<GameObject>();
    //準備
    private bool isCompleted = false;
    private bool isWaitingBuyStone = false;

    /// <summary>
    /// Can be called again to rebuild the screen; the age, result and error handlers all do this,
    /// and any old buttons are destroyed first.
    /// </summary>
    public void Open()
    {
		//表示
		gameObject.SetActive(true);
		isCompleted = false;
		if (this.myWebViewManager == null) {
			this.myWebViewManager = GameObject.FindGameObjectWithTag("MyWebView").GetComponent<MyWebViewManager>();
		}
		// 今日が新しい日かどうかのチェック
		if (PaidAmountModule.getExpiration() != PaidAmountModule.getNowExpirationValue()) {
			// The stored expiration value differs from the current one, so the running paid amount
			// is cleared and the new value is saved together with it.
			PaidAmountModule.clearPaidAmount();
			PaidAmountModule.setExpiration(PaidAmountModule.getNowExpirationValue());
			PaidAmountModule.save();
		}
		// クレジットカード購入のため年齢を初回のみ入力させること
        if (PaidAmountModule.getAge() <= 0) {
            // The age prompt is shown, but building the buttons continues underneath;
            // `OnClickAgeConfirm` calls `Open` again once an age is stored.
            this.OpenAgeConfirm ();
        }
        // ボタンの作成
        ShowBuyStoneButton();

        //所持数
        int stoneId = CSDEF.ITEM_STONE;
        int freeStoneId = CSDEF.ITEM_FREESTONE;

        //所持数の取得
        int stoneN = DataManager.Instance.getUser_Item(stoneId).haveN;
        int freeStoneN = DataManager.Instance.getUser_Item(freeStoneId).haveN;
        // The displayed count is the sum of paid and free stones.
        int totalStoneN = stoneN + freeStoneN;

        haveStoneText.text = "購入したい転光石のセットを選択して下さい" + "\n"+"現在の転光石所持数： " + totalStoneN +"個";


        // 商品一覧(プロダクトID)を取得する
        Prime31.GoogleIAB.init(CSDEF.GOOGLE_PUBLIC_KEY);
        // Prime31 signature checking is turned off; each receipt is instead sent to the server
        // together with its signature.
        Prime31.GoogleIAB.setAutoVerifySignatures(false);
        var skus = new List<string>();
        foreach (var stone in DataManager.Instance.master_Stone) {
            skus.Add(stone.productId);
        }
        var listener = DataManager.Instance.gameObject.GetComponent<Prime31.GoogleIABEventListener>();
        // This callback runs for every purchase the inventory query returns. Each one is wrapped
        // as JSON with "receipt" and "signature", saved locally, consumed on the store side, and
        // then sent through `apiPurchase` using the saved form.
        listener.funcQueryInventorySucceededEvent = purchaseList =>
        {
            foreach (Prime31.GooglePurchase googlePurchase in purchaseList)
            {
                if (googlePurchase == null)
                {
                    continue;
                }
                JSONClass jsonObj = new JSONClass();
                jsonObj.Add("receipt", googlePurchase.originalJson);
                jsonObj.Add("signature", googlePurchase.signature);
                string androidReceipt = jsonObj.ToString();
                string saveReceipt = DataManager.Instance.saveReceipt(androidReceipt);
                // コンシュームする
                Prime31.GoogleIAB.consumeProduct(googlePurchase.productId);
                // API叩いてDB更新
                StartCoroutine(DataManager.Instance.apiPurchase(saveReceipt));
            }
        };
        // The query asks about every product ID listed in `master_Stone`, including entry 0, even
        // though no button is made for it.
        Prime31.GoogleIAB.queryInventory(skus.ToArray());
		
	}
    /// <summary>
    /// Redraws only the owned-stone text from the current item counts; the buttons are not rebuilt.
    /// </summary>
    public void Refesh()
    {
        //所持数
        int stoneId = CSDEF.ITEM_STONE;
        int freeStoneId = CSDEF.ITEM_FREESTONE;

        //所持数の取得
        int stoneN = DataManager.Instance.getUser_Item(stoneId).haveN;
        int freeStoneN = DataManager.Instance.getUser_Item(freeStoneId).haveN;
        int totalStoneN = stoneN + freeStoneN;

        haveStoneText.text = "購入したい転光石のセットを選択して下さい" + "\n" + "現在の転光石所持数： " + totalStoneN + "個";
    }
    //ストーンボタンを表示
    private void ShowBuyStoneButton()
    {
        //一度ボタンを廃棄
        DestroyStoneObject();
        // The paid amount is read once, so every button is checked against the same tally.
        int paidAmount = PaidAmountModule.getPaidAmount();
        //新しいボタンを生成
        for (int i = 1; i < DataManager.Instance.master_Stone.Length; i++)
        {
            if (DataManager.Instance.master_Stone.Length <= i) { continue; }
            Master_Stone stoneMasterData = DataManager.Instance.master_Stone[i];
            if (stoneMasterData == null) { continue; }

            //ストーンボタンを生成
            GameObject stoneButtonObj = GameObject.Instantiate(stoneButtonPrefab);
            stoneObjList.Add(stoneButtonObj);

            //このオブジェクトのｃヒエラルキーで設定
            stoneButtonObj.transform.SetParent(buyStonebuttonObject.transform, false);
            //中身を変える
            int paidStone = stoneMasterData.stoneN;
            int freeStone = stoneMasterData.freeStoneN;
            int totalStone = paidStone + freeStone;

            stoneButtonObj.transform.FindChild("TotalStoneNText").GetComponent<UnityEngine.UI.Text>().text = totalStone.ToString();
            stoneButtonObj.transform.FindChild("StoneNText").GetComponent<UnityEngine.UI.Text>().text = paidStone.ToString();
            stoneButtonObj.transform.FindChild("FreeStoneNText").GetComponent<UnityEngine.UI.Text>().text = freeStone.ToString();
            stoneButtonObj.transform.FindChild("PriceText").GetComponent<UnityEngine.UI.Text>().text = stoneMasterData.price_android.ToString();

            // A package is disabled when its price plus the amount already paid is over the limit.
            // For example, a price of 1000 with 4500 already paid against a limit of 5000 gives
            // 5500, so the button is grayed out and its click is turned off.
            if (stoneMasterData.price_android + paidAmount > PaidAmountModule.GetBuyStoneAmountLimit()) {
                stoneButtonObj.GetComponent<Image>().color = Color.gray;
                stoneButtonObj.GetComponent<Button>().enabled = false;
            }
            // The product ID is passed into the helper as an argument, so each button's listener
            // is bound to its own package.
            System.Action<Button.ButtonClickedEvent, string> add_Onclick = (onclk, productId) =>
            {
                // クリックしたらStoneを追加する処理に飛びます．
                onclk.AddListener(() =>
                {
                    //クリックしたらStoneをProductIDを設定して飛ばす処理
                    this.OnClickBuyStone(productId);
                });
            };
            add_Onclick(stoneButtonObj.GetComponent<Button>().onClick, stoneMasterData.productId);

        }
        //完了、画像
        StartCoroutine(ShowImage());
    }
    // 画像を表示する
    private IEnumerator ShowImage()
    {
        // `isCompleted`, which purchases and closing wait on, becomes true only after this
        // background sprite has loaded.
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_system", bgImage));

        //完了
        isCompleted = true;
        yield return null;
    }


    // 閉じる
    public IEnumerator Close()
    {
        // Closing waits for the background load to finish and polls once per frame.
        while (!isCompleted)
        {
            yield return new WaitForEndOfFrame();
        }
        gameObject.SetActive(false);
    }

    public void OnClickOpenUrl(string openUrl)
    {
        myWebViewManager.ClickOnWebOpen(openUrl);
    }

    public void OnClickAddStone_Debug()
    {
        Refesh();

    }

    //戻るボタン処理
    public void OnClickBack()
    {
        StartCoroutine(Close());
    }
    //エラーボタン
    public void OnClickBuyStoneError()
    {
        // ボタンを破棄する
        DestroyStoneObject();
        //エラー表示を消す
        buyStoneError.SetActive(false);
        //new StoneWindow
        Open();
    }

    // 購入ボタン
    public void OnClickBuyStone(string productId)
    {
        // Clicks made while the screen is still loading are dropped rather than queued.
        if (!this.isCompleted)
        {
            return ;
        }
        StartCoroutine(OnClickBuyStone_co(productId));
    }

    // 購入ボタン
    public IEnumerator OnClickBuyStone_co(string productId)
    {
        // This wait ends at once when called through `OnClickBuyStone`, because that method has
        // already checked `isCompleted`.
        while (!isCompleted)
        {
            yield return new WaitForEndOfFrame();
        }
        StartCoroutine(ShowConfirmationText(productId));
        yield return null;
    }
    // 購入確認
    private IEnumerator ShowConfirmationText(string productId)
    {
        //プラットホームで分岐
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            Debug.Log("購入可能を確認しました:Windows Editor");
            StartCoroutine(ShowConfirmationText_co(productId));
        }
        // The purchase flow starts only in the Windows editor or on Android; on any other platform
        // the click does nothing.
        if (Application.platform == RuntimePlatform.Android)
        {
            StartCoroutine(ShowConfirmationText_co(productId));
        }
        yield return null;
    }
    // 購入確認
    private IEnumerator ShowConfirmationText_co(string productId)
    {
        //フラグを立てる
        DataManager.Instance.isPurchasingStone = true;

        //使う
        #pragma warning disable 414
        string[] productIdentifiers = new string[]{
            "pelraro_4jhapp002_sn001",
            "pelraro_4jhapp002_sn002",
            "pelraro_4jhapp002_sn003",
            "pelraro_4jhapp002_sn004",
            "pelraro_4jhapp002_sn005",
            "pelraro_4jhapp002_sn006",
        };
        #pragma warning restore 414

        // The waiting overlay that shows this text is switched on by `Update` because
        // `isPurchasingStone` was just set.
        buyStoneWaitingText.text = "現在、購入処理を行っています……\n少々お待ち下さい";
        // ---購入処理---
        yield return StartCoroutine(DataManager.Instance.buyStone(productId));
        // 購入完了通知
        bool isPurchaseSuccessful = false;
        // The result comes from a flag that `DataManager.buyStone` leaves behind, so it must be
        // read after that coroutine has finished.
        isPurchaseSuccessful = DataManager.Instance.isBuyStoneSuccessful;
        if (isPurchaseSuccessful)
        {
            int paidAmount = 0;
            // The price is taken from the first master entry whose product ID matches.
            foreach (Master_Stone stone in DataManager.Instance.master_Stone) {
                if (stone.productId == productId) {
                    paidAmount = stone.price_android;
                    break;
                }
            }
            // Nothing is added when no entry matches or the price is zero.
            if (paidAmount > 0) {
                PaidAmountModule.addPaidAmount(paidAmount);
                PaidAmountModule.save();
            }
        }
        else
        {
            //エラー表示
            buyStoneErrorText.text = "購入できませんでした";
            buyStoneError.SetActive(true);
        }
        //フラグを解除
        DataManager.Instance.isPurchasingStone = false;
        // Only a successful purchase closes the shop; after a failure the error panel stays open,
        // and its button reopens the shop.
        if (isPurchaseSuccessful) { OnClickBack(); }
        yield return null;
    }

    //購入中表示の切り替え
    void Update()
    {
        // Mirrors the shared purchasing flag onto the waiting overlay every frame.
        if (DataManager.Instance.isPurchasingStone)
        {
            buyStoneWaiting.SetActive(true);
        }
        else
        {
            buyStoneWaiting.SetActive(false);
        }

    }

    public void OpenAgeConfirm()
    {
        confirmAgeObject.SetActive(true);
    }

    public void OnClickShowReceipt()
    {
        // The receipt is appended to the text the panel already holds, so each click adds it
        // again.
        showReceiptText.text += DataManager.Instance.shopReceipt;
        showReceiptObject.SetActive(true);
    }
    public void OnClickAgeConfirm(int age)
    {
        PaidAmountModule.setAge(age);
        confirmAgeObject.SetActive(false);
        // Reopening rebuilds the screen, and the age prompt is now skipped if the stored age is
        // greater than zero.
        this.Open();
    }

    public void ShowConfirmAge()
    {
        //購入結果を初期化しておく。
        buyStoneResult.SetActive(false);
        this.Open();
    }
    public void OnClickCloseReceipt()
    {
        showReceiptObject.SetActive(false);
    }

    //購入結果を消す
    public void OnClickCloseResult()
    {
        buyStoneResult.SetActive(false);
        // Reopening rebuilds the buttons so they reflect the updated paid amount and stone count.
        this.Open();
    }


    //オブジェクトを破棄する
    private void DestroyStoneObject()
    {
        foreach (var stoneObj in stoneObjList)
        {
            Destroy(stoneObj);
        }
        // The list is cleared after the objects are destroyed, so a later rebuild starts empty and
        // no buttons are duplicated.
        stoneObjList.Clear();
    }
}
