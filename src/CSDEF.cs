/*
 * Holds the game's shared constants: server result codes, character, card, element, item, timing,
 * weekday, gacha, party slot and quest type ids, plus layout offsets, sizes and item caps. Almost
 * all are static readonly, so they are read at run time and cannot serve as switch case labels;
 * only the quest types are const.
 */
using UnityEngine;

/// <summary>
/// Values are unique only within their own group; ITEM_NORMAL and ITEM_STONE are both 1, for
/// example, so a value must be read with the group it came from.
/// </summary>
public class CSDEF {
	/// <summary>
	/// 200 marks success; the error codes group by hundreds, 400 and 401 for the user account and
	/// 500 for user status.
	/// </summary>
	public static readonly int RESULT_OK = 200;
	public static readonly int ERR_USERACCOUNT_SIGNIN		= 400;
	public static readonly int ERR_USERACCOUNT_MISSUSER 		= 401;
	public static readonly int ERR_USERSTATUS_OVERNAME 			= 500;

	public static readonly int USERSTATUS_SEX_MEN = 1;
	public static readonly int USERSTATUS_SEX_WOMEN = 2;
	public static readonly int USERSTATUS_SEX_OTHER = 3;

	//ビルド時にこちらを変更する
	//versionの数字を上げないと実機では新規ダウンロード不可
	public static readonly string APPLICATION_VERSION = "1.0.6";

	public static readonly string APPLICATION_APPSTORE_URL = "https://appstore.example/app/id1000000000";
	public static readonly string APPLICATION_GOOGLEPLAY_URL = "https://playstore.example/store/apps/details?id=com.example.game";

	public static readonly int SEC_RECOVER_AP	= 600;

	public static readonly int PLAYER_CHARA_ID = 1;
	public static readonly int PLAYER_CARD1_ID = 100101;
	public static readonly int FIRSTFAMILIAR_CARD1_ID = 117101;

	public static readonly int PLAYER_BODYTYPE1 = 1;
	public static readonly int PLAYER_BODYTYPE2 = 2;
	public static readonly int PLAYER_BODYTYPE3 = 3;
	public static readonly int PLAYER_BODYTYPE4 = 4;
	public static readonly int PLAYER_BODYTYPE5 = 5;

	/// <summary>
	/// Vertical offsets, one per body type 1 to 5, all negative, from -60 for type 1 down to -175
	/// for type 4.
	/// </summary>
	public static readonly int PLAYER_CARD1_BODYTYPE1_SHIFTY = -60;
	public static readonly int PLAYER_CARD1_BODYTYPE2_SHIFTY = -150;
	public static readonly int PLAYER_CARD1_BODYTYPE3_SHIFTY = -165;
	public static readonly int PLAYER_CARD1_BODYTYPE4_SHIFTY = -175;
	public static readonly int PLAYER_CARD1_BODYTYPE5_SHIFTY = -100;

	public static readonly int ELEMENT_ID_FIRE = 1;
	public static readonly int ELEMENT_ID_WATER = 2;
	public static readonly int ELEMENT_ID_EARTH = 3;
	public static readonly int ELEMENT_ID_LIGHT = 4;
	public static readonly int ELEMENT_ID_DARK = 5;
	/// <summary>
	/// ELEMENT_ID_ALL is 0, outside the 1 to 5 range used by the single elements.
	/// </summary>
	public static readonly int ELEMENT_ID_ALL = 0;

	public static readonly int INTERVAL_X_BATTLEFIELD = 18;
	public static readonly int INTERVAL_Y_BATTLEFIELD = -14;

	public static readonly int SIZE_BG_X = 1136;
	public static readonly int SIZE_BG_Y = 640;

	public static readonly int ITEM_NORMAL = 1;
	public static readonly int ITEM_CARDLVUP = 2;
	public static readonly int ITEM_CARDSKILLUP = 3;
	public static readonly int ITEM_CARDLIMITBREAK = 4;

	/// <summary>
	/// A second item group that reuses the values 1 to 4 of the group above and continues with 5 to
	/// 9 below.
	/// </summary>
	public static readonly int ITEM_STONE = 1;
	public static readonly int ITEM_FREESTONE = 2;
	public static readonly int ITEM_COIN = 3;
	public static readonly int ITEM_TICKET = 4;

	public static readonly int ITEM_RECOVERAPALL = 5;
	public static readonly int ITEM_RECOVERAPHALF = 6;
	public static readonly int ITEM_RECOVERAPMINI = 7;
	public static readonly int ITEM_FRIENDPT = 8;
	public static readonly int ITEM_RESETLOVER = 9;

