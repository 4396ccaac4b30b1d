/*
 * Captures an in-progress battle into a SaveInfo tree: the quest, the phase, the team and support
 * selection, every piece on both sides and the drops so far. It builds a JSON string from that
 * tree by hand and writes it encrypted to one cache file. Load reverses the path: it decrypts,
 * parses with SimpleJSON and rebuilds the tree. Each nested class pairs a getJsonText writer with
 * a static Load reader keyed on the same field names, so a field added to one side needs a
 * matching change on the other. Save, hasSaveFile and Load all address the same path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LibBattleReserve
{
	public LibBattleReserve() : base()
	{
	}

	/// <summary>
	/// Reads the current phase and quest selection from DataManager and the live piece lists from
	/// mng, then returns whatever FileModule.save reports. supportIsFriend and continueCount are
	/// not set here, so they are written as false and 0.
	/// </summary>
	public static bool Save(BattleManager mng)
	{
		User_Quest.Phase phase = DataManager.Instance.user_Quest.getPhase();
		User_QuestSelect user_QuestSelect = DataManager.Instance.user_QuestSelect;
		int questId = user_QuestSelect.questId;
		int phaseNo = phase.phaseNo;
		int teamId = user_QuestSelect.teamId;
		int supportId = user_QuestSelect.supportId;
		// ToSaveData reads the Length of team, enemy and drop, so they are set here before serializing.
		LibBattleReserve.SaveInfo saveInfo = new LibBattleReserve.SaveInfo();
		saveInfo.questId = questId;
		saveInfo.phase = phaseNo;
		saveInfo.teamId = teamId;
		saveInfo.supportPlayerId = supportId;
		// A null slot in the piece list becomes a null Chara, and the writers skip null entries.
		// For a team list [A, null, B] the saved team array holds two objects, so slot indexes are
		// not kept; only each piece's grid pos is.
		saveInfo.team = mng.teamPieceList.ConvertAll(obj => LibBattleReserve.makeCharaInfo((obj == null) ? null : obj.GetComponent<Piece>(), false)).ToArray();
		saveInfo.enemy = mng.enemyPieceList.ConvertAll(obj => LibBattleReserve.makeCharaInfo((obj == null) ? null : obj.GetComponent<Piece>(), true)).ToArray();
		// Maps each dropped entry's itemId, type and num onto Drop id, type and value. The type
		// cast has no range check on this side; Drop.Load is where unknown values fall back to
		// NONE.
		saveInfo.drop = DataManager.Instance.user_Quest.dropedList.ConvertAll(d => new LibBattleReserve.SaveInfo.Drop { id = d.itemId, type = (LibBattleReserve.SaveInfo.Drop.DropType)d.type, value = d.num }).ToArray();
		return LibBattleReserve.SaveFile(saveInfo.ToSaveData());
	}

	/// <summary>
	/// Returns null for a missing piece, so the caller's null slot stays null. sp is always set to
	/// 1 rather than read from the piece.
	/// </summary>
	private static LibBattleReserve.SaveInfo.Chara makeCharaInfo(Piece piece, bool isEnemy)
	{
		if (piece == null)
		{
			return null;
		}
		LibBattleReserve.SaveInfo.Chara chara = new LibBattleReserve.SaveInfo.Chara();
		chara.cardId = piece.getCardId();
		chara.hp = piece.getHp();
		chara.lv = piece.getCardLv();
		chara.skillLv = piece.getCardSkillLv();
		chara.weaponLv = piece.getCardWeaponLv();
		chara.cp = piece.getCp();
		chara.pos = LibBattleReserve.SaveInfo.Chara.Position.VectorToPosition(piece.GetComponent<RectTransform>().anchoredPosition, isEnemy);
		chara.sp = 1;
		List<LibBattleReserve.SaveInfo.Chara.BuffDebuff> list = new List<LibBattleReserve.SaveInfo.Chara.BuffDebuff>();
		// Scans every status id from 0 up to the master status count and keeps only the ones the
		// piece has flagged, recording each one's level and remaining turns.
		for (int i = 0; i < DataManager.Instance.master_Status.Length; i++)
		{
			if (!piece.getStatusFlag(i))
			{
				continue;
			}
			LibBattleReserve.SaveInfo.Chara.BuffDebuff item = new LibBattleReserve.SaveInfo.Chara.BuffDebuff();
			item.id = i;
			item.lv = piece.getStatusLv(i);
			item.turn = piece.getStatusTurn(i);
			list.Add(item);
		}
		// buffDebuff stays null when no status is set. _getBuffDebuffJsonText writes null as [],
		// so the JSON is the same either way, and after Load the field comes back as an empty
		// array.
		if (list.Count > 0)
		{
			chara.buffDebuff = list.ToArray();
		}
		return chara;
	}

	private static bool SaveFile(string data)
	{
		// The JSON is encrypted before writing, and Load decrypts with LibCrypt before parsing, so
		// both sides must use the matching pair.
		return FileModule.save(new FileModule.FilePath("/Cache/BattleReserve"), LibCrypt.Encrypt(data), FileModule.BackupScope.DisableBackupFile);
	}

	public static bool hasSaveFile()
	{
		return FileModule.exist(new FileModule.FilePath("/Cache/BattleReserve"));
	}

	/// <summary>
	/// FileModule.read and LibCrypt.Decrypt run outside the try, so their exceptions reach the
	/// caller. Only a parse or rebuild failure is turned into a null result.
	/// </summary>
	public static LibBattleReserve.SaveInfo Load()
	{
		string text = FileModule.read(new FileModule.FilePath("/Cache/BattleReserve"));
		string json = LibCrypt.Decrypt(text);
		LibBattleReserve.SaveInfo result;
		try
		{
			SimpleJSON.JSONNode jsonNode = SimpleJSON.JSONNode.Parse(json);
			result = LibBattleReserve.SaveInfo.Load(jsonNode);
		}
		catch
		{
			result = null;
		}
		return result;
	}

	public class SaveInfo
	{
		private const int SAVEDATA_VERSION = 1;

		/// <summary>
		/// Filled from the file on Load. ToSaveData ignores this field and always writes the
		/// constant, so re-saving a loaded object records version 1.
		/// </summary>
		public int savedataVersion = SAVEDATA_VERSION;

		public int questId;

		public int phase;

		public int teamId;

		public int supportPlayerId;

		public bool supportIsFriend;

		public LibBattleReserve.SaveInfo.Chara[] team;

		public LibBattleReserve.SaveInfo.Chara[] enemy;

		public LibBattleReserve.SaveInfo.Drop[] drop;

		public int continueCount;

		public SaveInfo() : base()
		{
		}

		/// <summary>
		/// Builds the JSON by concatenation in a fixed key order. Booleans are spelled out because
		/// bool.ToString gives True/False, which is not valid JSON. team, enemy and drop must be
		/// non-null.
		/// </summary>
		public string ToSaveData()
		{
			string text = string.Empty;
			text += string.Format("\"savedataVersion\":{0},", SAVEDATA_VERSION);
			text += string.Format("\"questId\":{0},", this.questId);
			text += string.Format("\"phase\":{0},", this.phase);
			text += string.Format("\"teamId\":{0},", this.teamId);
			text += string.Format("\"supportPlayerId\":{0},", this.supportPlayerId);
			text += string.Format("\"supportIsFriend\":{0},", (!this.supportIsFriend) ? "false" : "true");
			text += string.Format("\"team\":{0},", this._getTeamString());
			text += string.Format("\"enemy\":{0},", this._getEnemyString());
			text += string.Format("\"drop\":{0},", this._getDropString());
			text += string.Format("\"continueCount\":{0}", this.continueCount);
			return "{" + text + "}";
		}

		/// <summary>
		/// Returns null only for a null node. When AsArray yields null, the nested Load methods
		/// return empty arrays, so team, enemy and drop are never null after loading.
		/// </summary>
		public static LibBattleReserve.SaveInfo Load(SimpleJSON.JSONNode json)
		{
			if (json == null)
			{
				return null;
			}
			return new LibBattleReserve.SaveInfo
			{
				savedataVersion = json["savedataVersion"].AsInt,
				questId = json["questId"].AsInt,
				phase = json["phase"].AsInt,
				teamId = json["teamId"].AsInt,
				supportPlayerId = json["supportPlayerId"].AsInt,
				supportIsFriend = json["supportIsFriend"].AsBool,
				team = LibBattleReserve.SaveInfo.Chara.Load(json["team"].AsArray),
				enemy = LibBattleReserve.SaveInfo.Chara.Load(json["enemy"].AsArray),
				drop = LibBattleReserve.SaveInfo.Drop.Load(json["drop"].AsArray),
				continueCount = json["continueCount"].AsInt
			};
		}

		/// <summary>
		/// Writes team as a JSON array, dropping null entries and joining the rest with commas. An
		/// empty or all-null team gives [].
		/// </summary>
		private string _getTeamString()
		{
			List<string> list = new List<string>();
			for (int i = 0; i < this.team.Length; i++)
			{
				LibBattleReserve.SaveInfo.Chara chara = this.team[i];
				if (chara != null)
				{
					list.Add(chara.getJsonText());
				}
			}
			string text = string.Empty;
			for (int j = 0; j < list.Count; j++)
			{
				if (j > 0)
				{
					text += ",";
				}
				text += list[j];
			}
			return "[" + text + "]";
		}

		/// <summary>
		/// Same scheme as _getTeamString, applied to enemy.
		/// </summary>
		private string _getEnemyString()
		{
			List<string> list = new List<string>();
			for (int i = 0; i < this.enemy.Length; i++)
			{
				LibBattleReserve.SaveInfo.Chara chara = this.enemy[i];
				if (chara != null)
				{
					list.Add(chara.getJsonText());
				}
			}
			string text = string.Empty;
			for (int j = 0; j < list.Count; j++)
			{
				if (j > 0)
				{
					text += ",";
				}
				text += list[j];
			}
			return "[" + text + "]";
		}

		/// <summary>
		/// Same scheme, applied to drop; null Drop entries are skipped.
		/// </summary>
		private string _getDropString()
		{
			List<string> list = new List<string>();
			for (int i = 0; i < this.drop.Length; i++)
			{
				LibBattleReserve.SaveInfo.Drop drop = this.drop[i];
				if (drop != null)
				{
					list.Add(drop.getJsonText());
				}
			}
			string text = string.Empty;
			for (int j = 0; j < list.Count; j++)
			{
				if (j > 0)
				{
					text += ",";
				}
				text += list[j];
			}
			return "[" + text + "]";
		}

		public class Chara
		{
			public int cardId;

			public int hp;

			public int lv;

			public int skillLv;

			public int weaponLv;

			public int limitBreakLv;

			public int cp;

			public int sp;

			public LibBattleReserve.SaveInfo.Chara.Position pos = new LibBattleReserve.SaveInfo.Chara.Position();

			public LibBattleReserve.SaveInfo.Chara.BuffDebuff[] buffDebuff;

			public Chara() : base()
			{
			}

			public string getJsonText()
			{
				string text = string.Empty;
				text += string.Format("\"cardId\":{0},", this.cardId);
				text += string.Format("\"hp\":{0},", this.hp);
				text += string.Format("\"lv\":{0},", this.lv);
				text += string.Format("\"skillLv\":{0},", this.skillLv);
				text += string.Format("\"weaponLv\":{0},", this.weaponLv);
				text += string.Format("\"limitBreakLv\":{0},", this.limitBreakLv);
				text += string.Format("\"cp\":{0},", this.cp);
				text += string.Format("\"sp\":{0},", this.sp);
				text += string.Format("\"pos\":{0},", this.pos.getJsonText());
				text += string.Format("\"buffDebuff\":{0}", this._getBuffDebuffJsonText());
				return "{" + text + "}";
			}

			/// <summary>
			/// Rebuilds one Chara per array element, in order. A null array gives an empty array.
			/// </summary>
			public static LibBattleReserve.SaveInfo.Chara[] Load(SimpleJSON.JSONArray json)
			{
				if (json == null)
				{
					return new LibBattleReserve.SaveInfo.Chara[0];
				}
				LibBattleReserve.SaveInfo.Chara[] array = new LibBattleReserve.SaveInfo.Chara[json.Count];
				for (int i = 0; i < json.Count; i++)
				{
					array[i] = LibBattleReserve.SaveInfo.Chara.Load(json[i]);
				}
				return array;
			}

			/// <summary>
			/// A null node yields a Chara with default values (pos -1,-1) rather than null. Every
			/// written key is read back except limitBreakLv, which stays 0 after loading.
			/// </summary>
			public static LibBattleReserve.SaveInfo.Chara Load(SimpleJSON.JSONNode json)
			{
				LibBattleReserve.SaveInfo.Chara chara = new LibBattleReserve.SaveInfo.Chara();
				if (json != null)
				{
					chara.cardId = json["cardId"].AsInt;
					chara.hp = json["hp"].AsInt;
					chara.lv = json["lv"].AsInt;
					chara.skillLv = json["skillLv"].AsInt;
					chara.weaponLv = json["weaponLv"].AsInt;
					chara.cp = json["cp"].AsInt;
					chara.sp = json["sp"].AsInt;
					chara.pos = LibBattleReserve.SaveInfo.Chara.Position.Load(json["pos"]);
					chara.buffDebuff = LibBattleReserve.SaveInfo.Chara.BuffDebuff.Load(json["buffDebuff"].AsArray);
				}
				return chara;
			}

			/// <summary>
			/// Null entries are skipped, the same way as in SaveInfo's array writers.
			/// </summary>
			private string _getBuffDebuffJsonText()
			{
				List<string> list = new List<string>();
				if (this.buffDebuff == null)
				{
					return "[]";
				}
				for (int i = 0; i < this.buffDebuff.Length; i++)
				{
					LibBattleReserve.SaveInfo.Chara.BuffDebuff buffDebuff = this.buffDebuff[i];
					if (buffDebuff != null)
					{
						list.Add(buffDebuff.getJsonText());
					}
				}
				string text = string.Empty;
				for (int j = 0; j < list.Count; j++)
				{
					if (j > 0)
					{
						text += ",";
					}
					text += list[j];
				}
				return "[" + text + "]";
			}

			public class Position
			{
				/// <summary>
				/// -1 marks a position never set from a grid cell; a Position loaded from a null
				/// node keeps it.
				/// </summary>
				public int x = -1;

				public int y = -1;

				public Position() : base()
				{
				}

				/// <summary>
				/// Converts a UI anchored position to grid coordinates through
				/// Piece.getGridFormation, passing isEnemy through unchanged. Each axis is rounded
				/// to the nearest int, so 2.6 becomes 3 and 0.4 becomes 0.
				/// </summary>
				public static LibBattleReserve.SaveInfo.Chara.Position VectorToPosition(Vector2 vector, bool isEnemy)
				{
					LibBattleReserve.SaveInfo.Chara.Position position = new LibBattleReserve.SaveInfo.Chara.Position();
					Vector3 gridFormation = Piece.getGridFormation(vector, isEnemy);
					position.x = Mathf.RoundToInt(gridFormation.x);
					position.y = Mathf.RoundToInt(gridFormation.y);
					return position;
				}

				public string getJsonText()
				{
					string text = string.Empty;
					text += string.Format("\"x\":{0},\"y\":{1}", this.x, this.y);
					return "{" + text + "}";
				}

				public static LibBattleReserve.SaveInfo.Chara.Position Load(SimpleJSON.JSONNode json)
				{
					LibBattleReserve.SaveInfo.Chara.Position position = new LibBattleReserve.SaveInfo.Chara.Position();
					if (json != null)
					{
						position.x = json["x"].AsInt;
						position.y = json["y"].AsInt;
					}
					return position;
				}
			}

			public class BuffDebuff
			{
				public int id;

				public int lv;

				public int turn;

				public BuffDebuff() : base()
				{
				}

				public string getJsonText()
				{
					string text = string.Empty;
					text += string.Format("\"id\":{0},", this.id);
					text += string.Format("\"lv\":{0},", this.lv);
					text += string.Format("\"turn\":{0}", this.turn);
					return "{" + text + "}";
				}

				/// <summary>
				/// Null gives an empty array; otherwise one BuffDebuff per element, in order.
				/// </summary>
				public static LibBattleReserve.SaveInfo.Chara.BuffDebuff[] Load(SimpleJSON.JSONArray json)
				{
					if (json == null)
					{
						return new LibBattleReserve.SaveInfo.Chara.BuffDebuff[0];
					}
					LibBattleReserve.SaveInfo.Chara.BuffDebuff[] array = new LibBattleReserve.SaveInfo.Chara.BuffDebuff[json.Count];
					for (int i = 0; i < json.Count; i++)
					{
						array[i] = LibBattleReserve.SaveInfo.Chara.BuffDebuff.Load(json[i]);
					}
					return array;
				}

				public static LibBattleReserve.SaveInfo.Chara.BuffDebuff Load(SimpleJSON.JSONNode json)
				{
					LibBattleReserve.SaveInfo.Chara.BuffDebuff buffDebuff = new LibBattleReserve.SaveInfo.Chara.BuffDebuff();
					if (json != null)
					{
						buffDebuff.id = json["id"].AsInt;
						buffDebuff.lv = json["lv"].AsInt;
						buffDebuff.turn = json["turn"].AsInt;
					}
					return buffDebuff;
				}
			}
		}

		public class Drop
		{
			public int id;

			public LibBattleReserve.SaveInfo.Drop.DropType type;

			public int value;

			public Drop() : base()
			{
			}

			public string getJsonText()
			{
				string text = string.Empty;
				text += string.Format("\"id\":{0},", this.id);
				text += string.Format("\"type\":{0},", (int)this.type);
				text += string.Format("\"value\":{0}", this.value);
				return "{" + text + "}";
			}

			public static LibBattleReserve.SaveInfo.Drop[] Load(SimpleJSON.JSONArray json)
			{
				if (json == null)
				{
					return new LibBattleReserve.SaveInfo.Drop[0];
				}
				LibBattleReserve.SaveInfo.Drop[] array = new LibBattleReserve.SaveInfo.Drop[json.Count];
				for (int i = 0; i < json.Count; i++)
				{
					array[i] = LibBattleReserve.SaveInfo.Drop.Load(json[i]);
				}
				return array;
			}

			public static LibBattleReserve.SaveInfo.Drop Load(SimpleJSON.JSONNode json)
			{
				LibBattleReserve.SaveInfo.Drop drop = new LibBattleReserve.SaveInfo.Drop();
				if (json != null)
				{
					drop.id = json["id"].AsInt;
					int typeValue = json["type"].AsInt;
					// The members take the default values 0, 1 and 2, so a stored 1 loads as ITEM
					// and 2 as CARD. A value outside the enum, such as 5, loads as NONE.
					drop.type = ((!Enum.IsDefined(typeof(LibBattleReserve.SaveInfo.Drop.DropType), typeValue)) ? LibBattleReserve.SaveInfo.Drop.DropType.NONE : ((LibBattleReserve.SaveInfo.Drop.DropType)Enum.ToObject(typeof(LibBattleReserve.SaveInfo.Drop.DropType), typeValue)));
					drop.value = json["value"].AsInt;
				}
				return drop;
			}

			public enum DropType
			{
				NONE,
				ITEM,
				CARD
			}
		}
	}
}
