/*
 * Holds a table of 41 status records, indexed 0 to 40, in the shared array
 * DataManager.Instance.master_Status, and defines the record type those slots hold.
 * Initialize_Master_Status first places new objects in slots 1 to 40. It then writes one field at
 * a time across all slots 0 to 40, so every slot's statusId ends up equal to its index. Slot 0 is
 * not created by the method, so it must already hold an object before the call. Each record
 * carries a name, icon and effect file names, a turn count, integer damage, HP and CP modifiers,
 * four 0/1 action flags, a 0/1 color triple and a note.
 */
using UnityEngine;

/// <summary>
/// Plain mutable record for one status slot, with every field public and one method that fills the
/// shared table. An instance made by the empty constructor starts with every numeric field at 0,
/// every string field at null, and dataSize at 41. The initializer then overwrites each field in
/// slots 1 to 40.
/// </summary>
public class Master_Status {

	/// <summary>
	/// Set by the initializer to the slot's own index in DataManager.Instance.master_Status, from 0
	/// to 40. The id and the array position therefore agree for every slot.
	/// </summary>
	public int statusId;                              //ステータスID

	/// <summary>
	/// Each slot from 0 to 40 gets its own label here, and no two labels in the table are the same.
	/// </summary>
	public string name;                              //名称

	/// <summary>
	/// Not unique across slots. Slots 11, 12 and 13 all use "feared", and slots 24 to 27 plus slot
	/// 39 all use "attackUp", so this value alone cannot tell those statuses apart. Slot 0 holds
	/// "none".
	/// </summary>
	public string filename;                           //アイコン画像ファイル名

	/// <summary>
	/// The table puts 0 on slot 0 and 1 on every other slot, so no slot is filled above 1.
	/// </summary>
	public int lv;                                      //レベル

	/// <summary>
	/// Turn counts in the table run from 0, on slot 0 only, up to 4. Most slots use 4, and the rest
	/// use 1, 2 or 3.
	/// </summary>
	public int turn;                                    //継続ターン数

	/// <summary>
	/// Written as 0 in every slot, so as filled here this field carries the same value for all
	/// statuses.
	/// </summary>
	public int damageAdd;                                //攻撃基礎値

	/// <summary>
	/// Integer damage modifier. Slots whose note mentions no damage change hold 0. The non-zero
	/// values range from 70 on slot 15 to 300 on slot 7.
	/// </summary>
	public int damageMult;                                //攻撃倍率(加)

	/// <summary>
	/// Integer modifier on damage taken. The only non-zero values in the table are 1, 50, 90, 130
	/// and 150, and every other slot holds 0.
	/// </summary>
	public int damagedMult;                               //防御倍率(加)


	/// <summary>
	/// Signed flat HP amount. It is negative on slots 8, 9, 10 and 19 and positive on slots 33 and
	/// 34, so code reading it has to handle both signs as well as 0.
	/// </summary>
	public int hpRecoverAdd;                              //基礎HP回復量

	/// <summary>
	/// Written as 0 on every slot from 0 to 40.
	/// </summary>
	public int hpRecoverMult;                             //HP回復倍率(加)

	/// <summary>
	/// Signed CP amount. Only three slots are non-zero: -10 on slot 13, 8 on slot 35 and 10 on slot
	/// 36.
	/// </summary>
	public int cpAdd;                                    //CP増加量(時限)


	/// <summary>
	/// Written as 0 on every slot in the table.
	/// </summary>
	public int rate2UseAdd;                                  //スキル発動倍率(加)

	/// <summary>
	/// Stored as an int, and the table uses only 0 and 1. It is 1 on slots 11, 12, 13, 17, 18, 22
	/// and 23.
	/// </summary>
	public int noDrag;                                     //移動不可フラグ

	/// <summary>
	/// Int flag, only 0 or 1 in the table. It is 1 on slots 16, 17, 18, 22 and 23.
	/// </summary>
	public int noAttack;                               //攻撃不可フラグ

	/// <summary>
	/// Int flag, only 0 or 1 in the table. It is 1 on slots 17, 18, 20, 22 and 23.
	/// </summary>
	public int noSkill;                                 //スキル発動不可フラグ

	/// <summary>
	/// Int flag, only 0 or 1 in the table. It is 1 on slots 17, 18, 21, 22 and 23. Those slots,
	/// apart from 21, also have noDrag, noAttack and noSkill set, so slots 17, 18, 22 and 23 are
	/// the only ones with all four flags at 1.
	/// </summary>
	public int noChargeSkill;                             //チャージスキル発動不可フラグ


	/// <summary>
	/// Red part of a color stored as three ints. The table uses only 0 and 1 for each channel, and
	/// r is 1 only on slots 11 to 23.
	/// </summary>
	public int r;                                           //r

	/// <summary>
	/// Green channel, 0 or 1. It is 1 on slots 2, 4, 8 to 10 and 24 to 40.
	/// </summary>
	public int g;                                           //g

	/// <summary>
	/// Blue channel, 0 or 1. It is 1 on slots 1, 3, 5 to 7 and 11 to 23. Taken with r and g, slot 0
	/// is all zeros, slots 11 to 23 are r=1, g=0, b=1, and slots 24 to 40 are green only.
	/// </summary>
	public int b;                                           //b


	/// <summary>
	/// Shared across many slots, like the icon name. Slots 1, 3 and 11 to 23 all hold
	/// "eff_status_feared", and slot 0 holds "none".
	/// </summary>
	public string effectFilename;                     //エフェクトID

	/// <summary>
	/// Short free-text description stored with each slot. Slot 0 holds "none" and every other slot
	/// holds a brief note.
	/// </summary>
	public string note;                               //メモ


	/// <summary>
	/// Table length used as the loop bound in the initializer, covering indices 0 to dataSize - 1,
	/// which is 0 to 40. It is an instance field, so the bound comes from the object the method is
	/// called on. The explicit writes below always reach index 40, so
	/// DataManager.Instance.master_Status needs at least 41 slots whatever this field holds.
	/// </summary>
	public int dataSize = 41;                 //データサイズ


