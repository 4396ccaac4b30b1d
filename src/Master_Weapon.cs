/*
 * Defines an attack-type row and fills the shared DataManager weapon table with six fixed rows.
 * Row 0 is a "none" entry, and rows 1 to 5 have the filenames slash, thrust, knock, shoot and
 * magic. Each row carries targeting flags, distance and range values, a use rate, an attack
 * multiplier, three cp gains and two effect names. Initialize_Master_Weapon writes into
 * DataManager.Instance.master_Weapon, not this object's fields. That array needs at least six
 * slots, and slot 0 must already hold an object.
 */
using UnityEngine;
using P31RestKit;
using Tenjin_Internal;

public class Master_Weapon {
	public int weaponId;
	public string filename;
	public string name;
	public int targetSelf;
	public int targetMyTeam;
	public int targetEnemy;
	public int distance;
	public int rangeH;
	public int rangeV;
	public int rangeD;
	public int rate2Use;
	public float atkMult;
	public int cpByAttack;
	public int cpByOverkill;
	public int cpByDamaged;
	public string effectTeam;
	public string effectEnemy;
	
	/// <summary>
	/// Row count for the creation loop only; indices 0 to 5 are written by literal index below.
	/// Lowering this leaves higher slots not recreated, and raising it past the array length throws
	/// IndexOutOfRangeException.
	/// </summary>
	public int dataSize = 6;
	
	public Master_Weapon(){
		
	}

