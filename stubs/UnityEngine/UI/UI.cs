// Stand-in for Unity UI (UnityEngine.UI) and its events (UnityEngine.Events): widgets keep their values; a Button's
// onClick runs its listeners when invoked (the start's "click" does that); an activated InputField takes the text
// typed on the on-screen keyboard; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		public void RemoveAllListeners() { listeners.Clear(); }
		public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
	}
}

namespace UnityEngine.UI
{
	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : Events.UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Text : MonoBehaviour
	{
		public string text { get; set; } = "";
	}

	public class InputField : Selectable
	{
		protected TouchScreenKeyboard m_Keyboard;
		public string text { get; set; } = "";

		/// <summary>Opens the on-screen keyboard on the field's text, as a tap on the field does on a phone.</summary>
		public void ActivateInputField() { m_Keyboard = TouchScreenKeyboard.Open(text, TouchScreenKeyboardType.Default, false, false, false, false, ""); }

		// what is typed on the keyboard becomes the text, until the keyboard is done or canceled
		void LateUpdate()
		{
			if (m_Keyboard == null) return;
			if (!m_Keyboard.wasCanceled) text = m_Keyboard.text;
			if (m_Keyboard.done || m_Keyboard.wasCanceled) m_Keyboard = null;
		}
	}

	public class Toggle : Selectable
	{
		public bool isOn { get; set; } = true;
	}

	public class Dropdown : Selectable
	{
		public class OptionData
		{
			public string text { get; set; }
			public OptionData(string text) { this.text = text; }
		}
		int valueIndex;
		public List<OptionData> options { get; set; } = new List<OptionData>();
		/// <summary>Index of the chosen option, kept within the options.</summary>
		public int value { get { return valueIndex; } set { valueIndex = Mathf.Clamp(value, 0, Mathf.Max(options.Count - 1, 0)); } }
		public void AddOptions(List<string> options) { foreach (string o in options) this.options.Add(new OptionData(o)); }
		public void ClearOptions() { options.Clear(); valueIndex = 0; }
	}
}
