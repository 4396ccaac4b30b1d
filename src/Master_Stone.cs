/*
 * Defines one purchasable stone pack row and fills the shared DataManager stone table with seven
 * fixed rows. Row 0 is a placeholder with "none" strings and zero counts and prices.
 * Initialize_Master_Stone writes straight into DataManager.Instance.master_Stone rather than into
 * its own fields. That array must already exist with at least dataSize slots, and slot 0 must
 * already hold an object.
 */
using UnityEngine;
using P31RestKit;
using Tenjin_Internal;

public class Master_Stone {
	public int gachaId;
	public string filename;
	public string name;
	public int stoneN;
	public int freeStoneN;
	public int price_ios;
	public int price_android;
	public string productId;

	/// <summary>
	/// Row count used by the creation loop below. Indices 0 to 6 are also written by literal index,
	/// so this value, the array size and those writes must change together.
	/// </summary>
	public int dataSize = 7;
	
	public Master_Stone(){
		
	}

	public void Initialize_Master_Stone(){
		// Starts at 1, so slot 0 is not created here and must already hold an object, or the
		// writes to index 0 throw NullReferenceException. Slots 1 to 6 are replaced with fresh
		// objects on every call.
		for(int i=1; i < dataSize; i++){
			DataManager.Instance.master_Stone[i] = new Master_Stone();
		}
		DataManager.Instance.master_Stone[0].gachaId = 0;
		DataManager.Instance.master_Stone[1].gachaId = 1;
		DataManager.Instance.master_Stone[2].gachaId = 2;
		DataManager.Instance.master_Stone[3].gachaId = 3;
		DataManager.Instance.master_Stone[4].gachaId = 4;
		DataManager.Instance.master_Stone[5].gachaId = 5;
		DataManager.Instance.master_Stone[6].gachaId = 6;
		DataManager.Instance.master_Stone[0].filename = "none";
		DataManager.Instance.master_Stone[1].filename = "stone1";
		DataManager.Instance.master_Stone[2].filename = "stone2";
		DataManager.Instance.master_Stone[3].filename = "stone3";
		DataManager.Instance.master_Stone[4].filename = "stone4";
		DataManager.Instance.master_Stone[5].filename = "stone5";
		DataManager.Instance.master_Stone[6].filename = "stone6";
		DataManager.Instance.master_Stone[0].name = "none";
		// Each label repeats stoneN and freeStoneN; for example row 3's label carries 15 and 5,
		// matching stoneN 15 and freeStoneN 5, so a change to either count needs the label changed
		// too.
		DataManager.Instance.master_Stone[1].name = "1個";
		DataManager.Instance.master_Stone[2].name = "5+オマケ1個";
		DataManager.Instance.master_Stone[3].name = "15+オマケ5個";
		DataManager.Instance.master_Stone[4].name = "30+オマケ15個";
		DataManager.Instance.master_Stone[5].name = "50+オマケ32個";
		DataManager.Instance.master_Stone[6].name = "103+オマケ72個";
		DataManager.Instance.master_Stone[0].stoneN = 0;
		DataManager.Instance.master_Stone[1].stoneN = 1;
		DataManager.Instance.master_Stone[2].stoneN = 5;
		DataManager.Instance.master_Stone[3].stoneN = 15;
		DataManager.Instance.master_Stone[4].stoneN = 30;
		DataManager.Instance.master_Stone[5].stoneN = 50;
		DataManager.Instance.master_Stone[6].stoneN = 103;
		DataManager.Instance.master_Stone[0].freeStoneN = 0;
		DataManager.Instance.master_Stone[1].freeStoneN = 0;
		DataManager.Instance.master_Stone[2].freeStoneN = 1;
		DataManager.Instance.master_Stone[3].freeStoneN = 5;
		DataManager.Instance.master_Stone[4].freeStoneN = 15;
		DataManager.Instance.master_Stone[5].freeStoneN = 32;
		DataManager.Instance.master_Stone[6].freeStoneN = 72;
		// Kept as separate iOS and Android fields, but every row holds the same value on both
		// platforms.
		DataManager.Instance.master_Stone[0].price_ios = 0;
		DataManager.Instance.master_Stone[1].price_ios = 120;
		DataManager.Instance.master_Stone[2].price_ios = 480;
		DataManager.Instance.master_Stone[3].price_ios = 1400;
		DataManager.Instance.master_Stone[4].price_ios = 2900;
		DataManager.Instance.master_Stone[5].price_ios = 4800;
		DataManager.Instance.master_Stone[6].price_ios = 9800;
		DataManager.Instance.master_Stone[0].price_android = 0;
		DataManager.Instance.master_Stone[1].price_android = 120;
		DataManager.Instance.master_Stone[2].price_android = 480;
		DataManager.Instance.master_Stone[3].price_android = 1400;
		DataManager.Instance.master_Stone[4].price_android = 2900;
		DataManager.Instance.master_Stone[5].price_android = 4800;
		DataManager.Instance.master_Stone[6].price_android = 9800;
		// Store product ids per row; row 0 carries "none" instead of a real id.
		DataManager.Instance.master_Stone[0].productId = "none";
		DataManager.Instance.master_Stone[1].productId = "pelraro_4jhapp002_sn001";
		DataManager.Instance.master_Stone[2].productId = "pelraro_4jhapp002_sn002";
		DataManager.Instance.master_Stone[3].productId = "pelraro_4jhapp002_sn003";
		DataManager.Instance.master_Stone[4].productId = "pelraro_4jhapp002_sn004";
		DataManager.Instance.master_Stone[5].productId = "pelraro_4jhapp002_sn005";
		DataManager.Instance.master_Stone[6].productId = "pelraro_4jhapp002_sn006";
	}
}
