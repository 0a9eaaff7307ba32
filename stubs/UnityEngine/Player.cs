// Stand-in for the Unity engine: the player, with the screen printed as text and input typed as
// commands, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine {
	public static class Player {
		/// <summary>Each command is followed by two frames: one that sees it, one that shows it.</summary>
		const int framesPerCommand = 2;

		/// <summary>Starts at the scene and runs the commands read until the input ends.</summary>
		public static void Run(string firstScene, TextReader input, TextWriter output) {
			output.Write(Open(firstScene));
			string line;
			while ((line = input.ReadLine()) != null) {
				if (line.Trim() != "") {
					output.Write(Command(line));
				}
			}
		}

		/// <summary>A new start of the program at the scene; returns the screen.</summary>
		public static string Open(string scene) {
			Engine.Reset();
			SceneManager.Reset();
			PlayerPrefs.Reload();
			SceneManager.LoadSceneAsync(scene);
			SceneManager.LoadPending();
			Frames(framesPerCommand);
			return Print("start " + scene, "");
		}

		/// <summary>
		/// press LABEL, choose NAME N, key BUTTON, down B X Y, move X Y, up B X Y, wait S; returns
		/// what it says and the screen.
		/// </summary>
		public static string Command(string line) {
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			string said = "";
			int frames = framesPerCommand;
			try {
				switch (words[0]) {
				case "press":
					said = Press(line.Trim().Substring(6).Trim());
					break;
				case "choose":
					Dropdown dropdown = Live<Dropdown>().FirstOrDefault(d => d.name == words[1]);
					if (dropdown == null) {
						said = "no dropdown " + words[1] + " on screen\n";
					} else {
						int option = int.Parse(words[2]);
						if (option < 0 || option >= dropdown.options.Count) {
							said = "no option " + option + " in " + dropdown.name + "\n";
						} else {
							dropdown.value = option;
						}
					}
					break;
				case "key":
					Input.PressButton(words[1]);
					break;
				case "down":
				case "up":
					Input.mousePosition = new Vector3(Number(words[2]), Number(words[3]), 0);
					Input.Mouse(int.Parse(words[1]), words[0] == "down");
					break;
				case "move":
					Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0);
					break;
				case "wait":
					frames = (int)Math.Round(Number(words[1]) / Time.deltaTime);
					break;
				default:
					said = "unknown command; try press, choose, key, down, move, up or wait\n";
					break;
				}
			} catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentOutOfRangeException) {
				said = "can't read the command\n";
			}
			Frames(frames);
			return Print(line.Trim(), said);
		}

		static float Number(string word) {
			return float.Parse(word, CultureInfo.InvariantCulture);
		}

		static void Frames(int count) {
			for (int i = 0; i < count; i++) {
				Engine.Frame();
			}
		}

		static IEnumerable<T> Live<T>() where T : Component {
			return Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>());
		}

		static string Label(Button button) {
			Text text = button.GetComponentInChildren<Text>();
			return text != null ? text.text : button.name;
		}

		static string Press(string label) {
			Button button = Live<Button>().Where(b => b.enabled).FirstOrDefault(b => (Label(b) == label || b.name == label) && b.interactable)
				?? Live<Button>().FirstOrDefault(b => Label(b) == label || b.name == label);
			if (button == null) {
				return "no button " + label + " on screen\n";
			}
			if (!button.interactable || !button.enabled) {
				return "button " + label + " can't be clicked now\n";
			}
			button.onClick.Invoke();
			return "";
		}

		static bool OnButton(Transform transform) {
			return transform != null && (transform.gameObject.GetComponent<Button>() != null || OnButton(transform.parent));
		}

		/// <summary>
		/// The screen: texts by their place, top down, those at one height side by side; then the
		/// buttons, the dropdowns and the sprites.
		/// </summary>
		static string Print(string command, string said) {
			StringBuilder screen = new StringBuilder("> " + command + "\n" + said);
			screen.AppendFormat(CultureInfo.InvariantCulture, "=== {0} at {1:0.00} s ===\n", SceneManager.GetActiveScene().name, Time.time);
			var rows = Live<Text>().Where(t => t.enabled && t.text != "" && !OnButton(t.transform))
				.GroupBy(t => t.transform.position.y).OrderByDescending(row => row.Key);
			foreach (var row in rows) {
				List<string[]> columns = row.OrderBy(t => t.transform.position.x).Select(t => t.text.Split('\n')).ToList();
				for (int i = 0; i < columns.Max(c => c.Length); i++) {
					screen.AppendLine(string.Join("  ", columns.Select(c => (i < c.Length ? c[i] : "").PadRight(c.Max(s => s.Length)))).TrimEnd());
				}
			}
			string buttons = string.Join(" ", Live<Button>().Where(b => b.enabled).Select(b => "[" + Label(b) + (b.interactable ? "]" : " (disabled)]")));
			if (buttons != "") {
				screen.AppendLine(buttons);
			}
			foreach (Dropdown dropdown in Live<Dropdown>().Where(d => d.enabled)) {
				string option = dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value].text : "";
				screen.AppendLine(dropdown.name + ": " + option + " (" + dropdown.value + ")");
			}
			PrintSprites(screen);
			return screen.ToString();
		}

		/// <summary>
		/// Every sprite as the first letter of its object's name, laid out by its screen position, in
		/// sorting order, with the screen X of each column and the Y of each row.
		/// </summary>
		static void PrintSprites(StringBuilder screen) {
			Camera camera = Camera.main;
			if (camera == null) {
				return;
			}
			var cells = Live<SpriteRenderer>().OrderBy(s => s.sortingOrder).Select(s => {
				Vector3 at = camera.WorldToScreenPoint(s.transform.position);
				return (x: (int)Math.Round(at.x), y: (int)Math.Round(at.y), letter: s.name[0]);
			}).ToList();
			if (cells.Count == 0) {
				return;
			}
			Dictionary<(int, int), char> letters = new Dictionary<(int, int), char>();
			foreach (var cell in cells) {
				letters[(cell.x, cell.y)] = cell.letter;
			}
			List<int> xs = cells.Select(c => c.x).Distinct().OrderBy(x => x).ToList();
			screen.AppendLine("   y \\ x" + string.Concat(xs.Select(x => x.ToString().PadLeft(5))));
			foreach (int y in cells.Select(c => c.y).Distinct().OrderByDescending(y => y)) {
				screen.AppendLine(y.ToString().PadLeft(8) + string.Concat(xs.Select(x => (letters.TryGetValue((x, y), out char c) ? c : '.').ToString().PadLeft(5))));
			}
		}
	}
}
