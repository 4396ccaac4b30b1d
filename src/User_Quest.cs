/*
 * Holds one quest's setup and results: quest metadata, per-phase enemies and drops, collected
 * drops, the party, the support player, and a QuestClear block filled from the server's clear
 * reply. Clear resets these so one object can be reused between quests. hasFriend caches a scan of
 * partyMemberList that only Clear invalidates. getPhase without arguments looks up the phase for
 * the battle's current wave through PieceManager.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;


public class User_Quest {
	// clearInfo
	public QuestClear clearInfo = new QuestClear();
	public class QuestClear {
		public bool isSet;
		public bool result;
		public string errorMessage = string.Empty;
		public List<DropOverflow> overflow = new List<DropOverflow>();
		public bool isBonus;
		public bool isRankup;
		
		public QuestClear() {
		}
		
		/// <summary>
		/// Sets isSet even when no key is present. Each field is overwritten only when its key
		/// appears, otherwise earlier values stay. A present overflow key replaces the list with a
		/// fresh one built from id and value pairs.
		/// </summary>
		public void setData(JSONNode json) {
			this.isSet = true;
			if (json["result"] != null) {
				this.result = json["result"].AsBool;
			}
			if (json["errorMessage"] != null) {
				this.errorMessage = json["errorMessage"].Value;
			}
			if (json["overflow"] != null) {
				this.overflow = new List<DropOverflow>();
				foreach (JSONNode j in json["overflow"].Childs) {
					DropOverflow over = new DropOverflow();
					over.id = j["id"].AsInt;
					over.num = j["value"].AsInt;
					this.overflow.Add(over);
				}
			}
			if (json["bonus"] != null) {
				this.isBonus = json["bonus"].AsBool;
			}
			if (json["rankup"] != null) {
				this.isRankup = json["rankup"].AsBool;
			}
		}
		public void Clear() {
			this.isSet = false;
			this.result = false;
			this.errorMessage = string.Empty;
			// Empties the current list in place, whereas setData swaps in a new list.
			this.overflow.Clear();
			this.isBonus = false;
			this.isRankup = false;
		}
		public class DropOverflow {
			public int id;
			public int num;
		}
	}
	
	// supportPlayer
	public SupportPlayer supportPlayer = new SupportPlayer();
	public class SupportPlayer {
		public int playerId;
		public string playerName = string.Empty;
		public int bodyType;
		public int voiceId;
		
		/// <summary>
		/// Never returns null; a null node yields a player with id 0 and an empty name.
		/// </summary>
		public static SupportPlayer getByJson(JSONNode json) {
			SupportPlayer player = new SupportPlayer();
			if (json == null) return player;

			player.playerId = json["playerId"].AsInt;
			player.playerName = json["playerName"].Value;
			player.bodyType = json["bodyType"].AsInt;
			player.voiceId = json["voiceId"].AsInt;

			return player;
		}
	}
	
	public bool isReady;
	public int questId;
	public string label;
	public int regionId;
	public string name;
	public string spotName;
	public int nonPlayerId;
	public int supportOK;
	public int charaId;
	public int apCost;
	public string questType;
	public int phaseN;
	public int exp;
	public int rankExp;
	public int maxColumn;
	public int maxRow;
	public string startTime;
	public string endTime;
	public string battleBg;

	public FirstClearPrise firstClearPrise = new FirstClearPrise();
	public Phase[] phases = new Phase[0];
	public List<Phase.Drop> dropedList = new List<Phase.Drop>();
	public List<PartyMember> partyMemberList = new List<PartyMember>();
	
	private bool? _hasFriend;

	public User_Quest() {
	}

	public Phase getPhase() {
		return this.getPhase(PieceManager.Instance.battleManager.battleInfo.nowWave);
	}
	
	/// <summary>
	/// Linear search that returns the first phase whose phaseNo matches, or null if none does.
	/// Phase numbers are compared by value, not by array position.
	/// </summary>
	public Phase getPhase(int phaseId) {
		foreach (Phase ph in this.phases) {
			if (ph.phaseNo == phaseId) return ph;
		}
		return null;
	}
	/// <summary>
	/// firstClearPrise and phases get fresh objects while the lists are emptied in place. Resetting
	/// _hasFriend forces the next hasFriend call to rescan the party.
	/// </summary>
	public void Clear() {
		this.isReady = false;
		this.clearInfo.Clear();
		this.firstClearPrise = new FirstClearPrise();
		this.phases = new Phase[0];
		this.dropedList.Clear();
		this.partyMemberList.Clear();
		this._hasFriend = null;
	}
	
	/// <summary>
	/// Scans once and caches the answer, so if partyMemberList changes without Clear the old answer
	/// is returned. For example, a party whose second member has isFriend true caches true and
	/// stops scanning at that member.
	/// </summary>
	public bool hasFriend() {
		if (!this._hasFriend.HasValue) {
			this._hasFriend = false;
			foreach (PartyMember mem in this.partyMemberList) {
				if (mem.isFriend) {
					this._hasFriend = true;
					break;
				}
			}
		}
		return this._hasFriend.HasValue ? this._hasFriend.Value : false;
	}
	
	public class FirstClearPrise {
		public int id;
		public int num;
		public Type type;
		/// <summary>
		/// ITEM is 1 and CARD is 2 here and in Drop.Type, the reverse of the login bonus BONUS_TYPE
		/// numbering.
		/// </summary>
		public enum Type {
			NONE = 0,
			ITEM,
			CARD
		}
	}
	
	public class Phase {
		public int phaseNo;
		public List<Enemy> enemies = new List<Enemy>();
		public List<Drop> drops = new List<Drop>();

		public void addEnemy(Enemy enemy) {
			this.enemies.Add(enemy);
		}
		
		public void addDrop(Drop drop) {
			this.drops.Add(drop);
		}
		#region nested classes
		public class Enemy {
			public int cardId; // card id
			public int lv = 1;
			public Position pos = new Position();
			public int hp;
			public int atk;
			
			public Enemy() {
			}
			public Enemy (int cardId, int lv, Position pos) {
				this.cardId = cardId;
				this.lv = lv;
				this.pos = pos;
			}
			
			/// <summary>
			/// Both setters return the same Enemy so calls chain, as in new Enemy(id, lv,
			/// pos).setHp(500).setAtk(80).
			/// </summary>
			public Enemy setHp (int  hp) {
				this.hp = hp;
				return this;
			}
			public Enemy setAtk (int atk) {
				this.atk = atk;
				return this;
			}
			
			public class Position {
				public int x;
				public int y;
				public Position() {
				}
				public Position(int x, int y) {
					this.x = x;
					this.y = y;
				}
			}
		}
		
		public class Drop {
			public int itemId;
			public int num;
			public Type type;
			
			public Drop() {
			}
			public Drop(int id, int num, Type type) {
				this.itemId = id;
				this.num = num;
				this.type = type;
			}

			public enum Type {
				NONE = 0,
				ITEM,
				CARD
			}
		}
		#endregion
	}
	
	public class PartyMember {
		public int cardId;
		public int lv;
		public int skillLv;
		public int weaponLv;
		public int limitBreakLv;
		public bool isLeader;
		public bool isSupport;
		public bool isFriend;
		public Position pos = new Position();
		
		public PartyMember() {
		}
		/// <summary>
		/// Entries without cardId are skipped, and a null array gives an empty list. pos is never
		/// read from JSON, so each member keeps its default (0,0) position.
		/// </summary>
		public static List<PartyMember> getByJson(JSONArray json) {
			List<PartyMember> ret = new List<PartyMember>();
			if (json == null) return ret;

			foreach (JSONNode t in json.Childs) {
				if (t["cardId"] == null) continue;
				PartyMember mem = new PartyMember();
				mem.cardId = t["cardId"].AsInt;
				mem.lv = t["lv"].AsInt;
				mem.skillLv = t["skillLv"].AsInt;
				mem.weaponLv = t["weaponLv"].AsInt;
				mem.limitBreakLv = t["limitBreakLv"].AsInt;
				mem.isLeader = t["isLeader"].AsBool;
				mem.isSupport = t["isSupport"].AsBool;
				mem.isFriend = t["isFriend"].AsBool;
				ret.Add(mem);
			}
			return ret;
		}
		
		public class Position {
			public int x;
			public int y;
			public Position() {
			}
			public Position(int x, int y) {
				this.x = x;
				this.y = y;
			}
		}
	}
}
