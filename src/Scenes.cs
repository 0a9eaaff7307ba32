/*
 * Builds each scene in code and registers it by name, so that loading a name runs its builder and
 * creates the objects that scene starts with. Small helpers make named, parented objects, texts,
 * buttons and panels. The menu scene wires its panels, buttons and difficulty dropdown into
 * MenuManager's fields. The gem scenes share GemScene, which fills the manager's fields by
 * reflection; the Highland and Lowland variants then set their own values on the manager it
 * returns.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

/// <summary>
/// The game's scenes in their plainest working form: each builds the objects, components and
/// field values that its scene file would hold.
/// </summary>
public static class Scenes {

	public static void Register() {
		SceneManager.Register("Boot", Boot);
		SceneManager.Register("GameMenu", GameMenu);
		SceneManager.Register("HighScores", HighScores);
		// The lambda runs GemScene and drops the manager it returns; these three scenes differ
		// only in the manager class.
		SceneManager.Register("ClassicGems", () => GemScene<GemClassicManager>());
		SceneManager.Register("HighlandGems", HighlandGems);
		SceneManager.Register("LowlandGems", LowlandGems);
		SceneManager.Register("RaguiGems", () => GemScene<GemRaguiManager>());
		SceneManager.Register("Demo", () => GemScene<GemDemoManager>());
	}

	static GameObject NewObject(string name, GameObject parent) {
		GameObject gameObject = new GameObject(name);
		// A null parent leaves the object at the root.
		gameObject.transform.parent = parent != null ? parent.transform : null;
		return gameObject;
	}

	/// <summary>Texts at one height show side by side, left to right by x.</summary>
	static Text NewText(string name, string text, GameObject parent, float x, float y) {
		Text label = NewObject(name, parent).AddComponent<Text>();
		label.text = text;
		// Positions are world coordinates. The printed screen groups texts by y and orders each
		// group by x, so the four HighScores headers at y 0 and x 0 to 3 print as one line.
		label.transform.position = new Vector3(x, y, 0);
		return label;
	}

	static Button NewButton(string label, GameObject parent) {
		Button button = NewObject(label, parent).AddComponent<Button>();
		// The label sits on a child Text. A press by label finds it there, and texts under a
		// button are left out of the printed text rows.
		NewText("Text", label, button.gameObject, 0, 0);
		return button;
	}

	static GameObject NewPanel(string name, Canvas canvas, bool active) {
		GameObject panel = NewObject(name, canvas.gameObject);
		panel.SetActive(active);
		return panel;
	}

	static void Boot() {
		new GameObject("GameManager").AddComponent<GameManager>();
	}

	static void GameMenu() {
		Canvas canvas = new GameObject("Canvas").AddComponent<Canvas>();
		MenuManager menu = new GameObject("MenuManager").AddComponent<MenuManager>();
		menu.mainCanvas = canvas;

		menu.gameMenuPanel = NewPanel("MenuPanel", canvas, true);
		menu.btnStartGame = NewButton("Start Game", menu.gameMenuPanel);
		menu.btnHighScores = NewButton("High Scores", menu.gameMenuPanel);
		menu.btnResumeGame = NewButton("Resume", menu.gameMenuPanel);
		menu.btnConfig = NewButton("Config", menu.gameMenuPanel);
		menu.btnAbout = NewButton("About", menu.gameMenuPanel);

		menu.gameLoadPanel = NewPanel("LoadPanel", canvas, false);
		menu.gameLoadPrefab = NewButton("", null);
		menu.gameLoadPrefab.name = "LoadGame";
		// Kept inactive so that only copies made from it show; as an active root object it would
		// print as an empty button.
		menu.gameLoadPrefab.gameObject.SetActive(false);

		menu.gameAboutPanel = NewPanel("AboutPanel", canvas, false);
		NewText("AboutText", "Gems\nSwap two neighbouring gems to line up three or more of a kind.", menu.gameAboutPanel, 0, 0);

		menu.gameConfigPanel = NewPanel("ConfigPanel", canvas, false);
		menu.btnResetAll = NewButton("Reset All", menu.gameConfigPanel);
		menu.btnResetScores = NewButton("Reset Scores", menu.gameConfigPanel);
		menu.difficultyDropdown = NewObject("Difficulty", menu.gameConfigPanel).AddComponent<Dropdown>();
		// Enum.GetValues yields the values sorted by their underlying numbers, so option index N
		// is the Nth Difficulty in that order.
		foreach (Difficulty difficulty in System.Enum.GetValues(typeof(Difficulty))) {
			menu.difficultyDropdown.options.Add(new Dropdown.OptionData(difficulty.ToString()));
		}
		// Giving the dropdown a new index calls SetDifficulty with that index; setting the index
		// it already holds calls nothing.
		menu.difficultyDropdown.onValueChanged.AddListener(menu.SetDifficulty);

		menu.messagePanel = NewPanel("MessagePanel", canvas, false);
		// The heights -100 and -200 give the message and the confirm question rows of their own,
		// below the texts at height 0.
		menu.MessageText = NewText("MessageText", "", menu.messagePanel, 0, -100);

		menu.confirmPanel = NewPanel("ConfirmPanel", canvas, false);
		menu.ConfirmText = NewText("ConfirmText", "", menu.confirmPanel, 0, -200);
		menu.btnConfirmOk = NewButton("OK", menu.confirmPanel);
		menu.btnConfirmCancel = NewButton("Cancel", menu.confirmPanel);
	}

	static void HighScores() {
		ScoreManager scores = new GameObject("ScoreManager").AddComponent<ScoreManager>();
		scores.RankText = NewText("RankText", "Rank", scores.gameObject, 0, 0);
		scores.LevelText = NewText("LevelText", "Level", scores.gameObject, 1, 0);
		scores.AreaText = NewText("AreaText", "Area", scores.gameObject, 2, 0);
		scores.ScoreText = NewText("ScoreText", "Score", scores.gameObject, 3, 0);
	}

	/// <summary>
	/// A gem board: the camera with the whole board in view, the texts (each design-time text is
	/// the prefix of its number), the board, the hilight and the seven gem prefabs, held under an
	/// inactive object so that only their copies play. The manager's fields are filled by name, as
	/// a scene file fills them.
	/// </summary>
	static T GemScene<T>() where T : MonoBehaviour, new() {
		Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
		camera.transform.position = new Vector3(0, 1, -10);
		// The view is 22 world units high over the 1080-pixel screen. World point (0, 1) lands at
		// screen (960, 540), and each unit is about 49 pixels.
		camera.orthographicSize = 11;

		GameObject prefabs = new GameObject("Prefabs");
		// An inactive parent makes every prefab inactive in the hierarchy. Copies made from them
		// stand at the root, so they are live.
		prefabs.SetActive(false);
		string[] shapes = { "Sphere", "Diamond", "Table", "Lozenge", "Pyramid", "Icosahedron", "Octohedron" };
		GameObject[] gemPrefabs = new GameObject[shapes.Length];
		for (int i = 0; i < shapes.Length; i++) {
			// Each shape name starts with a different letter, which the printed board uses to tell
			// the gems apart.
			gemPrefabs[i] = NewObject(shapes[i] + "-0-00" + i, prefabs);
			gemPrefabs[i].AddComponent<Gem>();
			gemPrefabs[i].AddComponent<SpriteRenderer>();
		}
		GameObject hilight = new GameObject("Hilight");
		// Sorting order 1 puts the hilight after the gems. When both sit on one cell, its letter
		// replaces the gem's letter on the printed board.
		hilight.AddComponent<SpriteRenderer>().sortingOrder = 1;

		// AddComponent runs Awake at once, before the loop below fills these fields, so the
		// manager can first use them in Start.
		T manager = new GameObject("GemManager").AddComponent<T>();
		Dictionary<string, object> fields = new Dictionary<string, object> {
			{ "ScoreText", NewText("ScoreText", "Score: ", null, 0, 1) },
			{ "LevelText", NewText("LevelText", "Level: ", null, 1, 1) },
			{ "MovesText", NewText("MovesText", "Moves: ", null, 2, 1) },
			{ "NextLevelText", NewText("NextLevelText", "Next level: ", null, 3, 1) },
			{ "AnnounceText", NewText("AnnounceText", "", null, 0, 0) },
			{ "gameBoard", new GameObject("GameBoard") },
			{ "hilight", hilight },
			{ "gemPrefabs", gemPrefabs },
		};
		foreach (var field in fields) {
			// Each key must name a public field of T. For any other key, GetField returns null and
			// SetValue throws.
			typeof(T).GetField(field.Key).SetValue(manager, field.Value);
		}
		return manager;
	}

	/// <summary>Play reaches every rule that LevelUp announces, one a level.</summary>
	static void HighlandGems() {
		GemHighlandManager manager = GemScene<GemHighlandManager>();
		// Each rule starts at its own level, from 1 to 6.
		manager.wrapColsLevel = 1;
		manager.wrapRowsLevel = 2;
		manager.shiftColLevel = 3;
		manager.shiftRowLevel = 4;
		manager.swapColLevel = 5;
		manager.swapRowLevel = 6;
	}

	static void LowlandGems() {
		GemLowlandManager manager = GemScene<GemLowlandManager>();
		manager.march = 5;
		manager.continuousDetection = true;
	}
}
