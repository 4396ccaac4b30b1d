// Stand-in for the game's server: the accounts it keeps in memory and the data files it reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

/// <summary>
/// The JSON files of data/: Master_* tables as the client downloads them (objects keyed by record
/// id), Server_* tables only the server reads.
/// </summary>
internal class Data
{
	public Dictionary<string, JsonObject> Tables = new Dictionary<string, JsonObject>();

	public Data(string dir)
	{
		foreach (string file in Directory.GetFiles(dir, "*.json"))
		{
			Tables[Path.GetFileNameWithoutExtension(file)] = JsonNode.Parse(File.ReadAllText(file)).AsObject();
		}
	}

	public JsonObject Config
	{
		get { return Tables["Server_Config"]; }
	}

	public JsonObject Table(string name)
	{
		JsonObject table;
		return Tables.TryGetValue(name, out table) ? table : new JsonObject();
	}

	/// <summary>
	/// A record by id, or null.
	/// </summary>
	public JsonObject Record(string table, object id)
	{
		return Table(table)[id.ToString()] as JsonObject;
	}

	public JsonObject Card(int id) { return Record("Master_Card", id); }
	public JsonObject Chara(int id) { return Record("Master_Chara", id); }
	public JsonObject Item(int id) { return Record("Master_Item", id); }
	public JsonObject Quest(int id) { return Record("Master_Quest", id); }
	public JsonObject Rank(int rank) { return Record("Master_Rank", rank); }
	public JsonObject CardLimit(int cardId, int limitBreakLv) { return Record("Master_Card_Limit", cardId + "_" + limitBreakLv); }

	public static int Int(JsonNode record, string key)
	{
		JsonNode node = record == null ? null : record[key];
		return node == null ? 0 : node.GetValue<int>();
	}

	public static string Str(JsonNode record, string key)
	{
		JsonNode node = record == null ? null : record[key];
		return node == null ? "" : node.GetValue<string>();
	}
}

internal class OwnedCard
{
	public int CardId;
	public int Lv = 1;
	public int Exp;
	public int WeaponLv = 1;
	public int SkillLv = 1;
	public int LimitBreakLv;
}

internal class Party
{
	public int Id;
	// 6 slots, 0 = empty; the slot at SupportPosition (1-based) is kept for the support
	public int[] Cards = new int[6];
	public int SupportPosition = 4;
}

internal class Mail
{
	public int Id;
	public string Subject;
	public string Text;
	public DateTime At;
	public bool Read;
	// 0 none, 1 card, 2 item
	public int ObjectType;
	public int ObjectId;
	public int Num;
	public bool Received;
}

internal class QuestProgress
{
	public bool Played;
	public bool Cleared;
	// bit 1 cleared
	public int ClearFlag;
}

/// <summary>
/// The battle between /battle/start and clear or giveup.
/// </summary>
internal class Reservation
{
	public int QuestId;
	public int PartyNumber;
	public int FriendId;
	public List<int[]> Drops = new List<int[]>();	// {type, id, num}
	public int Continues;
}

internal class Purchase
{
	public int HistoryId;
	public string ProductId;
	public int Status;	// 0 selected, 1 ok, 2 store failed, 3 receipt refused
	public DateTime At;
}

internal class Account
{
	public string AuthKey;
	public int PlayerId;
	public bool IsNpc;
	public string Surname = "";
	public string Name = "";
	public string Nickname = "";
	public int Gender = 1;
	public int BodyType = 1;
	public int VoiceId = 1;
	public int Rank = 1;
	public int RankExp;
	public int Ap;
	public DateTime ApAt;	// when Ap was last counted
	public int TutorialProgress;
	public Dictionary<int, OwnedCard> Cards = new Dictionary<int, OwnedCard>();
	public Dictionary<int, int> Items = new Dictionary<int, int>();
	public Dictionary<int, int> Lovers = new Dictionary<int, int>();	// charaId -> lover charaId
	public Party[] Parties = new Party[6];
	public int SelectedParty = 1;
	public HashSet<int> Friends = new HashSet<int>();
	public HashSet<int> RequestsIn = new HashSet<int>();
	public HashSet<int> RequestsOut = new HashSet<int>();
	public List<Mail> Mails = new List<Mail>();
	public Dictionary<int, QuestProgress> Quests = new Dictionary<int, QuestProgress>();
	public Reservation Battle;
	public List<Purchase> Purchases = new List<Purchase>();
	public List<string> Receipts = new List<string>();	// receipts sent (all refused: no store to check them)
	public string InheritingCode;
	public string Password;
	public DateTime LastLogin;
	public DateTime LastBonusDay;	// JST date of the last login bonus, MinValue = never
	public int TotalDays;
	public int ContinuousDays;

	public Account()
	{
		for (int i = 0; i < Parties.Length; i++)
		{
			Parties[i] = new Party();
			Parties[i].Id = i + 1;
		}
	}

	public int ItemNum(int itemId)
	{
		int n;
		return Items.TryGetValue(itemId, out n) ? n : 0;
	}

	public void AddItem(int itemId, int n)
	{
		Items[itemId] = ItemNum(itemId) + n;
	}

	public QuestProgress Progress(int questId)
	{
		QuestProgress p;
		if (!Quests.TryGetValue(questId, out p))
		{
			p = new QuestProgress();
			Quests[questId] = p;
		}
		return p;
	}

	public bool IsCleared(int questId)
	{
		QuestProgress p;
		return Quests.TryGetValue(questId, out p) && p.Cleared;
	}

	/// <summary>
	/// The leader shown to others: the first card of the selected party, else any card.
	/// </summary>
	public OwnedCard Leader()
	{
		foreach (int cardId in Parties[SelectedParty - 1].Cards)
		{
			if (cardId != 0 && Cards.ContainsKey(cardId))
			{
				return Cards[cardId];
			}
		}
		foreach (OwnedCard card in Cards.Values)
		{
			return card;
		}
		return new OwnedCard();
	}

	/// <summary>
	/// Counts the AP recovered since ApAt: one point every secRecover seconds up to max.
	/// </summary>
	public void SyncAp(DateTime now, int max, int secRecover)
	{
		if (Ap >= max)
		{
			ApAt = now;
			return;
		}
		int n = (int)((now - ApAt).TotalSeconds / secRecover);
		if (n > 0)
		{
			Ap = Math.Min(max, Ap + n);
			ApAt = Ap >= max ? now : ApAt.AddSeconds(n * secRecover);
		}
	}

	/// <summary>
	/// Spends stones, paid (item 1) first then free (item 2) unless freeFirst; false when too few.
	/// </summary>
	public bool SpendStones(int n, bool freeFirst)
	{
		if (ItemNum(1) + ItemNum(2) < n)
		{
			return false;
		}
		int first = freeFirst ? 2 : 1;
		int second = freeFirst ? 1 : 2;
		int fromFirst = Math.Min(n, ItemNum(first));
		AddItem(first, -fromFirst);
		AddItem(second, -(n - fromFirst));
		return true;
	}
}
