/// <summary>
/// One skill of the skill master, read by skillId; Piece runs it at its timing.
/// </summary>
public class Master_Skill : MasterDatas {
	public override string MASTER_NAME { get { return "Master_Skill"; } }

	/// <summary>
	/// Each value is a private _dt_ field behind a get-only property, so callers of this class can
	/// only read a skill, never change it.
	/// </summary>
	int _dt_skillId;
	public int skillId { get { return _dt_skillId; } }

	// CSDEF.TIMING_*
	int _dt_timing;
	public int timing { get { return _dt_timing; } }

	// 0/1
	int _dt_targetSelf;
	public int targetSelf { get { return _dt_targetSelf; } }

	int _dt_targetMyTeam;
	public int targetMyTeam { get { return _dt_targetMyTeam; } }

	int _dt_targetEnemy;
	public int targetEnemy { get { return _dt_targetEnemy; } }

	int _dt_distance;
	public int distance { get { return _dt_distance; } }

	int _dt_rangeH;
	public int rangeH { get { return _dt_rangeH; } }

	int _dt_rangeV;
	public int rangeV { get { return _dt_rangeV; } }

	int _dt_rangeD;
	public int rangeD { get { return _dt_rangeD; } }

	// 範囲の拡張
	int _dt_addSp_h;
	public int addSp_h { get { return _dt_addSp_h; } }

	int _dt_addSp_v;
	public int addSp_v { get { return _dt_addSp_v; } }

	// 発動率(%)
	int _dt_rate2Use;
	public int rate2Use { get { return _dt_rate2Use; } }

	// 倍率(%)
	int _dt_mult;
	/// <summary>
	/// Percent, per its comment: 100 is the plain value, and 150 is one and a half times.
	/// </summary>
	public int mult { get { return _dt_mult; } }

	int _dt_addHp;
	public int addHp { get { return _dt_addHp; } }

	int _dt_addCp;
	public int addCp { get { return _dt_addCp; } }

	int _dt_addHate;
	public int addHate { get { return _dt_addHate; } }

	// Master_Status
	int _dt_addStatusId;
	public int addStatusId { get { return _dt_addStatusId; } }

	int _dt_removeStatusId;
	public int removeStatusId { get { return _dt_removeStatusId; } }

	// 特攻
	int _dt_antiSkillId;
	public int antiSkillId { get { return _dt_antiSkillId; } }

	// 特防
	int _dt_reduceWeaponId;
	public int reduceWeaponId { get { return _dt_reduceWeaponId; } }

	/// <summary>
	/// Like filename and note, this starts as string.Empty, so an instance made by new
	/// Master_Skill() reads empty strings rather than null, while every int reads 0.
	/// </summary>
	string _dt_name = string.Empty;
	public string name { get { return _dt_name; } }

	// "knockBack"を含むとノックバック
	string _dt_filename = string.Empty;
	public string filename { get { return _dt_filename; } }

	string _dt_note = string.Empty;
	public string note { get { return _dt_note; } }

	/// <summary>
	/// Reads nothing; only Master_Skill(string id) passes its id, the skillId as text per the class
	/// summary, on to LoadFromFile.
	/// </summary>
	public Master_Skill() {
	}

	public Master_Skill(string id) {
		LoadFromFile(id);
	}
}
