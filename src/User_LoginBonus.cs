/*
 * Holds login-bonus state parsed from a server JSON reply: total and continuous day counts, two
 * bonus lists, the local Unix time the reply arrived, and a viewed flag. ResetBonuses appends
 * parsed Bonus entries and clears isViewed when the reply marks the date updated. Within this
 * class only the constructor sets isViewed to true. Bonus.GetBonusText turns one entry into
 * display text through the DataManager master lookups.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using P31RestKit;

public class User_LoginBonus {

	private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
	
	public int totalDays;
	public int continuousDays;
	public List<Bonus> totalBonusList;
	public List<Bonus> continuousBonusList;
	public long lastLoginReceivedTime;
	public bool isViewed;

	public User_LoginBonus () {
		this.totalBonusList = new List<Bonus>();
		this.continuousBonusList = new List<Bonus>();
		this.isViewed = true;	// viewed if not updated.
	}

	/// <summary>
	/// Leaves isViewed and lastLoginReceivedTime untouched.
	/// </summary>
	public void Clear() {
		this.totalBonusList.Clear();
		this.continuousBonusList.Clear();
		this.totalDays = 0;
		this.continuousDays = 0;
	}

	/// <summary>
	/// Lists are appended to, not replaced, so a second call without Clear duplicates entries. The
	/// arrival time is recorded in whole UTC seconds since the Unix epoch, before any parsing.
	/// </summary>
	public void ResetBonuses(JSONNode json) {
		if (json == null) return;
		this.lastLoginReceivedTime = (long)(DateTime.Now.ToUniversalTime() - UNIX_EPOCH).TotalSeconds;
		// totals
		if (json["total"] != null) {
			foreach (JSONNode j in json["total"].Childs) {
				Bonus b = Bonus.NewBonus(j);
				if (b == null) continue;
				this.totalBonusList.Add(b);
			}
		}
		// continuous
		if (json["continuous"] != null) {
			foreach (JSONNode j in json["continuous"].Childs) {
				Bonus b = Bonus.NewBonus(j);
				if (b == null) continue;
				this.continuousBonusList.Add(b);
			}
		}
		this.totalDays = json["totalDaysN"].AsInt;
		this.continuousDays = json["continuousDaysN"].AsInt;
		if (json["dateUpdated"].AsBool) {
			this.isViewed = false;
		}
	}
	
	public void AddToTotal(Bonus bonus) {
		this.totalBonusList.Add(bonus);
	}
	public void AddToContinuous(Bonus bonus) {
		this.continuousBonusList.Add(bonus);
	}
	
	// inner classes
	public class Bonus {
		public enum BONUS_TYPE {
			NONE = 0,
			CARD,
			ITEM
		}
		public BONUS_TYPE type;
		public int objectId;
		public int num;	// item num
		public int lv;	//for card lv
		
		/// <summary>
		/// Only type 1 (card, value read as its level) and type 2 (item, value read as its count)
		/// read id and value. A type of 0 or any other number leaves type at its default NONE with
		/// zeroed fields, and a Bonus is still returned.
		/// </summary>
		public static Bonus NewBonus(JSONNode json) {
			if (json == null) return null;
			Bonus r = new Bonus();
			switch (json["type"].AsInt) {
			case 0:
				r.type = BONUS_TYPE.NONE;
				break;
			case 1:
				r.type = BONUS_TYPE.CARD;
				r.objectId = json["id"].AsInt;
				r.lv = json["value"].AsInt;
				break;
			case 2:
				r.type = BONUS_TYPE.ITEM;
				r.objectId = json["id"].AsInt;
				r.num = json["value"].AsInt;
				break;
			}
			return r;
		}
		
		/// <summary>
		/// Returns null for NONE, for items with num 0 or less, and whenever the text stays empty.
		/// For example, an item with num 3 gives its name followed by ×3, and num 1 gives just the
		/// name.
		/// </summary>
		public string GetBonusText () {
			string ret = string.Empty;
			switch (this.type) {
			case BONUS_TYPE.CARD:
				Master_Card c = DataManager.Instance.getMaster_Card(this.objectId);
				Master_Chara ch = DataManager.Instance.getMaster_Chara(c.charaId);
				ret = "【" + c.name + "】" + ch.name;
				break;
			case BONUS_TYPE.ITEM:
				if (this.num <= 0) return null;
				Master_Item i = DataManager.Instance.getMaster_Item(this.objectId);
				if (this.num > 1) {
					ret = i.name + "×" + this.num.ToString();
				} else {
					ret = i.name;
				}
				break;
			}
			if (ret == string.Empty) {
				return null;
			}
			return ret;
		}
	}
}
