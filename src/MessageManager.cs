/*
 * Shows one message's full text and claims its present as soon as it opens. Open_Coroutine waits
 * for Message.Read, writes the subject and body, then deletes a message that was already claimed
 * or has no present, or else claims it and reports the outcome. Both buttons close the panel and
 * call MessageBoxManager.Open, which redraws from its cached list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;


public class MessageManager : MonoBehaviour{
	
	public MessageBoxManager messageBoxManager;

	public Text messageText;

	private int messageId;
    private MessageBoxManager.Message openMessage;

    public void Open( MessageBoxManager.Message message ){
		
		this.gameObject.SetActive( true );

        openMessage = message;
        StartCoroutine (Open_Coroutine (message));
	}

    private IEnumerator Open_Coroutine(MessageBoxManager.Message message) {
        // The body and present details come from Read's response, so the text is written only
        // after it finishes.
        yield return message.Read();
        messageText.text = message.subject + "\n";
        messageText.text += "\n";
        messageText.text += message.message + "\n";
        if (message.hasPresent) {
            // Stays "？？？" for a present type that is neither CARD nor ITEM.
            string presentText = "？？？";
            switch(message.presentType) {
            case MessageBoxManager.Message.PresentType.CARD:
                Master_Card card = DataManager.Instance.getMaster_Card(message.presentId);
                Master_Chara chara = DataManager.Instance.getMaster_Chara(card.charaId);
                presentText = "【" + card.name + "】" + chara.name;
                break;
            case MessageBoxManager.Message.PresentType.ITEM:
                Master_Item item = DataManager.Instance.getMaster_Item(message.presentId);
                presentText = item.name + " x " + (message.presentNum).ToString() + "個";
                break;
            }
            // An already claimed present is only deleted. Otherwise Receive(true) claims it,
            // refreshes the user list and deletes, and lastReceiveResult picks the success or
            // failure line.
            if (message.isPresentReceived) {
                // すでに入手済みのもの
                yield return message.Delete();
                messageText.text += "\n";
                messageText.text += presentText + " 既に入手済みです。";
            }else{
                yield return message.Receive();
                if (message.lastReceiveResult) {
                    messageText.text += "\n";
                    messageText.text += presentText + "を入手しました！";
                } else {
                    messageText.text += "\n";
                    messageText.text += presentText + "の受け取りができませんでした。";
                }
            }
        } else {
            // A message without a present is deleted the first time it is opened.
            yield return message.Delete();
        }
    }

    public void Close(){
		
		this.gameObject.SetActive( false );
		messageBoxManager.Open();
	}

	public void OnClickErase(){
		
		Close();
	}

	public void OnClickOK(){
		
		Close();
	}
}
