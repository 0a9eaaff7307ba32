using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>Plays a gem board as a player would: reads the gems and clicks on their cells.</summary>
static class Board {

	/// <summary>Starts an area from the menu, with that area unlocked and that difficulty saved.</summary>
	public static GemManager Play(GameTrunk trunk, Difficulty difficulty = Difficulty.Easy, int seed = 1) {
		Random.InitState(seed);
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetString("version", Application.version);
		PlayerPrefs.SetInt("numTrunks", 10);
		PlayerPrefs.SetInt("isUnlocked/" + (int)trunk, 1);
		PlayerPrefs.SetInt("difficulty", (int)difficulty);
		Game.Start();
		Player.Command("press Start Game");
		Player.Command("press " + trunk);
		return Settle();
	}

	public static GemManager Manager {
		get { return Object.FindObjectOfType(typeof(GemManager)) as GemManager; }
	}

	public static T Field<T>(string name) {
		return (T)typeof(GemManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Manager);
	}

	/// <summary>Waits until the board takes input again.</summary>
	public static GemManager Settle() {
		for (int i = 0; i < 300 && Field<GameState>("state") != GameState.Idling; i++) {
			Player.Command("wait 0.1");
		}
		return Manager;
	}

	/// <summary>Each gem's shape initial, [column, row].</summary>
	public static char[,] Letters() {
		GameObject[,] gems = Field<GameObject[,]>("gems");
		char[,] letters = new char[gems.GetLength(0), gems.GetLength(1)];
		foreach (int c in Cells(gems.GetLength(0))) {
			foreach (int r in Cells(gems.GetLength(1))) {
				letters[c, r] = gems[c, r] != null && gems[c, r].activeSelf ? gems[c, r].name[0] : '.';
			}
		}
		return letters;
	}

	static IEnumerable<int> Cells(int count) {
		for (int i = 0; i < count; i++) {
			yield return i;
		}
	}

	/// <summary>The runs of three or more, in rows and in columns, after the swap.</summary>
	public static List<int> RunsAfterSwap(char[,] letters, int[] move) {
		char[,] b = (char[,])letters.Clone();
		(b[move[0], move[1]], b[move[2], move[3]]) = (b[move[2], move[3]], b[move[0], move[1]]);
		List<int> runs = new List<int>();
		for (int pass = 0; pass < 2; pass++) {
			int lines = b.GetLength(1 - pass), length = b.GetLength(pass);
			for (int line = 0; line < lines; line++) {
				for (int i = 0, k; i < length; i += k) {
					char first = pass == 0 ? b[i, line] : b[line, i];
					for (k = 1; i + k < length && (pass == 0 ? b[i + k, line] : b[line, i + k]) == first; k++) {
					}
					if (k > 2) {
						runs.Add(k);
					}
				}
			}
		}
		return runs;
	}

	/// <summary>A swap with the right or upper neighbour that makes exactly these runs.</summary>
	public static int[] FindMove(params int[] runs) {
		char[,] letters = Letters();
		foreach (int c in Cells(letters.GetLength(0))) {
			foreach (int r in Cells(letters.GetLength(1))) {
				foreach (int[] move in new[] { new[] { c, r, c + 1, r }, new[] { c, r, c, r + 1 } }) {
					if (move[2] < letters.GetLength(0) && move[3] < letters.GetLength(1) && string.Join(",", RunsAfterSwap(letters, move)) == string.Join(",", runs)) {
						return move;
					}
				}
			}
		}
		return null;
	}

	/// <summary>The screen pixel "X Y" of a cell.</summary>
	public static string At(int column, int row) {
		Vector3 at = Camera.main.WorldToScreenPoint(Field<GameObject[,]>("gems")[column, row].transform.position);
		return Mathf.RoundToInt(at.x) + " " + Mathf.RoundToInt(at.y);
	}

	public static string Click(int column, int row) {
		string at = At(column, row);
		Player.Command("down 0 " + at);
		return Player.Command("up 0 " + at);
	}

	/// <summary>Click on one gem, then on the other.</summary>
	public static void Swap(int[] move) {
		Click(move[0], move[1]);
		Click(move[2], move[3]);
	}

	/// <summary>Runs frames until the score moves: the first pass over the board after a move.</summary>
	public static int NextScore() {
		int score = Manager.status.score;
		for (int i = 0; i < 200 && Manager.status.score == score; i++) {
			Player.Command("wait 0.02");
		}
		return Manager.status.score;
	}

	/// <summary>Ends the level once the board is idle, as its last move does; see Announcements.</summary>
	public static List<string> EndLevel(float seconds) {
		Settle().status.movesUsed = Manager.movesPerLevel;
		return Announcements(seconds);
	}

	/// <summary>
	/// Runs frames and gathers every announcement shown but the high-score notice, which comes
	/// whenever the table takes the score.
	/// </summary>
	public static List<string> Announcements(float seconds) {
		List<string> seen = new List<string>();
		for (float t = 0; t < seconds; t += 0.1f) {
			Player.Command("wait 0.1");
			string text = Manager != null ? Manager.AnnounceText.text : "";
			if (text != "" && text != "NEW HIGH SCORE!" && (seen.Count == 0 || seen[seen.Count - 1] != text)) {
				seen.Add(text);
			}
		}
		return seen;
	}
}
