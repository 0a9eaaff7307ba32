// Stand-in for the Unity engine: events and the UI's text, button and dropdown.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
	public class UnityEvent {
		List<Action> calls = new List<Action>();

		public void AddListener(Action call) {
			calls.Add(call);
		}

		public void Invoke() {
			foreach (Action call in calls.ToArray()) {
				call();
			}
		}
	}

	public class UnityEvent<T0> {
		List<Action<T0>> calls = new List<Action<T0>>();

		public void AddListener(Action<T0> call) {
			calls.Add(call);
		}

		public void Invoke(T0 arg0) {
			foreach (Action<T0> call in calls.ToArray()) {
				call(arg0);
			}
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Behaviour {
		public string text = "";
	}

	public class Button : Behaviour {
		public class ButtonClickedEvent : Events.UnityEvent {
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		public bool interactable = true;
	}

	public class Dropdown : Behaviour {
		public class OptionData {
			public string text;

			public OptionData(string text) {
				this.text = text;
			}
		}

		public class DropdownEvent : Events.UnityEvent<int> {
		}

		int selected;
		public List<OptionData> options = new List<OptionData>();
		public DropdownEvent onValueChanged = new DropdownEvent();

		/// <summary>A new value raises onValueChanged.</summary>
		public int value {
			get { return selected; }
			// The value is kept exactly as given, unlike Unity's Dropdown, which clamps it to the
			// range of its options.
			set {
				if (value != selected) {
					selected = value;
					onValueChanged.Invoke(value);
				}
			}
		}
	}
}
