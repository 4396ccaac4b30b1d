/*
 * Warns when either of two capped item types could overflow. It totals the user's held counts for
 * each type and shows the alert if adding 10 would exceed that type's maximum; otherwise the panel
 * closes itself at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ItemAlertManager : MonoBehaviour
{

	public GameObject questItemAlertObject;
	public Text questItemAlertText;
	
	public void Open() {
		this.gameObject.SetActive(true);
		
		this.questItemAlertObject.SetActive(false);
		
		
		int ex2Sum = 0;
		int ex3Sum = 0;
		List<Master_Item> allItems = new List<Master_Item>();
		foreach(	Master_Item data in DataManager.Instance.getAllMaster_Item() ) {
			allItems.Add (data);
		}
		int[] itemKeys = DataManager.Instance.getUser_Item_Keys ();
		// Items of any other type add to neither sum.
		foreach( int key in itemKeys ) {
			User_Item item = DataManager.Instance.getUser_Item(key);
			if ( DataManager.Instance.getMaster_Item(item.itemId).type == CSDEF.ITEM_CARDLVUP ) {
				ex2Sum += item.haveN;
			} else if ( DataManager.Instance.getMaster_Item(item.itemId).type == CSDEF.ITEM_CARDSKILLUP ) {
				ex3Sum += item.haveN;
			}
		}
		Debug.Log ("経験値強化アイテム： "+ ex2Sum+" / 最大"+ CSDEF.ITEM_MAXHAVEN_TYPE2 + "個");
		Debug.Log ("スキル強化アイテム： "+ ex3Sum+" / 最大"+ CSDEF.ITEM_MAXHAVEN_TYPE3 + "個");
		
		// This is the assumed gain for each type; if a cap were 100, holding 91 would already
		// trigger the alert, since 101 exceeds it.
		int getItem = 10;
		if ( ex2Sum + getItem > CSDEF.ITEM_MAXHAVEN_TYPE2
			|| ex3Sum + getItem > CSDEF.ITEM_MAXHAVEN_TYPE3
		    ) {
			this.questItemAlertObject.SetActive(true);
			this.questItemAlertText.text = "以下のアイテムには所持数最大制限があります。\n" +
				"これを超えて入手した場合、消滅します。\n";
			this.questItemAlertText.text += "\n経験値強化アイテム： "+ ex2Sum+" / 最大"+ CSDEF.ITEM_MAXHAVEN_TYPE2 + "個\n";
			this.questItemAlertText.text += "スキル強化アイテム： "+ ex3Sum+" / 最大"+ CSDEF.ITEM_MAXHAVEN_TYPE3 + "個\n\n";
		} else {
			this.gameObject.SetActive(false);
			this.questItemAlertObject.SetActive(false);
		}
		
	}
	
	public void OnClickCloseItemAlert() {
		this.gameObject.SetActive (false);
		this.questItemAlertObject.SetActive (false);
	}
}
