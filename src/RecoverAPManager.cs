/*
 * Dialog for spending an item to restore AP. Open labels and enables four fixed item buttons from
 * the player's holdings. Each item button records its id in selectedItemId and shows a
 * confirmation. The confirm OK passes that id to a coroutine, which queues a use-item request
 * through DataManager and then waits on the API call. The response updates the stored AP and fills
 * the result popup, and closing the result also hides the whole dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// APを回復する為のアイテム使用UI
/// </summary>
public class RecoverAPManager : MonoBehaviour {
	public GameObject confirmObject;
	public GameObject resultObject;
	public Text explainText;
	public Text confirmText;
	public Text resultText;
	/// <summary>
	/// Both arrays are indexed in step with the item list built in Open, so each needs at least
	/// four entries in that same order.
	/// </summary>
	public GameObject[] useItemButton = new GameObject[4];
	public Text[]       useItemButtonText = new Text[4];

	int selectedItemId = 0;

	public void Open( bool isShort ) {
		if (isShort) {
			explainText.text = "APが足りません。アイテムを使用してAPを回復しますか？";
		} else {
			explainText.text = "アイテムを使用してAPを回復しますか？";
		}
		int[] items = new int[] {
			CSDEF.ITEM_STONE,
			CSDEF.ITEM_RECOVERAPALL,
			CSDEF.ITEM_RECOVERAPHALF,
			CSDEF.ITEM_RECOVERAPMINI
		};
		for( int i = 0; i < items.Length; i++ ) {
			int itemId = items[i];
			int haveN = DataManager.Instance.getUser_Item(itemId).haveN;
			int freeStoneN = 0;
			string itemName = DataManager.Instance.getMaster_Item(itemId).name;
			// Paid and free stones are counted together on the stone button, and its name drops
			// both bracketed suffixes so one label covers both kinds.
			if( itemId == CSDEF.ITEM_STONE) {
				// 転光石の場合はFREE_転光石の分も加算する
				freeStoneN = DataManager.Instance.getUser_Item(CSDEF.ITEM_FREESTONE).haveN;
				haveN = haveN + freeStoneN;
				itemName = itemName.Replace("（有償）", string.Empty).Replace("（無償）", string.Empty);
			}
			useItemButtonText[i].text = string.Format("{0}を使用 AP+{1} (残り{2}個)",
				itemName, DataManager.Instance.GetRecoveredAPByItem( itemId ), haveN
			);
			// Disabling the Button component rather than the object keeps an empty item visible
			// but unclickable, shown greyed out.
			if( 0 < haveN ) {
				useItemButtonText[i].color = Color.white;
				useItemButton[i].GetComponent<Button>().enabled = true;
				useItemButton[i].GetComponent<Image>().color = Color.white;
			} else {
				useItemButtonText[i].color = Color.black;
				useItemButton[i].GetComponent<Button>().enabled = false;
				useItemButton[i].GetComponent<Image>().color = Color.gray;
			}
		}
		gameObject.SetActive(true);
	}
	public void OnClickCancel() {
		gameObject.SetActive(false);
		confirmObject.SetActive(false);
		resultObject.SetActive(false);
	}

	public void Co_showConfirm() {
		string itemName = DataManager.Instance.getMaster_Item(selectedItemId).name;
		if( selectedItemId == CSDEF.ITEM_STONE) {
			itemName = itemName.Replace("（有償）", string.Empty).Replace("（無償）", string.Empty);
		}
		confirmText.text = itemName + "を1個消費して\nAPを回復します。\n本当に実行しますか？";
		confirmObject.SetActive(true);
	}

	public void OnClickOK_UseStone() {
		selectedItemId = CSDEF.ITEM_STONE;
		Co_showConfirm();
	}

	public void OnClickOK_UseRecoverAPAllItem() {
		selectedItemId = CSDEF.ITEM_RECOVERAPALL;
		Co_showConfirm();
	}

	public void OnClickOK_UseRecoverAPHalfItem() {
		selectedItemId = CSDEF.ITEM_RECOVERAPHALF;
		Co_showConfirm();
	}

	public void OnClickOK_UseRecoverAPMiniItem() {
		selectedItemId = CSDEF.ITEM_RECOVERAPMINI;
		Co_showConfirm();
	}

	public void OnClickConfirmOK(){
		// The id is passed by value, so a later click that changes selectedItemId does not affect
		// a request already started.
		StartCoroutine( Co_OnClickConfirmResultOK(selectedItemId) );
	}
	#region アイテムを使用してAPを回復する
	public IEnumerator Co_OnClickConfirmResultOK( int useItemId ) {
		// とりあえずの所持APを一時保存しておく
		int beforeAp = DataManager.Instance.user_Player.playerAp;
		int afterAp = 0;
		int maxAp = DataManager.Instance.getMaster_Rank(DataManager.Instance.user_Player.playerRank).apMax;
		string itemName = DataManager.Instance.getMaster_Item(useItemId).name;
		if( useItemId == CSDEF.ITEM_STONE) {
			itemName = itemName.Replace("（有償）", string.Empty).Replace("（無償）", string.Empty);
		}
		DataManager.Instance.AddCallAPI( HousamoAPIFactory.PostUserUseRepairItem ( useItemId )
			.setFuncError((www, errorCode, errorMsg) => {
				PopupResultText("通信に失敗しました");
				return true;
			})
			.setFuncSuccess(json => {
				// 回復後のAPを反映する
				if( json["ap"] != null && 0 < json["ap"].AsInt) {
					DataManager.Instance.user_Player.playerAp = json["ap"].AsInt;
					afterAp = DataManager.Instance.user_Player.playerAp;
				}
				// レスポンスの形式が不正
				if( json["result"] == null ) {
					PopupResultText("通信に失敗しました");
					return true;
				}
				// 実行に失敗
				if( !json["result"].AsBool) {
					PopupResultText(json["errorMessage"].Value);
					return true;
				}
				// 回復した場合
				if( beforeAp < afterAp ) {
					// Argument {3} appears twice for the rank's maximum; for example, before 5,
					// after 30 and max 50 shows AP (5/50) → (30/50).
					PopupResultText(string.Format("{0}を使用しました。\nAP ({1}/{3}) → ({2}/{3})",
						itemName, beforeAp, afterAp, maxAp
					));
				} else {
					PopupResultText(string.Format("{0}を使用しました。",
						itemName
					));
				}
				return true;
			})
		);
		// The coroutine ends only after DataManager's APICall has finished running.
		yield return DataManager.Instance.APICall();
	}

	public void OnClickResultOK() {
		resultObject.SetActive(false);
		OnClickCancel();
	}

	private void PopupResultText( string showText ) {
		resultText.text = showText;
		resultObject.SetActive(true);
	}
	#endregion
}
