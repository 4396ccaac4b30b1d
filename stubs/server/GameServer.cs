// Stand-in for the game's server: an HttpListener on 127.0.0.1 answering every path of HousamoAPIFactory from its state in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

/// <summary>
/// Answers plain JSON with HTTP 200 to every request; wrong input gets
/// {"result":false,"errorMessage":"..."}. POST bodies are read as form fields whatever their
/// Content-Type. One lock serialises the requests.
/// </summary>
public class GameServer
{
	const int SEC_RECOVER_AP = 600;			// CSDEF.SEC_RECOVER_AP
	const int SUPPORT_SLOT = 999999999;		// the support slot in /party/setParty
	const int MAX_SKILL_LV = 10;
	const int MAX_LIMIT_BREAK = 4;
	const int QUESTTYPE_LOVE = 4;			// CSDEF.QUESTTYPE_*
	const int QUESTTYPE_YOUBI = 5;

	static readonly JsonSerializerOptions JSON_OPTIONS = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	public int Port;
	/// <summary>Prints each request and its answer.</summary>
	public bool Log;
	/// <summary>The clock (UTC); a test may set it.</summary>
	public Func<DateTime> Clock = () => DateTime.UtcNow;
	/// <summary>Gacha draws, great successes and skill-up rolls; a test may reseed it.</summary>
	public Random Rng = new Random(1);

	class Req
	{
		public string Path;
		public Dictionary<string, string> P = new Dictionary<string, string>();

		public string Str(string key)
		{
			string value;
			return P.TryGetValue(key, out value) ? value : null;
		}

		public int Int(string key)
		{
			int value;
			return int.TryParse(Str(key), out value) ? value : 0;
		}
	}

	readonly object sync = new object();
	Data data;
	HttpListener listener;
	Thread thread;
	Dictionary<string, Account> accounts = new Dictionary<string, Account>();	// by auth key
	Dictionary<int, Account> players = new Dictionary<int, Account>();		// by player id
	Dictionary<string, Func<Req, JsonNode>> openRoutes;
	Dictionary<string, Func<Account, Req, JsonNode>> routes;
	int nextPlayerId;
	int nextMailId = 1;
	int nextHistoryId = 1;

	public GameServer(string dataDir = null)
	{
		data = new Data(dataDir ?? Path.Combine(AppContext.BaseDirectory, "data"));
		nextPlayerId = Data.Int(data.Config, "firstPlayerId");
		openRoutes = new Dictionary<string, Func<Req, JsonNode>>
		{
			{ "/account/register", Register },
			{ "/account/reconnection", Reconnection },
		};
		routes = new Dictionary<string, Func<Account, Req, JsonNode>>
		{
			{ "/account/login", Login },
			{ "/account/tutorialProgress", TutorialProgress },
			{ "/account/edit", Edit },
			{ "/account/setPassword", SetPassword },
			{ "/account/getInheritingCode", GetInheritingCode },
			{ "/purchase/itemSelect", ItemSelect },
			{ "/purchase/historyUpdate", HistoryUpdate },
			{ "/purchase/sendReceiptGoogle", (a, r) => { a.Receipts.Add(r.Str("receipt")); return Fail("レシートを確認できませんでした"); } },
			{ "/user/status", Status },
			{ "/user/useRepairItem", UseRepairItem },
			{ "/user/characterList", CharacterList },
			{ "/user/cardList", CardList },
			{ "/user/itemList", ItemList },
			{ "/party/list", PartyList },
			{ "/party/setCard", SetCard },
			{ "/party/setParty", SetParty },
			{ "/gacha/list", GachaList },
			{ "/gacha/exec", GachaExec },
			{ "/message/list", MessageList },
			{ "/message/read", MessageRead },
			{ "/message/receive", MessageReceive },
			{ "/message/delete", MessageDelete },
			{ "/quest/regionList", RegionList },
			{ "/quest/questList", QuestList },
			{ "/quest/supportList", SupportList },
			{ "/battle/reserveCheck", ReserveCheck },
			{ "/battle/start", BattleStart },
			{ "/battle/resurrect", Resurrect },
			{ "/battle/giveup", Giveup },
			{ "/battle/clear", BattleClear },
			{ "/character/strengthenCard", StrengthenCard },
			{ "/character/strengthenSkill", StrengthenSkill },
			{ "/character/limitBreak", LimitBreak },
			{ "/character/resetLover", ResetLover },
			{ "/friend/list", FriendList },
			{ "/friend/requestList", FriendRequestList },
			{ "/friend/sendRequest", SendRequest },
			{ "/friend/leave", Leave },
		};
		foreach (JsonNode npc in data.Config["npcs"].AsArray())
		{
			AddNpc(npc);
		}
	}

	#region listener

	/// <summary>
	/// A loopback port nobody listens on now.
	/// </summary>
	public static int FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	public void Start(int port)
	{
		Port = port;
		listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		thread = new Thread(Loop);
		thread.IsBackground = true;
		thread.Start();
	}

	public void Stop()
	{
		if (listener != null)
		{
			listener.Close();
			listener = null;
		}
	}

