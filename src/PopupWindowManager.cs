/*
 * Builds modal popup windows from a prefab loaded from Resources: CreateWindow makes a new
 * instance with its sample content removed, AddMessage and AddButton fill it, and Show displays
 * it. Each button runs its callback with its own value and then closes the popup. Close destroys
 * the whole instance, so every popup is used once and a new one comes from CreateWindow.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using System;

public class PopupWindowManager : MonoBehaviour {

	public class PopupMessage
	{
		public GameObject obj;
		public string message = "";
	};

	public class PopupButton
	{
		public bool enable;
		public Action<string> onClick;
		public GameObject obj;
		public string value = "";
	};

	public GameObject prefabMessage;
	public GameObject prefabButton;

	public GameObject popupWindow;	// includeing background panel
	public GameObject popupWindowContents;	// inclucing message text and buttons
	public GameObject popupWindowContentMessages;
	public GameObject popupWindowContentButtons;

	/// <summary>
	/// Kept so Close can destroy the objects created by AddButton and AddMessage.
	/// </summary>
	List<PopupButton> buttonList = new List<PopupButton>();
	List<PopupMessage> messageList = new List<PopupMessage>();

	/// <summary>
	/// Create new instance of this (from PrefabPopup).
	/// </summary>
	/// <returns>The window.</returns>
	public static PopupWindowManager CreateWindow()
	{
		PopupWindowManager manager = null;

		GameObject wobj = Resources.Load<GameObject>("Prefabs/Popup/Popup");
		GameObject obj = GameObject.Instantiate (wobj);

		manager = obj.GetComponent<PopupWindowManager> ();

		// delete all of message and buttons sample in prefab
		foreach (GameObject go in manager.popupWindowContentMessages
			.GetComponentsInChildren<Transform>(false)
			.Where(c => c != manager.popupWindowContentMessages.transform)
			.Select(c => c.gameObject) ) {
			Destroy (go);
		}
		foreach (GameObject go in manager.popupWindowContentButtons
			.GetComponentsInChildren<Transform>(false)
			.Where(c => c != manager.popupWindowContentButtons.transform)
			.Select(c => c.gameObject) ) {
			Destroy (go);
		}

		return manager;
	}

	void Start () {
	}
	
	void Update () {
	}

	public void AddMessage( string message )
	{
		var newMessage = new PopupMessage();
		newMessage.message = message;

		var msg = GameObject.Instantiate( this.prefabMessage );

		msg.GetComponent<Text>().text = newMessage.message;
		msg.transform.SetParent( this.popupWindowContentMessages.transform );

		newMessage.obj = msg;

		messageList.Add (newMessage);
	}

	public void AddButton( string value, Action<string> onClickAction )
	{
		var btn = new PopupButton();
		btn.value = value;
		btn.onClick = onClickAction;

		var obj = GameObject.Instantiate( this.prefabButton );
		// The closure captures btn, so the callback gets the value given to AddButton; a null
		// callback still closes the popup.
		obj.GetComponent<Button> ().onClick.AddListener( () => {
			if (btn.onClick != null) {
				btn.onClick(btn.value);
			}
			Close();
		});
		obj.transform.FindChild("ButtonText").GetComponent<Text>().text = btn.value;
		obj.transform.SetParent(this.popupWindowContentButtons.transform);
		btn.obj = obj;

		buttonList.Add (btn);
	}

	/// <summary>
	/// Show popup window
	/// </summary>
	public void Show()
	{
		// A popup with no buttons gets a Close button with no callback so it can still be
		// dismissed.
		if ( this.buttonList.Count <= 0 ) {
			this.AddButton( "Close", null );
		}
		this.popupWindow.SetActive (true);
		this.gameObject.SetActive (true);
		StartCoroutine( ScrollInit() );
	}

	IEnumerator ScrollInit()
	{
		// Waits one frame end so the layout is built before the scroll view is set; 1 is the top
		// of the content.
		yield return new WaitForEndOfFrame ();
		this.popupWindowContents.GetComponent <ScrollRect> ().verticalNormalizedPosition = 1;
	}

	/// <summary>
	/// Close the popup.
	/// </summary>
	public void Close()
	{
		foreach (var bt in buttonList) {
			Destroy (bt.obj);
		}
		this.buttonList.Clear ();

		foreach (var mes in messageList ) {
			Destroy (mes.obj);
		}
		this.messageList.Clear ();

		this.popupWindow.SetActive (false);
		this.gameObject.SetActive (false);
		// Destroys the popup itself, so it cannot be shown again after closing.
		Destroy (this.gameObject);
	}
}
