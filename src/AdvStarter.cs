/*
 * Starts a scenario when the scene loads, supplies player and team data to the scenario engine on
 * request, and picks the next scene once the scenario ends or is skipped. CoTalk chooses the label
 * from the current quest and afterBattleFlag, waits for asset downloading, and then waits for the
 * scenario to end. OnDoCommand handles send-message commands from the script, and OnWait releases
 * any waiting command at once. ChangeScene is started by both the scenario end and the skip
 * button. It reads and updates afterBattleFlag and the scenario memory flag on DataManager to
 * route to Home, Adv, SetLover or Battle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Utage;
using System;

public class AdvStarter:MonoBehaviour
{
	public	AdvEngine	engine;
	/// <summary>
	/// This value is used as set unless the current quest label contains "quest", in which case
	/// CoTalk overwrites it.
	/// </summary>
	public	string		scenarioLabel;

	public GameObject magicCirclePrefab;
	public GameObject skipButton;
	public GameObject nowDownloadingObject;

	// Use this for initialization
	void Start ()
	{	
		StartCoroutine(CoTalk());
	}

	private IEnumerator CoTalk()
	{

		// For example, the label "quest_3" plays "quest_3" before battle and "quest_3_afterBattle"
		// once afterBattleFlag is set.
		if ((DataManager.Instance.user_Quest.label).Contains ("quest"))
		{
			if (!(DataManager.Instance.afterBattleFlag))
			{
				scenarioLabel = DataManager.Instance.user_Quest.label;
			}
			else
			{
				scenarioLabel = DataManager.Instance.user_Quest.label + "_afterBattle";
			}
		}

		engine.JumpScenario (scenarioLabel);
		// The loop ends when downloads finish or the scenario has already ended, and only then is
		// the skip button switched on.
		while (!AssetFileManager.IsDownloadEnd () && !engine.IsEndScenario) 
		{
			yield return 0;
		}
		skipButton.SetActive (true);
		nowDownloadingObject.SetActive (false);

		while (!engine.IsEndScenario) 
		{
			yield return 0;
		}

		StartCoroutine ("ChangeScene");
	}

	void OnDoCommand(AdvCommandSendMessage command)
	{

		switch (command.Name)
		{
		case "SetLoverCharaId":
			{
				int charaId = DataManager.Instance.user_Quest.charaId;
				// The lover is the chara of the card in slot 1 of the current team, so the team
				// needs at least two cards. It is stored on the quest's chara.
				int loverCharaId = DataManager.Instance.getMaster_Card (DataManager.Instance.getCurrentUser_Team ().cardId [1]).charaId;
				DataManager.Instance.getUser_Chara (charaId).loverCharaId = loverCharaId;
			}
			break;

		case "SetParametersFromUnity":
			{

				engine.Param.TrySetParameter ("playerName", DataManager.Instance.user_Player.playerName);
				// The surname and name are joined with no separator. In C#, a null surname adds
				// nothing here, leaving just the name.
				engine.Param.TrySetParameter ("playerFullname", DataManager.Instance.user_Player.playerSurname + DataManager.Instance.user_Player.playerName);
				engine.Param.TrySetParameter ("playQuestLabel", DataManager.Instance.user_Quest.label);

				// Missing values fall back in a chain: a null surname uses the nickname, and a
				// null nickname uses the name.
				if (DataManager.Instance.user_Player.playerSurname != null)
				{
					engine.Param.TrySetParameter ("playerSurname", DataManager.Instance.user_Player.playerSurname);
				}
				else
				{
					engine.Param.TrySetParameter ("playerSurname", DataManager.Instance.user_Player.playerNickname);
				}

				if (DataManager.Instance.user_Player.playerNickname != null)
				{
					engine.Param.TrySetParameter ("playerNickname", DataManager.Instance.user_Player.playerNickname);
				}
				else
				{
					engine.Param.TrySetParameter ("playerNickname", DataManager.Instance.user_Player.playerName);
				}

				engine.Param.TrySetParameter ("playerBodyType", DataManager.Instance.user_Player.bodyType);
				engine.Param.TrySetParameter ("teamLeaderCharaFilename", DataManager.Instance.getMaster_Chara (DataManager.Instance.getMaster_Card (DataManager.Instance.getCurrentUser_Team ().cardId [0]).charaId).filename);
				// When slot 0 holds the player's own card, the player's name is used instead of
				// the chara master name.
				if (DataManager.Instance.getCurrentUser_Team ().cardId [0] == CSDEF.PLAYER_CARD1_ID)
				{
					engine.Param.TrySetParameter ("teamLeaderCharaName", DataManager.Instance.user_Player.playerName);

				}
				else
				{
					engine.Param.TrySetParameter ("teamLeaderCharaName", DataManager.Instance.getMaster_Chara (DataManager.Instance.getMaster_Card (DataManager.Instance.getCurrentUser_Team ().cardId [0]).charaId).name);

				}

				engine.Param.TrySetParameter ("playQuestCharaName", DataManager.Instance.getMaster_Chara (DataManager.Instance.user_Quest.charaId).name);

				engine.Param.TrySetParameter ("playerSex", DataManager.Instance.user_Player.sex);
				// The chara master holds no sex, so it is known only when the player's own card leads.
				if (DataManager.Instance.getCurrentUser_Team ().cardId [0] == CSDEF.PLAYER_CARD1_ID)
				{
					engine.Param.TrySetParameter ("teamLeaderSex", DataManager.Instance.user_Player.sex);
				}

				// Men and women each get a fixed form of address. Any other sex value gets the
				// player's name with a suffix.
				if (DataManager.Instance.user_Player.sex == CSDEF.USERSTATUS_SEX_MEN)
				{
					engine.Param.TrySetParameter ("callnameByChara", "おにいちゃん");
				}
				else if (DataManager.Instance.user_Player.sex == CSDEF.USERSTATUS_SEX_WOMEN)
				{	
					engine.Param.TrySetParameter ("callnameByChara", "おねえちゃん");
				}
				else
				{
					engine.Param.TrySetParameter ("callnameByChara", DataManager.Instance.user_Player.playerName + "さん");
				}
					

			}
			break;

		case "MagicCircleOn":
			magicCirclePrefab.SetActive (true);
			break;

		case "MagicCircleOff":
			magicCirclePrefab.SetActive(false);
			break;

		default:
			break;
		}
	}
		
	void OnWait(AdvCommandSendMessage command)
	{
		switch(command.Name)
		{
		// With only a default branch, every wait command is released immediately.
		default:
			command.IsWait = false;
			break;	
		}
	}

	public void OnClickSkipButton()
	{	
		StartCoroutine ("ChangeScene");
	}

	IEnumerator ChangeScene()
	{
		// This is a memory replay. If the quest chara differs from the player card's chara, the
		// flag is forced true, so the replay goes straight Home.
		if (DataManager.Instance.get_scenarioMemoryFlag())
		{
			Debug.Log ("ChangeScene type 1..." + "DataManager.Instance.user_Quest.: " + DataManager.Instance.user_Quest.questId + ", charaId: " + DataManager.Instance.user_Quest.charaId + ", DataManager.Instance.getMaster_Card(CSDEF.PLAYER_CARD1_ID).charaId: " + DataManager.Instance.getMaster_Card(CSDEF.PLAYER_CARD1_ID).charaId);
			if(DataManager.Instance.user_Quest.charaId != DataManager.Instance.getMaster_Card(CSDEF.PLAYER_CARD1_ID).charaId)
			{	
				// this mean we are 'at quest`
				// it's maybe char quest memory or Ev etc.	
				DataManager.Instance.afterBattleFlag = true;
			}	
			// The second pass of a replay clears both flags and returns Home.
			if (DataManager.Instance.afterBattleFlag)
			{
				DataManager.Instance.afterBattleFlag = false;
				DataManager.Instance.set_scenarioMemoryFlag(false);
				UnityEngine.SceneManagement.SceneManager.LoadScene("Home");	
			}	
			else
			{	
				// On the first pass the flag is set and Adv is reloaded, so CoTalk then plays the
				// "_afterBattle" label.
				DataManager.Instance.afterBattleFlag = true;
				UnityEngine.SceneManagement.SceneManager.LoadScene("Adv");	
			}
		}
		else if (DataManager.Instance.afterBattleFlag)
		{
			// set fllag afted batle 
			DataManager.Instance.afterBattleFlag = false;
			// if love controler
			if ((DataManager.Instance.user_Quest.questType).Contains ("love"))
			{
				// if lover scenario 

				// change scene
				UnityEngine.SceneManagement.SceneManager.LoadScene("SetLover");
			}
			else
			{
				// returm back to home
				UnityEngine.SceneManagement.SceneManager.LoadScene("Home");
			}

		}
		else
		{	
			// chanche and go to battle
			UnityEngine.SceneManagement.SceneManager.LoadScene("Battle");
		}
		// The scene load is already requested, and this yield only ends the coroutine.
		yield return null;
	}
}
