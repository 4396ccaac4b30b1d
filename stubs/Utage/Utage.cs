// Stand-in for Utage (the scenario player): it plays no scenario: JumpScenario logs the label and ends the scenario at once (unless the setting GAME_HOLD_STORY holds it), so the caller routes on as after a finished story.
using System.Collections.Generic;
using UnityEngine;

namespace Utage
{
	public class AdvEngine : MonoBehaviour
	{
		private AdvParamManager param = new AdvParamManager();
		private bool isEndScenario = false;
		private string scenarioLabel;

		public AdvParamManager Param
		{
			get
			{
				if (param == null)
					param = new AdvParamManager();
				return param;
			}
		}

		public bool IsEndScenario
		{
			get { return isEndScenario; }
		}

		// The label of the last scenario asked for.
		public string ScenarioLabel
		{
			get { return scenarioLabel; }
		}

		public void JumpScenario(string label)
		{
			scenarioLabel = label;
			// GAME_HOLD_STORY set: the scenario keeps playing until the game moves on, so its skip button can be pressed.
			bool holdScenario = !string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("GAME_HOLD_STORY"));
			Debug.Log("[adv] scenario " + label + (holdScenario ? " playing" : " skipped"));
			isEndScenario = !holdScenario;
		}
	}

	// The scenario's parameters: values set from the game are kept by name.
	public class AdvParamManager
	{
		private Dictionary<string, object> values = new Dictionary<string, object>();

		public bool TrySetParameter(string name, object value)
		{
			values[name] = value;
			return true;
		}

		public object GetParameter(string name)
		{
			object value;
			values.TryGetValue(name, out value);
			return value;
		}
	}

	// A SendMessage command of a scenario; IsWait holds the scenario until the game clears it.
	public class AdvCommandSendMessage
	{
		private string name;

		public AdvCommandSendMessage(string name)
		{
			this.name = name;
			IsWait = true;
		}

		public string Name
		{
			get { return name; }
		}

		public bool IsWait { get; set; }
	}

	public class AssetFileManager : MonoBehaviour
	{
		// Nothing to download here.
		public static bool IsDownloadEnd()
		{
			return true;
		}
	}
}