	public void Initialize_Master_Weapon(){
		// Starts at 1, so slot 0 is never created here and must already exist, or the writes to
		// index 0 throw NullReferenceException. Slots 1 to 5 get fresh objects on every call.
		for(int i=1; i < dataSize; i++){
			DataManager.Instance.master_Weapon[i] = new Master_Weapon();
		}
		DataManager.Instance.master_Weapon[0].weaponId = 0;
		DataManager.Instance.master_Weapon[1].weaponId = 1;
		DataManager.Instance.master_Weapon[2].weaponId = 2;
		DataManager.Instance.master_Weapon[3].weaponId = 3;
		DataManager.Instance.master_Weapon[4].weaponId = 4;
		DataManager.Instance.master_Weapon[5].weaponId = 5;
		DataManager.Instance.master_Weapon[0].filename = "none";
		DataManager.Instance.master_Weapon[1].filename = "slash";
		DataManager.Instance.master_Weapon[2].filename = "thrust";
		DataManager.Instance.master_Weapon[3].filename = "knock";
		DataManager.Instance.master_Weapon[4].filename = "shoot";
		DataManager.Instance.master_Weapon[5].filename = "magic";
		DataManager.Instance.master_Weapon[0].name = "無し";
		DataManager.Instance.master_Weapon[1].name = "斬撃";
		DataManager.Instance.master_Weapon[2].name = "突撃";
		DataManager.Instance.master_Weapon[3].name = "打撃";
		DataManager.Instance.master_Weapon[4].name = "射撃";
		DataManager.Instance.master_Weapon[5].name = "魔法";
		// Every real row targets only the enemy, with targetEnemy 1 and targetSelf and
		// targetMyTeam 0. Row 0 targets nothing.
		DataManager.Instance.master_Weapon[0].targetSelf = 0;
		DataManager.Instance.master_Weapon[1].targetSelf = 0;
		DataManager.Instance.master_Weapon[2].targetSelf = 0;
		DataManager.Instance.master_Weapon[3].targetSelf = 0;
		DataManager.Instance.master_Weapon[4].targetSelf = 0;
		DataManager.Instance.master_Weapon[5].targetSelf = 0;
		DataManager.Instance.master_Weapon[0].targetMyTeam = 0;
		DataManager.Instance.master_Weapon[1].targetMyTeam = 0;
		DataManager.Instance.master_Weapon[2].targetMyTeam = 0;
		DataManager.Instance.master_Weapon[3].targetMyTeam = 0;
		DataManager.Instance.master_Weapon[4].targetMyTeam = 0;
		DataManager.Instance.master_Weapon[5].targetMyTeam = 0;
		DataManager.Instance.master_Weapon[0].targetEnemy = 0;
		DataManager.Instance.master_Weapon[1].targetEnemy = 1;
		DataManager.Instance.master_Weapon[2].targetEnemy = 1;
		DataManager.Instance.master_Weapon[3].targetEnemy = 1;
		DataManager.Instance.master_Weapon[4].targetEnemy = 1;
		DataManager.Instance.master_Weapon[5].targetEnemy = 1;
		// Slash, thrust and knock use distance 1, while shoot and magic use distance 2.
		DataManager.Instance.master_Weapon[0].distance = 0;
		DataManager.Instance.master_Weapon[1].distance = 1;
		DataManager.Instance.master_Weapon[2].distance = 1;
		DataManager.Instance.master_Weapon[3].distance = 1;
		DataManager.Instance.master_Weapon[4].distance = 2;
		DataManager.Instance.master_Weapon[5].distance = 2;
		// rangeH, rangeV and rangeD per row: slash 1/0/0, thrust 0/1/0, knock 0/0/0, shoot 0/1/0
		// and magic 1/1/0. rangeD is 0 for all rows.
		DataManager.Instance.master_Weapon[0].rangeH = 0;
		DataManager.Instance.master_Weapon[1].rangeH = 1;
		DataManager.Instance.master_Weapon[2].rangeH = 0;
		DataManager.Instance.master_Weapon[3].rangeH = 0;
		DataManager.Instance.master_Weapon[4].rangeH = 0;
		DataManager.Instance.master_Weapon[5].rangeH = 1;
		DataManager.Instance.master_Weapon[0].rangeV = 0;
		DataManager.Instance.master_Weapon[1].rangeV = 0;
		DataManager.Instance.master_Weapon[2].rangeV = 1;
		DataManager.Instance.master_Weapon[3].rangeV = 0;
		DataManager.Instance.master_Weapon[4].rangeV = 1;
		DataManager.Instance.master_Weapon[5].rangeV = 1;
		DataManager.Instance.master_Weapon[0].rangeD = 0;
		DataManager.Instance.master_Weapon[1].rangeD = 0;
		DataManager.Instance.master_Weapon[2].rangeD = 0;
		DataManager.Instance.master_Weapon[3].rangeD = 0;
		DataManager.Instance.master_Weapon[4].rangeD = 0;
		DataManager.Instance.master_Weapon[5].rangeD = 0;
		// rate2Use is 100 for every real row and 0 for row 0.
		DataManager.Instance.master_Weapon[0].rate2Use = 0;
		DataManager.Instance.master_Weapon[1].rate2Use = 100;
		DataManager.Instance.master_Weapon[2].rate2Use = 100;
		DataManager.Instance.master_Weapon[3].rate2Use = 100;
		DataManager.Instance.master_Weapon[4].rate2Use = 100;
		DataManager.Instance.master_Weapon[5].rate2Use = 100;
		// Knock is the only row at 1.00, and magic is the lowest at 0.28.
		DataManager.Instance.master_Weapon[0].atkMult = 0.0f;
		DataManager.Instance.master_Weapon[1].atkMult = 0.45f;
		DataManager.Instance.master_Weapon[2].atkMult = 0.55f;
		DataManager.Instance.master_Weapon[3].atkMult = 1.00f;
		DataManager.Instance.master_Weapon[4].atkMult = 0.45f;
		DataManager.Instance.master_Weapon[5].atkMult = 0.28f;
		// For rows 1 to 5 the overkill gain is always above the plain attack gain. For example,
		// slash goes from 5 to 9 and knock from 12 to 17, knock being the largest in both.
		DataManager.Instance.master_Weapon[0].cpByAttack = 0;
		DataManager.Instance.master_Weapon[1].cpByAttack = 5;
		DataManager.Instance.master_Weapon[2].cpByAttack = 6;
		DataManager.Instance.master_Weapon[3].cpByAttack = 12;
		DataManager.Instance.master_Weapon[4].cpByAttack = 5;
		DataManager.Instance.master_Weapon[5].cpByAttack = 4;
		DataManager.Instance.master_Weapon[0].cpByOverkill = 0;
		DataManager.Instance.master_Weapon[1].cpByOverkill = 9;
		DataManager.Instance.master_Weapon[2].cpByOverkill = 11;
		DataManager.Instance.master_Weapon[3].cpByOverkill = 17;
		DataManager.Instance.master_Weapon[4].cpByOverkill = 9;
		DataManager.Instance.master_Weapon[5].cpByOverkill = 7;
		// cpByDamaged is the same 5 for every real row.
		DataManager.Instance.master_Weapon[0].cpByDamaged = 0;
		DataManager.Instance.master_Weapon[1].cpByDamaged = 5;
		DataManager.Instance.master_Weapon[2].cpByDamaged = 5;
		DataManager.Instance.master_Weapon[3].cpByDamaged = 5;
		DataManager.Instance.master_Weapon[4].cpByDamaged = 5;
		DataManager.Instance.master_Weapon[5].cpByDamaged = 5;
		// Row 0 reuses the slash effect names rather than an empty string. Only thrust and shoot
		// have separate team and enemy effects; the other rows use one name for both.
		DataManager.Instance.master_Weapon[0].effectTeam = "eff_weapon_slash";
		DataManager.Instance.master_Weapon[1].effectTeam = "eff_weapon_slash";
		DataManager.Instance.master_Weapon[2].effectTeam = "eff_weapon_thrust_team";
		DataManager.Instance.master_Weapon[3].effectTeam = "eff_weapon_knock";
		DataManager.Instance.master_Weapon[4].effectTeam = "eff_weapon_shoot_team";
		DataManager.Instance.master_Weapon[5].effectTeam = "eff_weapon_magic";
		DataManager.Instance.master_Weapon[0].effectEnemy = "eff_weapon_slash";
		DataManager.Instance.master_Weapon[1].effectEnemy = "eff_weapon_slash";
		DataManager.Instance.master_Weapon[2].effectEnemy = "eff_weapon_thrust_enemy";
		DataManager.Instance.master_Weapon[3].effectEnemy = "eff_weapon_knock";
		DataManager.Instance.master_Weapon[4].effectEnemy = "eff_weapon_shoot_enemy";
		DataManager.Instance.master_Weapon[5].effectEnemy = "eff_weapon_magic";
	}
}