	/// <summary>
	/// Seventeen consecutive timing ids, 1 to 17, in the order listed.
	/// </summary>
	public static readonly int TIMING_BATTLESTART	= 1;
	public static readonly int TIMING_PHASESTART	= 2;	//自ユニットのフェイズ開始
	public static readonly int TIMING_MOVE			= 3;
	public static readonly int TIMING_AFTERMOVE		= 4;
	public static readonly int TIMING_ATTACK		= 5;
	public static readonly int TIMING_SUISIDEATTACK	= 6;
	public static readonly int TIMING_AFTERATTACK	= 7;
	public static readonly int TIMING_BEFORECHARGESKILL = 8;
	public static readonly int TIMING_AFTERCHARGESKILL = 9;
	public static readonly int TIMING_DAMAGED		= 10;
	public static readonly int TIMING_STATUSDOWN	= 11;			//被弱体
	public static readonly int TIMING_AFTERDAMAGED	= 12;
	public static readonly int TIMING_ANTIDAMAGED	= 13;
	public static readonly int TIMING_TURNEND		= 14;
	public static readonly int TIMING_PHASEEND		= 15;
	public static readonly int TIMING_BATTLELOSE	= 16;
	public static readonly int TIMING_BATTLEWIN		= 17;

	/// <summary>
	/// Weekdays run from Monday 1 to Sunday 7; 8 stands for the weekend and 0 for any day.
	/// </summary>
	public static readonly int YOUBI_MONDAY = 1;
	public static readonly int YOUBI_TUESDAY = 2;
	public static readonly int YOUBI_WEDNESDAY = 3;
	public static readonly int YOUBI_THURSDAY = 4;
	public static readonly int YOUBI_FRIDAY = 5;
	public static readonly int YOUBI_SATURDAY = 6;
	public static readonly int YOUBI_SUNDAY = 7;
	public static readonly int YOUBI_WEEKEND = 8;
	public static readonly int YOUBI_ANYTIME = 0;

	public static readonly int ID_GACHA_FRIEND = 1;
	public static readonly int ID_GACHA_RARE = 2;

	public static readonly int TUTORIAL_FINISHED = 8;

	/// <summary>
	/// Party slots are zero-based: the main members take 0 to 3 and the two sub members 4 and 5.
	/// </summary>
	public static readonly int UNITORDER_MEMBER1 = 0;
	public static readonly int UNITORDER_MEMBER2 = 1;
	public static readonly int UNITORDER_MEMBER3 = 2;
	public static readonly int UNITORDER_MEMBER4 = 3;
	public static readonly int UNITORDER_SUBMEMBER1 = 4;
	public static readonly int UNITORDER_SUBMEMBER2 = 5;
	
	/// <summary>
	/// Holding caps for types 1 to 9; types 2 and 3 cap at 99 and every other type at 9999999.
	/// </summary>
	public static readonly int ITEM_MAXHAVEN_TYPE1 = 9999999;
	public static readonly int ITEM_MAXHAVEN_TYPE2 = 99;
	public static readonly int ITEM_MAXHAVEN_TYPE3 = 99;
	public static readonly int ITEM_MAXHAVEN_TYPE4 = 9999999;
	public static readonly int ITEM_MAXHAVEN_TYPE5 = 9999999;
	public static readonly int ITEM_MAXHAVEN_TYPE6 = 9999999;
	public static readonly int ITEM_MAXHAVEN_TYPE7 = 9999999;
	public static readonly int ITEM_MAXHAVEN_TYPE8 = 9999999;
	public static readonly int ITEM_MAXHAVEN_TYPE9 = 9999999;
	
	/// <summary>
	/// Four status removal modes: one or all, of good or of bad effects.
	/// </summary>
	public static readonly int STATUS_REMOVEONEGOOD = 1;
	public static readonly int STATUS_REMOVEONEBAD = 2;
	public static readonly int STATUS_REMOVEALLGOOD = 3;
	public static readonly int STATUS_REMOVEALLBAD = 4;
	
	public static readonly int REGION_YOUBI = 24;
	public static readonly int REGION_EVENT = 25;
	
	public static readonly string GOOGLE_PUBLIC_KEY = "";

	/// <summary>
	/// Quest types run from 1 to 5.
	/// A date quest is the love quest (4), and limited-time quests are 6. These are const, since
	/// QuestListManager uses them as case labels.
	/// </summary>
	public const int QUESTTYPE_MAIN = 1;
	public const int QUESTTYPE_FREE = 2;
	public const int QUESTTYPE_CHARA = 3;
	public const int QUESTTYPE_LOVE = 4;
	public const int QUESTTYPE_YOUBI = 5;
	/// <summary>
	/// QUESTTYPE_DATE has the same value 4 as QUESTTYPE_LOVE, so a single switch cannot list both
	/// as case labels; a date quest falls under the love label.
	/// </summary>
	public const int QUESTTYPE_DATE = 4;
	public const int QUESTTYPE_LIMITED = 6;

	/// <summary>
	/// TRUE is the int 1, not a bool.
	/// </summary>
	public static readonly int TRUE = 1;
}
