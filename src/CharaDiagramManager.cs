/*
 * Draws a relationship diagram around one character, using 19 icon buttons cloned from a prefab at
 * fixed positions and filled from the lover, friend and hate links in DataManager's user and
 * master data. Open activates the panel and starts the ShowImage coroutine. ShowImage destroys any
 * earlier icons, gathers who loves the shown character and who shares its lover, then places every
 * slot and sets the three arrows. Close destroys the icons kept in charaObjects, hides the panel
 * and shows the card manager's back button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System.Linq;
using UnityEngine.UI;

public class CharaDiagramManager : MonoBehaviour
{
	/// <summary>
	/// Capacity of charaObjects; the slot loop runs i from 1 to this value minus one, so 19 icons
	/// are made and slot 0 is never used.
	/// </summary>
	private const int MAX_CHARA_ICON_COUNT = 20;

	public GameObject		iconButtonPrefab;
	public CardManager		cardManager;
	public Image			bgImage;
	public Image			Arrow_I_And_You;		//両矢印
	public Image			Arrow_You_And_Other;	//両矢印
	public Image			Arrow_I_And_Other;		//一方矢印

	private int									charaId;				//点線で関係を表示している“わたし”のキャラID
	private int[]								charaIdWhoLovesMe;		//キャラIDを愛している人（最大4人）
	private int[]								charaIdWhoLovesMyLover;	//キャラがさらに愛している人（最大4人）
	/// <summary>
	/// Every clone made by ShowImage, kept so that the next ShowImage or Close can destroy them.
	/// </summary>
	List<GameObject>							charaObjects = new List<GameObject>(MAX_CHARA_ICON_COUNT);

	//--------------------------------------------------------------------------

	public void Open(int showCharaId)
	{
		// The loading indicator is turned on here and off again in ShowImage right after the
		// background sprite request starts, without waiting for that load to finish.
		DataManager.Instance.ShowNowDownloadingObjects(true, string.Empty);
		// The object must be active before StartCoroutine, since Unity cannot start a coroutine on
		// an inactive GameObject.
		this.gameObject.SetActive(true);
		StartCoroutine(ShowImage(showCharaId));
	}

	private IEnumerator ShowImage(int showCharaId)
	{
		// 背景
		StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle ("sprite_bg_diagram", bgImage));
		DataManager.Instance.ShowNowDownloadingObjects(false, string.Empty);
		
		int				cloneX=0;
		int				cloneY=0;
		int				charaId=0;

		if (charaObjects == null)
		{
			charaObjects = new List<GameObject>(MAX_CHARA_ICON_COUNT);
		}

		foreach (GameObject go in charaObjects)
		{
			Destroy(go);
		}

		charaObjects.Clear();

		//誰かさんが愛しているキャラと、わたしの恋人が愛しているキャラをリストアップ
		int	[]charaIdWhoLovesMe = new int[4];						//キーを愛している人
		int [] charaIdWhoLovesMyLover = new int [4];				//キーの恋人が愛している人
		int totalN_charaIdWhoLovesMe = 0;
		int totalN_charaIdWhoLovesMyLover = 0;

		for (int i = 0; i < charaIdWhoLovesMe.Length; i++)
		{
			charaIdWhoLovesMe[i] = 0;
			charaIdWhoLovesMyLover[i] = 0;
		}

		//わたしの愛している人
		int showLoverCharaId = DataManager.Instance.getUser_Chara(showCharaId).loverCharaId;

		//誰かさんが愛しているキャラと、わたしの恋人が愛しているキャラをリストアップ
		foreach (User_Chara chara in DataManager.Instance.user_Chara.Values.Where(c => c.loverCharaId > 0))
		{
			// Because of the else, a character whose lover is the shown one goes only into the
			// first list. Each list keeps its first four matches in dictionary order and drops the
			// rest. With no lover, showLoverCharaId is 0 and the second branch never matches,
			// since the Where keeps only loverCharaId above 0.
			if (chara.loverCharaId == showCharaId)
			{
				if (totalN_charaIdWhoLovesMe < charaIdWhoLovesMe.Length)
				{
					charaIdWhoLovesMe[totalN_charaIdWhoLovesMe] = chara.charaId;
					totalN_charaIdWhoLovesMe++;
				}
			}
			else if (chara.loverCharaId == showLoverCharaId && chara.charaId != showCharaId)
			{
				if (totalN_charaIdWhoLovesMyLover < charaIdWhoLovesMyLover.Length)
				{
					charaIdWhoLovesMyLover[totalN_charaIdWhoLovesMyLover] = chara.charaId;
					totalN_charaIdWhoLovesMyLover++;
				}
			}
		}

		// Each case sets a local position and the character to show. Negative x holds the shown
		// character's own links and positive x its lover's. Slot 11 is the lover's other love,
		// slots 12 to 15 are those who love the shown character, and slots 16 to 19 are those who
		// love the same lover.
		for (int i = 1; i < MAX_CHARA_ICON_COUNT; i++)
		{
			// Reset on every pass, so a slot whose case breaks early keeps 0 and is drawn as
			// unknown.
			charaId = 0;
			string iconImageName = "icon_unknown";
			
			switch (i)
			{
			case 1:
				cloneX = -135;
				cloneY = -25;
				charaId = showCharaId;
				break;
				
			case 2:
				cloneX = 132;
				cloneY = -25;
				charaId = DataManager.Instance.getUser_Chara(showCharaId).loverCharaId;
				if (charaId > 0)
				{
					//わたしと恋人の両矢印を表示
					Arrow_I_And_You.gameObject.SetActive(true);
					
					if (DataManager.Instance.getUser_Chara(DataManager.Instance.getUser_Chara(showCharaId).loverCharaId).loverCharaId == showCharaId)
					{
						//わたし視点，恋人が愛している人 = わたし（恋人は私にめろめろ点線ペアで表示）
						Arrow_I_And_You.GetComponent<Image> ().sprite = Resources.Load ("Diagram/diagram_arrow_iloveyou_1way", typeof(Sprite)) as Sprite;
					}
				}
				else
				{
					Arrow_I_And_You.gameObject.SetActive(false);
				}
				break;
				
			case 3:
				cloneX = -148;
				cloneY = 175;
				charaId = DataManager.Instance.getMaster_Chara(showCharaId).friendCharaId;
				Debug.Log(" [" + showCharaId.ToString() + "] friend [" + charaId.ToString() + "]");
				break;
				
			case 4:
				cloneX = 145;
				cloneY = 175;
				// Without a lover the slot keeps charaId 0 and shows as unknown.
				if (DataManager.Instance.getUser_Chara(showCharaId).loverCharaId == 0)
				{
					break;
				}
				
				charaId = DataManager.Instance.getMaster_Chara(DataManager.Instance.getUser_Chara(showCharaId).loverCharaId).friendCharaId;
				break;
				
			case 5:
				cloneX = -148;
				cloneY = -225;
				charaId = DataManager.Instance.getMaster_Chara(showCharaId).hateCharaId;
				break;
				
			case 6:
				cloneX = 145;
				cloneY = -225;
				Debug.Log("DataManager.Instance.getUser_Chara(showCharaId).loverCharaId = " + DataManager.Instance.getUser_Chara(showCharaId).loverCharaId);
				Debug.Log("DataManager.Instance.getUser_Chara (DataManager.Instance.getMaster_Chara(showCharaId).loverCharaId).hateCharaId = " + DataManager.Instance.getMaster_Chara(DataManager.Instance.getUser_Chara(showCharaId).loverCharaId).hateCharaId);
				if (DataManager.Instance.getUser_Chara(showCharaId).loverCharaId == 0)
				{
					break;
				}
				charaId = DataManager.Instance.getMaster_Chara(DataManager.Instance.getUser_Chara(showCharaId).loverCharaId).hateCharaId;
				break;
				
			case 7:
				cloneX = -293;
				cloneY = 175;
				// Only the first entry of diagramBeFriend is shown; an empty array leaves the slot
				// unknown.
				Master_CharaCardRelation beFriendRelation = DataManager.Instance.getMaster_CharaCardRelation(showCharaId);
				if (beFriendRelation.diagramBeFriend.Length > 0)
					charaId = beFriendRelation.diagramBeFriend[0];
				break;
				
			case 8:
				cloneX = 293;
				cloneY = 178;
				if (DataManager.Instance.getUser_Chara(showCharaId).loverCharaId == 0)
					break;
				beFriendRelation = DataManager.Instance.getMaster_CharaCardRelation(DataManager.Instance.getUser_Chara(showCharaId).loverCharaId);
				if (beFriendRelation.diagramBeFriend.Length > 0)
					charaId = beFriendRelation.diagramBeFriend[0];
				break;
				
			case 9:
				cloneX = -295;
				cloneY = -225;
				Master_CharaCardRelation beHateRelation = DataManager.Instance.getMaster_CharaCardRelation(showCharaId);
				if (beHateRelation.diagramBeHate.Length > 0)
					charaId = beHateRelation.diagramBeHate[0];
				break;
				
			case 10:
				cloneX = 292;
				cloneY = -225;
				if (DataManager.Instance.getUser_Chara(showCharaId).loverCharaId == 0)
					break;
				beHateRelation = DataManager.Instance.getMaster_CharaCardRelation(DataManager.Instance.getUser_Chara(showCharaId).loverCharaId);
				if (beHateRelation.diagramBeHate.Length > 0)
					charaId = beHateRelation.diagramBeHate[0];
				break;
				
			case 11:
				cloneX = 0;
				cloneY = -225;
				// Whom the lover loves, when that is not the shown character.
				charaId = DataManager.Instance.getUser_Chara(DataManager.Instance.getUser_Chara(showCharaId).loverCharaId).loverCharaId;
				// If the lover's lover is the shown character, no third party exists, so the
				// You-Other and I-Other arrows are hidden.
				if (charaId == showCharaId)
					charaId = 0;
				if (charaId > 0)
				{
					Arrow_You_And_Other.gameObject.SetActive(true);
					// Case 11 runs after case 2, so whenever a third party is found, the
					// Arrow_I_And_You sprite set here replaces the one case 2 chose.
					Arrow_I_And_You.GetComponent<Image> ().sprite = Resources.Load ("Diagram/diagram_arrow_iloveyou_1way", typeof(Sprite)) as Sprite;
					
					if (DataManager.Instance.getUser_Chara(DataManager.Instance.getUser_Chara(DataManager.Instance.getUser_Chara(showCharaId).loverCharaId).loverCharaId).loverCharaId != DataManager.Instance.getUser_Chara(DataManager.Instance.getUser_Chara(showCharaId).loverCharaId).loverCharaId)
					{
						//わたし視点，恋人が愛している人 != わたし（わたしは恋人とめろめろ点線ペアで表示）
						Arrow_I_And_You.GetComponent<Image> ().sprite = Resources.Load ("Diagram/diagram_arrow_iloveyou_2way", typeof(Sprite)) as Sprite;
					}
					Arrow_I_And_Other.gameObject.SetActive(true);
				}
				else
				{
					Arrow_You_And_Other.gameObject.SetActive(false);
					Arrow_I_And_Other.gameObject.SetActive(false);
				}
				break;
				
			case 12:
				cloneX = -440;
				cloneY = 28;
				// i - 12 maps slots 12 to 15 onto indexes 0 to 3; entries that were never filled
				// stay 0 and show the none icon.
				charaId = charaIdWhoLovesMe[i - 12];
				break;
			case 13:
				cloneX = -335;
				cloneY = 28;
				charaId = charaIdWhoLovesMe[i - 12];
				break;
			case 14:
				cloneX = -440;
				cloneY = -78;
				charaId = charaIdWhoLovesMe[i - 12];
				break;
			case 15:
				cloneX = -335;
				cloneY = -78;
				charaId = charaIdWhoLovesMe[i - 12];
				break;
			
			case 16:
				cloneX = 440;
				cloneY = 28;
				// i - 16 maps slots 16 to 19 onto indexes 0 to 3 of the lovers-of-my-lover list.
				charaId = charaIdWhoLovesMyLover[i - 16];
				break;
			case 17:
				cloneX = 335;
				cloneY = 28;
				charaId = charaIdWhoLovesMyLover[i - 16];
				break;
			case 18:
				cloneX = 440;
				cloneY = -78;
				charaId = charaIdWhoLovesMyLover[i - 16];
				break;
			case 19:
				cloneX = 335;
				cloneY = -78;
				charaId = charaIdWhoLovesMyLover[i - 16];
				break;
			default:
				charaId = 0;
				break;
			}
			Debug.Log("i: " + i + ", charaId: " + charaId);
			
			// The vector ends up as the clone's local position, because SetParent below passes
			// worldPositionStays false.
			GameObject clone = Instantiate(iconButtonPrefab, new Vector3(cloneX, cloneY, 0), Quaternion.identity);
			
			// Slots 1 to 11 show icon_unknown and slots 12 and up show icon_none for an empty or
			// unowned character; an owned character whose master filename is abc gets icon_abc01.
			if (charaId == 0 || !DataManager.Instance.getUser_Chara(charaId).have)
			{
				//要素がなければ全部未知のキャラアイコン
				if(i < 12)
				{
					iconImageName = "icon_unknown";
				}
				else
				{
					//12以上はデータないから無を表すヌルアイコン
					iconImageName = "icon_none";
				}
			}
			else
			{
				//アンロック済みキャラならアイコンの見た目を変える
				iconImageName = "icon_" + DataManager.Instance.getMaster_Chara(charaId).filename + "01";
			}
			Debug.Log("iconImageName = " + iconImageName);
			
			// Each icon sprite loads in its own coroutine, so icons may fill in after ShowImage
			// has ended.
			StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle (iconImageName, clone.transform.FindChild("IconButtonCharaImage").GetComponent<Image>()));
			
			clone.transform.SetParent(transform, false);
			charaObjects.Add(clone);
		}
		// Everything above runs inside the StartCoroutine call in Open; this single yield only
		// ends the coroutine one frame later.
		yield return null;
	}

	public void Close()
	{
		// Only the icons are destroyed; the arrows keep whatever state the last ShowImage gave
		// them.
		foreach (GameObject go in charaObjects)
		{
			Destroy(go);
		}
		
		charaObjects.Clear();

		this.gameObject.SetActive(false);
		cardManager.backButton.SetActive(true);
	}
	public void OnClickBack()
	{
		Close();
	}
}
