// The start: plays Unity's part for the game's scripts. It makes each scene's root objects,
// runs frames, and turns typed commands into the taps a user would make.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HeadlessHost
{
	// Scene name -> its root managers (notes/jobs.md, scene map); the panels they reference come from the scene data.
	static readonly Dictionary<string, Type[]> scenes = new Dictionary<string, Type[]> {
		{ "Title", new[] { typeof(DataManager), typeof(BGMManager), typeof(BeforeTitleManager) } },
		{ "Home", new[] { typeof(StageSelectManager) } },
		{ "Adv", new[] { typeof(AdvStarter) } },
		{ "Battle", new[] { typeof(PieceManager), typeof(BattleManager) } },
		{ "SetLover", new[] { typeof(SetLoverManager) } },
	};
	// What the scenes hold that the code never sets up (only hides): "Manager.field" is shown from the start,
	// "Manager.field+Type" carries that manager, "Manager.field#Tag" carries that tag.
	static readonly Dictionary<string, string[]> panels = new Dictionary<string, string[]> {
		{ "Title", new[] { "TitleManager.quickStartButton", "TitleManager.resetBundleButton" } },
		{ "Home", new[] { "StageSelectManager.regionButtonPrefab#Region", "CardManager.iconObject", "CardManager.cardIconButtonPrefab#IconButton" } },
		{ "Battle", new[] { "BattleManager.fieldObject", "BattleManager.TeamStatusArea", "BattleManager.battleGameOver+GameOverManager",
			"BattleMenuManager.dropObject", "BattleMenuManager.iconPrefab_item#Item" } },
	};
	// Tags the scenes give their root objects.
	static readonly Dictionary<Type, string> tags = new Dictionary<Type, string> {
		{ typeof(DataManager), "DataManager" },
		{ typeof(StageSelectManager), "StageSelect" },
	};

	readonly StringWriter transcript = new StringWriter();

	// Boots the first scene and runs it until it waits for the user.
	public string Boot()
	{
		Player.Reset();
		Player.Transcript = transcript;
		Player.SceneLoader = MakeScene;
		transcript.WriteLine("[scene] Title");
		MakeScene("Title");
		return Settle();
	}

	static void MakeScene(string name)
	{
		Type[] roots;
		if (!scenes.TryGetValue(name, out roots))
			return;
		var spawn = typeof(Player).GetMethod("Spawn");
		var made = new List<Component>();
		foreach (Type t in roots) {
			// A root that an earlier root's scene data already made is reused.
			var existing = Live(t).FirstOrDefault();
			made.Add(existing ?? (Component)spawn.MakeGenericMethod(t).Invoke(null, new object[] { t.Name, false }));
		}
		string[] list;
		if (panels.TryGetValue(name, out list))
			SetUpPanels(list);
		foreach (Component c in made) {
			string tag;
			if (tags.TryGetValue(c.GetType(), out tag))
				c.gameObject.tag = tag;
			c.gameObject.SetActive(true);
		}
	}

	// Scene setup, not the code's doing: done before the roots start, and kept out of the transcript.
	static void SetUpPanels(string[] list)
	{
		TextWriter said = Player.Transcript;
		Player.Transcript = null;
		foreach (string p in list) {
			string[] parts = p.Split('+', '#');
			int dot = parts[0].IndexOf('.');
			Component c = Live(typeof(DataManager).Assembly.GetType(parts[0].Substring(0, dot))).First();
			GameObject panel = (GameObject)c.GetType().GetField(parts[0].Substring(dot + 1)).GetValue(c);
			if (p.Contains('#'))
				panel.tag = parts[1];
			else if (parts.Length > 1)
				panel.AddComponent(typeof(DataManager).Assembly.GetType(parts[1]));
			else
				panel.SetActive(true);
		}
		Player.Transcript = said;
	}

	// Runs frames until nothing is pending and gives what the screen showed.
	public string Settle(int maxFrames = 3600)
	{
		Player.RunUntilIdle(maxFrames);
		string text = transcript.ToString();
		transcript.GetStringBuilder().Clear();
		return text;
	}

	static IEnumerable<Component> Live(Type t)
	{
		return Player.AllObjects.SelectMany(o => o.GetComponents<Component>()).Where(c => c != null && c.GetType() == t)
			.OrderByDescending(c => c.gameObject.activeInHierarchy);
	}

	public static T Find<T>() where T : Component
	{
		return (T)Live(typeof(T)).FirstOrDefault();
	}

	// One typed command: "Manager.Method [arg]", "click LABEL", "set Manager.field TEXT", "drag N X Y", "wait [N]".
	public string Run(string line)
	{
		line = line.Trim();
		if (line.Length == 0)
			return Settle();
		string verb = line.Split(' ')[0];
		string rest = line.Length > verb.Length ? line.Substring(verb.Length + 1).Trim() : "";
		try {
			if (verb == "wait") {
				int n;
				if (int.TryParse(rest, out n)) {
					for (int i = 0; i < n; i++)
						Player.Frame();
				}
			} else if (verb == "click") {
				Click(rest);
			} else if (verb == "drag") {
				string[] a = rest.Split(' ');
				Drag(int.Parse(a[0]), int.Parse(a[1]), int.Parse(a[2]));
			} else if (verb == "set") {
				string target = rest.Split(' ')[0];
				Set(target, rest.Substring(target.Length).Trim());
			} else {
				Call(verb, rest);
			}
		} catch (Exception e) {
			if (e is TargetInvocationException && e.InnerException != null)
				e = e.InnerException;
			transcript.WriteLine("[error] " + e.Message);
		}
		return verb == "drag" ? Settle() + Field() : Settle();
	}

	static Component Target(string typeName)
	{
		Type t = typeof(DataManager).Assembly.GetType(typeName) ?? typeof(Player).Assembly.GetType(typeName);
		if (t == null)
			throw new ArgumentException("no such manager: " + typeName);
		Component c = Live(t).FirstOrDefault();
		if (c == null)
			throw new ArgumentException(typeName + " is not in the scene");
		return c;
	}

	static void Call(string target, string arg)
	{
		int dot = target.LastIndexOf('.');
		if (dot < 0)
			throw new ArgumentException("unknown command: " + target);
		Component c = Target(target.Substring(0, dot));
		string name = target.Substring(dot + 1);
		int argc = arg.Length > 0 ? 1 : 0;
		MethodInfo m = c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
			.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc);
		if (m == null)
			throw new ArgumentException("no handler " + target + " with " + argc + " argument(s)");
		object[] args = argc == 0 ? new object[0] : new[] { Convert.ChangeType(arg, m.GetParameters()[0].ParameterType) };
		m.Invoke(c, args);
	}

	// Presses the active button whose label is the text given (else the one of that object name); the newest one when several match.
	static void Click(string label)
	{
		// A popup's button rows are panels the scene data leaves hidden, so a shown button under a shown root counts.
		Button b = Player.AllObjects.Where(o => o.activeSelf && o.transform.root.gameObject.activeSelf)
			.SelectMany(o => o.GetComponents<Button>())
			.LastOrDefault(x => x.GetComponentsInChildren<Text>(true).Any(t => t.text == label));
		// A button with no label (an image) is named: the scene showed it under its shown parent, where the code never shows it.
		if (b == null)
			b = Player.AllObjects.Where(o => o.name == label && o.transform.parent != null && o.transform.parent.gameObject.activeInHierarchy)
				.SelectMany(o => o.GetComponents<Button>()).LastOrDefault();
		if (b == null)
			throw new ArgumentException("no active button labelled " + label);
		// A disabled (greyed) button ignores the tap.
		if (b.enabled && b.interactable)
			b.onClick.Invoke();
	}

	// Drags team piece N (party order, 0 = leader) to cell (x, y) as Unity's event system would: the pointer
	// goes down on the piece, moves a frame at a time to the cell, and is let go.
	void Drag(int n, int x, int y)
	{
		BattleManager battle = (BattleManager)Target("BattleManager");
		Piece piece = battle.teamPieceList[n].GetComponent<Piece>();
		if (!piece.gameObject.activeInHierarchy)
			throw new ArgumentException("piece " + n + " is not on the field");
		UguiDragEventReceiver receiver = piece.GetComponent<UguiDragEventReceiver>();
		Vector2 from = ScreenPoint(battle, piece.pos);
		Vector2 to = ScreenPoint(battle, new Piece.GlobalGrid(x, y));
		PointerEventData ped = new PointerEventData { position = from, pressPosition = from, pointerDrag = piece.gameObject };
		Player.MousePosition = from;
		receiver.OnBeginDrag(ped);
		for (int i = 1; i <= 6; i++) {
			Player.Frame();
			Vector2 p = Vector2.Lerp(from, to, i / 6f);
			ped.delta = p - ped.position;
			ped.position = p;
			Player.MousePosition = p;
			receiver.OnDrag(ped);
		}
		receiver.OnEndDrag(ped);
		transcript.WriteLine("[drag] " + piece.getName() + " to (" + piece.pos.x + "," + piece.pos.y + ")");
	}

	// The pieces on the field once the turn has run: the board a user sees.
	static string Field()
	{
		BattleManager battle = Find<BattleManager>();
		if (battle == null || !battle.gameObject.activeInHierarchy)
			return "";
		var pieces = battle.teamPieceList.Concat(battle.enemyPieceList).Where(o => o != null && o.activeSelf)
			.Select(o => o.GetComponent<Piece>()).Select(p => (p.isEnemy ? "enemy " : "") + p.getName() + " (" + p.pos.x + "," + p.pos.y + ") " + p.getHp() + "/" + p.getMaxHp());
		return "[field] " + string.Join(", ", pieces) + Environment.NewLine;
	}

	// Where a cell is on the screen: the inverse of PieceManager.FieldMousePos.
	static Vector2 ScreenPoint(BattleManager battle, Piece.GlobalGrid cell)
	{
		Vector2 field = Camera.main.WorldToScreenPoint(battle.fieldObject.transform.position);
		return field + Piece.convertGridPosition2AnchorPosition(cell) * (Screen.width / 1136f);
	}

	// Types into an input field, moves a slider, or sets a plain field.
	static void Set(string target, string value)
	{
		int dot = target.LastIndexOf('.');
		Component c = Target(target.Substring(0, dot));
		FieldInfo f = c.GetType().GetField(target.Substring(dot + 1), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		if (f == null)
			throw new ArgumentException("no field " + target);
		object v = f.GetValue(c);
		if (v is InputField)
			((InputField)v).text = value;
		else if (v is Slider)
			((Slider)v).value = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
		else if (v is Text)
			((Text)v).text = value;
		else
			f.SetValue(c, Convert.ChangeType(value, f.FieldType));
	}
}
