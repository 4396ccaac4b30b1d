using System.Collections.Generic;

/// <summary>
/// Fixed table of guild ranks, kept in DataManager.Instance.master_guildRank by rank. exp is the
/// guild experience needed to reach the rank; rank 1 needs none.
/// </summary>
public class Master_Guild_Rank {
	public int rank;
	public int exp;

	public Master_Guild_Rank(int rank, int exp){
		this.rank = rank;
		this.exp = exp;
	}

	public static void Initialize_Master_Guild_Rank(){
		SortedList<int, Master_Guild_Rank> table = DataManager.Instance.master_guildRank;
		table.Clear();
		table[1] = new Master_Guild_Rank(1, 0);
		table[2] = new Master_Guild_Rank(2, 100);
		table[3] = new Master_Guild_Rank(3, 300);
		table[4] = new Master_Guild_Rank(4, 600);
		table[5] = new Master_Guild_Rank(5, 1000);
		table[6] = new Master_Guild_Rank(6, 1500);
		table[7] = new Master_Guild_Rank(7, 2100);
		table[8] = new Master_Guild_Rank(8, 2800);
		table[9] = new Master_Guild_Rank(9, 3600);
		table[10] = new Master_Guild_Rank(10, 4500);
	}

	/// <summary>
	/// The highest rank whose exp is reached; null only below rank 1 (negative exp) or before the
	/// table is initialized.
	/// </summary>
	public static Master_Guild_Rank findByExp(int guildExp){
		Master_Guild_Rank found = null;
		foreach (Master_Guild_Rank row in DataManager.Instance.master_guildRank.Values) {
			if (row.exp > guildExp) break;
			found = row;
		}
		return found;
	}

	/// <summary>
	/// Null when there is no such rank, e.g. the one above the highest.
	/// </summary>
	public static Master_Guild_Rank findByRank(int rank){
		if (!DataManager.Instance.master_guildRank.ContainsKey(rank)) return null;
		return DataManager.Instance.master_guildRank[rank];
	}
}
