/*
 * Shows the player's message inbox. Open removes old buttons and starts InitMessage, which fetches
 * the list from the server only when messageList is null, then builds one button per enabled
 * message with its present text and icon. A button hands its Message to MessageManager, and the
 * claim-all button runs AllReceive_Coroutine, which claims and deletes messages, refreshes the
 * card and item lists, shows a summary popup and reopens the box. Message objects write claim
 * outcomes into receiveSuccessList and receiveFailedList through their parent link, so those lists
 * are cleared before each claim flow.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class MessageBoxManager : MonoBehaviour{

    public GameObject iconPrefab_item;
    public Image bgImage;

    public GameObject messageButtonPrefab;
    public StageSelectManager stage;
    public MessageManager messageManager;

    public Text TitleText;
    public Text countText;
    public GameObject scrollRect;

    /// <summary>
    /// Null means not fetched: InitMessage fetches only then and Close sets it back to null. An
    /// Open without Close in between reuses the cached objects, and those deleted meanwhile are
    /// hidden through their enable flag.
    /// </summary>
    private List<Message> messageList;
    /// <summary>
    /// Filled by Message.Receive through its parent reference and read by AllReceive_Coroutine for
    /// the popup summary.
    /// </summary>
    public List<Message> receiveSuccessList = new List<Message>();
    public List<Message> receiveFailedList = new List<Message>();


    public void Open(){

        this.gameObject.SetActive(true);
        //メッセージリストが存在していた場合削除
        GameObject[] messageObject = GameObject.FindGameObjectsWithTag("Message");
        foreach (GameObject obj in messageObject) {
            Destroy(obj);
        }

        //メッセージリスト取得・表示開始
        StartCoroutine(InitMessage());
    }

    private IEnumerator InitMessage(){
        StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_system", bgImage));
        // 準備
        //  messageList が 無ければ一覧情報を取得
        if(messageList == null){
            messageList = new List<Message>();
            // The callback rebuilds the list from json["messages"]. A null response returns false
            // and leaves the list empty, and entries NewMessage cannot parse are logged and left
            // out.
            DataManager.Instance.AddCallAPI(HousamoAPIFactory.GetMessageList()
                .setFuncSuccess(json => {
                    if (json == null) {
                        return false;
                    }
                    messageList.Clear();
                    foreach(SimpleJSON.JSONNode node in json["messages"].Childs){
                        Message message = Message.NewMessage(node);
                        if (message != null) {
                            message.setParent(this);
                            messageList.Add(message);
                        } else {
                            Debug.LogError("Message NULL!!\n" + node.ToString());
                        }
                    }
                    return true;
                })
            );
            // The list is filled inside the callback, so the button loop has to wait for the
            // queued call to finish.
            yield return DataManager.Instance.APICall();
        }

        // 変数宣言
        int showMessageN = 0;

        foreach (Message message in messageList) {
            if (!message.enable) {
                continue;
            }

            // showMessageN counts only shown messages, so buttons stack 150 units apart from -80:
            // the third shown button sits at -80 - 2*150 = -380.
            GameObject clone = Instantiate(messageButtonPrefab, new Vector3(0, -80 -(showMessageN * 150), 0), Quaternion.identity);

            clone.transform.FindChild("MessageTitleText").GetComponent<Text>().text = message.subject;

            string presentText = string.Empty;
            // A presentId of 0 leaves the right-hand text empty; otherwise it is the master card
            // or item name, "×" and the count.
            if (message.presentId != 0) {
                presentText = (message.presentType == Message.PresentType.CARD ? DataManager.Instance.getMaster_Card(message.presentId).name : DataManager.Instance.getMaster_Item(message.presentId).name) + "×" + message.presentNum;
            }

            clone.transform.FindChild("MessageText_L").GetComponent<Text>().text = string.Empty;
            clone.transform.FindChild("MessageText_R").GetComponent<Text>().text = presentText;

            // ボタンイベント
            System.Action<GameObject, Message> AddListener = delegate(GameObject obj, Message messageObj) {
                obj.GetComponent<Button>().onClick.AddListener(() => { this.OnClickMessage(messageObj); });
            };
            AddListener(clone, message);

            // 親を登録
            clone.transform.SetParent(scrollRect.transform, false);

            // Cards use "icon_" plus the card filename. Items whose filename contains "coin" or
            // "stone" share one fixed icon, other items use "icon_item_" plus the filename, and
            // any other type gets "icon_none". Each icon load is awaited before the next button is
            // built.
            if (message.hasPresent) {
                // アイコン
                string imageName = string.Empty;
                switch(message.presentType) {
                case Message.PresentType.CARD:
                    imageName = "icon_" + DataManager.Instance.getMaster_Card(message.presentId).filename;
                    break;
                case Message.PresentType.ITEM:
                    string itemFilename = DataManager.Instance.getMaster_Item(message.presentId).filename;
                    if (itemFilename.IndexOf("coin") != -1) {
                        imageName = "icon_item_coin";
                    } else if (itemFilename.IndexOf("stone") != -1) {
                        imageName = "icon_item_stone";
                    } else {
                        imageName = "icon_item_" + itemFilename;
                    }
                    break;
                default:
                    imageName = "icon_none";
                    break;
                }
                yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageName, clone.transform.FindChild("IconImage").GetComponent<Image>()));
            }

            ++showMessageN;
        }
        countText.text = "メッセージ数： " + showMessageN;

        // Loads the background sprite again once all buttons exist; it is started without waiting
        // for it.
        StartCoroutine(ShowImage());
        yield return null;
    }
    private IEnumerator ShowImage(){
        yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_system", bgImage));
    }

    public void ClearReceiveList()
    {
        receiveSuccessList.Clear();
        receiveFailedList.Clear();
    }

    // 全て受け取るボタン
    public void OnClickAllReceiveButton(){

        // Clearing first makes the popup cover only what this run claims.
        ClearReceiveList();

        StartCoroutine (AllReceive_Coroutine() );
    }

    // 全て受け取るボタン
    public IEnumerator AllReceive_Coroutine(){
        if (messageList != null) {
            bool isRefresh = false;
            foreach(Message message in messageList) {
                if (message == null) {
                    continue;
                }
                if (!message.enable) {
                    continue;
                }
                // false skips the per-message list refresh and the one-second wait, and a single
                // refresh of both lists runs after the loop. Messages with no present or one already
                // received are not claimed and add nothing to the result lists.
                yield return message.Receive(false);
                yield return message.Delete();
                isRefresh = true;
            }

            // カード一覧とアイテム一覧のチェーンコール
            if (isRefresh) {
                // This one refresh of both user lists stands in for the per-type refresh each
                // Receive(false) call skips.
                DataManager.Instance.AddCallAPI(HousamoAPIFactory.GetUserCardList());
                DataManager.Instance.AddCallAPI(HousamoAPIFactory.GetUserItemList());
                yield return DataManager.Instance.APICall();
            }
            // With no claim attempted, for example when no message carries an unclaimed present,
            // no popup is shown.
            if (receiveSuccessList.Count > 0 || receiveFailedList.Count > 0) {
                PopupWindowManager popup = PopupWindowManager.CreateWindow();
                if (receiveSuccessList.Count > 0) {
                    popup.AddMessage("以下のアイテムを受け取りました。");
                    popup.AddMessage(getSummaryMessage(receiveSuccessList));
                }
                if (receiveFailedList.Count > 0) {
                    popup.AddMessage("以下のアイテムの受け取りができませんでした。");
                    popup.AddMessage(getSummaryMessage(receiveFailedList));
                }
                popup.AddButton("CLOSE", null);
                popup.Show();
            }
        }
        // Runs even when messageList was null; with a cached list, messages whose delete succeeded
        // (enable false) drop out of the redraw.
        Open();
    }

    /// <summary>
    /// Adds up presentNum by category: cards, and items split by CSDEF id into coins, stones
    /// (either stone id), friend points and other items; NONE presents count nowhere. Only nonzero
    /// categories get a line, in the order cards, items, coins, friend points, stones, joined by
    /// newlines. "#,0" adds group separators, so coin messages of 500 and 1000 give one coin line
    /// showing 1,500.
    /// </summary>
    static string getSummaryMessage(List<Message> messageList){
        List<string> lines = new List<string>();
        int cardCount = 0;
        int itemCount = 0;
        int coinCount = 0;
        int stoneCount = 0;
        int friendPointCount = 0;
        foreach (Message message in messageList) {
            if (message.presentType == Message.PresentType.CARD) {
                cardCount += message.presentNum;
            }else if (message.presentType == Message.PresentType.ITEM) {
                if (message.presentId == CSDEF.ITEM_COIN) {
                    coinCount += message.presentNum;
                }else if (message.presentId == CSDEF.ITEM_FREESTONE || message.presentId == CSDEF.ITEM_STONE) {
                    stoneCount += message.presentNum;
                }else if (message.presentId == CSDEF.ITEM_FRIENDPT) {
                    friendPointCount += message.presentNum;
                } else {
                    itemCount += message.presentNum;
                }
            }
        }
        if (cardCount > 0) {
            lines.Add(string.Format("カード:{0:#,0}枚", cardCount));
        }
        if (itemCount > 0) {
            lines.Add(string.Format("アイテム:{0:#,0}個", itemCount));
        }
        if (coinCount > 0) {
            lines.Add(string.Format("コイン:{0:#,0}個", coinCount));
        }
        if (friendPointCount > 0) {
            lines.Add(string.Format("戦友Pt:{0:#,0}個", friendPointCount));
        }
        if (stoneCount > 0) {
            lines.Add(string.Format("転光石:{0:#,0}個", stoneCount));
        }
        
        string summary = string.Empty;
        foreach(string line in lines) {
            if (summary != string.Empty) {
                summary += "\n";
            }
            summary += line;
        }
        return summary;
    }


    /// <summary>
    /// Dropping the list makes the next Open fetch a fresh one from the server.
    /// </summary>
    public void Close(){
        this.gameObject.SetActive( false );

        //生成したメッセージボックスを削除
        messageList.Clear();
        messageList = null;
    }

    public void OnClickMessage(Message message){

        // Message.Receive adds to the parent's lists, so they are emptied before a single message
        // is opened.
        ClearReceiveList();
        messageManager.Open(message);
    }

    public void OnClickClose(){

        Close();
        stage.Open();
    }

    /// <summary>
    /// One inbox entry. NewMessage builds it from the list response, Read adds the body, Receive
    /// claims its present and Delete removes it on the server. Server results land in enable,
    /// isPresentReceived and lastReceiveResult, which both managers read after the coroutines
    /// finish.
    /// </summary>
    public class Message {
        public enum PresentType
        {
            NONE,
            CARD,
            ITEM
        }

        public int messageId; // APIのparam.id
        public bool isRead; // 既読かどうか
        public bool hasPresent; // プレゼント付きかどうか

        /// <summary>
        /// Set by InitMessage; while it is null, Receive records its outcome in no list.
        /// </summary>
        private MessageBoxManager _parent = null;

        /// <summary>
        /// Becomes false only when the server confirms a delete; InitMessage then skips the entry
        /// and AllReceive_Coroutine ignores it.
        /// </summary>
        public bool enable = true;
        public string subject = string.Empty;
        public string message = string.Empty;

        public bool isPresentReceived = false; // プレゼントを受け取り済みかどうか
        public PresentType presentType = PresentType.NONE;
        public int presentId;
        public int presentNum;
        public string receivedAt;
        public bool lastReceiveResult = false;
        /// <summary>
        /// Only Read's success callback sets this, so a Message object fetches its details until
        /// one fetch succeeds.
        /// </summary>
        public bool isDetailSet = false;

        public Message(){
        }

        public void setParent(MessageBoxManager parent) {
            _parent = parent;
        }

        /// <summary>
        /// objectType 0 forces hasPresent false whatever objectFlag says, 1 is a single card with
        /// id objectId, and 2 is an item whose count comes from objectValues.num. Any other type
        /// keeps NONE but leaves hasPresent as sent. The body stays null until Read, and any
        /// exception is logged and turns into a null result.
        /// </summary>
        static public Message NewMessage(SimpleJSON.JSONNode json) {
            if (json == null) {
                return null;
            }
            try {
                Message message = new Message();
                message.messageId = json["messageId"].AsInt;
                message.subject = json["subject"].Value;
                message.message = null;
                message.isRead = json["readFlag"].AsBool;
                message.hasPresent = json["objectFlag"].AsBool;
                message.receivedAt = json["receivedAt"].Value;
                message.enable = true;
                switch(json["objectType"].AsInt) {
                case 0: //HOUSAMO_API.RESULT.MESSAGE.LIST.OBJECT.TYPE.NONE:
                    message.presentType = PresentType.NONE;
                    message.hasPresent = false;
                    break;
                case 1: //HOUSAMO_API.RESULT.MESSAGE.LIST.OBJECT.TYPE.CARD:
                    message.presentType = PresentType.CARD;
                    message.presentId = json["objectId"].AsInt;
                    message.presentNum = 1;
                    break;
                case 2: //HOUSAMO_API.RESULT.MESSAGE.LIST.OBJECT.TYPE.ITEM:
                    message.presentType = PresentType.ITEM;
                    message.presentId = json["objectId"].AsInt;
                    message.presentNum = json["objectValues"]["num"].AsInt;
                    break;
                }
                message.isPresentReceived = json["objectReceivedFlag"].AsBool;
                return message;
            } catch (System.Exception e) {
                Debug.LogError("NewMessage Error!![" + e.Message + "]\n" + json.ToString());
                return null;
            }
        }

        /// <summary>
        /// Uses the same objectType mapping as NewMessage and overwrites the list values with those
        /// from the detail response.
        /// </summary>
        public IEnumerator Read() {
            if (!isDetailSet) {
                DataManager.Instance.AddCallAPI(HousamoAPIFactory.GetMessageRead(this.messageId)
                    .setFuncSuccess(json => {
                        message = json["messageText"].Value;

                        switch(json["objectType"].AsInt) {
                        case 0: //HOUSAMO_API.RESULT.MESSAGE.LIST.OBJECT.TYPE.NONE:
                            presentType = PresentType.NONE;
                            hasPresent = false;
                            break;
                        case 1: //HOUSAMO_API.RESULT.MESSAGE.LIST.OBJECT.TYPE.CARD:
                            presentType = PresentType.CARD;
                            presentId = json["objectId"].AsInt;
                            presentNum = 1;
                            break;
                        case 2: //HOUSAMO_API.RESULT.MESSAGE.LIST.OBJECT.TYPE.ITEM:
                            presentType = PresentType.ITEM;
                            presentId = json["objectId"].AsInt;
                            presentNum = json["objectValues"]["num"].AsInt;
                            break;
                        }
                        isPresentReceived = json["objectReceivedFlag"].AsBool;
                        isDetailSet = true;
                        return true;
                    })
                );
                yield return DataManager.Instance.APICall();
            }
        }

        /// <summary>
        /// The single-message path: a successful claim refreshes the matching user list and then
        /// deletes the message.
        /// </summary>
        public IEnumerator Receive() {
            yield return Receive(true);
        }

        /// <summary>
        /// Does nothing for a message with no present or an already received one, so nothing is
        /// added to the parent's lists.
        /// The callback returns true for a refused claim too, and the outcome is carried by
        /// receiveResult.
        /// </summary>
        public IEnumerator Receive(bool doChainCall) {
            // When nothing is claimed, lastReceiveResult keeps whatever an earlier call left
            // there, false on a new object.
            if (hasPresent && !isPresentReceived) {
                bool receiveResult = false;
                DataManager.Instance.AddCallAPI(HousamoAPIFactory.PostMessageReceive(this.messageId)
                    .setFuncSuccess(json => {
                        if (json["receiveResult"].AsBool) {
                            this.isPresentReceived = true;
                            receiveResult = true;
                        } else {
                            receiveResult = false;
                        }
                        return true;
                    })
                );
                yield return DataManager.Instance.APICall();

                // Copied into a field so a caller such as MessageManager can read the outcome
                // after the coroutine ends.
                lastReceiveResult = receiveResult;
                if (_parent != null) {
                    if (receiveResult) {
                        _parent.receiveSuccessList.Add(this);
                    } else {
                        _parent.receiveFailedList.Add(this);
                    }
                }
                // Only the user list matching the present type is refreshed, with a one-second
                // WaitForSeconds passed to APICall; Delete then runs, and it goes through because
                // a successful claim set isPresentReceived.
                if (receiveResult && doChainCall) {
                    if (presentType == PresentType.CARD) {
                        DataManager.Instance.AddCallAPI(HousamoAPIFactory.GetUserCardList());
                    } else if (presentType == PresentType.ITEM) {
                        DataManager.Instance.AddCallAPI(HousamoAPIFactory.GetUserItemList());
                    }
                    yield return DataManager.Instance.APICall(new WaitForSeconds(1));

                    yield return Delete();
                }
            }
        }

        /// <summary>
        /// enable only turns false when deleteResult is true, so a refused delete leaves the
        /// message visible.
        /// </summary>
        public IEnumerator Delete() {
            // 受け取り済み、またはプレゼント無しのものは削除する
            if (isPresentReceived || !hasPresent) {
                DataManager.Instance.AddCallAPI(HousamoAPIFactory.PostMessageDelete(this.messageId)
                    .setFuncSuccess(json => {
                        if (json["deleteResult"].AsBool) {
                            this.enable = false;
                        }
                        return true;
                    })
                );
                yield return DataManager.Instance.APICall();
            }

        }
    }
}