	void Loop()
	{
		HttpListener l = listener;
		while (l.IsListening)
		{
			HttpListenerContext ctx;
			try
			{
				ctx = l.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
		}
	}

	void Handle(HttpListenerContext ctx)
	{
		try
		{
			Req req = new Req();
			req.Path = ctx.Request.Url.AbsolutePath;
			ParseForm(ctx.Request.Url.Query, req.P);
			using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
			{
				ParseForm(reader.ReadToEnd(), req.P);
			}
			string json = Answer(req).ToJsonString(JSON_OPTIONS);
			if (Log)
			{
				Console.WriteLine(ctx.Request.HttpMethod + " " + req.Path + " " + string.Join("&", req.P.Select(kv => kv.Key + "=" + kv.Value)));
				Console.WriteLine("  -> " + (json.Length > 300 ? json.Substring(0, 300) + "..." : json));
			}
			byte[] bytes = Encoding.UTF8.GetBytes(json);
			ctx.Response.StatusCode = 200;
			ctx.Response.ContentType = "application/json; charset=utf-8";
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.Close();
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("GameServer: " + e.Message);
		}
	}

	/// <summary>
	/// k=v&amp;k=v, form-decoded ('+' is a space); a leading '?' is skipped.
	/// </summary>
	static void ParseForm(string text, Dictionary<string, string> into)
	{
		foreach (string pair in text.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			int eq = pair.IndexOf('=');
			string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
			into[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
		}
	}

	/// <summary>
	/// Answers one path in-process, as the listener would; args are the form fields.
	/// </summary>
	public JsonNode Call(string path, Dictionary<string, string> args = null)
	{
		Req req = new Req();
		req.Path = path;
		if (args != null)
		{
			foreach (KeyValuePair<string, string> kv in args)
			{
				req.P[kv.Key] = kv.Value;
			}
		}
		return Answer(req);
	}

	JsonNode Answer(Req req)
	{
		lock (sync)
		{
			try
			{
				string path = req.Path.TrimEnd('/');
				if (path == "/mastertable/check" || path.StartsWith("/mastertable/check/"))
				{
					return MasterCheck(path.Length > 18 ? path.Substring(19) : "0");
				}
				if (path.StartsWith("/mastertable/get/"))
				{
					return MasterGet(path.Substring(17));
				}
				Func<Req, JsonNode> open;
				if (openRoutes.TryGetValue(path, out open))
				{
					return open(req);
				}
				Func<Account, Req, JsonNode> handler;
				if (!routes.TryGetValue(path, out handler))
				{
					return Fail("unknown path " + path);
				}
				Account a;
				if (!accounts.TryGetValue(req.Str("auth_key") ?? "", out a))
				{
					return Fail("アカウントが見つかりません");
				}
				a.LastLogin = Clock();
				return handler(a, req);
			}
			catch (Exception e)
			{
				return Fail("server error: " + e.Message);
			}
		}
	}

	#endregion

	#region helpers

	static JsonObject Ok()
	{
		return new JsonObject { ["result"] = true };
	}

	/// <summary>
	/// result true, then the given fields.
	/// </summary>
	static JsonObject Ok(JsonObject fields)
	{
		JsonObject res = Ok();
		foreach (KeyValuePair<string, JsonNode> kv in fields.ToArray())
		{
			fields.Remove(kv.Key);
			res[kv.Key] = kv.Value;
		}
		return res;
	}

	static JsonObject Fail(string message)
	{
		return new JsonObject { ["result"] = false, ["errorMessage"] = message };
	}

	static JsonArray Array(IEnumerable<JsonNode> nodes)
	{
		return new JsonArray(nodes.ToArray());
	}

	DateTime Jst()
	{
		return Clock().AddHours(9);
	}

	static long Unix(DateTime utc)
	{
		return (long)(utc - DateTime.UnixEpoch).TotalSeconds;
	}

	int ApMax(Account a)
	{
		return Data.Int(data.Rank(a.Rank), "apMax");
	}

	/// <summary>
	/// Comma-joined ids; null when one is not a number.
	/// </summary>
	static List<int> IntList(string text)
	{
		List<int> list = new List<int>();
		foreach (string s in (text ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
		{
			int id;
			if (!int.TryParse(s.Trim(), out id))
			{
				return null;
			}
			list.Add(id);
		}
		return list;
	}

	/// <summary>
	/// Items of type 2 and 3 hold at most 99 (CSDEF.ITEM_MAXHAVEN_TYPE2/3), the others 9999999.
	/// </summary>
	int ItemCap(int itemId)
	{
		int type = Data.Int(data.Item(itemId), "type");
		return type == 2 || type == 3 ? 99 : 9999999;
	}

	/// <summary>
	/// Adds a card (type 1) or items (type 2). A card already owned turns into its chara's limit
	/// break item (32 + regionId); items over the cap go to overflow when given.
	/// </summary>
	void Grant(Account a, int type, int id, int num, JsonArray overflow = null)
	{
		if (type == 1)
		{
			if (data.Card(id) == null)
			{
				return;
			}
			if (!a.Cards.ContainsKey(id))
			{
				OwnedCard card = new OwnedCard();
				card.CardId = id;
				card.Lv = Math.Max(1, num);
				a.Cards[id] = card;
				return;
			}
			type = 2;
			id = 32 + Math.Max(1, Data.Int(data.Chara(Data.Int(data.Card(id), "charaId")), "regionId"));
			num = 1;
		}
		if (data.Item(id) == null || num <= 0)
		{
			return;
		}
		int room = Math.Max(0, ItemCap(id) - a.ItemNum(id));
		a.AddItem(id, Math.Min(room, num));
		if (num > room && overflow != null)
		{
			overflow.Add(new JsonObject { ["id"] = id, ["value"] = num - room });
		}
	}

	/// <summary>
	/// Spends the counts of need (item id -> count); false, and nothing spent, when too few.
	/// </summary>
	static bool Spend(Account a, Dictionary<int, int> need)
	{
		foreach (KeyValuePair<int, int> kv in need)
		{
			if (a.ItemNum(kv.Key) < kv.Value)
			{
				return false;
			}
		}
		foreach (KeyValuePair<int, int> kv in need)
		{
			a.AddItem(kv.Key, -kv.Value);
		}
		return true;
	}

	static Dictionary<int, int> Count(IEnumerable<int> ids)
	{
		Dictionary<int, int> count = new Dictionary<int, int>();
		foreach (int id in ids)
		{
			count[id] = count.ContainsKey(id) ? count[id] + 1 : 1;
		}
		return count;
	}

	Account NewAccount(string name, int gender, int bodyType, int voiceId)
	{
		JsonObject start = data.Config["newAccount"].AsObject();
		Account a = new Account();
		a.AuthKey = Guid.NewGuid().ToString("N");
		a.PlayerId = nextPlayerId++;
		a.Name = name;
		a.Nickname = name;
		a.Gender = gender;
		a.BodyType = bodyType;
		a.VoiceId = voiceId;
		a.Rank = Data.Int(start, "rank");
		a.Ap = ApMax(a);
		a.ApAt = Clock();
		a.LastLogin = Clock();
		a.LastBonusDay = DateTime.MinValue;
		foreach (JsonNode card in start["cards"].AsArray())
		{
			Grant(a, 1, card.GetValue<int>(), 1);
		}
		foreach (KeyValuePair<string, JsonNode> item in start["items"].AsObject())
		{
			a.AddItem(int.Parse(item.Key), item.Value.GetValue<int>());
		}
		a.Parties[0].Cards = start["party1"].AsArray().Select(n => n.GetValue<int>()).ToArray();
		a.Parties[0].SupportPosition = Data.Int(start, "supportPosition");
		foreach (JsonNode mail in start["messages"].AsArray())
		{
			Mail m = new Mail();
			m.Id = nextMailId++;
			m.Subject = Data.Str(mail, "subject");
			m.Text = Data.Str(mail, "text");
			m.At = Clock();
			m.ObjectType = Data.Int(mail, "objectType");
			m.ObjectId = Data.Int(mail, "objectId");
			m.Num = Data.Int(mail, "num");
			a.Mails.Add(m);
		}
		accounts[a.AuthKey] = a;
		players[a.PlayerId] = a;
		// the other players greet the newcomer: a pending request, a friend
		foreach (JsonNode npc in data.Config["npcs"].AsArray())
		{
			Account other = players[Data.Int(npc, "playerId")];
			string relation = Data.Str(npc, "relation");
			if (relation == "request")
			{
				other.RequestsOut.Add(a.PlayerId);
				a.RequestsIn.Add(other.PlayerId);
			}
			else if (relation == "friend")
			{
				other.Friends.Add(a.PlayerId);
				a.Friends.Add(other.PlayerId);
			}
		}
		return a;
	}

	void AddNpc(JsonNode npc)
	{
		Account a = new Account();
		a.IsNpc = true;
		a.PlayerId = Data.Int(npc, "playerId");
		a.Name = Data.Str(npc, "playerName");
		a.Nickname = a.Name;
		a.Rank = Data.Int(npc, "rank");
		a.Gender = Data.Int(npc, "gender");
		a.BodyType = Data.Int(npc, "bodyType");
		a.VoiceId = Data.Int(npc, "voiceId");
		a.LastLogin = Clock().AddMinutes(-Data.Int(npc, "loginMinutesAgo"));
		JsonNode leader = npc["leader"];
		OwnedCard card = new OwnedCard();
		card.CardId = Data.Int(leader, "cardId");
		card.Lv = Data.Int(leader, "lv");
		card.SkillLv = Data.Int(leader, "skillLv");
		card.WeaponLv = Data.Int(leader, "weaponLv");
		card.LimitBreakLv = Data.Int(leader, "limitBreakLv");
		a.Cards[card.CardId] = card;
		a.Parties[0].Cards[0] = card.CardId;
		players[a.PlayerId] = a;
	}

	/// <summary>
	/// Another player in the snake_case layout of /quest/supportList and the friend lists.
	/// </summary>
	JsonObject SupportJson(Account me, Account other)
	{
		OwnedCard leader = other.Leader();
		return new JsonObject
		{
			["player_id"] = other.PlayerId,
			["player_name"] = other.Name,
			["rank"] = other.Rank,
			["body_type"] = other.BodyType,
			["voice_id"] = other.VoiceId,
			["leader"] = CardJson(leader),
			["is_friend"] = me.Friends.Contains(other.PlayerId),
			["is_npc"] = other.IsNpc,
			["last_login"] = Unix(other.LastLogin),
		};
	}

	static JsonObject CardJson(OwnedCard card)
	{
		return new JsonObject
		{
			["cardId"] = card.CardId,
			["lv"] = card.Lv,
			["exp"] = card.Exp,
			["weaponLv"] = card.WeaponLv,
			["skillLv"] = card.SkillLv,
			["limitBreakLv"] = card.LimitBreakLv,
		};
	}

	static JsonObject PartyJson(Party party)
	{
		JsonArray members = new JsonArray();
		for (int i = 0; i < party.Cards.Length; i++)
		{
			if (party.Cards[i] != 0)
			{
				members.Add(new JsonObject { ["positionId"] = i + 1, ["cardId"] = party.Cards[i] });
			}
		}
		return new JsonObject { ["partyId"] = party.Id, ["supportPosition"] = party.SupportPosition, ["members"] = members };
	}

	/// <summary>
	/// A quest is open once its openQuestId is cleared (0 = from the start); a chara's quests
	/// (chara1QuestId, chara2QuestId, loveQuestId) also open with a card of that chara at limit
	/// break 1, 2, 3.
	/// </summary>
	bool IsOpen(Account a, JsonObject quest)
	{
		int openQuestId = Data.Int(quest, "openQuestId");
		if (openQuestId == 0 || a.IsCleared(openQuestId))
		{
			return true;
		}
		int questId = Data.Int(quest, "questId");
		foreach (OwnedCard card in a.Cards.Values)
		{
			JsonObject chara = data.Chara(Data.Int(data.Card(card.CardId), "charaId"));
			if ((Data.Int(chara, "chara1QuestId") == questId && card.LimitBreakLv >= 1)
				|| (Data.Int(chara, "chara2QuestId") == questId && card.LimitBreakLv >= 2)
				|| (Data.Int(chara, "loveQuestId") == questId && card.LimitBreakLv >= 3))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Start and end times, and a daily quest's day (CSDEF.YOUBI_*: 0 any, 1 Monday .. 7 Sunday,
	/// 8 weekend), in JST.
	/// </summary>
	bool IsHeldNow(JsonObject quest)
	{
		DateTime now = Jst();
		foreach (string key in new string[] { "startTime", "endTime" })
		{
			DateTime time;
			if (DateTime.TryParseExact(Data.Str(quest, key), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
			{
				if (key == "startTime" ? now < time : now >= time)
				{
					return false;
				}
			}
		}
		if (Data.Int(quest, "questType") != QUESTTYPE_YOUBI)
		{
			return true;
		}
		int day = Data.Int(quest, "dayOfWeek");
		int today = now.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)now.DayOfWeek;
		return day == 0 || day == today || (day == 8 && today >= 6);
	}

	#endregion

	#region mastertable

	JsonNode MasterCheck(string localVersion)
	{
		int version = Data.Int(data.Config, "masterDataVersion");
		JsonArray tables = new JsonArray();
		if (localVersion != version.ToString())
		{
			foreach (string name in data.Tables.Keys.Where(n => n.StartsWith("Master_")).OrderBy(n => n, StringComparer.Ordinal))
			{
				tables.Add((JsonNode)name);
			}
		}
		return new JsonObject { ["result"] = true, ["masterDataVersion"] = version, ["tables"] = tables };
	}

	/// <summary>
	/// "{table}" gives the whole table keyed by id, "{table}/{id}" that record alone.
	/// </summary>
	JsonNode MasterGet(string rest)
	{
		string[] parts = rest.Split('/', 2);
		if (!parts[0].StartsWith("Master_") || !data.Tables.ContainsKey(parts[0]))
		{
			return Fail("no table " + parts[0]);
		}
		JsonObject table = data.Tables[parts[0]];
		if (parts.Length == 1 || parts[1] == "")
		{
			return table.DeepClone();
		}
		JsonNode record = table[parts[1]];
		if (record == null)
		{
			return Fail("no record " + parts[1]);
		}
		return new JsonObject { [parts[1]] = record.DeepClone() };
	}

	#endregion

	#region account

	static string CheckProfile(string name, int gender, int bodyType)
	{
		if (name.Length < 1 || name.Length > 10)
		{
			return "名前は1文字以上10文字以内で入力してください";
		}
		if (gender < 0 || gender > 3)
		{
			return "性別が正しくありません";
		}
		if (bodyType < 1 || bodyType > 5)
		{
			return "体型が正しくありません";
		}
		return null;
	}

	JsonNode Register(Req r)
	{
		string name = (r.Str("player_name") ?? "").Trim();
		string error = CheckProfile(name, r.Int("gender"), r.Int("body_type"));
		if (error != null)
		{
			return Fail(error);
		}
		Account a = NewAccount(name, r.Int("gender"), r.Int("body_type"), r.Str("voice_id") == null ? 1 : r.Int("voice_id"));
		return new JsonObject { ["result"] = true, ["authKey"] = a.AuthKey, ["playerId"] = a.PlayerId };
	}

	/// <summary>
	/// The first login of a JST day gives the login bonus: the total list for the day count (days
	/// 1..7) and the continuous list for the streak (a 7-day cycle).
	/// </summary>
	JsonNode Login(Account a, Req r)
	{
		JsonObject res = Ok();
		res["playerId"] = a.PlayerId;
		res["tutorialProgress"] = a.TutorialProgress;
		DateTime today = Jst().Date;
		if (a.LastBonusDay != today)
		{
			a.ContinuousDays = a.LastBonusDay == today.AddDays(-1) ? a.ContinuousDays + 1 : 1;
			a.TotalDays++;
			a.LastBonusDay = today;
			JsonArray totalList = data.Config["loginBonus"]["total"].AsArray();
			JsonArray continuousList = data.Config["loginBonus"]["continuous"].AsArray();
			JsonArray total = a.TotalDays <= totalList.Count ? totalList[a.TotalDays - 1].DeepClone().AsArray() : new JsonArray();
			JsonArray continuous = continuousList[(a.ContinuousDays - 1) % continuousList.Count].DeepClone().AsArray();
			foreach (JsonNode bonus in total.Concat(continuous))
			{
				Grant(a, Data.Int(bonus, "type"), Data.Int(bonus, "id"), Data.Int(bonus, "value"));
			}
			res["loginBonus"] = new JsonObject
			{
				["total"] = total,
				["continuous"] = continuous,
				["totalDaysN"] = a.TotalDays,
				["continuousDaysN"] = a.ContinuousDays,
				["dateUpdated"] = true,
			};
		}
		return res;
	}

	JsonNode TutorialProgress(Account a, Req r)
	{
		int progress = r.Int("progress");
		if (r.Str("progress") == null || progress < 0 || progress > 8)
		{
			return Fail("progressが正しくありません");
		}
		a.TutorialProgress = Math.Max(a.TutorialProgress, progress);
		return new JsonObject { ["result"] = true, ["tutorialProgress"] = a.TutorialProgress };
	}

	JsonNode Edit(Account a, Req r)
	{
		string name = r.Str("player_name") ?? a.Name;
		string surname = r.Str("player_surname") ?? a.Surname;
		string nickname = r.Str("player_nickname") ?? a.Nickname;
		int gender = r.Str("gender") == null ? a.Gender : r.Int("gender");
		int bodyType = r.Str("body_type") == null ? a.BodyType : r.Int("body_type");
		string error = CheckProfile(name.Trim(), gender, bodyType);
		if (error == null && (surname.Length > 5 || nickname.Length > 10))
		{
			error = "苗字は5文字、呼び名は10文字までです";
		}
		if (error != null)
		{
			return Fail(error);
		}
		a.Name = name.Trim();
		a.Surname = surname;
		a.Nickname = nickname;
		a.Gender = gender;
		a.BodyType = bodyType;
		a.VoiceId = r.Str("voice_id") == null ? a.VoiceId : r.Int("voice_id");
		return Ok();
	}

	JsonNode SetPassword(Account a, Req r)
	{
		string password = r.Str("password") ?? "";
		if (password.Length < 4 || password.Length > 16)
		{
			return Fail("パスワードは4文字以上16文字以内で入力してください");
		}
		if (a.InheritingCode == null)
		{
			const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
			do
			{
				a.InheritingCode = new string(Enumerable.Range(0, 10).Select(_ => chars[Rng.Next(chars.Length)]).ToArray());
			}
			while (accounts.Values.Any(o => o != a && o.InheritingCode == a.InheritingCode));
		}
		a.Password = password;
		return new JsonObject { ["result"] = true, ["inheritingCode"] = a.InheritingCode };
	}

	JsonNode GetInheritingCode(Account a, Req r)
	{
		if (a.InheritingCode == null)
		{
			return Fail("引き継ぎコードが発行されていません");
		}
		return new JsonObject { ["result"] = true, ["inheritingCode"] = a.InheritingCode };
	}

	/// <summary>
	/// Moves the account to the caller: a new auth key replaces the old one, and the code is used up.
	/// </summary>
	JsonNode Reconnection(Req r)
	{
		string code = (r.Str("inheriting_code") ?? "").Trim().ToUpperInvariant();
		Account a = accounts.Values.FirstOrDefault(o => o.InheritingCode != null && o.InheritingCode == code);
		if (a == null || a.Password != r.Str("password"))
		{
			return Fail("引き継ぎコードまたはパスワードが違います");
		}
		accounts.Remove(a.AuthKey);
		a.AuthKey = Guid.NewGuid().ToString("N");
		a.InheritingCode = null;
		a.Password = null;
		accounts[a.AuthKey] = a;
		return new JsonObject { ["result"] = true, ["authKey"] = a.AuthKey, ["playerId"] = a.PlayerId };
	}

	#endregion

	#region purchase

	JsonNode ItemSelect(Account a, Req r)
	{
		string productId = r.Str("product_id") ?? "";
		if (data.Config["products"][productId] == null)
		{
			return Fail("商品が見つかりません");
		}
		Purchase p = new Purchase();
		p.HistoryId = nextHistoryId++;
		p.ProductId = productId;
		p.At = Clock();
		a.Purchases.Add(p);
		return new JsonObject { ["result"] = true, ["historyId"] = p.HistoryId };
	}

	JsonNode HistoryUpdate(Account a, Req r)
	{
		Purchase p = a.Purchases.FirstOrDefault(o => o.HistoryId == r.Int("history_id"));
		int status = r.Int("status_code");
		if (p == null || status < 1 || status > 3)
		{
			return Fail("購入履歴が見つかりません");
		}
		p.Status = status;
		return Ok();
	}

	#endregion

	#region user

	JsonNode Status(Account a, Req r)
	{
		if (r.Str("player_id") != null)
		{
			Account other;
			if (!players.TryGetValue(r.Int("player_id"), out other))
			{
				JsonObject missing = Fail("プレイヤーが見つかりません");
				missing["playerId"] = 0;
				return missing;
			}
			OwnedCard leader = other.Leader();
			return new JsonObject
			{
				["result"] = true,
				["playerId"] = other.PlayerId,
				["playerName"] = other.Name,
				["rank"] = other.Rank,
				["bodyType"] = other.BodyType,
				["voiceId"] = other.VoiceId,
				["leaderCard"] = leader.CardId,
				["leaderCardLv"] = leader.Lv,
				["leaderSkillLv"] = leader.SkillLv,
				["leaderWeaponLv"] = leader.WeaponLv,
				["leader"] = CardJson(leader),
				["lastLoginAt"] = Unix(other.LastLogin),
				["isFriend"] = a.Friends.Contains(other.PlayerId),
			};
		}
		int max = ApMax(a);
		a.SyncAp(Clock(), max, SEC_RECOVER_AP);
		int rest = a.Ap >= max ? 0 : SEC_RECOVER_AP - (int)(Clock() - a.ApAt).TotalSeconds;
		return new JsonObject
		{
			["result"] = true,
			["playerFirstName"] = a.Surname,
			["playerName"] = a.Name,
			["playerNickname"] = a.Nickname,
			["playerId"] = a.PlayerId,
			["rank"] = a.Rank,
			["rankExp"] = a.RankExp,
			["guildExp"] = 0,	// guild exp comes from purchases, and no receipt is accepted
			["ap"] = a.Ap,
			["maxAp"] = max,
			["nearRestApTime"] = Math.Max(0, rest),
			["gender"] = a.Gender,
			["bodyType"] = a.BodyType,
			["voiceId"] = a.VoiceId,
			["tutorialProgress"] = a.TutorialProgress,
		};
	}

	/// <summary>
	/// AP as DataManager.GetRecoveredAPByItem: a stone (1 paid first, 2 free first) or item 5
	/// refill the rank's maximum, 6 half of it, 7 ten points. AP may go over the maximum.
	/// </summary>
	JsonNode UseRepairItem(Account a, Req r)
	{
		int itemId = r.Int("item_id");
		int max = ApMax(a);
		int recover = itemId == 6 ? max / 2 : itemId == 7 ? 10 : max;
		if (itemId != 1 && itemId != 2 && (itemId < 5 || itemId > 7))
		{
			return Fail("このアイテムは使用できません");
		}
		bool spent = itemId <= 2 ? a.SpendStones(1, itemId == 2) : Spend(a, new Dictionary<int, int> { { itemId, 1 } });
		if (!spent)
		{
			return Fail(Data.Str(data.Item(itemId), "name") + "が不足しています");
		}
		a.SyncAp(Clock(), max, SEC_RECOVER_AP);
		a.Ap += recover;
		return new JsonObject { ["result"] = true, ["ap"] = a.Ap, ["maxAp"] = max };
	}

	JsonNode CharacterList(Account a, Req r)
	{
		JsonArray list = new JsonArray();
		foreach (KeyValuePair<string, JsonNode> chara in data.Table("Master_Chara"))
		{
			int charaId = int.Parse(chara.Key);
			int lover;
			a.Lovers.TryGetValue(charaId, out lover);
			list.Add(new JsonObject
			{
				["characterId"] = charaId,
				["isHaving"] = a.Cards.Keys.Any(c => Data.Int(data.Card(c), "charaId") == charaId),
				["loveCharacterId"] = lover,
			});
		}
		return new JsonObject { ["result"] = true, ["characters"] = list };
	}

	JsonNode CardList(Account a, Req r)
	{
		return new JsonObject { ["result"] = true, ["cards"] = Array(a.Cards.Values.OrderBy(c => c.CardId).Select(c => (JsonNode)CardJson(c))) };
	}

	JsonNode ItemList(Account a, Req r)
	{
		return new JsonObject
		{
			["result"] = true,
			["items"] = Array(a.Items.Where(kv => kv.Value > 0).OrderBy(kv => kv.Key).Select(kv => (JsonNode)new JsonObject { ["id"] = kv.Key, ["num"] = kv.Value })),
		};
	}

	#endregion

	#region party

	JsonNode PartyList(Account a, Req r)
	{
		return new JsonObject
		{
			["result"] = true,
			["parties"] = Array(a.Parties.Select(p => (JsonNode)PartyJson(p))),
			["selectedPartyId"] = a.SelectedParty,
		};
	}

	Party FindParty(Account a, int partyId)
	{
		return partyId >= 1 && partyId <= a.Parties.Length ? a.Parties[partyId - 1] : null;
	}

	JsonNode SetCard(Account a, Req r)
	{
		Party party = FindParty(a, r.Int("party_id"));
		int position = r.Int("position_id");
		int cardId = r.Int("card_id");
		if (party == null || position < 1 || position > 6)
		{
			return Fail("パーティが見つかりません");
		}
		if (cardId != 0 && !a.Cards.ContainsKey(cardId))
		{
			return Fail("カードを所持していません");
		}
		for (int i = 0; i < party.Cards.Length; i++)
		{
			if (party.Cards[i] == cardId)
			{
				party.Cards[i] = 0;
			}
		}
		party.Cards[position - 1] = cardId;
		return Ok(PartyJson(party));
	}

	/// <summary>
	/// cards = 6 comma-joined ids: 0 empty, 999999999 the support slot (which becomes
	/// supportPosition). Answers the whole party, which the client stores.
	/// </summary>
	JsonNode SetParty(Account a, Req r)
	{
		Party party = FindParty(a, r.Int("party_id"));
		if (party == null)
		{
			return Fail("パーティが見つかりません");
		}
		List<int> cards = IntList(r.Str("cards"));
		if (cards == null || cards.Count != 6)
		{
			return Fail("カードの指定が正しくありません");
		}
		int support = cards.IndexOf(SUPPORT_SLOT);
		List<int> owned = cards.Where(c => c != 0 && c != SUPPORT_SLOT).ToList();
		if (owned.Any(c => !a.Cards.ContainsKey(c)))
		{
			return Fail("カードを所持していません");
		}
		if (owned.Distinct().Count() != owned.Count)
		{
			return Fail("同じカードは編成できません");
		}
		party.Cards = cards.Select(c => c == SUPPORT_SLOT ? 0 : c).ToArray();
		if (support >= 0)
		{
			party.SupportPosition = support + 1;
		}
		return Ok(PartyJson(party));
	}

	#endregion

	#region gacha

	bool IsGachaOpen(JsonObject gacha)
	{
		DateTime now = Jst();
		DateTime from = DateTime.ParseExact(Data.Str(gacha, "termFrom"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		DateTime to = DateTime.ParseExact(Data.Str(gacha, "termTo"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		return from <= now && now <= to;
	}

	JsonNode GachaList(Account a, Req r)
	{
		JsonArray list = new JsonArray();
		foreach (KeyValuePair<string, JsonNode> gacha in data.Table("Server_Gacha"))
		{
			JsonObject g = gacha.Value.DeepClone().AsObject();
			g.Remove("pool");
			list.Add(g);
		}
		return new JsonObject { ["result"] = true, ["gachas"] = list };
	}

	/// <summary>
	/// Spends the price type's item (stones: paid first), draws drawN times from the pool by
	/// weight and grants what is drawn.
	/// </summary>
	JsonNode GachaExec(Account a, Req r)
	{
		JsonObject gacha = data.Record("Server_Gacha", r.Int("gacha_id"));
		if (gacha == null || !IsGachaOpen(gacha))
		{
			return Fail("このガチャは開催されていません");
		}
		JsonNode price = gacha["priceTypes"].AsArray().FirstOrDefault(p => Data.Int(p, "priceTypeId") == r.Int("price_type_id"));
		if (price == null)
		{
			return Fail("価格の種類が正しくありません");
		}
		int itemId = Data.Int(price, "itemId");
		int cost = Data.Int(price, "price");
		bool paid = itemId == 1 || itemId == 2 ? a.SpendStones(cost, false) : Spend(a, new Dictionary<int, int> { { itemId, cost } });
		if (!paid)
		{
			return Fail(Data.Str(data.Item(itemId), "name").Replace("（有償）", "") + "が不足しています");
		}
		JsonArray pool = gacha["pool"].AsArray();
		int weights = pool.Sum(p => Data.Int(p, "weight"));
		JsonArray draws = new JsonArray();
		for (int i = 0; i < Data.Int(price, "drawN"); i++)
		{
			int pick = Rng.Next(weights);
			JsonNode hit = pool.First(p => (pick -= Data.Int(p, "weight")) < 0);
			int type = Data.Int(hit, "type");
			int id = Data.Int(hit, "id");
			bool isNew = type == 1 && !a.Cards.ContainsKey(id);
			// An owned card drawn again: its weapon level rises as DataManager.getWeaponLvIncreaseByRarity says.
			if (type == 1 && !isNew)
			{
				int rarity = Data.Int(data.Card(id), "rarity");
				a.Cards[id].WeaponLv += rarity >= 5 ? 20 : rarity == 4 ? 5 : 1;
			}
			Grant(a, type, id, 1);
			draws.Add(new JsonObject { ["id"] = id, ["type"] = type, ["isNew"] = isNew });
		}
		return new JsonObject { ["result"] = true, ["drawCards"] = draws };
	}

	#endregion

	#region message

	JsonObject MailJson(Mail m)
	{
		return new JsonObject
		{
			["messageId"] = m.Id,
			["subject"] = m.Subject,
			["readFlag"] = m.Read,
			["objectFlag"] = m.ObjectType != 0,
			["receivedAt"] = m.At.AddHours(9).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
			["objectType"] = m.ObjectType,
			["objectId"] = m.ObjectId,
			["objectValues"] = new JsonObject { ["num"] = m.Num },
			["objectReceivedFlag"] = m.Received,
		};
	}

	JsonNode MessageList(Account a, Req r)
	{
		return new JsonObject { ["result"] = true, ["messages"] = Array(a.Mails.OrderByDescending(m => m.Id).Select(m => (JsonNode)MailJson(m))) };
	}

	JsonNode MessageRead(Account a, Req r)
	{
		Mail m = a.Mails.FirstOrDefault(o => o.Id == r.Int("message_id"));
		if (m == null)
		{
			return Fail("メッセージが見つかりません");
		}
		m.Read = true;
		JsonObject res = Ok(MailJson(m));
		res["messageText"] = m.Text;
		return res;
	}

	JsonNode MessageReceive(Account a, Req r)
	{
		Mail m = a.Mails.FirstOrDefault(o => o.Id == r.Int("message_id"));
		if (m == null || m.ObjectType == 0 || m.Received)
		{
			return new JsonObject { ["result"] = false, ["receiveResult"] = false, ["errorMessage"] = m == null ? "メッセージが見つかりません" : "受け取れるプレゼントがありません" };
		}
		Grant(a, m.ObjectType, m.ObjectId, m.Num);
		m.Received = true;
		return new JsonObject { ["result"] = true, ["receiveResult"] = true };
	}

	JsonNode MessageDelete(Account a, Req r)
	{
		Mail m = a.Mails.FirstOrDefault(o => o.Id == r.Int("message_id"));
		if (m == null || (m.ObjectType != 0 && !m.Received))
		{
			return new JsonObject { ["result"] = false, ["deleteResult"] = false, ["errorMessage"] = m == null ? "メッセージが見つかりません" : "プレゼントを受け取ってから削除してください" };
		}
		a.Mails.Remove(m);
		return new JsonObject { ["result"] = true, ["deleteResult"] = true };
	}

	#endregion

	#region quest

	JsonNode RegionList(Account a, Req r)
	{
		JsonArray list = new JsonArray();
		foreach (KeyValuePair<string, JsonNode> region in data.Table("Master_Region"))
		{
			int questId = Data.Int(region.Value, "questId");
			list.Add(new JsonObject { ["regionId"] = int.Parse(region.Key), ["isOpen"] = questId == 0 || a.IsCleared(questId) });
		}
		return new JsonObject { ["result"] = true, ["regions"] = list };
	}

	JsonNode QuestList(Account a, Req r)
	{
		JsonArray list = new JsonArray();
		foreach (KeyValuePair<string, JsonNode> quest in data.Table("Master_Quest"))
		{
			QuestProgress p;
			a.Quests.TryGetValue(int.Parse(quest.Key), out p);
			p = p ?? new QuestProgress();
			list.Add(new JsonObject
			{
				["questId"] = int.Parse(quest.Key),
				["regionId"] = Data.Int(quest.Value, "regionId"),
				["isOpen"] = IsOpen(a, quest.Value.AsObject()),
				["isPlayed"] = p.Played,
				["isCleared"] = p.Cleared,
				["clearFlag"] = p.ClearFlag,
			});
		}
		return new JsonObject { ["result"] = true, ["quests"] = list };
	}

	/// <summary>
	/// A top-level array: friends first, then the other players, at most 10.
	/// </summary>
	JsonNode SupportList(Account a, Req r)
	{
		if (data.Quest(r.Int("quest_id")) == null)
		{
			return Fail("クエストが見つかりません");
		}
		IEnumerable<Account> others = players.Values.Where(o => o != a)
			.OrderBy(o => a.Friends.Contains(o.PlayerId) ? 0 : 1).ThenBy(o => o.PlayerId).Take(10);
		return Array(others.Select(o => (JsonNode)SupportJson(a, o)));
	}

	JsonNode ReserveCheck(Account a, Req r)
	{
		if (a.Battle == null)
		{
			return new JsonObject { ["result"] = false };
		}
		return new JsonObject
		{
			["result"] = true,
			["questId"] = a.Battle.QuestId,
			["partyNumber"] = a.Battle.PartyNumber,
			["friendId"] = a.Battle.FriendId,
		};
	}

	/// <summary>
	/// Checks the quest, party, support and AP, spends the AP (not again when the reserved battle of
	/// the same quest is started anew), and answers the enemies and drops of every phase; the
	/// battle is reserved for clear, resurrect and giveup.
	/// </summary>
	JsonNode BattleStart(Account a, Req r)
	{
		JsonObject quest = data.Quest(r.Int("quest_id"));
		if (quest == null)
		{
			return Fail("クエストが見つかりません");
		}
		int questId = Data.Int(quest, "questId");
		Party party = FindParty(a, r.Int("party_number"));
		if (party == null)
		{
			return Fail("パーティが見つかりません");
		}
		if (!IsOpen(a, quest))
		{
			return Fail("このクエストはまだ開放されていません");
		}
		if (!IsHeldNow(quest))
		{
			return Fail("このクエストは現在開催されていません");
		}
		if (party.Cards.All(c => c == 0))
		{
			return Fail("パーティにカードがいません");
		}
		if (party.Cards.Sum(c => Data.Int(data.Card(c), "cost")) > Data.Int(data.Rank(a.Rank), "costMax"))
		{
			return Fail("パーティのコストが上限を超えています");
		}
		Account friend = null;
		if (r.Int("friend_id") > 0 && Data.Int(quest, "supportOK") == 1)
		{
			if (!players.TryGetValue(r.Int("friend_id"), out friend) || friend == a)
			{
				JsonObject refresh = Fail("サポートが見つかりません。リストを更新してください");
				refresh["needSupportRefresh"] = true;
				return refresh;
			}
		}
		int max = ApMax(a);
		a.SyncAp(Clock(), max, SEC_RECOVER_AP);
		if (a.Battle == null || a.Battle.QuestId != questId)
		{
			int apCost = Data.Int(quest, "apCost");
			if (a.Ap < apCost)
			{
				return Fail("APが不足しています");
			}
			if (a.Ap >= max)
			{
				a.ApAt = Clock();
			}
			a.Ap -= apCost;
		}
		a.SelectedParty = party.Id;
		a.Progress(questId).Played = true;

		Reservation battle = new Reservation();
		battle.QuestId = questId;
		battle.PartyNumber = party.Id;
		battle.FriendId = friend == null ? 0 : friend.PlayerId;
		JsonArray enemyList = new JsonArray();
		foreach (JsonNode phase in data.Record("Server_QuestPhase", questId)["phases"].AsArray())
		{
			foreach (JsonNode drop in phase["drops"].AsArray())
			{
				battle.Drops.Add(new int[] { Data.Int(drop, "type"), Data.Int(drop, "id"), Data.Int(drop, "num") });
			}
			enemyList.Add(phase.DeepClone());
		}
		a.Battle = battle;

		JsonArray members = new JsonArray();
		for (int i = 0; i < party.Cards.Length; i++)
		{
			OwnedCard card = null;
			bool isSupport = friend != null && i == party.SupportPosition - 1;
			if (isSupport)
			{
				card = friend.Leader();
			}
			else if (party.Cards[i] != 0)
			{
				card = a.Cards[party.Cards[i]];
			}
			if (card == null)
			{
				continue;
			}
			JsonObject member = CardJson(card);
			member["isLeader"] = members.Count == 0;
			member["isSupport"] = isSupport;
			member["isFriend"] = isSupport && a.Friends.Contains(friend.PlayerId);
			members.Add(member);
		}
		JsonObject res = new JsonObject
		{
			["result"] = true,
			["questId"] = questId,
			["partyNumber"] = party.Id,
			["ap"] = a.Ap,
			["needSupportRefresh"] = false,
			["formation"] = (data.Record("Master_Formation", Data.Int(quest, "formationId")) ?? new JsonObject()).DeepClone(),
			["enemyList"] = enemyList,
			["dropItemList"] = new JsonArray(),
			["dropCardList"] = new JsonArray(),
			["partyMember"] = members,
		};
		if (friend != null)
		{
			res["supportInfo"] = new JsonObject
			{
				["playerId"] = friend.PlayerId,
				["playerName"] = friend.Name,
				["bodyType"] = friend.BodyType,
				["voiceId"] = friend.VoiceId,
			};
		}
		return res;
	}

	Reservation ReservedBattle(Account a, Req r)
	{
		return a.Battle != null && a.Battle.QuestId == r.Int("quest_id") ? a.Battle : null;
	}

	JsonNode Resurrect(Account a, Req r)
	{
		Reservation battle = ReservedBattle(a, r);
		if (battle == null)
		{
			return Fail("バトルが見つかりません");
		}
		if (!a.SpendStones(1, false))
		{
			return Fail("転光石が不足しています");
		}
		battle.Continues++;
		return new JsonObject { ["result"] = true, ["isContinuable"] = true };
	}

	JsonNode Giveup(Account a, Req r)
	{
		if (ReservedBattle(a, r) == null)
		{
			return Fail("バトルが見つかりません");
		}
		a.Battle = null;
		return Ok();
	}

	/// <summary>
	/// Grants the quest's rank exp (with rank ups, which refill AP), card exp to the party's own
	/// cards, the reserved drops, the first-clear reward and friend points for a support; a love
	/// quest makes the party's second card the lover of the quest's chara.
	/// </summary>
	JsonNode BattleClear(Account a, Req r)
	{
		Reservation battle = ReservedBattle(a, r);
		if (battle == null)
		{
			return Fail("バトルが見つかりません");
		}
		a.Battle = null;
		JsonObject quest = data.Quest(battle.QuestId);
		Party party = a.Parties[battle.PartyNumber - 1];
		JsonArray overflow = new JsonArray();

		int rankBefore = a.Rank;
		a.RankExp += Data.Int(quest, "rankExp");
		while (data.Rank(a.Rank + 1) != null && a.RankExp >= Data.Int(data.Rank(a.Rank), "rankExpMax"))
		{
			a.RankExp -= Data.Int(data.Rank(a.Rank), "rankExpMax");
			a.Rank++;
		}
		if (a.Rank > rankBefore)
		{
			a.Ap = Math.Max(a.Ap, ApMax(a));
			a.ApAt = Clock();
		}
		foreach (int cardId in party.Cards.Where(c => c != 0).Distinct())
		{
			AddCardExp(a.Cards[cardId], Data.Int(quest, "exp"));
		}
		foreach (int[] drop in battle.Drops)
		{
			Grant(a, drop[0], drop[1], drop[2], overflow);
		}
		QuestProgress progress = a.Progress(battle.QuestId);
		bool first = !progress.Cleared;
		if (first)
		{
			int id = Data.Int(quest, "itemId1st");
			Grant(a, id > 100000 ? 1 : 2, id, Data.Int(quest, "itemN1st"), overflow);
		}
		progress.Cleared = true;
		progress.ClearFlag |= 1;
		if (battle.FriendId != 0)
		{
			Grant(a, 2, 8, a.Friends.Contains(battle.FriendId) ? 10 : 5, overflow);
		}
		if (Data.Int(quest, "questType") == QUESTTYPE_LOVE && party.Cards[1] != 0)
		{
			a.Lovers[Data.Int(quest, "charaId")] = Data.Int(data.Card(party.Cards[1]), "charaId");
		}
		return new JsonObject
		{
			["result"] = true,
			["questId"] = battle.QuestId,
			["bonus"] = first,
			["rankup"] = a.Rank > rankBefore,
			["rank"] = a.Rank,
			["rankExp"] = a.RankExp,
			["overflow"] = overflow,
		};
	}

	#endregion

	#region character

	int LevelCap(OwnedCard card)
	{
		return Data.Int(data.CardLimit(card.CardId, card.LimitBreakLv), "lv");
	}

	/// <summary>
	/// Master_Lv expMax is the exp from a level to the next; levels stop at the limit break's cap.
	/// Answers the levels gained.
	/// </summary>
	int AddCardExp(OwnedCard card, int exp)
	{
		int before = card.Lv;
		card.Exp += exp;
		while (card.Lv < LevelCap(card))
		{
			JsonObject lv = data.Record("Master_Lv", card.Lv);
			if (lv == null || card.Exp < Data.Int(lv, "expMax"))
			{
				break;
			}
			card.Exp -= Data.Int(lv, "expMax");
			card.Lv++;
		}
		if (card.Lv >= LevelCap(card))
		{
			card.Exp = 0;
		}
		return card.Lv - before;
	}

	/// <summary>
	/// The items sent, each of itemType and held; null with the error in message.
	/// </summary>
	List<int> UsedItems(Account a, Req r, int itemType, out string message)
	{
		message = null;
		List<int> items = IntList(r.Str("items"));
		if (items == null || items.Count == 0 || items.Count > 5)
		{
			message = "アイテムを1個から5個選んでください";
			return null;
		}
		if (items.Any(i => Data.Int(data.Item(i), "type") != itemType))
		{
			message = "このアイテムは使用できません";
			return null;
		}
		if (Count(items).Any(kv => a.ItemNum(kv.Key) < kv.Value))
		{
			message = "アイテムが不足しています";
			return null;
		}
		return items;
	}

	/// <summary>
	/// Exp as DataManager.GetExpFromSelectedItem: 4^rarity * 5 per item, *1.2 when the item's
	/// element is 0 or the card's; one in ten is a great success (successKind 1, exp * 1.5). Costs
	/// (20 * lv + 100) coins an item.
	/// </summary>
	JsonNode StrengthenCard(Account a, Req r)
	{
		OwnedCard card;
		if (!a.Cards.TryGetValue(r.Int("card_id"), out card))
		{
			return Fail("カードを所持していません");
		}
		string message;
		List<int> items = UsedItems(a, r, 2, out message);
		if (items == null)
		{
			return Fail(message);
		}
		if (card.Lv >= LevelCap(card))
		{
			return Fail("Lvが最大です");
		}
		int coin = (20 * card.Lv + 100) * items.Count;
		if (a.ItemNum(3) < coin)
		{
			return Fail("コインが不足しています");
		}
		int element = Data.Int(data.Card(card.CardId), "elementId");
		float exp = 0;
		foreach (int itemId in items)
		{
			JsonObject item = data.Item(itemId);
			int itemElement = Data.Int(item, "element");
			exp += (float)Math.Pow(4, Data.Int(item, "rarity")) * 5f * (itemElement == 0 || itemElement == element ? 1.2f : 1.0f);
		}
		int successKind = Rng.Next(10) == 0 ? 1 : 0;
		int addExp = successKind == 1 ? (int)(exp * 1.5f) : (int)exp;
		Spend(a, Count(items));
		a.AddItem(3, -coin);
		int lvUpNum = AddCardExp(card, addExp);
		return new JsonObject
		{
			["result"] = true,
			["lvUpNum"] = lvUpNum,
			["afterExp"] = card.Exp,
			["successKind"] = successKind,
			["addExp"] = addExp,
			["lv"] = card.Lv,
		};
	}

	/// <summary>
	/// The chance as CardPowerUpManager shows it: per item 20/100/200/300 by rarity 1-4, * (1 -
	/// skillLv / 100), * 2 when the item's weapon is 0 or the card's. Success raises the skill level
	/// by one. Costs (skillLv^2 * rarity + 100) coins an item.
	/// </summary>
	JsonNode StrengthenSkill(Account a, Req r)
	{
		OwnedCard card;
		if (!a.Cards.TryGetValue(r.Int("card_id"), out card))
		{
			return Fail("カードを所持していません");
		}
		string message;
		List<int> items = UsedItems(a, r, 3, out message);
		if (items == null)
		{
			return Fail(message);
		}
		if (card.SkillLv >= MAX_SKILL_LV)
		{
			return Fail("スキルLvが最大です");
		}
		JsonObject master = data.Card(card.CardId);
		int coin = (card.SkillLv * card.SkillLv * Data.Int(master, "rarity") + 100) * items.Count;
		if (a.ItemNum(3) < coin)
		{
			return Fail("コインが不足しています");
		}
		int chance = 0;
		foreach (int itemId in items)
		{
			JsonObject item = data.Item(itemId);
			int[] baseProb = { 0, 20, 100, 200, 300 };
			int rarity = Data.Int(item, "rarity");
			int weaponId = Data.Int(item, "weaponId");
			int bonus = weaponId == 0 || weaponId == Data.Int(master, "weaponId") ? 2 : 1;
			chance += (int)((rarity < baseProb.Length ? baseProb[rarity] : 0) * (1f - card.SkillLv / 10f * 0.1f) * bonus);
		}
		Spend(a, Count(items));
		a.AddItem(3, -coin);
		int lvUpNum = Rng.Next(100) < chance ? 1 : 0;
		card.SkillLv += lvUpNum;
		return new JsonObject { ["result"] = true, ["lvUpNum"] = lvUpNum, ["successKind"] = lvUpNum, ["skillLv"] = card.SkillLv };
	}

	/// <summary>
	/// Needs the level at the current cap, the items of Master_Card_Limit "{cardId}_{lb+1}" and
	/// 2 * rarity * 10^(lb+2) coins (DataManager.GetCoinFromSelectedItem).
	/// </summary>
	JsonNode LimitBreak(Account a, Req r)
	{
		OwnedCard card;
		if (!a.Cards.TryGetValue(r.Int("card_id"), out card))
		{
			return Fail("カードを所持していません");
		}
		JsonObject next = data.CardLimit(card.CardId, card.LimitBreakLv + 1);
		if (card.LimitBreakLv >= MAX_LIMIT_BREAK || next == null)
		{
			return Fail("これ以上限界突破できません");
		}
		if (card.Lv < LevelCap(card))
		{
			return Fail("Lvが不足しています");
		}
		Dictionary<int, int> need = new Dictionary<int, int>();
		for (int i = 1; i <= 5; i++)
		{
			int itemId = Data.Int(next, "itemId" + i);
			if (itemId != 0 && Data.Int(next, "itemValue" + i) > 0)
			{
				need[itemId] = (need.ContainsKey(itemId) ? need[itemId] : 0) + Data.Int(next, "itemValue" + i);
			}
		}
		int coin = (int)(2 * Data.Int(data.Card(card.CardId), "rarity") * Math.Pow(10, card.LimitBreakLv + 2));
		need[3] = (need.ContainsKey(3) ? need[3] : 0) + coin;
		if (!Spend(a, need))
		{
			return Fail(a.ItemNum(3) < need[3] ? "コインが不足しています" : "素材が不足しています");
		}
		card.LimitBreakLv++;
		return new JsonObject { ["result"] = true, ["limitBreakLv"] = card.LimitBreakLv, ["lv"] = card.Lv };
	}

	JsonNode ResetLover(Account a, Req r)
	{
		int charaId = r.Int("character_id");
		int lover;
		if (!a.Lovers.TryGetValue(charaId, out lover) || lover == 0)
		{
			return Fail("恋愛関係がありません");
		}
		if (!Spend(a, new Dictionary<int, int> { { 9, 1 } }))
		{
			return Fail(Data.Str(data.Item(9), "name") + "が不足しています");
		}
		a.Lovers.Remove(charaId);
		return Ok();
	}

	#endregion

	#region friend

	int FriendMax(Account a)
	{
		return Data.Int(data.Rank(a.Rank), "friendMax");
	}

	JsonNode FriendList(Account a, Req r)
	{
		return new JsonObject { ["result"] = true, ["friends"] = Array(a.Friends.OrderBy(id => id).Select(id => (JsonNode)SupportJson(a, players[id]))) };
	}

	JsonNode FriendRequestList(Account a, Req r)
	{
		return new JsonObject { ["result"] = true, ["friendRequests"] = Array(a.RequestsIn.OrderBy(id => id).Select(id => (JsonNode)SupportJson(a, players[id]))) };
	}

	/// <summary>
	/// A request to a player who asked first makes both friends (the client approves that way).
	/// </summary>
	JsonNode SendRequest(Account a, Req r)
	{
		Account other;
		if (!players.TryGetValue(r.Int("player_id"), out other) || other == a)
		{
			return Fail("プレイヤーが見つかりません");
		}
		if (a.Friends.Contains(other.PlayerId))
		{
			return Fail("すでに戦友です");
		}
		if (a.RequestsOut.Contains(other.PlayerId))
		{
			return Fail("すでに戦友申請しています");
		}
		if (a.Friends.Count >= FriendMax(a))
		{
			return Fail("戦友数が上限に達しています");
		}
		if (other.Friends.Count >= FriendMax(other))
		{
			JsonObject full = Fail("相手の戦友数が上限に達しています");
			full["isFull"] = true;
			return full;
		}
		if (a.RequestsIn.Remove(other.PlayerId))
		{
			other.RequestsOut.Remove(a.PlayerId);
			a.Friends.Add(other.PlayerId);
			other.Friends.Add(a.PlayerId);
			return new JsonObject { ["result"] = true, ["isFull"] = false, ["isFriend"] = true };
		}
		a.RequestsOut.Add(other.PlayerId);
		other.RequestsIn.Add(a.PlayerId);
		return new JsonObject { ["result"] = true, ["isFull"] = false, ["isFriend"] = false };
	}

	/// <summary>
	/// Ends a friendship, or rejects a request received, or withdraws one sent.
	/// </summary>
	JsonNode Leave(Account a, Req r)
	{
		Account other;
		if (!players.TryGetValue(r.Int("player_id"), out other))
		{
			return Fail("プレイヤーが見つかりません");
		}
		bool changed = a.Friends.Remove(other.PlayerId) | other.Friends.Remove(a.PlayerId)
			| a.RequestsIn.Remove(other.PlayerId) | other.RequestsOut.Remove(a.PlayerId)
			| a.RequestsOut.Remove(other.PlayerId) | other.RequestsIn.Remove(a.PlayerId);
		return changed ? Ok() : Fail("戦友でも申請中でもありません");
	}

	#endregion
}