	/// <summary>
	/// Takes no arguments and sets nothing beyond the field initializers, so a new instance keeps
	/// default values until the initializer writes into it.
	/// </summary>
	public Master_Status(){}

//－－－－－－－－DBマスターデーター－－－－－－－－－－－－－－
	public void Initialize_Master_Status(){									//マスターデータの初期化（ステータス）

		// Fills the shared table in DataManager.Instance.master_Status. It does not change this
		// instance unless this is the object already stored in slot 0. The loop must run before
		// every later block, because each block writes into slots 1 to 40 and those would be empty
		// without it. The loop starts at i = 1, so slot 0 is never created here; if
		// master_Status[0] is null, the first statusId write throws a NullReferenceException. On a
		// second call, slots 1 to 40 get brand-new objects, while slot 0 keeps its object and is
		// overwritten field by field.
		for(int i=1; i < dataSize; ++i){

			// Each pass stores a fresh object in the slot. Any reference taken to an older slot
			// object before a repeat call still points at the old object, not at the one now in
			// the table.
			DataManager.Instance.master_Status[i] = new Master_Status();
		}

		// Every slot's statusId equals its index; for example, master_Status[12].statusId is 12.
		// This lets an id be used directly as an array index. Adding a status means raising
		// dataSize and adding a line with the new index to every column block below, since any
		// field left out keeps its constructor default.
		DataManager.Instance.master_Status[0].statusId = 0;
		DataManager.Instance.master_Status[1].statusId = 1;
		DataManager.Instance.master_Status[2].statusId = 2;
		DataManager.Instance.master_Status[3].statusId = 3;
		DataManager.Instance.master_Status[4].statusId = 4;
		DataManager.Instance.master_Status[5].statusId = 5;
		DataManager.Instance.master_Status[6].statusId = 6;
		DataManager.Instance.master_Status[7].statusId = 7;
		DataManager.Instance.master_Status[8].statusId = 8;
		DataManager.Instance.master_Status[9].statusId = 9;
		DataManager.Instance.master_Status[10].statusId = 10;
		DataManager.Instance.master_Status[11].statusId = 11;
		DataManager.Instance.master_Status[12].statusId = 12;
		DataManager.Instance.master_Status[13].statusId = 13;
		DataManager.Instance.master_Status[14].statusId = 14;
		DataManager.Instance.master_Status[15].statusId = 15;
		DataManager.Instance.master_Status[16].statusId = 16;
		DataManager.Instance.master_Status[17].statusId = 17;
		DataManager.Instance.master_Status[18].statusId = 18;
		DataManager.Instance.master_Status[19].statusId = 19;
		DataManager.Instance.master_Status[20].statusId = 20;
		DataManager.Instance.master_Status[21].statusId = 21;
		DataManager.Instance.master_Status[22].statusId = 22;
		DataManager.Instance.master_Status[23].statusId = 23;
		DataManager.Instance.master_Status[24].statusId = 24;
		DataManager.Instance.master_Status[25].statusId = 25;
		DataManager.Instance.master_Status[26].statusId = 26;
		DataManager.Instance.master_Status[27].statusId = 27;
		DataManager.Instance.master_Status[28].statusId = 28;
		DataManager.Instance.master_Status[29].statusId = 29;
		DataManager.Instance.master_Status[30].statusId = 30;
		DataManager.Instance.master_Status[31].statusId = 31;
		DataManager.Instance.master_Status[32].statusId = 32;
		DataManager.Instance.master_Status[33].statusId = 33;
		DataManager.Instance.master_Status[34].statusId = 34;
		DataManager.Instance.master_Status[35].statusId = 35;
		DataManager.Instance.master_Status[36].statusId = 36;
		DataManager.Instance.master_Status[37].statusId = 37;
		DataManager.Instance.master_Status[38].statusId = 38;
		DataManager.Instance.master_Status[39].statusId = 39;
		DataManager.Instance.master_Status[40].statusId = 40;

		// Names, one per slot. Slot 0 is the placeholder entry: in every other column it holds 0
		// or "none".
		DataManager.Instance.master_Status[0].name = "無し"; 
		DataManager.Instance.master_Status[1].name = "強化解除"; 
		DataManager.Instance.master_Status[2].name = "弱体解除"; 
		DataManager.Instance.master_Status[3].name = "全強解除"; 
		DataManager.Instance.master_Status[4].name = "全弱解除"; 
		DataManager.Instance.master_Status[5].name = "CT"; 
		DataManager.Instance.master_Status[6].name = "CT+"; 
		DataManager.Instance.master_Status[7].name = "CT++"; 
		DataManager.Instance.master_Status[8].name = "毒"; 
		DataManager.Instance.master_Status[9].name = "猛毒"; 
		DataManager.Instance.master_Status[10].name = "火傷"; 
		DataManager.Instance.master_Status[11].name = "睡眠"; 
		DataManager.Instance.master_Status[12].name = "マヒ"; 
		DataManager.Instance.master_Status[13].name = "恐怖"; 
		DataManager.Instance.master_Status[14].name = "呪い"; 
		DataManager.Instance.master_Status[15].name = "幻惑"; 
		DataManager.Instance.master_Status[16].name = "魅了"; 
		DataManager.Instance.master_Status[17].name = "凍結"; 
		DataManager.Instance.master_Status[18].name = "石化"; 
		DataManager.Instance.master_Status[19].name = "即死"; 
		DataManager.Instance.master_Status[20].name = "S封印"; 
		DataManager.Instance.master_Status[21].name = "C封印"; 
		DataManager.Instance.master_Status[22].name = "束縛"; 
		DataManager.Instance.master_Status[23].name = "行動不能"; 
		DataManager.Instance.master_Status[24].name = "攻撃強化"; 
		DataManager.Instance.master_Status[25].name = "剛力"; 
		DataManager.Instance.master_Status[26].name = "闘志"; 
		DataManager.Instance.master_Status[27].name = "激怒"; 
		DataManager.Instance.master_Status[28].name = "防御強化"; 
		DataManager.Instance.master_Status[29].name = "守護"; 
		DataManager.Instance.master_Status[30].name = "金剛"; 
		DataManager.Instance.master_Status[31].name = "頑強"; 
		DataManager.Instance.master_Status[32].name = "庇護"; 
		DataManager.Instance.master_Status[33].name = "祝福"; 
		DataManager.Instance.master_Status[34].name = "再生"; 
		DataManager.Instance.master_Status[35].name = "加速"; 
		DataManager.Instance.master_Status[36].name = "奮起"; 
		DataManager.Instance.master_Status[37].name = "回避"; 
		DataManager.Instance.master_Status[38].name = "暴走"; 
		DataManager.Instance.master_Status[39].name = "覚悟"; 
		DataManager.Instance.master_Status[40].name = "突破"; 



		// Icon names for slots 0 to 40. Repeated values, such as "critical" on slots 5, 6 and 7,
		// are set line by line, so editing one line changes only that slot. Slot 39 shares
		// "attackUp" with slots 24 to 27, and slot 40 shares "berserk" with slot 38.
		DataManager.Instance.master_Status[0].filename = "none"; 
		DataManager.Instance.master_Status[1].filename = "removeStrengthen"; 
		DataManager.Instance.master_Status[2].filename = "removeWeaken"; 
		DataManager.Instance.master_Status[3].filename = "removeStrengthen"; 
		DataManager.Instance.master_Status[4].filename = "removeWeaken"; 
		DataManager.Instance.master_Status[5].filename = "critical"; 
		DataManager.Instance.master_Status[6].filename = "critical"; 
		DataManager.Instance.master_Status[7].filename = "critical"; 
		DataManager.Instance.master_Status[8].filename = "poison"; 
		DataManager.Instance.master_Status[9].filename = "poison"; 
		DataManager.Instance.master_Status[10].filename = "burn"; 
		DataManager.Instance.master_Status[11].filename = "feared"; 
		DataManager.Instance.master_Status[12].filename = "feared"; 
		DataManager.Instance.master_Status[13].filename = "feared"; 
		DataManager.Instance.master_Status[14].filename = "cursed"; 
		DataManager.Instance.master_Status[15].filename = "dazzled"; 
		DataManager.Instance.master_Status[16].filename = "charmed"; 
		DataManager.Instance.master_Status[17].filename = "petrified"; 
		DataManager.Instance.master_Status[18].filename = "petrified"; 
		DataManager.Instance.master_Status[19].filename = "petrified"; 
		DataManager.Instance.master_Status[20].filename = "skillSealed"; 
		DataManager.Instance.master_Status[21].filename = "chargeSealed"; 
		DataManager.Instance.master_Status[22].filename = "stun"; 
		DataManager.Instance.master_Status[23].filename = "stun"; 
		DataManager.Instance.master_Status[24].filename = "attackUp"; 
		DataManager.Instance.master_Status[25].filename = "attackUp"; 
		DataManager.Instance.master_Status[26].filename = "attackUp"; 
		DataManager.Instance.master_Status[27].filename = "attackUp"; 
		DataManager.Instance.master_Status[28].filename = "defenceUp"; 
		DataManager.Instance.master_Status[29].filename = "defenceUp"; 
		DataManager.Instance.master_Status[30].filename = "defenceUp"; 
		DataManager.Instance.master_Status[31].filename = "defenceUp"; 
		DataManager.Instance.master_Status[32].filename = "defenceUp"; 
		DataManager.Instance.master_Status[33].filename = "regenerate"; 
		DataManager.Instance.master_Status[34].filename = "regenerate"; 
		DataManager.Instance.master_Status[35].filename = "chargeUp"; 
		DataManager.Instance.master_Status[36].filename = "chargeUp"; 
		DataManager.Instance.master_Status[37].filename = "avoid"; 
		DataManager.Instance.master_Status[38].filename = "berserk"; 
		DataManager.Instance.master_Status[39].filename = "attackUp"; 
		DataManager.Instance.master_Status[40].filename = "berserk"; 







		// Slot 0 is set to 0, and slots 1 to 40 are all set to 1.
		DataManager.Instance.master_Status[0].lv = 0; 
		DataManager.Instance.master_Status[1].lv = 1; 
		DataManager.Instance.master_Status[2].lv = 1; 
		DataManager.Instance.master_Status[3].lv = 1; 
		DataManager.Instance.master_Status[4].lv = 1; 
		DataManager.Instance.master_Status[5].lv = 1; 
		DataManager.Instance.master_Status[6].lv = 1; 
		DataManager.Instance.master_Status[7].lv = 1; 
		DataManager.Instance.master_Status[8].lv = 1; 
		DataManager.Instance.master_Status[9].lv = 1; 
		DataManager.Instance.master_Status[10].lv = 1; 
		DataManager.Instance.master_Status[11].lv = 1; 
		DataManager.Instance.master_Status[12].lv = 1; 
		DataManager.Instance.master_Status[13].lv = 1; 
		DataManager.Instance.master_Status[14].lv = 1; 
		DataManager.Instance.master_Status[15].lv = 1; 
		DataManager.Instance.master_Status[16].lv = 1; 
		DataManager.Instance.master_Status[17].lv = 1; 
		DataManager.Instance.master_Status[18].lv = 1; 
		DataManager.Instance.master_Status[19].lv = 1; 
		DataManager.Instance.master_Status[20].lv = 1; 
		DataManager.Instance.master_Status[21].lv = 1; 
		DataManager.Instance.master_Status[22].lv = 1; 
		DataManager.Instance.master_Status[23].lv = 1; 
		DataManager.Instance.master_Status[24].lv = 1; 
		DataManager.Instance.master_Status[25].lv = 1; 
		DataManager.Instance.master_Status[26].lv = 1; 
		DataManager.Instance.master_Status[27].lv = 1; 
		DataManager.Instance.master_Status[28].lv = 1; 
		DataManager.Instance.master_Status[29].lv = 1; 
		DataManager.Instance.master_Status[30].lv = 1; 
		DataManager.Instance.master_Status[31].lv = 1; 
		DataManager.Instance.master_Status[32].lv = 1; 
		DataManager.Instance.master_Status[33].lv = 1; 
		DataManager.Instance.master_Status[34].lv = 1; 
		DataManager.Instance.master_Status[35].lv = 1; 
		DataManager.Instance.master_Status[36].lv = 1; 
		DataManager.Instance.master_Status[37].lv = 1; 
		DataManager.Instance.master_Status[38].lv = 1; 
		DataManager.Instance.master_Status[39].lv = 1; 
		DataManager.Instance.master_Status[40].lv = 1; 


		// Turn counts. Slot 0 is the only 0. Slots 15, 16 and 27 last 2 turns; slots 26 and 35
		// last 3; slots 1 to 7, 19, 29, 31, 32, 36, 37 and 40 last 1; and every other slot lasts
		// 4.
		DataManager.Instance.master_Status[0].turn = 0; 
		DataManager.Instance.master_Status[1].turn = 1; 
		DataManager.Instance.master_Status[2].turn = 1; 
		DataManager.Instance.master_Status[3].turn = 1; 
		DataManager.Instance.master_Status[4].turn = 1; 
		DataManager.Instance.master_Status[5].turn = 1; 
		DataManager.Instance.master_Status[6].turn = 1; 
		DataManager.Instance.master_Status[7].turn = 1; 
		DataManager.Instance.master_Status[8].turn = 4; 
		DataManager.Instance.master_Status[9].turn = 4; 
		DataManager.Instance.master_Status[10].turn = 4; 
		DataManager.Instance.master_Status[11].turn = 4; 
		DataManager.Instance.master_Status[12].turn = 4; 
		DataManager.Instance.master_Status[13].turn = 4; 
		DataManager.Instance.master_Status[14].turn = 4; 
		DataManager.Instance.master_Status[15].turn = 2; 
		DataManager.Instance.master_Status[16].turn = 2; 
		DataManager.Instance.master_Status[17].turn = 4; 
		DataManager.Instance.master_Status[18].turn = 4; 
		DataManager.Instance.master_Status[19].turn = 1; 
		DataManager.Instance.master_Status[20].turn = 4; 
		DataManager.Instance.master_Status[21].turn = 4; 
		DataManager.Instance.master_Status[22].turn = 4; 
		DataManager.Instance.master_Status[23].turn = 4; 
		DataManager.Instance.master_Status[24].turn = 4; 
		DataManager.Instance.master_Status[25].turn = 4; 
		DataManager.Instance.master_Status[26].turn = 3; 
		DataManager.Instance.master_Status[27].turn = 2; 
		DataManager.Instance.master_Status[28].turn = 4; 
		DataManager.Instance.master_Status[29].turn = 1; 
		DataManager.Instance.master_Status[30].turn = 4; 
		DataManager.Instance.master_Status[31].turn = 1; 
		DataManager.Instance.master_Status[32].turn = 1; 
		DataManager.Instance.master_Status[33].turn = 4; 
		DataManager.Instance.master_Status[34].turn = 4; 
		DataManager.Instance.master_Status[35].turn = 3; 
		DataManager.Instance.master_Status[36].turn = 1; 
		DataManager.Instance.master_Status[37].turn = 1; 
		DataManager.Instance.master_Status[38].turn = 4; 
		DataManager.Instance.master_Status[39].turn = 4; 
		DataManager.Instance.master_Status[40].turn = 1; 


		// Every slot gets 0, the same as the constructor default. The writes still matter for slot
		// 0, which is reused rather than recreated and could hold values left by earlier code.
		DataManager.Instance.master_Status[0].damageAdd = 0; 
		DataManager.Instance.master_Status[1].damageAdd = 0; 
		DataManager.Instance.master_Status[2].damageAdd = 0; 
		DataManager.Instance.master_Status[3].damageAdd = 0; 
		DataManager.Instance.master_Status[4].damageAdd = 0; 
		DataManager.Instance.master_Status[5].damageAdd = 0; 
		DataManager.Instance.master_Status[6].damageAdd = 0; 
		DataManager.Instance.master_Status[7].damageAdd = 0; 
		DataManager.Instance.master_Status[8].damageAdd = 0; 
		DataManager.Instance.master_Status[9].damageAdd = 0; 
		DataManager.Instance.master_Status[10].damageAdd = 0; 
		DataManager.Instance.master_Status[11].damageAdd = 0; 
		DataManager.Instance.master_Status[12].damageAdd = 0; 
		DataManager.Instance.master_Status[13].damageAdd = 0; 
		DataManager.Instance.master_Status[14].damageAdd = 0; 
		DataManager.Instance.master_Status[15].damageAdd = 0; 
		DataManager.Instance.master_Status[16].damageAdd = 0; 
		DataManager.Instance.master_Status[17].damageAdd = 0; 
		DataManager.Instance.master_Status[18].damageAdd = 0; 
		DataManager.Instance.master_Status[19].damageAdd = 0; 
		DataManager.Instance.master_Status[20].damageAdd = 0; 
		DataManager.Instance.master_Status[21].damageAdd = 0; 
		DataManager.Instance.master_Status[22].damageAdd = 0; 
		DataManager.Instance.master_Status[23].damageAdd = 0; 
		DataManager.Instance.master_Status[24].damageAdd = 0; 
		DataManager.Instance.master_Status[25].damageAdd = 0; 
		DataManager.Instance.master_Status[26].damageAdd = 0; 
		DataManager.Instance.master_Status[27].damageAdd = 0; 
		DataManager.Instance.master_Status[28].damageAdd = 0; 
		DataManager.Instance.master_Status[29].damageAdd = 0; 
		DataManager.Instance.master_Status[30].damageAdd = 0; 
		DataManager.Instance.master_Status[31].damageAdd = 0; 
		DataManager.Instance.master_Status[32].damageAdd = 0; 
		DataManager.Instance.master_Status[33].damageAdd = 0; 
		DataManager.Instance.master_Status[34].damageAdd = 0; 
		DataManager.Instance.master_Status[35].damageAdd = 0; 
		DataManager.Instance.master_Status[36].damageAdd = 0; 
		DataManager.Instance.master_Status[37].damageAdd = 0; 
		DataManager.Instance.master_Status[38].damageAdd = 0; 
		DataManager.Instance.master_Status[39].damageAdd = 0; 
		DataManager.Instance.master_Status[40].damageAdd = 0; 


		// The damageMult column. Slots 5, 6 and 7 step up by 50 each, from 200 to 250 to 300.
		// Slots 24 to 27 step up by 5 each, from 110 to 125.
		DataManager.Instance.master_Status[0].damageMult = 0; 
		DataManager.Instance.master_Status[1].damageMult = 0; 
		DataManager.Instance.master_Status[2].damageMult = 0; 
		DataManager.Instance.master_Status[3].damageMult = 0; 
		DataManager.Instance.master_Status[4].damageMult = 0; 
		DataManager.Instance.master_Status[5].damageMult = 200; 
		DataManager.Instance.master_Status[6].damageMult = 250; 
		DataManager.Instance.master_Status[7].damageMult = 300; 
		DataManager.Instance.master_Status[8].damageMult = 0; 
		DataManager.Instance.master_Status[9].damageMult = 0; 
		DataManager.Instance.master_Status[10].damageMult = 0; 
		DataManager.Instance.master_Status[11].damageMult = 0; 
		DataManager.Instance.master_Status[12].damageMult = 0; 
		DataManager.Instance.master_Status[13].damageMult = 0; 
		// Slots 14 and 15 hold 80 and 70, the only non-zero damageMult values below 100. Every
		// other non-zero value in this column is 110 or more.
		DataManager.Instance.master_Status[14].damageMult = 80; 
		DataManager.Instance.master_Status[15].damageMult = 70; 
		DataManager.Instance.master_Status[16].damageMult = 0; 
		DataManager.Instance.master_Status[17].damageMult = 0; 
		DataManager.Instance.master_Status[18].damageMult = 0; 
		DataManager.Instance.master_Status[19].damageMult = 0; 
		DataManager.Instance.master_Status[20].damageMult = 0; 
		DataManager.Instance.master_Status[21].damageMult = 0; 
		DataManager.Instance.master_Status[22].damageMult = 0; 
		DataManager.Instance.master_Status[23].damageMult = 0; 
		DataManager.Instance.master_Status[24].damageMult = 110; 
		DataManager.Instance.master_Status[25].damageMult = 115; 
		DataManager.Instance.master_Status[26].damageMult = 120; 
		DataManager.Instance.master_Status[27].damageMult = 125; 
		DataManager.Instance.master_Status[28].damageMult = 0; 
		DataManager.Instance.master_Status[29].damageMult = 0; 
		DataManager.Instance.master_Status[30].damageMult = 0; 
		DataManager.Instance.master_Status[31].damageMult = 0; 
		DataManager.Instance.master_Status[32].damageMult = 0; 
		DataManager.Instance.master_Status[33].damageMult = 0; 
		DataManager.Instance.master_Status[34].damageMult = 0; 
		DataManager.Instance.master_Status[35].damageMult = 0; 
		DataManager.Instance.master_Status[36].damageMult = 0; 
		DataManager.Instance.master_Status[37].damageMult = 0; 
		// Slots 38 and 39 hold 130 and 150 here, and they take the same numbers in damagedMult
		// below. They are the only slots whose two damage modifiers match and are non-zero.
		DataManager.Instance.master_Status[38].damageMult = 130; 
		DataManager.Instance.master_Status[39].damageMult = 150; 
		DataManager.Instance.master_Status[40].damageMult = 0; 


		// The damagedMult column. Only slots 17, 18, 28 to 32 and 37 to 39 are non-zero, and every
		// other slot is 0.
		DataManager.Instance.master_Status[0].damagedMult = 0; 
		DataManager.Instance.master_Status[1].damagedMult = 0; 
		DataManager.Instance.master_Status[2].damagedMult = 0; 
		DataManager.Instance.master_Status[3].damagedMult = 0; 
		DataManager.Instance.master_Status[4].damagedMult = 0; 
		DataManager.Instance.master_Status[5].damagedMult = 0; 
		DataManager.Instance.master_Status[6].damagedMult = 0; 
		DataManager.Instance.master_Status[7].damagedMult = 0; 
		DataManager.Instance.master_Status[8].damagedMult = 0; 
		DataManager.Instance.master_Status[9].damagedMult = 0; 
		DataManager.Instance.master_Status[10].damagedMult = 0; 
		DataManager.Instance.master_Status[11].damagedMult = 0; 
		DataManager.Instance.master_Status[12].damagedMult = 0; 
		DataManager.Instance.master_Status[13].damagedMult = 0; 
		DataManager.Instance.master_Status[14].damagedMult = 0; 
		DataManager.Instance.master_Status[15].damagedMult = 0; 
		DataManager.Instance.master_Status[16].damagedMult = 0; 
		// Slots 17 and 18 both take 150 here. They also set all four action flags further down and
		// share the icon name "petrified".
		DataManager.Instance.master_Status[17].damagedMult = 150; 
		DataManager.Instance.master_Status[18].damagedMult = 150; 
		DataManager.Instance.master_Status[19].damagedMult = 0; 
		DataManager.Instance.master_Status[20].damagedMult = 0; 
		DataManager.Instance.master_Status[21].damagedMult = 0; 
		DataManager.Instance.master_Status[22].damagedMult = 0; 
		DataManager.Instance.master_Status[23].damagedMult = 0; 
		DataManager.Instance.master_Status[24].damagedMult = 0; 
		DataManager.Instance.master_Status[25].damagedMult = 0; 
		DataManager.Instance.master_Status[26].damagedMult = 0; 
		DataManager.Instance.master_Status[27].damagedMult = 0; 
		// Slots 28 to 31 share 90. Slot 32 holds 50, even though it uses the same icon and effect
		// names as slots 28 to 31.
		DataManager.Instance.master_Status[28].damagedMult = 90; 
		DataManager.Instance.master_Status[29].damagedMult = 90; 
		DataManager.Instance.master_Status[30].damagedMult = 90; 
		DataManager.Instance.master_Status[31].damagedMult = 90; 
		DataManager.Instance.master_Status[32].damagedMult = 50; 
		DataManager.Instance.master_Status[33].damagedMult = 0; 
		DataManager.Instance.master_Status[34].damagedMult = 0; 
		DataManager.Instance.master_Status[35].damagedMult = 0; 
		DataManager.Instance.master_Status[36].damagedMult = 0; 
		// Slot 37 is the only slot with damagedMult 1, which is also the smallest non-zero value
		// in any multiplier column of the table.
		DataManager.Instance.master_Status[37].damagedMult = 1; 
		DataManager.Instance.master_Status[38].damagedMult = 130; 
		DataManager.Instance.master_Status[39].damagedMult = 150; 
		DataManager.Instance.master_Status[40].damagedMult = 0; 


		// Signed flat HP amounts. Slots 8, 9 and 10 step by 100, from -100 to -200 to -300, and
		// each lasts 4 turns. Their notes describe an amount applied every turn; applied once per
		// turn over 4 turns, that would total -400, -800 and -1200.
		DataManager.Instance.master_Status[0].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[1].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[2].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[3].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[4].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[5].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[6].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[7].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[8].hpRecoverAdd = -100; 
		DataManager.Instance.master_Status[9].hpRecoverAdd = -200; 
		DataManager.Instance.master_Status[10].hpRecoverAdd = -300; 
		DataManager.Instance.master_Status[11].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[12].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[13].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[14].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[15].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[16].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[17].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[18].hpRecoverAdd = 0; 
		// Slot 19 holds -99999, by far the largest amount in this column. Its turn count is 1.
		DataManager.Instance.master_Status[19].hpRecoverAdd = -99999; 
		DataManager.Instance.master_Status[20].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[21].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[22].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[23].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[24].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[25].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[26].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[27].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[28].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[29].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[30].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[31].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[32].hpRecoverAdd = 0; 
		// Slots 33 and 34 are the only positive values in this column, 300 and 400, and each lasts
		// 4 turns. Applied once per turn, they would total 1200 and 1600.
		DataManager.Instance.master_Status[33].hpRecoverAdd = 300; 
		DataManager.Instance.master_Status[34].hpRecoverAdd = 400; 
		DataManager.Instance.master_Status[35].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[36].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[37].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[38].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[39].hpRecoverAdd = 0; 
		DataManager.Instance.master_Status[40].hpRecoverAdd = 0; 


		// Every slot gets 0 here. As with damageAdd, the explicit writes matter mainly for slot 0,
		// which the loop does not recreate.
		DataManager.Instance.master_Status[0].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[1].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[2].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[3].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[4].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[5].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[6].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[7].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[8].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[9].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[10].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[11].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[12].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[13].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[14].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[15].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[16].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[17].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[18].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[19].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[20].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[21].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[22].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[23].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[24].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[25].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[26].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[27].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[28].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[29].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[30].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[31].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[32].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[33].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[34].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[35].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[36].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[37].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[38].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[39].hpRecoverMult = 0; 
		DataManager.Instance.master_Status[40].hpRecoverMult = 0; 


		// Signed CP amounts. Slots not listed in the field comment stay at 0.
		DataManager.Instance.master_Status[0].cpAdd = 0; 
		DataManager.Instance.master_Status[1].cpAdd = 0; 
		DataManager.Instance.master_Status[2].cpAdd = 0; 
		DataManager.Instance.master_Status[3].cpAdd = 0; 
		DataManager.Instance.master_Status[4].cpAdd = 0; 
		DataManager.Instance.master_Status[5].cpAdd = 0; 
		DataManager.Instance.master_Status[6].cpAdd = 0; 
		DataManager.Instance.master_Status[7].cpAdd = 0; 
		DataManager.Instance.master_Status[8].cpAdd = 0; 
		DataManager.Instance.master_Status[9].cpAdd = 0; 
		DataManager.Instance.master_Status[10].cpAdd = 0; 
		DataManager.Instance.master_Status[11].cpAdd = 0; 
		DataManager.Instance.master_Status[12].cpAdd = 0; 
		// Slot 13 is the only negative CP entry. It is also one of the three slots, 11 to 13, that
		// set noDrag and no other action flag.
		DataManager.Instance.master_Status[13].cpAdd = -10; 
		DataManager.Instance.master_Status[14].cpAdd = 0; 
		DataManager.Instance.master_Status[15].cpAdd = 0; 
		DataManager.Instance.master_Status[16].cpAdd = 0; 
		DataManager.Instance.master_Status[17].cpAdd = 0; 
		DataManager.Instance.master_Status[18].cpAdd = 0; 
		DataManager.Instance.master_Status[19].cpAdd = 0; 
		DataManager.Instance.master_Status[20].cpAdd = 0; 
		DataManager.Instance.master_Status[21].cpAdd = 0; 
		DataManager.Instance.master_Status[22].cpAdd = 0; 
		DataManager.Instance.master_Status[23].cpAdd = 0; 
		DataManager.Instance.master_Status[24].cpAdd = 0; 
		DataManager.Instance.master_Status[25].cpAdd = 0; 
		DataManager.Instance.master_Status[26].cpAdd = 0; 
		DataManager.Instance.master_Status[27].cpAdd = 0; 
		DataManager.Instance.master_Status[28].cpAdd = 0; 
		DataManager.Instance.master_Status[29].cpAdd = 0; 
		DataManager.Instance.master_Status[30].cpAdd = 0; 
		DataManager.Instance.master_Status[31].cpAdd = 0; 
		DataManager.Instance.master_Status[32].cpAdd = 0; 
		DataManager.Instance.master_Status[33].cpAdd = 0; 
		DataManager.Instance.master_Status[34].cpAdd = 0; 
		// Slots 35 and 36 add 8 and 10, and last 3 turns and 1 turn. Applied once per turn, that
		// comes to 24 and 10 in total.
		DataManager.Instance.master_Status[35].cpAdd = 8; 
		DataManager.Instance.master_Status[36].cpAdd = 10; 
		DataManager.Instance.master_Status[37].cpAdd = 0; 
		DataManager.Instance.master_Status[38].cpAdd = 0; 
		DataManager.Instance.master_Status[39].cpAdd = 0; 
		DataManager.Instance.master_Status[40].cpAdd = 0; 


		// Every slot gets 0 in this column.
		DataManager.Instance.master_Status[0].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[1].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[2].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[3].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[4].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[5].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[6].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[7].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[8].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[9].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[10].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[11].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[12].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[13].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[14].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[15].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[16].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[17].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[18].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[19].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[20].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[21].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[22].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[23].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[24].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[25].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[26].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[27].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[28].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[29].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[30].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[31].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[32].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[33].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[34].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[35].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[36].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[37].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[38].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[39].rate2UseAdd = 0; 
		DataManager.Instance.master_Status[40].rate2UseAdd = 0; 


		// The four flag columns start here. Each one is written only as the int 0 or 1, so on this
		// data a test for != 0 and a test for == 1 give the same result.
		DataManager.Instance.master_Status[0].noDrag = 0; 
		DataManager.Instance.master_Status[1].noDrag = 0; 
		DataManager.Instance.master_Status[2].noDrag = 0; 
		DataManager.Instance.master_Status[3].noDrag = 0; 
		DataManager.Instance.master_Status[4].noDrag = 0; 
		DataManager.Instance.master_Status[5].noDrag = 0; 
		DataManager.Instance.master_Status[6].noDrag = 0; 
		DataManager.Instance.master_Status[7].noDrag = 0; 
		DataManager.Instance.master_Status[8].noDrag = 0; 
		DataManager.Instance.master_Status[9].noDrag = 0; 
		DataManager.Instance.master_Status[10].noDrag = 0; 
		// Slots 11, 12 and 13 set noDrag and leave the other three flags at 0.
		DataManager.Instance.master_Status[11].noDrag = 1; 
		DataManager.Instance.master_Status[12].noDrag = 1; 
		DataManager.Instance.master_Status[13].noDrag = 1; 
		DataManager.Instance.master_Status[14].noDrag = 0; 
		DataManager.Instance.master_Status[15].noDrag = 0; 
		DataManager.Instance.master_Status[16].noDrag = 0; 
		DataManager.Instance.master_Status[17].noDrag = 1; 
		DataManager.Instance.master_Status[18].noDrag = 1; 
		DataManager.Instance.master_Status[19].noDrag = 0; 
		DataManager.Instance.master_Status[20].noDrag = 0;
		DataManager.Instance.master_Status[21].noDrag = 0; 
		DataManager.Instance.master_Status[22].noDrag = 1; 
		DataManager.Instance.master_Status[23].noDrag = 1; 
		DataManager.Instance.master_Status[24].noDrag = 0; 
		DataManager.Instance.master_Status[25].noDrag = 0; 
		DataManager.Instance.master_Status[26].noDrag = 0; 
		DataManager.Instance.master_Status[27].noDrag = 0; 
		DataManager.Instance.master_Status[28].noDrag = 0; 
		DataManager.Instance.master_Status[29].noDrag = 0; 
		DataManager.Instance.master_Status[30].noDrag = 0; 
		DataManager.Instance.master_Status[31].noDrag = 0; 
		DataManager.Instance.master_Status[32].noDrag = 0; 
		DataManager.Instance.master_Status[33].noDrag = 0; 
		DataManager.Instance.master_Status[34].noDrag = 0; 
		DataManager.Instance.master_Status[35].noDrag = 0; 
		DataManager.Instance.master_Status[36].noDrag = 0; 
		DataManager.Instance.master_Status[37].noDrag = 0; 
		DataManager.Instance.master_Status[38].noDrag = 0; 
		DataManager.Instance.master_Status[39].noDrag = 0; 
		DataManager.Instance.master_Status[40].noDrag = 0; 


		// The noAttack column. Slot 16 is the only slot that sets noAttack without any of the
		// other three flags.
		DataManager.Instance.master_Status[0].noAttack = 0; 
		DataManager.Instance.master_Status[1].noAttack = 0; 
		DataManager.Instance.master_Status[2].noAttack = 0; 
		DataManager.Instance.master_Status[3].noAttack = 0; 
		DataManager.Instance.master_Status[4].noAttack = 0; 
		DataManager.Instance.master_Status[5].noAttack = 0; 
		DataManager.Instance.master_Status[6].noAttack = 0; 
		DataManager.Instance.master_Status[7].noAttack = 0; 
		DataManager.Instance.master_Status[8].noAttack = 0; 
		DataManager.Instance.master_Status[9].noAttack = 0; 
		DataManager.Instance.master_Status[10].noAttack = 0; 
		DataManager.Instance.master_Status[11].noAttack = 0; 
		DataManager.Instance.master_Status[12].noAttack = 0; 
		DataManager.Instance.master_Status[13].noAttack = 0; 
		DataManager.Instance.master_Status[14].noAttack = 0; 
		DataManager.Instance.master_Status[15].noAttack = 0; 
		// Slot 16 is 1 here but 0 in noDrag, noSkill and noChargeSkill.
		DataManager.Instance.master_Status[16].noAttack = 1; 
		DataManager.Instance.master_Status[17].noAttack = 1; 
		DataManager.Instance.master_Status[18].noAttack = 1; 
		DataManager.Instance.master_Status[19].noAttack = 0; 
		DataManager.Instance.master_Status[20].noAttack = 0; 
		DataManager.Instance.master_Status[21].noAttack = 0; 
		DataManager.Instance.master_Status[22].noAttack = 1; 
		DataManager.Instance.master_Status[23].noAttack = 1; 
		DataManager.Instance.master_Status[24].noAttack = 0; 
		DataManager.Instance.master_Status[25].noAttack = 0; 
		DataManager.Instance.master_Status[26].noAttack = 0; 
		DataManager.Instance.master_Status[27].noAttack = 0; 
		DataManager.Instance.master_Status[28].noAttack = 0; 
		DataManager.Instance.master_Status[29].noAttack = 0; 
		DataManager.Instance.master_Status[30].noAttack = 0; 
		DataManager.Instance.master_Status[31].noAttack = 0; 
		DataManager.Instance.master_Status[32].noAttack = 0; 
		DataManager.Instance.master_Status[33].noAttack = 0; 
		DataManager.Instance.master_Status[34].noAttack = 0; 
		DataManager.Instance.master_Status[35].noAttack = 0; 
		DataManager.Instance.master_Status[36].noAttack = 0; 
		DataManager.Instance.master_Status[37].noAttack = 0; 
		DataManager.Instance.master_Status[38].noAttack = 0; 
		DataManager.Instance.master_Status[39].noAttack = 0; 
		DataManager.Instance.master_Status[40].noAttack = 0; 


		// The noSkill column. Slots 20 and 21 show that this flag and noChargeSkill are set
		// independently of each other.
		DataManager.Instance.master_Status[0].noSkill = 0; 
		DataManager.Instance.master_Status[1].noSkill = 0; 
		DataManager.Instance.master_Status[2].noSkill = 0; 
		DataManager.Instance.master_Status[3].noSkill = 0;
		DataManager.Instance.master_Status[4].noSkill = 0;
		DataManager.Instance.master_Status[5].noSkill = 0;
		DataManager.Instance.master_Status[6].noSkill = 0;
		DataManager.Instance.master_Status[7].noSkill = 0; 
		DataManager.Instance.master_Status[8].noSkill = 0;
		DataManager.Instance.master_Status[9].noSkill = 0; 
		DataManager.Instance.master_Status[10].noSkill = 0; 
		DataManager.Instance.master_Status[11].noSkill = 0; 
		DataManager.Instance.master_Status[12].noSkill = 0; 
		DataManager.Instance.master_Status[13].noSkill = 0; 
		DataManager.Instance.master_Status[14].noSkill = 0; 
		DataManager.Instance.master_Status[15].noSkill = 0; 
		DataManager.Instance.master_Status[16].noSkill = 0; 
		DataManager.Instance.master_Status[17].noSkill = 1; 
		DataManager.Instance.master_Status[18].noSkill = 1; 
		DataManager.Instance.master_Status[19].noSkill = 0; 
		// Slot 20 sets noSkill while its noChargeSkill stays 0. Slot 21 does the opposite in the
		// next column.
		DataManager.Instance.master_Status[20].noSkill = 1; 
		DataManager.Instance.master_Status[21].noSkill = 0; 
		DataManager.Instance.master_Status[22].noSkill = 1; 
		DataManager.Instance.master_Status[23].noSkill = 1; 
		DataManager.Instance.master_Status[24].noSkill = 0; 
		DataManager.Instance.master_Status[25].noSkill = 0; 
		DataManager.Instance.master_Status[26].noSkill = 0; 
		DataManager.Instance.master_Status[27].noSkill = 0; 
		DataManager.Instance.master_Status[28].noSkill = 0; 
		DataManager.Instance.master_Status[29].noSkill = 0;
		DataManager.Instance.master_Status[30].noSkill = 0; 
		DataManager.Instance.master_Status[31].noSkill = 0;
		DataManager.Instance.master_Status[32].noSkill = 0; 
		DataManager.Instance.master_Status[33].noSkill = 0; 
		DataManager.Instance.master_Status[34].noSkill = 0; 
		DataManager.Instance.master_Status[35].noSkill = 0; 
		DataManager.Instance.master_Status[36].noSkill = 0; 
		DataManager.Instance.master_Status[37].noSkill = 0; 
		DataManager.Instance.master_Status[38].noSkill = 0; 
		DataManager.Instance.master_Status[39].noSkill = 0; 
		DataManager.Instance.master_Status[40].noSkill = 0; 


		// The noChargeSkill column. It matches noSkill on slots 17, 18, 22 and 23 and differs only
		// on slots 20 and 21.
		DataManager.Instance.master_Status[0].noChargeSkill = 0; 
		DataManager.Instance.master_Status[1].noChargeSkill = 0; 
		DataManager.Instance.master_Status[2].noChargeSkill = 0; 
		DataManager.Instance.master_Status[3].noChargeSkill = 0; 
		DataManager.Instance.master_Status[4].noChargeSkill = 0; 
		DataManager.Instance.master_Status[5].noChargeSkill = 0; 
		DataManager.Instance.master_Status[6].noChargeSkill = 0; 
		DataManager.Instance.master_Status[7].noChargeSkill = 0; 
		DataManager.Instance.master_Status[8].noChargeSkill = 0; 
		DataManager.Instance.master_Status[9].noChargeSkill = 0; 
		DataManager.Instance.master_Status[10].noChargeSkill = 0; 
		DataManager.Instance.master_Status[11].noChargeSkill = 0; 
		DataManager.Instance.master_Status[12].noChargeSkill = 0; 
		DataManager.Instance.master_Status[13].noChargeSkill = 0; 
		DataManager.Instance.master_Status[14].noChargeSkill = 0; 
		DataManager.Instance.master_Status[15].noChargeSkill = 0; 
		DataManager.Instance.master_Status[16].noChargeSkill = 0; 
		DataManager.Instance.master_Status[17].noChargeSkill = 1; 
		DataManager.Instance.master_Status[18].noChargeSkill = 1; 
		DataManager.Instance.master_Status[19].noChargeSkill = 0; 
		DataManager.Instance.master_Status[20].noChargeSkill = 0; 
		// Slot 21 sets only this flag among the four action flags.
		DataManager.Instance.master_Status[21].noChargeSkill = 1; 
		DataManager.Instance.master_Status[22].noChargeSkill = 1; 
		DataManager.Instance.master_Status[23].noChargeSkill = 1; 
		DataManager.Instance.master_Status[24].noChargeSkill = 0; 
		DataManager.Instance.master_Status[25].noChargeSkill = 0; 
		DataManager.Instance.master_Status[26].noChargeSkill = 0; 
		DataManager.Instance.master_Status[27].noChargeSkill = 0; 
		DataManager.Instance.master_Status[28].noChargeSkill = 0; 
		DataManager.Instance.master_Status[29].noChargeSkill = 0; 
		DataManager.Instance.master_Status[30].noChargeSkill = 0; 
		DataManager.Instance.master_Status[31].noChargeSkill = 0; 
		DataManager.Instance.master_Status[32].noChargeSkill = 0; 
		DataManager.Instance.master_Status[33].noChargeSkill = 0; 
		DataManager.Instance.master_Status[34].noChargeSkill = 0; 
		DataManager.Instance.master_Status[35].noChargeSkill = 0; 
		DataManager.Instance.master_Status[36].noChargeSkill = 0; 
		DataManager.Instance.master_Status[37].noChargeSkill = 0; 
		DataManager.Instance.master_Status[38].noChargeSkill = 0; 
		DataManager.Instance.master_Status[39].noChargeSkill = 0; 
		DataManager.Instance.master_Status[40].noChargeSkill = 0; 


		// The color columns start here. Each of r, g and b is 0 or 1 per slot, so every channel is
		// either off or full rather than a graded value.
		DataManager.Instance.master_Status[0].r = 0; 
		DataManager.Instance.master_Status[1].r = 0; 
		DataManager.Instance.master_Status[2].r = 0; 
		DataManager.Instance.master_Status[3].r = 0; 
		DataManager.Instance.master_Status[4].r = 0; 
		DataManager.Instance.master_Status[5].r = 0; 
		DataManager.Instance.master_Status[6].r = 0; 
		DataManager.Instance.master_Status[7].r = 0; 
		DataManager.Instance.master_Status[8].r = 0; 
		DataManager.Instance.master_Status[9].r = 0; 
		DataManager.Instance.master_Status[10].r = 0; 
		// Slots 11 to 23 are the only slots with r = 1, and each of them also has b = 1 and g = 0.
		DataManager.Instance.master_Status[11].r = 1; 
		DataManager.Instance.master_Status[12].r = 1; 
		DataManager.Instance.master_Status[13].r = 1; 
		DataManager.Instance.master_Status[14].r = 1; 
		DataManager.Instance.master_Status[15].r = 1; 
		DataManager.Instance.master_Status[16].r = 1; 
		DataManager.Instance.master_Status[17].r = 1; 
		DataManager.Instance.master_Status[18].r = 1; 
		DataManager.Instance.master_Status[19].r = 1; 
		DataManager.Instance.master_Status[20].r = 1; 
		DataManager.Instance.master_Status[21].r = 1; 
		DataManager.Instance.master_Status[22].r = 1; 
		DataManager.Instance.master_Status[23].r = 1; 
		DataManager.Instance.master_Status[24].r = 0; 
		DataManager.Instance.master_Status[25].r = 0; 
		DataManager.Instance.master_Status[26].r = 0; 
		DataManager.Instance.master_Status[27].r = 0; 
		DataManager.Instance.master_Status[28].r = 0; 
		DataManager.Instance.master_Status[29].r = 0; 
		DataManager.Instance.master_Status[30].r = 0; 
		DataManager.Instance.master_Status[31].r = 0; 
		DataManager.Instance.master_Status[32].r = 0; 
		DataManager.Instance.master_Status[33].r = 0; 
		DataManager.Instance.master_Status[34].r = 0; 
		DataManager.Instance.master_Status[35].r = 0; 
		DataManager.Instance.master_Status[36].r = 0; 
		DataManager.Instance.master_Status[37].r = 0; 
		DataManager.Instance.master_Status[38].r = 0; 
		DataManager.Instance.master_Status[39].r = 0; 
		DataManager.Instance.master_Status[40].r = 0; 


		// Green is on for slots 2 and 4, slots 8 to 10, and every slot from 24 to 40.
		DataManager.Instance.master_Status[0].g = 0; 
		DataManager.Instance.master_Status[1].g = 0; 
		DataManager.Instance.master_Status[2].g = 1; 
		DataManager.Instance.master_Status[3].g = 0; 
		DataManager.Instance.master_Status[4].g = 1; 
		DataManager.Instance.master_Status[5].g = 0; 
		DataManager.Instance.master_Status[6].g = 0; 
		DataManager.Instance.master_Status[7].g = 0; 
		DataManager.Instance.master_Status[8].g = 1; 
		DataManager.Instance.master_Status[9].g = 1; 
		DataManager.Instance.master_Status[10].g = 1; 
		DataManager.Instance.master_Status[11].g = 0; 
		DataManager.Instance.master_Status[12].g = 0; 
		DataManager.Instance.master_Status[13].g = 0; 
		DataManager.Instance.master_Status[14].g = 0; 
		DataManager.Instance.master_Status[15].g = 0; 
		DataManager.Instance.master_Status[16].g = 0; 
		DataManager.Instance.master_Status[17].g = 0; 
		DataManager.Instance.master_Status[18].g = 0; 
		DataManager.Instance.master_Status[19].g = 0; 
		DataManager.Instance.master_Status[20].g = 0; 
		DataManager.Instance.master_Status[21].g = 0; 
		DataManager.Instance.master_Status[22].g = 0; 
		DataManager.Instance.master_Status[23].g = 0; 
		DataManager.Instance.master_Status[24].g = 1; 
		DataManager.Instance.master_Status[25].g = 1; 
		DataManager.Instance.master_Status[26].g = 1; 
		DataManager.Instance.master_Status[27].g = 1; 
		DataManager.Instance.master_Status[28].g = 1; 
		DataManager.Instance.master_Status[29].g = 1; 
		DataManager.Instance.master_Status[30].g = 1; 
		DataManager.Instance.master_Status[31].g = 1; 
		DataManager.Instance.master_Status[32].g = 1; 
		DataManager.Instance.master_Status[33].g = 1;
		DataManager.Instance.master_Status[34].g = 1;
		DataManager.Instance.master_Status[35].g = 1; 
		DataManager.Instance.master_Status[36].g = 1;
		DataManager.Instance.master_Status[37].g = 1; 
		DataManager.Instance.master_Status[38].g = 1; 
		DataManager.Instance.master_Status[39].g = 1; 
		DataManager.Instance.master_Status[40].g = 1; 


		// Blue is on for slots 1 and 3, slots 5 to 7, and slots 11 to 23, so green and blue are
		// never both 1 on the same slot.
		DataManager.Instance.master_Status[0].b = 0; 
		DataManager.Instance.master_Status[1].b = 1; 
		DataManager.Instance.master_Status[2].b = 0; 
		DataManager.Instance.master_Status[3].b = 1; 
		DataManager.Instance.master_Status[4].b = 0; 
		DataManager.Instance.master_Status[5].b = 1; 
		DataManager.Instance.master_Status[6].b = 1; 
		DataManager.Instance.master_Status[7].b = 1; 
		DataManager.Instance.master_Status[8].b = 0; 
		DataManager.Instance.master_Status[9].b = 0;
		DataManager.Instance.master_Status[10].b = 0;
		DataManager.Instance.master_Status[11].b = 1; 
		DataManager.Instance.master_Status[12].b = 1; 
		DataManager.Instance.master_Status[13].b = 1; 
		DataManager.Instance.master_Status[14].b = 1; 
		DataManager.Instance.master_Status[15].b = 1; 
		DataManager.Instance.master_Status[16].b = 1; 
		DataManager.Instance.master_Status[17].b = 1; 
		DataManager.Instance.master_Status[18].b = 1; 
		DataManager.Instance.master_Status[19].b = 1; 
		DataManager.Instance.master_Status[20].b = 1; 
		DataManager.Instance.master_Status[21].b = 1; 
		DataManager.Instance.master_Status[22].b = 1; 
		DataManager.Instance.master_Status[23].b = 1; 
		DataManager.Instance.master_Status[24].b = 0; 
		DataManager.Instance.master_Status[25].b = 0; 
		DataManager.Instance.master_Status[26].b = 0; 
		DataManager.Instance.master_Status[27].b = 0; 
		DataManager.Instance.master_Status[28].b = 0; 
		DataManager.Instance.master_Status[29].b = 0; 
		DataManager.Instance.master_Status[30].b = 0; 
		DataManager.Instance.master_Status[31].b = 0; 
		DataManager.Instance.master_Status[32].b = 0; 
		DataManager.Instance.master_Status[33].b = 0;
		DataManager.Instance.master_Status[34].b = 0;  
		DataManager.Instance.master_Status[35].b = 0; 
		DataManager.Instance.master_Status[36].b = 0;
		DataManager.Instance.master_Status[37].b = 0;
		DataManager.Instance.master_Status[38].b = 0;
		DataManager.Instance.master_Status[39].b = 0; 
		DataManager.Instance.master_Status[40].b = 0; 


		// Effect names per slot. Slots 33 to 38 and 40 all reuse "eff_status_defenceup", even
		// though their icon names differ: regenerate, chargeUp, avoid and berserk. Slot 39 takes
		// "eff_status_attackup", which matches its icon group.
		DataManager.Instance.master_Status[0].effectFilename = "none"; 
		DataManager.Instance.master_Status[1].effectFilename = "eff_status_feared"; 
		DataManager.Instance.master_Status[2].effectFilename = "eff_status_defenceup"; 
		DataManager.Instance.master_Status[3].effectFilename = "eff_status_feared"; 
		DataManager.Instance.master_Status[4].effectFilename = "eff_status_defenceup"; 
		DataManager.Instance.master_Status[5].effectFilename = "eff_status_attackup"; 
		DataManager.Instance.master_Status[6].effectFilename = "eff_status_attackup"; 
		DataManager.Instance.master_Status[7].effectFilename = "eff_status_attackup"; 
		DataManager.Instance.master_Status[8].effectFilename = "eff_status_poison"; 
		DataManager.Instance.master_Status[9].effectFilename = "eff_status_poison"; 
		DataManager.Instance.master_Status[10].effectFilename = "eff_status_poison"; 
		DataManager.Instance.master_Status[11].effectFilename = "eff_status_feared"; 
		DataManager.Instance.master_Status[12].effectFilename = "eff_status_feared"; 
		DataManager.Instance.master_Status[13].effectFilename = "eff_status_feared"; 
		DataManager.Instance.master_Status[14].effectFilename = "eff_status_feared"; 
		DataManager.Instance.master_Status[15].effectFilename = "eff_status_feared"; 
		DataManager.Instance.master_Status[16].effectFilename = "eff_status_feared"; 
		DataManager.Instance.master_Status[17].effectFilename = "eff_status_feared"; 
		DataManager.Instance.master_Status[18].effectFilename = "eff_status_feared"; 
		DataManager.Instance.master_Status[19].effectFilename = "eff_status_feared"; 
		DataManager.Instance.master_Status[20].effectFilename = "eff_status_feared"; 
		DataManager.Instance.master_Status[21].effectFilename = "eff_status_feared"; 
		DataManager.Instance.master_Status[22].effectFilename = "eff_status_feared"; 
		DataManager.Instance.master_Status[23].effectFilename = "eff_status_feared"; 
		DataManager.Instance.master_Status[24].effectFilename = "eff_status_attackup"; 
		DataManager.Instance.master_Status[25].effectFilename = "eff_status_attackup"; 
		DataManager.Instance.master_Status[26].effectFilename = "eff_status_attackup"; 
		DataManager.Instance.master_Status[27].effectFilename = "eff_status_attackup"; 
		DataManager.Instance.master_Status[28].effectFilename = "eff_status_defenceup"; 
		DataManager.Instance.master_Status[29].effectFilename = "eff_status_defenceup"; 
		DataManager.Instance.master_Status[30].effectFilename = "eff_status_defenceup"; 
		DataManager.Instance.master_Status[31].effectFilename = "eff_status_defenceup"; 
		DataManager.Instance.master_Status[32].effectFilename = "eff_status_defenceup"; 
		DataManager.Instance.master_Status[33].effectFilename = "eff_status_defenceup"; 
		DataManager.Instance.master_Status[34].effectFilename = "eff_status_defenceup"; 
		DataManager.Instance.master_Status[35].effectFilename = "eff_status_defenceup"; 
		DataManager.Instance.master_Status[36].effectFilename = "eff_status_defenceup"; 
		DataManager.Instance.master_Status[37].effectFilename = "eff_status_defenceup"; 
		DataManager.Instance.master_Status[38].effectFilename = "eff_status_defenceup"; 
		DataManager.Instance.master_Status[39].effectFilename = "eff_status_attackup"; 
		DataManager.Instance.master_Status[40].effectFilename = "eff_status_defenceup"; 


		// Notes, one per slot. Slot 0 is "none", and the rest are short descriptions kept with the
		// entry.
		DataManager.Instance.master_Status[0].note = "none";
		DataManager.Instance.master_Status[1].note = "強化単体解除";
		DataManager.Instance.master_Status[2].note = "弱体単体解除";
		DataManager.Instance.master_Status[3].note = "全強化解除";
		DataManager.Instance.master_Status[4].note = "全弱体解除";
		DataManager.Instance.master_Status[5].note = "１ターンダメ増";
		DataManager.Instance.master_Status[6].note = "１ターンダメ増";
		DataManager.Instance.master_Status[7].note = "１ターンダメ増";
		DataManager.Instance.master_Status[8].note = "毎ターン固定ダメ";
		DataManager.Instance.master_Status[9].note = "毎ターン固定ダメ";
		DataManager.Instance.master_Status[10].note = "毎ターン固定ダメ";
		DataManager.Instance.master_Status[11].note = "自力移動不可";
		DataManager.Instance.master_Status[12].note = "自力移動不可";
		DataManager.Instance.master_Status[13].note = "自力移動不可+CP減";
		DataManager.Instance.master_Status[14].note = "攻撃力減";
		DataManager.Instance.master_Status[15].note = "攻撃力大減";
		DataManager.Instance.master_Status[16].note = "攻撃不可";
		DataManager.Instance.master_Status[17].note = "全行動不可+被ダメ増";
		DataManager.Instance.master_Status[18].note = "全行動不可+被ダメ増";
		DataManager.Instance.master_Status[19].note = "全行動不可+被ダメ増";
		DataManager.Instance.master_Status[20].note = "スキル発動不可";
		DataManager.Instance.master_Status[21].note = "Cスキル発動不可";
		DataManager.Instance.master_Status[22].note = "全行動不可";
		DataManager.Instance.master_Status[23].note = "全行動不可";
		DataManager.Instance.master_Status[24].note = "与ダメージ率増";
		DataManager.Instance.master_Status[25].note = "与ダメージ率増";
		DataManager.Instance.master_Status[26].note = "与ダメージ率増";
		DataManager.Instance.master_Status[27].note = "与ダメージ率増";
		DataManager.Instance.master_Status[28].note = "被ダメージ率減";
		DataManager.Instance.master_Status[29].note = "被ダメージ率減";
		DataManager.Instance.master_Status[30].note = "被ダメージ率減";
		DataManager.Instance.master_Status[31].note = "被ダメージ率減";
		DataManager.Instance.master_Status[32].note = "被ダメージ率減";
		DataManager.Instance.master_Status[33].note = "毎ターンHP回復";
		DataManager.Instance.master_Status[34].note = "毎ターンHP回復";
		DataManager.Instance.master_Status[35].note = "毎ターンCP増加";
		DataManager.Instance.master_Status[36].note = "毎ターンCP増加";
		DataManager.Instance.master_Status[37].note = "ダメージ超激減";
		DataManager.Instance.master_Status[38].note = "ダメ&被ダメ増";
		DataManager.Instance.master_Status[39].note = "与＆被ダメ率増";
		// This is the final write. Like every column, it names index 40 explicitly, so the method
		// relies on the shared array having at least 41 slots whatever dataSize holds.
		DataManager.Instance.master_Status[40].note = "回避無効";
	}

	
	
}
