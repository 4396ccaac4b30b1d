// Stand-in for UnityEngine.UI: widgets as plain fields; Text and Image write what they show to the transcript, Button.onClick is a working event.
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;

		public RectTransform rectTransform
		{
			get { return (RectTransform)transform; }
		}
	}

	public class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		Sprite m_sprite;
		public float fillAmount = 1f;

		// A new sprite on an object in view goes to the transcript: "[image] path: sprite name".
		public Sprite sprite
		{
			get { return m_sprite; }
			set
			{
				string before = (object)m_sprite != null ? m_sprite.name : null;
				m_sprite = value;
				if ((object)value != null && value.name != before && m_gameObject != null && m_gameObject.activeInHierarchy)
				{
					Player.Say("[image] " + Player.PathOf(m_gameObject) + ": " + value.name);
				}
			}
		}
	}

	public class Text : MaskableGraphic
	{
		string m_text = "";
		public int fontSize = 14;

		// A new value on an object in view goes to the transcript: "[text] path: value".
		public string text
		{
			get { return m_text; }
			set
			{
				if (value == null)
				{
					value = "";
				}
				if (m_text == value)
				{
					return;
				}
				m_text = value;
				if (m_gameObject != null && m_gameObject.activeInHierarchy)
				{
					Player.Say("[text] " + Player.PathOf(m_gameObject) + ": " + value);
				}
			}
		}
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float>
		{
		}

		float m_value;
		public float minValue = 0f;
		public float maxValue = 1f;
		public bool wholeNumbers;
		SliderEvent m_OnValueChanged = new SliderEvent();

		// Kept within minValue..maxValue; a change calls onValueChanged.
		public float value
		{
			get { return m_value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (wholeNumbers)
				{
					v = Mathf.Round(v);
				}
				if (v == m_value)
				{
					return;
				}
				m_value = v;
				m_OnValueChanged.Invoke(v);
			}
		}

		public SliderEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}
	}

	public class InputField : Selectable
	{
		string m_text = "";

		// The value is shown by the field's text component: a Text on the same object or under it, a child "Text" made when the blank field has none.
		public string text
		{
			get { return m_text; }
			set
			{
				m_text = value ?? "";
				Text shown = m_gameObject != null ? m_gameObject.GetComponentsInChildren<Text>(true).FirstOrDefault() : null;
				if (shown == null && m_gameObject != null)
				{
					shown = SceneData.MakeChild(m_gameObject, "Text", true).AddComponent<Text>();
				}
				if (shown != null)
				{
					shown.text = m_text;
				}
			}
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public float verticalNormalizedPosition;
		public float horizontalNormalizedPosition;
	}

	public abstract class LayoutGroup : UIBehaviour
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize = new Vector2(100f, 100f);
		public Vector2 spacing;
		public int constraintCount = 2;
	}
}
