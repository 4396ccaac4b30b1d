/// <summary>
/// One card of the card master, read by cardId from the saved master file. Player cards have
/// ids from 100101 (CSDEF.PLAYER_CARD1_ID); ids above 100000 are cards, lower ones items.
/// </summary>
public class Master_Card : MasterDatas {
	/// <summary>
	/// This name tells the loaders in the base class which master this row belongs to.
	/// </summary>
	public override string MASTER_NAME { get { return "Master_Card"; } }

	int _dt_cardId;
	/// <summary>
	/// Every property here is read-only, and this class never assigns a _dt_ field, so the values
	/// come only from the base class's loading.
	/// </summary>
	public int cardId { get { return _dt_cardId; } }

	// 並び順
	int _dt_cardSerialId;
	/// <summary>
	/// Lower values come first in the display order.
	/// </summary>
	public int cardSerialId { get { return _dt_cardSerialId; } }

	int _dt_charaId;
	public int charaId { get { return _dt_charaId; } }

	// 1-5。3未満は絵が"b"付き、カットインなし
	int _dt_rarity;
	public int rarity { get { return _dt_rarity; } }

	// CSDEF.ELEMENT_ID_*
	int _dt_elementId;
	public int elementId { get { return _dt_elementId; } }

	// Master_Weapon
	int _dt_weaponId;
	public int weaponId { get { return _dt_weaponId; } }

	int _dt_cost;
	public int cost { get { return _dt_cost; } }

	// HP/ATKはLv1のbase～maxLvのbaseMaxの間
	int _dt_maxLv;
	public int maxLv { get { return _dt_maxLv; } }

	int _dt_baseHp;
	public int baseHp { get { return _dt_baseHp; } }

	int _dt_baseMaxHp;
	public int baseMaxHp { get { return _dt_baseMaxHp; } }

	int _dt_baseAtk;
	public int baseAtk { get { return _dt_baseAtk; } }

	int _dt_baseMaxAtk;
	public int baseMaxAtk { get { return _dt_baseMaxAtk; } }

	// 立ち絵の表示位置
	int _dt_cardCenterX;
	public int cardCenterX { get { return _dt_cardCenterX; } }

	int _dt_cardCenterY;
	public int cardCenterY { get { return _dt_cardCenterY; } }

	// バトルのピースの大きさ
	int _dt_iconSizeX;
	public int iconSizeX { get { return _dt_iconSizeX; } }

	int _dt_iconSizeY;
	public int iconSizeY { get { return _dt_iconSizeY; } }

	// スロットごとのスキル。限界突破で順に開放
	int[] _dt_skillId = new int[0];
	/// <summary>
	/// Slot n unlocks after n limit breaks in turn. An unloaded card gives an empty array, not
	/// null.
	/// </summary>
	public int[] skillId { get { return _dt_skillId; } }

	int _dt_chargeSkillweaponId;
	/// <summary>
	/// This is read from a master row together with the charge skill's name, effects and add-on
	/// skill below.
	/// </summary>
	public int chargeSkillweaponId { get { return _dt_chargeSkillweaponId; } }

	// チャージスキルの追加効果（Master_Skill）
	int _dt_chargeSkillAddSkillId;
	public int chargeSkillAddSkillId { get { return _dt_chargeSkillAddSkillId; } }

	// チャージスキルの倍率。SetFieldはfloatを読まないのでdoubleで持つ
	double _dt_chargeSkillMult;
	/// <summary>
	/// The value is narrowed to float only when read, so a stored 1.15 comes back as the nearest
	/// float.
	/// </summary>
	public float chargeSkillMult { get { return (float)_dt_chargeSkillMult; } }

	/// <summary>
	/// Strings default to empty, so a field missing from the data reads as "" rather than null.
	/// </summary>
	string _dt_name = string.Empty;
	public string name { get { return _dt_name; } }

	// "fg_"/"icon_"+filename。主人公は"player"を含む
	string _dt_filename = string.Empty;
	/// <summary>
	/// A filename containing "player" marks the protagonist's cards.
	/// </summary>
	public string filename { get { return _dt_filename; } }

	string _dt_homeBg = string.Empty;
	public string homeBg { get { return _dt_homeBg; } }

	string _dt_chargeSkillName = string.Empty;
	public string chargeSkillName { get { return _dt_chargeSkillName; } }

	// "none"はルビなし
	string _dt_chargeSkillNameRuby = string.Empty;
	/// <summary>
	/// The value "none" means the name is shown without ruby.
	/// </summary>
	public string chargeSkillNameRuby { get { return _dt_chargeSkillNameRuby; } }

	string _dt_chargeSkillEffectFilename1 = string.Empty;
	public string chargeSkillEffectFilename1 { get { return _dt_chargeSkillEffectFilename1; } }

	string _dt_chargeSkillEffectFilename2 = string.Empty;
	public string chargeSkillEffectFilename2 { get { return _dt_chargeSkillEffectFilename2; } }

	string _dt_illustrator = string.Empty;
	public string illustrator { get { return _dt_illustrator; } }

	string _dt_scenarioWriter = string.Empty;
	public string scenarioWriter { get { return _dt_scenarioWriter; } }

	string _dt_voiceActor = string.Empty;
	public string voiceActor { get { return _dt_voiceActor; } }

	// 所属
	string _dt_belongName = string.Empty;
	public string belongName { get { return _dt_belongName; } }

	// プロフィール
	string _dt_note = string.Empty;
	public string note { get { return _dt_note; } }

	/// <summary>
	/// This leaves every field at its default: 0, empty strings and empty arrays.
	/// </summary>
	public Master_Card() {
	}

	/// <summary>
	/// The id is the cardId key of the row to load.
	/// </summary>
	public Master_Card(string id) {
		LoadFromFile(id);
	}
}
